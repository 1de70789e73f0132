using System;

namespace AlgoNxpLPC55S69.ISPProtocol
{
    // create structs from packets in framework lib

    //! Command packet format.
    public struct CommandPacket
    {
        /// <summary>
        /// Four one-byte fields matching the four-byte command header on the wire.
        /// </summary>
        public byte commandTag;     // !< Command tag, one of #_command_tags.
        public byte flags;          // !< Flags field.
        public byte reserved;       // !< Reserved field.
        public byte parameterCount; // !< Number of parameters contained in the packet.
    } // __packed

    //! Generic response packet format.
    public struct GenericResponsePacket
    {
        public CommandPacket commandPacket;  //!< Command packet response is for.
        public uint status;                  //!< Status code.
        public uint commandTag;              //!< #_command_tags of command response is for.
    }  //__packed


    //! Key provisioning response packet format.
    public struct KeyProvisioningResponsePacket
    {
        public CommandPacket commandPacket;  //!< Command packet response is for.
        public uint status;                  //!< Status code.
        public uint keyByteCount;            //!< #The number of bytes in the returned data.
    }

}

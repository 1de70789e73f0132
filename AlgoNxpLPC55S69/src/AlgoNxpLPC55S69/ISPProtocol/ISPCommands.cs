/*
 * Builds ISP command packets for the device bootloader, sends each one over a shared ISPPacketizer
 * and turns the reply into a list of 32-bit response values. Each command class follows the same
 * order. Init, or an overload taking the command's arguments, creates an ISPCmdPacket and an empty
 * m_responseValues list. SendTo serializes the packet, writes it and reads one reply into a fixed
 * buffer, then ProcessResponse checks the reply's tags and appends the status followed by any data
 * words. Execute chains those steps and calls Packetizer.finalize only after SendTo succeeds.
 * Reset and the two erase commands expect a 12-byte generic response echoing their own tag, while
 * GetProperty parses its own reply and formats a readable summary into m_responseDetails for
 * LogResponse.
 */
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;
using AlgoPhy;
using DataIO.Logger;

namespace AlgoNxpLPC55S69.ISPProtocol
{
    /// <summary>
    /// Declares a packed sequential layout with a fixed size of 4 + (7 + 2) × 4 = 40 bytes;
    /// ISPGetProperty.SendTo fills the fields by hand from the received bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 4 + (7 + 2) * 4)]

    public class GetPropertyResponsePacket
    {
        public CommandPacket commandPacket;
        public uint status;
        /// <summary>
        /// Ten slots for data words; SendTo writes parameterCount - 1 of them, because the status
        /// word counts as one of the reply's parameters.
        /// </summary>
        public uint[] propertyValue; 

        public GetPropertyResponsePacket()
        {
            commandPacket = new CommandPacket();
            // Starts as kStatus_Fail so a packet that is never filled in reads as a failure.
            status = (uint)GenericStatus.kStatus_Fail;
            propertyValue = new uint[10];
        }
    }

    /// <summary>
    /// Shared state and response handling for all ISP commands; subclasses supply the packet in
    /// Init and the exchange in SendTo.
    /// </summary>
    public abstract class ISPCommands
    {
        protected IAlgoFpgaApi _api;
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null until Init runs; afterwards index 0 holds the device status, or 0x2710 when the
        /// reply tags did not match, and later entries hold data words.
        /// </summary>
        protected List<uint> m_responseValues;
        /// <summary>
        /// Readable summary built by a subclass's ProcessResponse and printed at the end of
        /// LogResponse; empty when there is nothing to add.
        /// </summary>
        protected string m_responseDetails;
        protected string m_name;
        protected ISPCmdPacket CmdPacket;
        protected ISPPacketizer Packetizer;

        /// <summary>
        /// Subclasses pass their own name, which GetName returns and the success log lines print.
        /// </summary>
        protected ISPCommands(string name = "Not allowed")
        {
            m_responseValues = null;
            m_responseDetails = "";
            m_name = name;
        }

        /// <summary>
        /// Default does nothing; subclasses override it or add an overload taking their arguments,
        /// and that overload is where CmdPacket and m_responseValues get created.
        /// </summary>
        public virtual bool Init()
        {
            return true;
        }

        public abstract bool SendTo();

        /// <summary>
        /// Looks the code up in StatusMessage.StatusCodes; any code missing from that table is
        /// reported as "Unknown error code : N".
        /// </summary>
        public virtual string GetStatusMessage(uint code)
        {
            string message;

            if (StatusMessage.StatusCodes.TryGetValue(code, out message))
            {
                return message;
            }
            else
                return string.Format("Unknown error code : {0}", code.ToString());
        }

        public virtual string GetName()
        {
            return m_name;
        }

        /// <summary>
        /// Returns the live list rather than a copy, so callers see whatever ProcessResponse
        /// appended, and null if Init never ran.
        /// </summary>
        public virtual List<uint> GetResponseValues()
        {
            return m_responseValues;
        }

        public virtual bool GenerateGenRespPacket(ref GenericResponsePacket packet, byte[] byteArr)
        {
            // Needs at least 12 bytes: header in bytes 0–3, status in 4–7 and the tag of the
            // acknowledged command in 8–11, both words read with BitConverter in host byte order.
            // A shorter array returns false and leaves packet untouched.
            if (byteArr.Length >= 12)
            {
                packet.commandPacket.commandTag = byteArr[0];
                packet.commandPacket.flags = byteArr[1];
                packet.commandPacket.reserved = byteArr[2];
                packet.commandPacket.parameterCount = byteArr[3];
                packet.status = BitConverter.ToUInt32(byteArr, 4);
                packet.commandTag = BitConverter.ToUInt32(byteArr, 8);

                return true;
            }

            return false;
        }

        public void LogResponse()
        {
            // A command that was never initialized has no list, so nothing is logged.
            List<uint> responseValues = GetResponseValues();
            if (responseValues == null)
                return;

            // Entry 0 is always the status word, so it alone is printed with its decoded message;
            // the loop below starts at 1 for the data words.
            if (responseValues.Count > 0)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, string.Format("Response status : {0}, 0x{1:X}, {2}",
                    responseValues[0], responseValues[0], GetStatusMessage(responseValues[0])));
            }

            for (int ii = 1; ii < responseValues.Count; ii++)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, string.Format("Response word {0} : {1}  0x{2:X}", ii,
                    responseValues[ii], responseValues[ii]));
            }

            // print other details of operation, if possible
            if (m_responseDetails.Length != 0)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, m_responseDetails);
            }
        }

        public virtual bool ProcessResponse(GenericResponsePacket packet, CmdTAGs commandTag)
        {
            // A reply whose header tag is not a generic response fails here before the status is
            // read, leaving 0x2710 as the list's only entry; m_responseValues must already exist,
            // so Init has to run first.
            if (packet.commandPacket.commandTag != (byte) CmdTAGs.kCommandTag_GenericResponse)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error,
                    string.Format("Error: expected kCommandTag_GenericResponse (0x{0:x}), received 0x{1:x}",
                        (byte) CmdTAGs.kCommandTag_GenericResponse, packet.commandPacket.commandTag));
                Logger.Error("DUT{0} - Error: expected kCommandTag_GenericResponse (0x{1:x}), received 0x{2:x}",
                    Packetizer.DutId, (byte) CmdTAGs.kCommandTag_GenericResponse, packet.commandPacket.commandTag);
                m_responseValues.Add(0x2710);
                return false;
            }
            else if (packet.commandTag != (ushort) commandTag)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error,
                    string.Format("Error: expected commandTag 0x{0:x}, received 0x{1:x}", commandTag,
                        packet.commandTag));
                Logger.Error("DUT{0} - Error: expected commandTag 0x{1:x}, received 0x{2:x}", Packetizer.DutId,
                    commandTag, packet.commandTag);
                m_responseValues.Add(0x2710);
                return false;
            }

            // Once both tags match, the device status is always the first entry; a non-success
            // status stops here, leaving a one-entry list.
            m_responseValues.Add(packet.status);
            if (packet.status != (uint) GenericStatus.kStatus_Success)
            {
                return false;
            }

            // On success the echoed tag becomes the second entry, giving [status, tag];
            // GenerateKeyBlob keeps only [status].
            if (commandTag != CmdTAGs.kCommandTag_GenerateKeyBlob)
            {
                m_responseValues.Add(packet.commandTag);
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info,
                    string.Format("Successful generic response to command '{0}'", GetName()));
            }

            return true;
        }

        //Check if given ID is valid memory Id, returns true/false
        public virtual bool ValidateMemoryId(uint memId)
        {
            // Internal flash and internal SRAM are both memory 0.
            if (memId == (uint) BlMemoryID.kMemoryInternal
                || memId == (uint) BlMemoryID.kMemoryQuadSpi0
                || memId == (uint) BlMemoryID.kMemorySemcNor
                || memId == (uint) BlMemoryID.kMemoryFlexSpiNor
                || memId == (uint) BlMemoryID.kMemorySpifiNor
                || memId == (uint) BlMemoryID.kMemorySDCard
                || memId == (uint) BlMemoryID.kMemoryMMCCard)
            {
                return true;
            }

            // Any ID other than the seven listed ends here, and ISPFlashEraseAll.Init then builds
            // no packet.
            return false;
        }
    }

    /// <summary>
    /// Holds one command header with up to five arguments, serializes it into the byte layout the
    /// bootloader reads and runs a single write-then-read exchange through Packetizer.
    /// </summary>
    public class ISPCmdPacket
    {
        /// <summary>
        /// Header plus argument storage; only the first parameterCount slots are serialized.
        /// </summary>
        protected class PacketWithArgs
        {
            public CommandPacket m_header;
            /// <summary>
            /// Seven slots are reserved, but the constructors below fill at most five.
            /// </summary>
            public uint[] m_arguments = new uint[(int) CmdPacketConstants.kMaxCommandArguments];

            public PacketWithArgs(byte tag, byte flags, byte numArguments)
            {
                m_header.commandTag = tag;
                m_header.flags = flags;
                m_header.reserved = 0;
                m_header.parameterCount = numArguments;
            }
        }

        protected enum CmdPacketConstants
        {
            kMaxCommandArguments = 7,
        }

        /// <summary>
        /// Sets both the header's parameterCount and the serialized length, so the two always
        /// agree.
        /// </summary>
        protected byte m_numArguments;
        protected PacketWithArgs m_packet;
        /// <summary>
        /// Every constructor leaves this null; the owner must assign it before
        /// sendCommandGetResponse, which dereferences it for both the write and the read.
        /// </summary>
        public ISPPacketizer Packetizer;
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Header-only packet with a parameter count of 0, e.g. Reset, serialized as 4 bytes.
        /// </summary>
        public ISPCmdPacket(byte tag, byte flags = 0)
        {
            m_numArguments = 0;
            m_packet = new PacketWithArgs(tag, flags, m_numArguments);
            Packetizer = null;
        }

        public ISPCmdPacket(byte tag, byte flags, uint arg)
        {
            m_numArguments = 1;
            m_packet = new PacketWithArgs(tag, flags, m_numArguments);
            m_packet.m_arguments[0] = arg;
            Packetizer = null;
        }

        public ISPCmdPacket(byte tag, byte flags, uint arg1, uint arg2)
        {
            m_numArguments = 2;
            m_packet = new PacketWithArgs(tag, flags, m_numArguments);
            m_packet.m_arguments[0] = arg1;
            m_packet.m_arguments[1] = arg2;
            Packetizer = null;
        }

        public ISPCmdPacket(byte tag, byte flags, uint arg1, uint arg2, uint arg3)
        {
            m_numArguments = 3;
            m_packet = new PacketWithArgs(tag, flags, m_numArguments);
            m_packet.m_arguments[0] = arg1;
            m_packet.m_arguments[1] = arg2;
            m_packet.m_arguments[2] = arg3;
            Packetizer = null;
        }

        public ISPCmdPacket(byte tag, byte flags, uint arg1, uint arg2, uint arg3, uint arg4)
        {
            m_numArguments = 4;
            m_packet = new PacketWithArgs(tag, flags, m_numArguments);
            m_packet.m_arguments[0] = arg1;
            m_packet.m_arguments[1] = arg2;
            m_packet.m_arguments[2] = arg3;
            m_packet.m_arguments[3] = arg4;
            Packetizer = null;
        }

        public ISPCmdPacket(byte tag, byte flags, uint arg1, uint arg2, uint arg3, uint arg4, uint arg5)
        {
            m_numArguments = 5;
            m_packet = new PacketWithArgs(tag, flags, m_numArguments);
            m_packet.m_arguments[0] = arg1;
            m_packet.m_arguments[1] = arg2;
            m_packet.m_arguments[2] = arg3;
            m_packet.m_arguments[3] = arg4;
            m_packet.m_arguments[4] = arg5;
            Packetizer = null;
        }

        public int getSize()
        {
            // Four header bytes plus four per argument, e.g. three arguments give 4 + 12 = 16
            // bytes.
            return 4 + (m_numArguments * 4);
        }

        public byte[] getData()
        {
            int length = 0;

            length = getSize();

            // Layout is tag, flags, reserved (always 0 from PacketWithArgs), parameter count, then
            // each argument as four bytes.
            byte[] arrayData = new byte[length];

            //Generate Packet
            arrayData[0] = m_packet.m_header.commandTag;
            arrayData[1] = m_packet.m_header.flags;
            arrayData[2] = m_packet.m_header.reserved;
            arrayData[3] = m_packet.m_header.parameterCount;

            for (int ii = 0; ii < m_numArguments; ii++)
            {
                // Arguments go out low byte first regardless of host order, e.g. 0x00001000
                // becomes 00 10 00 00 at offsets 4–7.
                arrayData[4 + (4*ii)] = (byte) ((m_packet.m_arguments[ii] & 0x000000FF));
                arrayData[4 + (4*ii) + 1] = (byte) ((m_packet.m_arguments[ii] & 0x0000FF00) >> 8);
                arrayData[4 + (4*ii) + 2] = (byte) ((m_packet.m_arguments[ii] & 0x00FF0000) >> 16);
                arrayData[4 + (4*ii) + 3] = (byte) ((m_packet.m_arguments[ii] & 0xFF000000) >> 24);
            }

            return arrayData;
        }

        public int sendCommandGetResponse(ref byte[] response)
        {
            // Passed by ref to readPacket, so the value left after that call decides how many
            // bytes are copied into response.
            uint bytesRead = 60;
            byte[] bytes;

            int bufferLength = getSize();
            byte[] buffer = getData();

            //Send command packet
            int status = Packetizer.writePacket(buffer, bufferLength, PacketType.kPacketType_Command);
            // A write failure returns the packetizer's code at once, so no read is attempted and
            // response keeps its old contents.
            if (status != (int) GenericStatus.kStatus_Success)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error,
                    string.Format("Error during write Packet: {0}.", status));
                Logger.Error("DUT{0} - Error during write Packet: {1}.", Packetizer.DutId, status);
                return status;
            }

            //Read response back
            status = Packetizer.readPacket(out bytes, ref bytesRead, PacketType.kPacketType_Command);
            // A read failure likewise returns the packetizer's code with response untouched.
            if (status != (int) GenericStatus.kStatus_Success)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error,
                    string.Format("Error during read Packet: {0}.", status));
                Logger.Error("DUT{0} - Error during read Packet: {1}.", Packetizer.DutId, status);
                return status;
            }

            //Check for buffer overrun
            if (bytesRead > bytes.Length || bytesRead > response.Length)
            {
                // Reached when the reported count exceeds either the received array or the
                // caller's buffer, e.g. 16 bytes against the 12-byte buffer used for generic
                // responses; nothing is copied and kStatus_Fail is returned.
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error,
                    string.Format("Error: No. of bytes read {0} is greater then expected {1} or destination buffer {2}.",
                        bytesRead, bytes.Length, response.Length));
                Logger.Error("DUT{0} - Error: No. of bytes read {1} is greater then expected {2} or destination buffer {3}.",
                    Packetizer.DutId, bytesRead, bytes.Length, response.Length);
                status = (int) GenericStatus.kStatus_Fail;
            }
            else
            {
                // Only bytesRead bytes are copied; the rest of response keeps what it held, which
                // is zeros for the freshly allocated buffers the commands pass in.
                Buffer.BlockCopy(bytes, 0, response, 0, (int) bytesRead);
            }


            return status;
        }
    }

    /// <summary>
    /// Sends the argument-less Reset command and expects a generic response echoing the Reset tag.
    /// </summary>
    public class ISPReset : ISPCommands
    {
        public ISPReset(ISPPacketizer packetizer)
            : base("Reset")
        {
            CmdPacket = null;
            Packetizer = packetizer;
            m_responseValues = null;
            m_responseDetails = "";
            CmdPacket = null;
        }

        //! @brief initialize a command 
        public override bool Init()
        {
            //Generate the command packet
            CmdPacket = new ISPCmdPacket((byte) CmdTAGs.kCommandTag_Reset);
            // Hands the shared packetizer to the new packet; without this sendCommandGetResponse
            // would dereference null.
            CmdPacket.Packetizer = Packetizer;
            // A new list on each Init keeps values from an earlier run out of this one.
            m_responseValues = new List<uint>();
            return true;
        }

        //!@brief Send a command to a target uProcessor 
        public override bool SendTo()
        {
            //Create local buffer
            bool status = false;
            // 12 bytes fit a generic response exactly: 4 header bytes, 4 status bytes and 4 bytes
            // of echoed tag.
            byte[] responseBuffer = new byte[12];

            //Send command packet and get back response. Command packet is sent and response read back.
            if (CmdPacket.sendCommandGetResponse(ref responseBuffer) == (int) GenericStatus.kStatus_Success)
            {
                GenericResponsePacket genRespPacket = new GenericResponsePacket();
                if (GenerateGenRespPacket(ref genRespPacket, responseBuffer))
                {
                    // Validate the response sent by the target
                    ProcessResponse(genRespPacket);
                    //Operation complete. 
                    status = true;
                }
            }

            // True means a reply was read and parsed, not that the device reported success; the
            // ProcessResponse result is not part of it, so callers read GetResponseValues()[0] for
            // the status.
            return status;
        }

        public bool ProcessResponse(GenericResponsePacket packet)
        {
            return (ProcessResponse(packet, CmdTAGs.kCommandTag_Reset));
        }

        /// <summary>
        /// Runs Init, SendTo and finalize in that order; with no packetizer nothing is sent and
        /// false is returned, and finalize is skipped when SendTo fails.
        /// </summary>
        public bool Execute()
        {
            bool returnStatus = false;

            if (Packetizer == null)
            {
            }
            else
            {
                if (Init())
                {
                    if (SendTo())
                    {
                        Packetizer.finalize();
                        returnStatus = true;
                    }
                }
            }

            return returnStatus;
        }
    }

    /// <summary>
    /// Queries one bootloader property and decodes its data words, filling m_responseDetails with a
    /// readable summary for the properties it knows.
    /// </summary>
    public class ISPGetProperty : ISPCommands
    {
        protected PropertyTag m_property;
        protected uint m_memoryIdorIndex; // not used in client operations, 0x00

        public ISPGetProperty(ISPPacketizer packetizer) : base("GetProperty")
        {
            CmdPacket = null;
            Packetizer = packetizer;
            m_responseValues = null;
            m_responseDetails = "";
            m_property = PropertyTag.kPropertyTag_InvalidProperty;
            m_memoryIdorIndex = 0;
        }

        //!@brief Build GetProperty command Packet
        public bool Init(PropertyTag tag)
        {
            // Only the fifteen listed tags build a packet; any other tag returns false with
            // CmdPacket and m_responseValues left as they were.
            switch (tag)
            {
                case PropertyTag.kPropertyTag_BootloaderVersion:
                case PropertyTag.kPropertyTag_AvailablePeripherals:
                case PropertyTag.kPropertyTag_FlashStartAddress:
                case PropertyTag.kPropertyTag_FlashSizeInBytes:
                case PropertyTag.kPropertyTag_FlashSectorSize:
                case PropertyTag.kPropertyTag_FlashBlockCount:
                case PropertyTag.kPropertyTag_AvailableCommands:
                case PropertyTag.kPropertyTag_CheckStatus:
                case PropertyTag.kPropertyTag_MaxPacketSize:
                case PropertyTag.kPropertyTag_ReservedRegions:
                case PropertyTag.kPropertyTag_SystemDeviceId:
                case PropertyTag.kPropertyTag_SecurityState:
                case PropertyTag.kPropertyTag_UniqueDeviceId:
                case PropertyTag.kPropertyTag_ExternalMemoryAttributes:
                case PropertyTag.kPropertyTag_IrqNotifierPin:
                    // Two arguments, the property tag and m_memoryIdorIndex, so the packet is 12
                    // bytes.
                    CmdPacket = new ISPCmdPacket((byte) CmdTAGs.kCommandTag_GetProperty, 0, (uint) tag, m_memoryIdorIndex);
                    CmdPacket.Packetizer = Packetizer;
                    m_responseValues = new List<uint>();
                    m_property = tag;
                    return true;
            }

            return false;
        }

        //!@brief Send a command to a target uProcessor and process the response generated by the target
        public override bool SendTo()
        {
            //send command, read back response 
            bool status = false;
            //Generate a buffer that can add all responses from target
            byte[] responseBuffer = new byte[60];

            //Send command packet and get back response. Command packet is sent and response read back.
            if (CmdPacket.sendCommandGetResponse(ref responseBuffer) ==
                (int) GenericStatus.kStatus_Success)
            {
                //Translate the response into GetProperty Response packet structure
                GetPropertyResponsePacket getPropertyResponsePkt = new GetPropertyResponsePacket();
                // The reply is split by hand: header bytes 0–3, status at 4–7 and data words from
                // offset 8 onward.
                getPropertyResponsePkt.commandPacket.commandTag = responseBuffer[0];
                getPropertyResponsePkt.commandPacket.flags = responseBuffer[1];
                getPropertyResponsePkt.commandPacket.reserved = responseBuffer[2];
                getPropertyResponsePkt.commandPacket.parameterCount = responseBuffer[3];
                getPropertyResponsePkt.status = BitConverter.ToUInt32(responseBuffer, 4);
                // parameterCount includes the status, e.g. a count of 2 yields one data word read
                // from bytes 8–11; a count of 0 or 1 yields none.
                for (int ii = 0; ii < getPropertyResponsePkt.commandPacket.parameterCount - 1; ii++)
                {
                    getPropertyResponsePkt.propertyValue[ii] = BitConverter.ToUInt32(responseBuffer, 8 + (ii*4));
                }

                // Validate the response sent by the target
                ProcessResponse(getPropertyResponsePkt);
                //Operation is complete
                status = true;
            }

            // As with the other commands, true only means a reply was received; the status and
            // decoded values are in m_responseValues.
            return status;
        }

        //!@brief Validate the response returned by the target
        public bool ProcessResponse(GetPropertyResponsePacket packet)
        {
            // A reply that is not a GetProperty response records 0x2710 as its only entry and
            // fails.
            if (packet.commandPacket.commandTag != (byte) CmdTAGs.kCommandTag_GetPropertyResponse)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning,
                    string.Format("Error: expected kCommandTag_GetPropertyResponse (0x{0:x}), received 0x{1:x}",
                        (byte) CmdTAGs.kCommandTag_GetPropertyResponse, packet.commandPacket.commandTag));
                ISPCommands.Logger.Error("DUT{0} - Error: expected kCommandTag_GetPropertyResponse (0x{1:x}), received 0x{2:x}",
                    Packetizer.DutId, (byte) CmdTAGs.kCommandTag_GetPropertyResponse, packet.commandPacket.commandTag);
                m_responseValues.Add(0x2710);
                return false;
            }

            // The status is appended before it is checked, so a failed query leaves the one-entry
            // list [status].
            m_responseValues.Add(packet.status);
            if (packet.status != (uint) GenericStatus.kStatus_Success)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error,
                    string.Format("Error: Execution failed with code {0}", packet.status));
                ISPCommands.Logger.Error("DUT{0} - Error: Execution failed with code {1}", Packetizer.DutId, packet.status);
                return false;
            }

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info,
                string.Format("Successful response to command '{0} 0x{1:x2}'", GetName(), (byte) m_property));

            // A reply with flags equal to 1 is rejected after its status was recorded, so the list
            // again holds only the status.
            if (packet.commandPacket.flags == 1)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning,
                    string.Format("Error - No properties have a data phase '{0:x}'", packet.commandPacket.flags));
                ISPCommands.Logger.Error("DUT{0} - Error - No properties have a data phase '{1:x}'", Packetizer.DutId,
                    packet.commandPacket.flags);
                return false;
            }

            // Appends the same parameterCount - 1 words SendTo parsed, giving [status, word1, ...,
            // wordN].
            for (int ii = 0; ii < packet.commandPacket.parameterCount - 1; ii++)
            {
                m_responseValues.Add(packet.propertyValue[ii]);
            }

            switch (m_property)
            {
                case PropertyTag.kPropertyTag_BootloaderVersion:
                    // Two entries mean status plus one version word; the top byte is printed as a
                    // character and the other three as numbers, e.g. 0x4B030000 gives "Current
                    // Version = K3.0.0".
                    if (m_responseValues.Count == 2)
                    {
                        m_responseDetails =
                            string.Format("Current Version = {0}{1}.{2}.{3}", (char) ((m_responseValues[1] & 0xFF000000)
                                >> 24), (m_responseValues[1] & 0x00FF0000) >> 16, (m_responseValues[1] & 0x0000FF00) >> 8,
                                (m_responseValues[1] & 0x000000FF));
                    }
                    else
                    {
                        m_responseDetails =
                            string.Format("Error: Current Version. Parameters expected 2, parameters received {0}",
                                m_responseValues.Count);
                    }
                    break;

                case PropertyTag.kPropertyTag_TargetVersion:
                    if (m_responseValues.Count == 2)
                    {
                        // Same byte split as the bootloader version, but the top byte is printed
                        // as a number instead of a character.
                        m_responseDetails =
                            string.Format("Target Version = {0}{1}.{2}.{3}", (m_responseValues[1] & 0xFF000000) >> 24,
                                (m_responseValues[1] & 0x00FF0000) >> 16, (m_responseValues[1] & 0x0000FF00) >> 8,
                                (m_responseValues[1] & 0x000000FF));
                    }
                    else
                    {
                        m_responseDetails =
                            string.Format("Error: Target Version. Parameters expected 2, parameters received {0}",
                                m_responseValues.Count);
                    }
                    break;

                case PropertyTag.kPropertyTag_FlashStartAddress:
                    if (m_responseValues.Count == 2)
                    {
                        m_responseDetails = string.Format("Flash Start Address = 0x{0:X8}", m_responseValues[1]);
                    }
                    else
                    {
                        m_responseDetails =
                            string.Format("Error: Flash Start Address. Parameters expected 2, parameters received {0}",
                                m_responseValues.Count);
                    }
                    break;

                case PropertyTag.kPropertyTag_FlashSizeInBytes:
                    if (m_responseValues.Count == 2)
                    {
                        // The byte count is formatted through NxpLPC55S69Helper.ScaleBytes rather
                        // than printed raw.
                        m_responseDetails = string.Format("Flash Size = {0}",
                            NxpLPC55S69Helper.ScaleBytes(m_responseValues[1]));
                    }
                    else
                    {
                        m_responseDetails =
                            string.Format("Error: Flash Size. Parameters expected 2, parameters received {0}",
                                m_responseValues.Count);
                    }
                    break;
                case PropertyTag.kPropertyTag_FlashSectorSize:
                    if (m_responseValues.Count == 2)
                    {
                        m_responseDetails = string.Format("Flash Sector Size = {0}",
                            NxpLPC55S69Helper.ScaleBytes(m_responseValues[1]));
                    }
                    else
                    {
                        m_responseDetails =
                            string.Format("Error: Flash Sector Size. Parameters expected 2, parameters received {0}",
                                m_responseValues.Count);
                    }
                    break;

                case PropertyTag.kPropertyTag_AvailableCommands:
                    if (m_responseValues.Count == 2)
                    {
                        m_responseDetails = "Available Commands = ";
                        // Walks the mask from bit 0 upward, naming bit n through
                        // BlSupportedCommands.BlCommand[n], e.g. mask 0x5 names entries 0 and 2,
                        // and a bit with no table entry is skipped.
                        uint mask = m_responseValues[1];
                        uint commandCnt = 0;
                        while (mask != 0)
                        {
                            if ((mask & 1) == 1)
                            {
                                if (BlSupportedCommands.BlCommand.ContainsKey(commandCnt))
                                {
                                    m_responseDetails += BlSupportedCommands.BlCommand[commandCnt];

                                    // A separator is added only while higher bits remain set, so
                                    // the last name has no trailing comma.
                                    if ((mask >> 1) != 0)
                                        m_responseDetails += ", ";
                                }
                            }
                            mask = mask >> 1;
                            commandCnt++;
                        }
                    }
                    else
                    {
                        m_responseDetails =
                            string.Format("Error: Available Commands. Parameters expected 2, parameters received {0}",
                                m_responseValues.Count);
                    }

                    break;
                case PropertyTag.kPropertyTag_ReservedRegions:
                    // Each region needs a start and end word, so the words after the status must
                    // come in whole pairs.
                    if ((m_responseValues.Count - 1) == (packet.commandPacket.parameterCount/2*2))
                    {
                        // An odd parameterCount passes the check above, e.g. 5 means status plus
                        // four words, giving 5 / 2 = 2 regions read from entries 1–2 and 3–4.
                        uint reservedRegionCount = (uint) (packet.commandPacket.parameterCount/2);
                        uint regionNum = 0;
                        uint size;

                        m_responseDetails = "Reserved Regions = " + Environment.NewLine;
                        for (int ii = 0; ii < reservedRegionCount; ii++)
                        {
                            uint regionStart = m_responseValues[1 + (ii*2)];
                            uint regionEnd = m_responseValues[2 + (ii*2)];

                            // Both ends are inclusive, e.g. 0x20000000–0x20007FFF gives 0x8000
                            // bytes.
                            size = ((regionEnd - regionStart) + 1);
                            // Regions of size 1 or less, such as a pair of equal addresses, are
                            // skipped, and regionNum counts only the printed ones.
                            if (size > 1)
                            {
                                m_responseDetails += string.Format("        Region{0}: 0x{1:x}-0x{2:x} ({3}) ",
                                    regionNum, regionStart, regionEnd, NxpLPC55S69Helper.ScaleBytes(size));
                                m_responseDetails += Environment.NewLine;
                                regionNum++;
                            }
                        }

                        NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, m_responseDetails);
                    }
                    else
                    {
                        // The expected count is the status plus the even-rounded word count, e.g.
                        // 1 + 4 = 5 for a parameterCount of 5.
                        m_responseDetails =
                            string.Format("Error: Reserved Regions. Parameters expected {0}, parameters received {1}",
                                1 + (packet.commandPacket.parameterCount/2*2), m_responseValues.Count);
                    }
                    break;

                default:
                    // Other properties keep only their raw words in m_responseValues and clear any
                    // earlier summary.
                    m_responseDetails = "";
                    break;
            }

            // Returns true even when m_responseDetails holds a parameter-count error, since the
            // status was already reported as success.
            return true;
        }

        /// <summary>
        /// Same Init, SendTo, finalize chain as Reset; an unsupported tag fails in Init and nothing
        /// is sent.
        /// </summary>
        public bool Execute(PropertyTag tag)
        {
            bool returnStatus = false;

            if (Packetizer == null)
            {
            }
            else
            {
                if (Init(tag))
                {
                    if (SendTo())
                    {
                        Packetizer.finalize();
                        returnStatus = true;
                    }
                }
            }

            return returnStatus;
        }
    }

    /// <summary>
    /// Erases a flash range of m_byteCount bytes from m_startAddress in memory m_memoryIdorIndex
    /// and expects a generic response echoing the erase tag.
    /// </summary>
    public class ISPFlashEraseRegion : ISPCommands
    {
        protected uint m_startAddress;
        protected uint m_byteCount;
        protected uint m_memoryIdorIndex;

        public ISPFlashEraseRegion(ISPPacketizer packetizer)
            : base("FlashEraseRegion")
        {
            CmdPacket = null;
            Packetizer = packetizer;
            m_responseValues = null;
            m_responseDetails = "";

            m_startAddress = 0;
            m_byteCount = 0;
            m_memoryIdorIndex = 0; // Use default, internal flash
        }

        //!@brief Build FlashEraseRegion command Packet
        public bool Init(uint startAddress, uint byteCount)
        {
            bool status = false;

            // Both values must have their low two bits clear, i.e. be multiples of 4: 0x1000
            // passes, 0x1002 is refused and no packet is built.
            if (((startAddress & 0x03) == 0x00) && ((byteCount & 0x03) == 0x00))
            {
                // Three arguments, start, byte count and memory ID, make a 16-byte packet.
                CmdPacket = new ISPCmdPacket((byte) CmdTAGs.kCommandTag_FlashEraseRegion, 0, startAddress, byteCount,
                    m_memoryIdorIndex);
                CmdPacket.Packetizer = Packetizer;
                m_responseValues = new List<uint>();
                m_startAddress = startAddress;
                m_byteCount = byteCount;
                status = true;
            }
            else
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning,
                    "Start Address and Byte Count must be 4-bit aligned");
                status = false;
            }

            return status;
        }

        //!@brief Send a command to a target uProcessor
        public override bool SendTo()
        {
            bool status = false;

            //Create local buffer
            byte[] responseBuffer = new byte[12]; // 4 + 4 + 4 bytes

            //Send command packet and get back response. Command packet is sent and response read back.
            if (CmdPacket.sendCommandGetResponse(ref responseBuffer) ==
                (int) GenericStatus.kStatus_Success)
            {
                GenericResponsePacket genRespPacket = new GenericResponsePacket();
                if (GenerateGenRespPacket(ref genRespPacket, responseBuffer))
                {
                    // Validate the response sent by the target
                    ProcessResponse(genRespPacket);
                    //Operation is complete
                    status = true;
                }
            }

            // True once a generic response was read and parsed; the device status is entry 0 of
            // the response values.
            return status;
        }

        //!@brief Validate if the response generated by the target is the same as expected for a secuential operation
        public bool ProcessResponse(GenericResponsePacket packet)
        {
            return ProcessResponse(packet, CmdTAGs.kCommandTag_FlashEraseRegion);
        }

        /// <summary>
        /// A misaligned range makes Init fail, so false is returned without anything being sent.
        /// </summary>
        public bool Execute(uint startAddress, uint byteCount)
        {
            bool returnStatus = false;

            if (Packetizer == null)
            {
            }
            else
            {
                if (Init(startAddress, byteCount))
                {
                    if (SendTo())
                    {
                        Packetizer.finalize();
                        returnStatus = true;
                    }
                }
            }

            return returnStatus;
        }
    }

    /// <summary>
    /// Erases all of one memory, chosen by ID, and expects a generic response echoing the erase-all
    /// tag.
    /// </summary>
    public class ISPFlashEraseAll : ISPCommands
    {
        protected uint m_memoryIdorIndex;

        public ISPFlashEraseAll(ISPPacketizer packetizer)
            : base("FlashEraseAll")
        {
            CmdPacket = null;
            Packetizer = packetizer;
            m_responseValues = null;
            m_responseDetails = "";

            m_memoryIdorIndex = 0;
        }

        //!@brief Build FlashEraseAll command Packet
        public bool Init(uint memoryId = 0)
        {
            bool status = false;
            // IDs rejected by ValidateMemoryId build no packet, so Execute returns false without
            // sending.
            if (ValidateMemoryId(memoryId))
            {
                // A single argument, the memory ID, makes an 8-byte packet.
                CmdPacket = new ISPCmdPacket((byte) CmdTAGs.kCommandTag_FlashEraseAll, 0, memoryId);
                CmdPacket.Packetizer = Packetizer;
                m_responseValues = new List<uint>();
                m_memoryIdorIndex = memoryId;
                status = true;
            }

            return status;
        }

        //!@brief Send a command to a target uProcessor
        public override bool SendTo()
        {
            bool status = false;
            //Create local buffer
            byte[] responseBuffer = new byte[12]; // 4 + 4 + 4 bytes

            //Send command packet and get back response. Command packet is sent and response read back.
            if (CmdPacket.sendCommandGetResponse(ref responseBuffer) ==
                (int) GenericStatus.kStatus_Success)
            {
                GenericResponsePacket genRespPacket = new GenericResponsePacket();
                if (GenerateGenRespPacket(ref genRespPacket, responseBuffer))
                {
                    // Validate the response sent by the target
                    ProcessResponse(genRespPacket);
                    //Operation is complete
                    status = true;
                }
            }

            // Same meaning as the other commands: a parsed reply returns true, whatever status the
            // device sent.
            return status;
        }

        public bool ProcessResponse(GenericResponsePacket packet)
        {
            return ProcessResponse(packet, CmdTAGs.kCommandTag_FlashEraseAll);
        }

        /// <summary>
        /// Defaults to memory 0 and runs Init, SendTo and finalize in that order, skipping finalize
        /// if SendTo fails.
        /// </summary>
        public bool Execute(uint memoryId = 0)
        {
            bool returnStatus = false;

            if (Packetizer == null)
            {
            }
            else
            {
                if (Init(memoryId))
                {
                    if (SendTo())
                    {
                        Packetizer.finalize();
                        returnStatus = true;
                    }
                }
            }

            return returnStatus;
        }
    }
}

/*
 * Builds and runs the key-provisioning ISP command on a target through a packetizer. Each Execute
 * overload accepts only certain operations and passes them to the matching Init. Init stores the
 * parameters and builds a command packet, with the data-phase flag only when a key is sent. SendTo
 * then sends the packet and handles what that operation returns: a key data phase going out for
 * SetUserKey and WriteKeyStore, or a data phase coming in for ReadKeyStore. It checks the final
 * generic response, and Execute finalizes the packetizer only on success. The file also holds
 * lookup tables of status-code texts and bootloader command names.
 */
using System.Collections.Generic;
using System;


using System.Linq;

namespace AlgoNxpLPC55S69.ISPProtocol
{
    /// <summary>
    /// Keeps one operation's parameters between Init and SendTo. The inherited Data and ByteCount
    /// hold the key bytes to send, and InData and InByteCount hold what ReadKeyStore receives.
    /// </summary>
    public class ISPKeyProvision : IspOutDataPhaseCommands
    {
        /// <summary>
        /// Sent as the packet parameter for WriteNonVolatile and ReadNonVolatile. Only the
        /// byte-array Init sets it, to its key type, so it is otherwise 0 from the constructor or
        /// left over from an earlier byte-array Init on the same object.
        /// </summary>
        protected uint MemoryIdOrIndex;
        protected CmdKeyProvOps KeyOperation;
        protected uint KeyType;
        protected uint KeySize;
        /// <summary>
        /// Filled by ReceiveDataPackets during ReadKeyStore. It is sized from the byte count in the
        /// device's first response.
        /// </summary>
        protected byte[] InData;
        protected uint InByteCount;

        public uint GetKeyType()
        {
            return KeyType;
        }
        public uint GetKeySize()
        {
            return KeySize;
        }
        public uint GetMemoryId()
        {
            return MemoryIdOrIndex;
        }
        public CmdKeyProvOps GetKeyOperation()
        {
            return KeyOperation;
        }
        /// <summary>
        /// Returns the copy of the key bytes made by the byte-array Init, which is null before that
        /// Init has run.
        /// </summary>
        public byte[] GetData()
        {
            return Data;
        }
        public int GetDataSize()
        {
            return (int)ByteCount;
        }
        /// <summary>
        /// Stays null until a ReadKeyStore SendTo has read the device's first response.
        /// </summary>
        public byte[] GetInData()
        {
            return InData;
        }
        public int GetInDataSize()
        {
            return (int)InByteCount;
        }
        /// <summary>
        /// Starts with no command packet, so an Init overload must run before SendTo. The
        /// packetizer given here is the one Execute checks for null and the one linked to every
        /// command packet.
        /// </summary>
        public ISPKeyProvision(ISPPacketizer packetizer, AlgoUartDesignNxpLpc55S69.AlgoUartDesignNxpLpc55S69 MBUartDesign = null, bool Dma = false)
            : base(MBUartDesign, Dma)
        {
            m_name = "KeyProvision";
            CmdPacket = null;
            this.Packetizer = packetizer;
            this.MemoryIdOrIndex = 0;
            this.KeyOperation = CmdKeyProvOps.kKeyProvisioning_Operation_Enroll;
            this.KeyType = 0;
            this.KeySize = 0;
            this.Data = null;
            this.ByteCount = 0;
            this.InData = null;
            this.InByteCount = 0;
        }

        /// <summary>
        /// Enroll, WriteNonVolatile and ReadNonVolatile pass whatever key type is given, while
        /// SetIntrinsicKey needs a key type from 1 to 12 (UDS). Any other operation leaves the state
        /// untouched and returns false.
        /// </summary>
        public bool Init(CmdKeyProvOps keyOperation = CmdKeyProvOps.kKeyProvisioning_Operation_Enroll, uint keyType = 1u, uint keySize = 16u)
        {
            bool retval = false;

            if ((keyOperation == CmdKeyProvOps.kKeyProvisioning_Operation_Enroll ||
                keyOperation == CmdKeyProvOps.kKeyProvisioning_Operation_WriteNonVolatile ||
                keyOperation == CmdKeyProvOps.kKeyProvisioning_Operation_ReadNonVolatile) ||
                (keyOperation == CmdKeyProvOps.kKeyProvisioning_Operation_SetIntrinsicKey &&
                keyType > 0u &&
                keyType <= 12u))
            {
                KeyOperation = keyOperation;
                KeyType = keyType;
                // keySize is stored for all four accepted operations, but only SetIntrinsicKey
                // puts it into the packet.
                KeySize = keySize;

                // Create response values
                m_responseValues = new List<uint>();
                retval = true;

                // Create command packet based on command type
                switch (KeyOperation)
                {
                    case CmdKeyProvOps.kKeyProvisioning_Operation_Enroll:
                        // Enroll sends only the operation code as its parameter.
                        CmdPacket = new ISPCmdPacket((byte)CmdTAGs.kCommandTag_KeyProvisioning,
                            (byte)CmdPacketFlags.kCommandFlag_None, (UInt32)KeyOperation);
                        CmdPacket.Packetizer = Packetizer;
                        break;

                    case CmdKeyProvOps.kKeyProvisioning_Operation_SetIntrinsicKey:
                        // Sends the operation, key type and key size. For example, key type 1 and
                        // size 16 give the parameters (operation, 1, 16).
                        CmdPacket = new ISPCmdPacket((byte)CmdTAGs.kCommandTag_KeyProvisioning,
                            (byte)CmdPacketFlags.kCommandFlag_None, (UInt32)KeyOperation, KeyType, KeySize);
                        CmdPacket.Packetizer = Packetizer;
                        break;

                    case CmdKeyProvOps.kKeyProvisioning_Operation_WriteNonVolatile:
                    case CmdKeyProvOps.kKeyProvisioning_Operation_ReadNonVolatile:
                        // The index sent here is never set by this overload. It is 0 unless an
                        // earlier byte-array Init on this object left a key type in it.
                        CmdPacket = new ISPCmdPacket((byte)CmdTAGs.kCommandTag_KeyProvisioning,
                            (byte)CmdPacketFlags.kCommandFlag_None, (UInt32)KeyOperation, MemoryIdOrIndex);
                        CmdPacket.Packetizer = Packetizer;
                        break;

                    default:
                        CmdPacket = null;
                        retval = false;
                        break;
                }
            }

            return retval;
        }

        /// <summary>
        /// Accepts SetUserKey with key type 1 to 11, where 12 is rejected unlike in
        /// SetIntrinsicKey, or WriteKeyStore with any key type. Any other case leaves the state
        /// untouched and returns false.
        /// </summary>
        public bool Init(CmdKeyProvOps keyOperation, uint keyType, byte[] data)
        {

			bool retval = false;

			if (((keyOperation == CmdKeyProvOps.kKeyProvisioning_Operation_SetUserKey) &&
				(keyType > 0u) &&
				(keyType < 12u)) ||
				(keyOperation == CmdKeyProvOps.kKeyProvisioning_Operation_WriteKeyStore))
			{
				KeyOperation = keyOperation;
				KeyType = keyType;
                // The key type doubles as the memory index. It stays set for any later
                // WriteNonVolatile or ReadNonVolatile on the same object.
                MemoryIdOrIndex = keyType;

                // Create response values
                m_responseValues = new List<uint>();

                // data must not be null, since its Length is read here. An empty array gives a
                // byte count of 0.
                ByteCount = (uint)data.Length;
                Data = new byte[ByteCount];
                // Copies the key, so changes the caller makes to its array afterwards do not
                // change what gets sent.
                System.Buffer.BlockCopy(data, 0, Data, 0, (int)ByteCount);

                // Flags a data phase and sends the operation, key type and byte count. For
                // example, a 32-byte key of type 2 gives (operation, 2, 32), and the device must
                // confirm the same count before any bytes go out.
                CmdPacket = new ISPCmdPacket((byte)CmdTAGs.kCommandTag_KeyProvisioning, (byte)CmdPacketFlags.kCommandFlag_HasDataPhase,
					(UInt32)KeyOperation, KeyType, ByteCount);
                CmdPacket.Packetizer = Packetizer;

				retval = true;
			}

			return retval;
		}

        /// <summary>
        /// Accepts only ReadKeyStore. The packet carries only the operation, and KeyType, KeySize
        /// and MemoryIdOrIndex keep their earlier values.
        /// </summary>
        public bool Init(CmdKeyProvOps keyOperation)
        {
            bool retval = false;

            if (keyOperation == CmdKeyProvOps.kKeyProvisioning_Operation_ReadKeyStore)
            {
                KeyOperation = keyOperation;

                // Create response values
                m_responseValues = new List<uint>();

                CmdPacket = new ISPCmdPacket((byte)CmdTAGs.kCommandTag_KeyProvisioning, (byte)CmdPacketFlags.kCommandFlag_None,
                    (UInt32)KeyOperation);
                CmdPacket.Packetizer = Packetizer;

                retval = true;
            }

            return retval;
        }

        /// <summary>
        /// Returns true only if the command, any data phase and the final generic response all
        /// went through; the device's status is left in the response values for the caller. A
        /// nonzero transport status skips every later step.
        /// </summary>
        public override bool SendTo()
        {
            bool retval = false;

            // Send command packet and read back response packet
            byte[] p = new byte[12];
            // Fills the 12-byte response buffer with padding before the command goes out.
            NxpLPC55S69Helper.Initialize(p, (byte)CmdReadWrite.kPayloadBytePadding);
            // The first response lands in p. A nonzero return here is a transport failure, and it
            // skips every later step.
            UInt32 status = (UInt32)CmdPacket.sendCommandGetResponse(ref p);

            KeyProvisioningResponsePacket keyResponse = new KeyProvisioningResponsePacket();
            if (status == 0)
            {
                switch (KeyOperation)
                {
                    // For these four operations the first response is also the final one. Its
                    // status word at offset 4 decides whether the generic response check below
                    // runs, and p still holds those bytes for that check.
                    case CmdKeyProvOps.kKeyProvisioning_Operation_Enroll:
                    case CmdKeyProvOps.kKeyProvisioning_Operation_SetIntrinsicKey:
                    case CmdKeyProvOps.kKeyProvisioning_Operation_WriteNonVolatile:
                    case CmdKeyProvOps.kKeyProvisioning_Operation_ReadNonVolatile:
                        status = BitConverter.ToUInt32(p, 4);
                        break;

                    case CmdKeyProvOps.kKeyProvisioning_Operation_SetUserKey:
                    case CmdKeyProvOps.kKeyProvisioning_Operation_WriteKeyStore:
                        // Unpacks the 12-byte key response: tag, flags, reserved byte and
                        // parameter count in bytes 0 to 3, status at offset 4, and the byte count
                        // the device expects at offset 8.
                        keyResponse.commandPacket.commandTag = p[0];
						keyResponse.commandPacket.flags = p[1];
						keyResponse.commandPacket.reserved = p[2];
						keyResponse.commandPacket.parameterCount = p[3];
						keyResponse.status = BitConverter.ToUInt32(p, 4);
						keyResponse.keyByteCount = BitConverter.ToUInt32(p, 8);

                        // A generic response in place of the key response means the device refused
                        // the data phase. status is set nonzero first and stays so in that case, so
                        // no data is sent and SendTo returns false.
                        status = 1;
                        if (ProcessKeyResponse(keyResponse))
                        {
                            // Clears p so that only the reply that follows is left in it for the
                            // generic response check.
                            NxpLPC55S69Helper.Initialize(p, (byte)CmdReadWrite.kPayloadBytePadding);

                            status = 1;
                            // The device must ask for exactly as many bytes as the key holds. For
                            // example, if a 32-byte key is answered with a count of 16, no key
                            // bytes are sent.
                            if (ByteCount != keyResponse.keyByteCount)
                            {
                                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error, string.Format("Error: Incorrect key length {0} which should be {1}. Abort data phase.", keyResponse.keyByteCount, ByteCount), new object[0]);
                                ISPCommands.Logger.Error("DUT{0} - Error: Incorrect key length {1} which should be {2}. Abort data phase.", Packetizer.DutId, keyResponse.keyByteCount, ByteCount);
                                
                                // A zero-length data packet goes out instead of the key.
                                // ReceiveDataPackets treats this same form as an abort by the
                                // sender.
                                byte[] data = new byte[0];
                                int rc = Packetizer.writePacket(data, 0, PacketType.kPacketType_Data);
                                if (rc != 0)
                                {
                                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error, string.Format("Error during writing Packet: {0}.", rc), new object[0]);
                                    ISPCommands.Logger.Error("DUT{0} - Error during writing Packet: {1}.", Packetizer.DutId, rc);
                                    return false;
                                }

   								uint count = 12;
								// Reads the device's reply to the abort, up to 12 bytes, into p.
								rc = Packetizer.readPacket(out p, ref count, PacketType.kPacketType_Command);
                                if (rc != 0)
                                {
                                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error, string.Format("Error during read Packet: {0}.", rc), new object[0]);
                                    ISPCommands.Logger.Error("DUT{0} - Error during read Packet: {1}.", Packetizer.DutId, rc);
                                    return false;
                                }
                                
								status = (uint)rc;
							}
							else
							{
                                int maxSerialPacketSize = this.Packetizer.MaxSerialPacketSize;
                                // Sends the key bytes with the packetizer's maximum serial packet
                                // size as the limit. A nonzero result leaves SendTo returning
                                // false.
                                status = (uint)SendDataPackets(ref p, Data, (int)ByteCount, maxSerialPacketSize, true);
                            }

                        }
                        break;

                    case CmdKeyProvOps.kKeyProvisioning_Operation_ReadKeyStore:
                        // The byte count at offset 8 of the first response sizes InData. A count
                        // of 0 gives an empty array, and ReceiveDataPackets then goes straight to
                        // the generic response.
                        InByteCount = BitConverter.ToUInt32(p, 8);
                        InData = new byte[InByteCount];

                        NxpLPC55S69Helper.Initialize(p, (byte)CmdReadWrite.kPayloadBytePadding);

                        // Passes a copy because ReceiveDataPackets overwrites its byteCount with
                        // the bytes still outstanding.
                        uint inCount = InByteCount;
                        status = (uint)ReceiveDataPackets(ref p, ref inCount);
                        break;
                }

                // Only a clean transfer reaches the generic response check, which records the
                // device's status in the response values that the callers check.
                if (status == 0)
                {
                    GenericResponsePacket packet = new GenericResponsePacket();
                    // Parses the bytes left in p. ProcessResponse runs only if they form a generic
                    // response packet.
                    if (GenerateGenRespPacket(ref packet, p))
                    {
                        ProcessResponse(packet);
                        retval = true;
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Accepts only a key-provisioning response with success status. A generic-response tag
        /// returns false without logging, and any other tag is logged as an error. On a failed
        /// status, the last entry of the response values is removed if there is one.
        /// </summary>
        protected bool ProcessKeyResponse(KeyProvisioningResponsePacket packet)
        {
			if (packet.commandPacket.commandTag == (byte)CmdTAGs.kCommandTag_GenericResponse)
			{
				return false;
			}
			else if (packet.commandPacket.commandTag != (byte)CmdTAGs.kCommandTag_KeyProvisioningResponse)
			{
				NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error, string.Format("Error: expected kCommandTag_KeyProvisioningResponse (0x{0:x}), received 0x{1:x}",
					CmdTAGs.kCommandTag_KeyProvisioningResponse, packet.commandPacket.commandTag), new object[0]);
				ISPCommands.Logger.Error("DUT{0} - Error: expected kCommandTag_KeyProvisioningResponse(0x{ 1:x}), received 0x{ 2:x}", Packetizer.DutId, CmdTAGs.kCommandTag_KeyProvisioningResponse, packet.commandPacket.commandTag);
				return false;
			}

			// Process error
			if (packet.status != (uint)CMD_STATUS.kStatus_Success)
			{
				if (m_responseValues.Any<uint>())
				{
					m_responseValues.RemoveAt(m_responseValues.Count - 1);
				}
				return false;
			}

			NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, string.Format("Successful response to command '{0}'", GetName()), new object[0]);
			return true;
		}

		/// <summary>
		/// Checks the generic response against the key-provisioning command tag.
		/// </summary>
		protected override bool ProcessResponse(GenericResponsePacket packet)
		{
			return ProcessResponse(packet, CmdTAGs.kCommandTag_KeyProvisioning);
		}

        /// <summary>
        /// Reads byteCount bytes from data packets into InData, which must already hold at least
        /// that many bytes, and then reads the closing command packet into resp. It returns 0 on
        /// success, AbortDataPhase when a zero-length packet arrives, and InvalidArgument on a data
        /// read error. On an abort the closing packet is still read, and a failure reading it also
        /// gives InvalidArgument.
        /// </summary>
        public int ReceiveDataPackets(ref byte[] resp, ref uint byteCount)
        {
            int status = 0;
            UInt32 dataLeft = byteCount;

            byte[] packetBuffer = new byte[CmdPacket.Packetizer.MaxSerialPacketSize];
            UInt32 readCnt;
            UInt32 index = 0;
            if (byteCount != 0)
            {
                NxpLPC55S69Helper.Initialize(packetBuffer, 0);

                while (dataLeft != 0)
                {
                    // Each request is the smaller of the packet size limit and the bytes left. For
                    // example, with a limit of 32 and 100 bytes to read, the requests are 32, 32,
                    // 32 and 4.
                    readCnt = (UInt32)NxpLPC55S69Helper.GetMin(CmdPacket.Packetizer.MaxSerialPacketSize, (int)dataLeft);
                    // readCnt comes back as the number of bytes actually received in this packet.
                    status = CmdPacket.Packetizer.readPacket(out packetBuffer, ref readCnt, PacketType.kPacketType_Data);
                    if (status != 0)
                    {
                        NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error, "Read data packet error. Sending ACK.", new object[0]);
                        ISPCommands.Logger.Error("DUT{0} - Read data packet error.Sending ACK.", Packetizer.DutId);
                        // Finalizes and resyncs the packetizer before giving up, so no closing
                        // packet is read on this path.
                        CmdPacket.Packetizer.finalize();
                        CmdPacket.Packetizer.sync();
                        return (int)GenericStatus.kStatus_InvalidArgument;
                    }

                    // A zero-length packet ends the loop early. The closing command packet is
                    // still read below.
                    if (readCnt == 0)
                    {
                        NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Error, "Data phase aborted by sender.", new object[0]);
                        ISPCommands.Logger.Error("DUT{0} - Data phase aborted by sender", Packetizer.DutId);
                        status = (int)CMD_STATUS.kStatus_AbortDataPhase;
                        break;
                    }

                    // Bytes go into InData at the running index, so the chunks end up in order.
                    System.Buffer.BlockCopy(packetBuffer, 0, InData, (int)index, (int)readCnt);
                    dataLeft -= readCnt;
                    index += readCnt;

                    if (dataLeft == 0)
                    {
                        // Finalizes after the last chunk and before the closing command packet is
                        // read.
                        Packetizer.finalize();
                    }
                }

                // Ends at 0 after a full read, or at the bytes still missing after an abort.
                byteCount = dataLeft;
            }
			
			//Receive Generic response packet
			NxpLPC55S69Helper.Initialize(packetBuffer, (byte)CmdReadWrite.kPayloadBytePadding);
			// Allows up to 1024 bytes for the closing packet. The bytes actually read are copied
			// to the front of resp, which SendTo then parses.
			readCnt = 1024;
            int readStatus = CmdPacket.Packetizer.readPacket(out packetBuffer, ref readCnt, PacketType.kPacketType_Command);
            if (readStatus != 0)
            {
                status = (int)GenericStatus.kStatus_InvalidArgument;
            }
			System.Buffer.BlockCopy(packetBuffer, 0, resp, 0, (int)readCnt);

            return status;
        }

        /// <summary>
        /// Runs Enroll, SetIntrinsicKey, WriteNonVolatile or ReadNonVolatile from start to finish.
        /// Any other operation, a missing packetizer or a failed Init returns false without sending
        /// anything.
        /// </summary>
        public bool Execute(CmdKeyProvOps keyOperation, uint keyType = 1u
            , uint keySize = 16u)
        {
            bool retval = false;

            if (Packetizer == null)
            {
                return retval; // We need packetizer link to process the command
            }

            bool isInit = false;
            switch (keyOperation)
            {
                case CmdKeyProvOps.kKeyProvisioning_Operation_Enroll:
                case CmdKeyProvOps.kKeyProvisioning_Operation_SetIntrinsicKey:
                case CmdKeyProvOps.kKeyProvisioning_Operation_WriteNonVolatile:
                case CmdKeyProvOps.kKeyProvisioning_Operation_ReadNonVolatile:
                    isInit = Init(keyOperation, keyType, keySize);
                    break;
            }

            if (!isInit)
            {
                return retval;
            }

            // Create command package based on ISPCmdPacket parameters and then send it
            if (SendTo())
            {
                // Finalizes the packetizer only after a successful SendTo. On failure it is left
                // as SendTo left it.
                Packetizer.finalize();
                retval = true;
            }

            return retval;
        }

        /// <summary>
        /// Runs SetUserKey or WriteKeyStore with the given key bytes. Init copies those bytes, and
        /// any other operation returns false without sending.
        /// </summary>
        public bool Execute(CmdKeyProvOps keyOperation, uint keyType, byte[] data)
        {
            bool retval = false;

            if (Packetizer == null)
            {
                return retval; // We need packetizer link to process the command
            }

			bool isInit = false;
			switch (keyOperation)
			{
				case CmdKeyProvOps.kKeyProvisioning_Operation_SetUserKey:
				case CmdKeyProvOps.kKeyProvisioning_Operation_WriteKeyStore:
					isInit = Init(keyOperation, keyType, data);
					break;
			}

			if (!isInit)
			{
				return retval;
			}

			// Create command package based on ISPCmdPacket parameters and then send it
			if (SendTo())
			{
				Packetizer.finalize();
				retval = true;
			}
			
            return retval;
        }

        /// <summary>
        /// Runs ReadKeyStore. After a true result, GetInData holds the bytes read from the device.
        /// </summary>
        public bool Execute(CmdKeyProvOps keyOperation)
        {
            bool retval = false;

            if (Packetizer == null)
            {
                return retval; // We need packetizer link to process the command
            }

            bool isInit = false;
            if (CmdKeyProvOps.kKeyProvisioning_Operation_ReadKeyStore == keyOperation)
            {
                isInit = Init(keyOperation);
            }

            if (!isInit)
            {
                return retval;
            }

            // Create command package based on ISPCmdPacket parameters and then send it
            if (SendTo())
            {
                Packetizer.finalize();
                retval = true;
            }

            return retval;
        }
    }

    /// <summary>
    /// Maps device status codes to text for messages. Every key must be distinct: a repeated
    /// CMD_STATUS value, or one equal to the terminator, makes the initializer's Add throw when the
    /// type is first used.
    /// </summary>
    public static class StatusMessage
    {
        /// <summary>
        /// Marks the end of the table. It is also stored as a key with an empty message.
        /// </summary>
        public static readonly UInt16 kStatusMessageTableTerminatorValue = 0xffff;
        public static Dictionary<uint, string> StatusCodes = new Dictionary<uint, string>()
        {
#region Generic status codes.
			{ (UInt32)CMD_STATUS.kStatus_Success,                        "Success." },
            { (UInt32)CMD_STATUS.kStatus_Fail,                           "Failure." },
            { (UInt32)CMD_STATUS.kStatus_ReadOnly,                       "kStatus_ReadOnly" },
            { (UInt32)CMD_STATUS.kStatus_OutOfRange,                     "kStatus_OutOfRange" },
            { (UInt32)CMD_STATUS.kStatus_InvalidArgument,                "kStatus_InvalidArgument" },
            { (UInt32)CMD_STATUS.kStatus_Timeout,                        "kStatus_Timeout" },
            { (UInt32)CMD_STATUS.kStatus_NoTransferInProgress,           "kStatus_NoTransferInProgress" },
			
			{ (UInt32)CMD_STATUS.kStatus_FlashSizeError,				"kStatus_FlashSizeError" },
            { (UInt32)CMD_STATUS.kStatus_FlashAlignmentError,			"kStatus_FlashAlignmentError" },
            { (UInt32)CMD_STATUS.kStatus_FlashAddressError,				"kStatus_FlashAddressError" },
            { (UInt32)CMD_STATUS.kStatus_FlashAccessError,				"kStatus_FlashAccessError" },
            { (UInt32)CMD_STATUS.kStatus_FlashProtectionViolation,		"kStatus_FlashProtectionViolation" },
            { (UInt32)CMD_STATUS.kStatus_FlashCommandFailure,			"kStatus_FlashCommandFailure" },
            { (UInt32)CMD_STATUS.kStatus_FlashUnknownProperty,			"kStatus_FlashUnknownProperty" },
            { (UInt32)CMD_STATUS.kStatus_FlashRegionExecuteOnly,		"kStatus_FlashRegionExecuteOnly" },
            { (UInt32)CMD_STATUS.kStatus_FlashExecuteInRamFunctionNotReady,	    "kStatus_FlashExecuteInRamFunctionNotReady" },
            { (UInt32)CMD_STATUS.kStatus_FlashCommandNotSupported,              "kStatus_FLASH_CommandNotSupported" },
            { (UInt32)CMD_STATUS.kStatus_FlashOutOfDateCfpaPage,                "kStatus_FLASH_OutOfDateCfpaPage" },
            { (UInt32)CMD_STATUS.kStatus_FlashBlankIfrPageData,                 "kStatus_FLASH_BlankIfrPageData" },
            { (UInt32)CMD_STATUS.kStatus_FlashEncryptedRegionsEraseNotDoneAtOnce,      "kStatus_FLASH_EncryptedRegionsEraseNotDoneAtOnce" },
            { (UInt32)CMD_STATUS.kStatus_FlashProgramVerificationNotAllowed,    "kStatus_FLASH_ProgramVerificationNotAllowed" },
            { (UInt32)CMD_STATUS.kStatus_FlashHashCheckError,          "kStatus_FLASH_HashCheckError" },
            { (UInt32)CMD_STATUS.kStatus_FlashSealedFfrRegion,          "kStatus_FLASH_SealedFfrRegion" },
            { (UInt32)CMD_STATUS.kStatus_FlashFfrRegionWriteBroken,          "kStatus_FLASH_FfrRegionWriteBroken" },
            { (UInt32)CMD_STATUS.kStatus_FlashNmpaUpdateNotAllowed,          "kStatus_FLASH_NmpaUpdateNotAllowed" },
            { (UInt32)CMD_STATUS.kStatus_FlashCmpaCfgDirectEraseNotAllowed,          "kStatus_FLASH_CmpaCfgDirectEraseNotAllowed" },
            { (UInt32)CMD_STATUS.kStatus_FlashBankIsLocked,          "kStatus_FLASH_FfrBankIsLocked" },



            { (UInt32)CMD_STATUS.kStatus_UnknownCommand,                "kStatus_UnknownCommand" },
			{ (UInt32)CMD_STATUS.kStatus_SecurityViolation,             "Command disallowed when security is enabled." },
			{ (UInt32)CMD_STATUS.kStatus_AbortDataPhase,                "kStatus_AbortDataPhase" },
			{ (UInt32)CMD_STATUS.kStatus_Ping,                          "kStatus_Ping" },
			{ (UInt32)CMD_STATUS.kStatus_NoResponse,                    "No response packet from target device." },
			{ (UInt32)CMD_STATUS.kStatus_NoResponseExpected,            "No response packet from target device was expected." },
            { (UInt32)CMD_STATUS.kStatus_CommandNotSupported,           " Command is not supported\n" },

           
#endregion

#region Memory interface status codes.
			{ (UInt32)CMD_STATUS.kStatus_MemoryRangeInvalid,            "kStatusMemoryRangeInvalid" },
			{ (UInt32)CMD_STATUS.kStatus_MemoryReadFailed,              "kStatusMemoryReadFailed" },
			{ (UInt32)CMD_STATUS.kStatus_MemoryWriteFailed,             "kStatusMemoryWriteFailed" },
			{ (UInt32)CMD_STATUS.kStatus_MemoryCumulativeWrite,         "kStatusMemoryCumulativeWrite" },
			{ (UInt32)CMD_STATUS.kStatus_MemoryAppOverlapWithExecuteOnlyRegion, "kStatusMemoryAppOverlapWithExecuteOnlyRegion" },
			{ (UInt32)CMD_STATUS.kStatus_MemoryNotConfigured,           "kStatusMemoryNotConfigured" },
			{ (UInt32)CMD_STATUS.kStatus_MemoryAlignmentError,          "kStatusMemoryAlignmentError" },
			{ (UInt32)CMD_STATUS.kStatus_MemoryVerifyFailed,            "kStatusMemoryVerifyFailed" },
			{ (UInt32)CMD_STATUS.kStatus_MemoryWriteProtected,          "kStatusMemoryWriteProtected" },
			{ (UInt32)CMD_STATUS.kStatus_MemoryAddressError,	        "kStatusMemoryAddressError" },
            { (UInt32)CMD_STATUS.kStatus_MemoryBlankCheckFailed,        "kStatusMemoryBlankCheckFailed" },
            { (UInt32)CMD_STATUS.kStatus_MemoryBlankPageReadDisallowed, "kStatusMemoryBlankPageReadDisallowed" },
            { (UInt32)CMD_STATUS.kStatus_MemoryProtectedPageReadDisallowed, "kStatusMemoryProtectedPageReadDisallowed" },
            { (UInt32)CMD_STATUS.kStatus_MemoryUnsupportedCommand,      "kStatusMemoryUnsupportedCommand" },

#endregion

#region Property interface status codes.
			{ (UInt32)CMD_STATUS.kStatus_UnknownProperty,               "Unknown property." },
			{ (UInt32)CMD_STATUS.kStatus_ReadOnlyProperty,              "Property is read-only." },
			{ (UInt32)CMD_STATUS.kStatus_InvalidPropertyValue,          "Invalid property value." },
#endregion

#region Application status codes.
			{ (UInt32)CMD_STATUS.kStatus_AppCrcCheckPassed,             "kStatus_AppCrcCheckPassed" },
			{ (UInt32)CMD_STATUS.kStatus_AppCrcCheckFailed,             "kStatus_AppCrcCheckFailed" },
			{ (UInt32)CMD_STATUS.kStatus_AppCrcCheckInactive,           "kStatus_AppCrcCheckInactive" },
			{ (UInt32)CMD_STATUS.kStatus_AppCrcCheckInvalid,            "kStatus_AppCrcCheckInvalid" },
			{ (UInt32)CMD_STATUS.kStatus_AppCrcCheckOutOfRange,         "kStatus_AppCrcCheckOutOfRange" },
#endregion

#region Bootloader status codes.
			{ (UInt32)CMD_STATUS.kStatusRoot_NoResponse,                "No response received for ping command." },
			{ (UInt32)CMD_STATUS.kStatusRoot_InvalidPacketType,         "Invalid packet type." },
			{ (UInt32)CMD_STATUS.kStatusRoot_InvalidCrc,                "Invalid CRC value." },
			{ (UInt32)CMD_STATUS.kStatusRoot_NoResponseExpected,        "No response received for command." },
#endregion

#region Reliable Update state codes
			{ (UInt32)CMD_STATUS.kStatus_ReliableUpdateSuccess,         "kStatus_ReliableUpdateSuccess" },
			{ (UInt32)CMD_STATUS.kStatus_ReliableUpdateFail,			"kStatus_ReliableUpdateFail" },
			{ (UInt32)CMD_STATUS.kStatus_ReliableUpdateInacive,			"kStatus_ReliableUpdateInacive" },
			{ (UInt32)CMD_STATUS.kStatus_ReliableUpdateBackupApplicationInvalid,	"kStatus_ReliableUpdateBackupApplicationInvalid" },
			{ (UInt32)CMD_STATUS.kStatus_ReliableUpdateStillInMainApplication,		"kStatus_ReliableUpdateStillInMainApplication" },
			{ (UInt32)CMD_STATUS.kStatus_ReliableUpdateSwapSystemNotReady,			"kStatus_ReliableUpdateSwapSystemNotReady" },
			{ (UInt32)CMD_STATUS.kStatus_ReliableUpdateBackupBootloaderNotReady,	"kStatus_ReliableUpdateBackupBootloaderNotReady" },
			{ (UInt32)CMD_STATUS.kStatus_ReliableUpdateSwapIndicatorAddressInvalid, "kStatus_ReliableUpdateSwapIndicatorAddressInvalid" },
			{ (UInt32)CMD_STATUS.kStatus_ReliableUpdateSwapSystemNotAvailable,		"kStatus_ReliableUpdateSwapSystemNotAvailable" },
			{ (UInt32)CMD_STATUS.kStatus_ReliableUpdateSwapTest,                    "kStatus_ReliableUpdateSwapTest" },
#endregion
			{ kStatusMessageTableTerminatorValue, "" }
        };
    }

    /// <summary>
    /// Names bootloader commands by number, 0 to 16 and 20. Numbers 17 to 19 have no entry, so the
    /// indexer throws KeyNotFoundException for them while TryGetValue returns false.
    /// </summary>
    public static class BlSupportedCommands
    {
        public static Dictionary<UInt32, string> BlCommand = new Dictionary<UInt32, string>()
        {
            { 0u,                        "flash-erase-all" },
            { 1u,                        "flash-erase-region" },
            { 2u,                        "read-memory" },
            { 3u,                        "write-memory" },
            { 4u,                        "fill-memory" },
            { 5u,                        "flash-security-disable" },
            { 6u,                        "get-property" },
            { 7u,                        "receive-sb-file" },
            { 8u,                        "execute" },
            { 9u,                        "call" },
            { 10u,                       "reset" },
            { 11u,                       "set-property" },
            { 12u,                       "flash-erase-all-unsecure" },
            { 13u,                       "flash-program-once" },
            { 14u,                       "flash-read-once" },
            { 15u,                       "flash-read-resource" },
            { 16u,                       "configure-memory" },
            { 20u,                       "key-provisioning" }
        };
    }
}

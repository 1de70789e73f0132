using System;
using System.Collections.Generic;
using AlgoNxpLPC55S69.ISPProtocol;
using DataIO.Logger;

using AlgoUartDesignNxpLpc55S69;      

namespace AlgoNxpLPC55S69
{
    /// <summary>
    /// Gets or sets the data this instance.
    /// </summary> 
    public class NxpLPC55S69Data: MarshalByRefObject
    {
        /// <summary>
        /// Set by Init; null until then, and Packetizer with it, so every step that uses Packetizer
        /// requires Init to have run first.
        /// </summary>
        public AlgoNxpLPC55S69 ptr;
        public byte[] UniqueDeviceId;
        public byte[] CmpaPage;
        public byte[] CfpaPage;

        public String BootloaderVersion;
        public String ProtocolVersion;

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        public byte[] SystemDevId;
        public UInt32 FlashSize;

        
        public ISPPacketizer Packetizer;

        ///<summary>
        ///Init - NxpLPC55S69 Init;
        ///</summary>
        public NxpLPC55S69Data()
        {
            this.ptr = null;
            this.Packetizer = null;
            this.UniqueDeviceId = null;
            this.BootloaderVersion = null;
            this.ProtocolVersion = null;

            this.SystemDevId = null;
            this.FlashSize = 0;
            this.CmpaPage = null;
            this.CfpaPage = null;
        }

        public void Init(AlgoNxpLPC55S69 classPtr)
        {
            this.ptr = classPtr;
            // SERIAL_PACKET_SUPPORTED_SIZE (512) matches the CmpaPage and CfpaPage buffer sizes below;
            // EnterProgMode later overwrites MaxSerialPacketSize with the size the device reports.
            this.Packetizer = new ISPPacketizer(classPtr.NxpLpc55S69Param.AlgoUartDesignNxpLpc55S69, 
                5, 5, NxpLPC55S69Const.SERIAL_PACKET_SUPPORTED_SIZE);

            this.Packetizer.Init(classPtr.DutId);
            this.UniqueDeviceId = new byte[NxpLPC55S69Const.UUID_LENGTH];
            NxpLPC55S69Helper.Initialize(this.UniqueDeviceId, 0);

            this.SystemDevId = new byte[NxpLPC55S69Const.SYSID_LENGTH];
            NxpLPC55S69Helper.Initialize(this.SystemDevId, 0);

            // The expected flash size comes from the algorithm object, not the device;
            // EnterProgMode compares the device's reported size against it.
            this.FlashSize = classPtr.McuFlashSize;

            this.BootloaderVersion = "K0.0.0";
            this.ProtocolVersion = "P0.0.0";

            this.CmpaPage = new byte[NxpLPC55S69Const.CMPA_PAGE_SIZE];
            this.CfpaPage = new byte[NxpLPC55S69Const.CFPA_PAGE_SIZE];
        }

        /// <summary>
        /// Resets the data.
        /// </summary>
        public void Reset()
        {
            // Reset zeroes the buffers in place and does not reallocate them, so it requires Init
            // to have run; called first it would pass null arrays to Initialize.
            NxpLPC55S69Helper.Initialize(this.UniqueDeviceId, 0);

            this.BootloaderVersion = "K0.0.0";
            this.ProtocolVersion = "P0.0.0";

            NxpLPC55S69Helper.Initialize(this.SystemDevId, 0);

            NxpLPC55S69Helper.Initialize(this.CmpaPage, 0);
            NxpLPC55S69Helper.Initialize(this.CfpaPage, 0);
        }

        ///<summary>
        /// Sets the retrived uuid to member variable.
        ///</summary>
        ///<param name="response">List of UInt32 containing response values</param>
        public void SetUuid(List<UInt32> response)
        {
            
            // response should have 1 + 4 elements (16 bytes, 4 bytes per elem)
            // fail immediately if not
            if (16 != (response.Count - 1) * 4)
            {
                // error
                return;
            }

            var bpArray = new byte[4];
            for (int i = 1; i < response.Count; ++i)
            {
                // Word i goes to bytes (i - 1) * 4 .. (i - 1) * 4 + 3, so words 1..4 fill offsets
                // 0, 4, 8 and 12.
                bpArray = NxpLPC55S69Helper.GetBytes(response[i], true);
                Buffer.BlockCopy(bpArray, 0, this.UniqueDeviceId, (i - 1) * 4, 4);
            }
        }
        
        public void SetSysId(uint response){
            // Replaces the array rather than filling it, so references held to the old SystemDevId
            // array keep the old bytes.
            this.SystemDevId = NxpLPC55S69Helper.GetBytes(response, true);
        }

        /// <summary>
        /// Sets the bl version.
        /// </summary>
        /// <param name="response">The response.</param>
        public void SetBlVersion(UInt32 response)
        {
            // Bootloader version
            // Byte3 Char  : ‘K’ (ASCII 75) for product main, ‘k’ (ASCII 107) for product info, ‘R’ (ASCII 82) for ROM main, ‘r’ (ASCII 114) for ROMinfo
            // Byte2 Major version
            // Byte1 Minor version
            // Byte0 Bugfix version
            this.BootloaderVersion = "k";
            //Byte3
            if (((response >> 24) & 0xFF) == 75)
            {
                this.BootloaderVersion = "K";
            }

            // Major, minor and bugfix go out as decimal, so 0x4B030100 gives "K3.1.0".
            for (int i = 2; i >= 0; i--)
            {
                this.BootloaderVersion += ((response >> (8 * i)) & 0xFF).ToString();
                if (i != 0)
                {
                    this.BootloaderVersion += ".";
                }
            }
        }

        /// <summary>
        /// Sets the prot version.
        /// </summary>
        /// <param name="response">The response.</param>
        public void SetProtVersion(UInt32 response)
        {
            // Protocol version
            // Byte3 Char  : ‘P’ (ASCII 80) for protocol implementation
            // Byte2 Major version
            // Byte1 Minor version
            // Byte0 Bug fix version
            this.ProtocolVersion = "p";

            if (((response >> 24) & 0xFF) == 80)
                this.ProtocolVersion = "P";

            for (int i = 2; i >= 0; i--)
            {
                this.ProtocolVersion += ((response >> (8 * i)) & 0xFF).ToString();
                if (i != 0)
                {
                    this.ProtocolVersion += ".";
                }
            }
        }

    }
}

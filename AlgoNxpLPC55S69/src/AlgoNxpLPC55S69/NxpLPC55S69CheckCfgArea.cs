/*
 * Blank-checks the device's configuration flash after an erase, without writing to it. It first
 * pings the device through the packetizer held in the shared NxpLPC55S69Data, then reads one page
 * at a time with ISPReadMemory: three consecutive pages starting at CfpaScratchAddress, then the
 * page at CmpaAddress. Each page's response values and bytes go to
 * NxpLPC55S69Helper.CheckPageIsEmpty. Once a page is found non-blank, the remaining reads are
 * skipped, and Run ends by throwing BLANK_CHECK_FAILURE. The other IRun members only return fixed
 * values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AlgoNxpLPC55S69.ISPProtocol;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using AlgoFoundation;
using DataIO.Viper.DriverInterface;


namespace AlgoNxpLPC55S69
{
    /// <summary>
    /// Implementation of a Raw command used to blank check after erase command
    /// </summary>
    public class NxpLPC55S69CheckCfgArea : IRun
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        /// <summary>
        /// Supplies DutId, PageSize and the two base addresses; every read length and offset in Run
        /// is derived from PageSize.
        /// </summary>
        private readonly NxpLPC55S69Helper.NxpLPC55S69Parameters _params;
        /// <summary>
        /// Run uses _data.Packetizer, which NxpLPC55S69Data's constructor leaves null and only Init
        /// creates, so Init must have run on this object before Run.
        /// </summary>
        private NxpLPC55S69Data _data;

        public bool Optional
        {
            get { return false; }
        }

        /// <summary>
        /// Starts false, but the constructor sets it to true, so a new instance is enabled until a
        /// caller turns it off.
        /// </summary>
        private bool _enabled = false;
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name
        {
            get { return "Blank Check Configuration Area"; }
        }

        /// <summary>
        /// False because Run only issues ping and read commands.
        /// </summary>
        public bool ModifiesDevice
        {
            get { return false; }
        }

        private IAlgoFpgaMB3 _api;

        public NxpLPC55S69CheckCfgArea(IAlgoFpgaMB3 api, NxpLPC55S69Helper.NxpLPC55S69Parameters param, NxpLPC55S69Data data)
        {
            _api = api;
            _params = param;
            _data = data;
            Enabled = true;
        }

        public void Run()
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT {0} - Entering {1} ", _params.DutId,
                System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

            // First, check if device responds
            int rc = _data.Packetizer.Ping(3, 200);
            // A nonzero ping result stops the check before any read, with a communication error
            // rather than a test failure.
            if (rc != 0)
            {
                throw new ViperException(ErrorCodes.DEVICE_COMM_ERROR, String.Format("DUT{0}: Error while sending Ping to device", _params.DutId));
            }

            // Starts true so the first page is always read; each later stage runs only while every
            // page read so far was blank.
            bool pageBlank = true;

            // 1st page: CFPA Scratch
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, String.Format("DUT{0}: Read CFPA Scratch Page.", _params.DutId));
            byte[] dataIn = new byte[_params.PageSize];
            ISPReadMemory rm = new ISPReadMemory(_data.Packetizer);
            // A failed read of any of the four pages throws at once.
            if (rm.Execute(_params.CfpaScratchAddress, (uint)_params.PageSize, 0))
            {
                List<UInt32> respValues = rm.GetResponseValues();
                NxpLPC55S69Helper.Initialize(dataIn, 0xFF);
                dataIn = rm.GetInData();
                pageBlank = NxpLPC55S69Helper.CheckPageIsEmpty(respValues, dataIn, (int)_params.PageSize, "CFPA Scratch");
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, String.Format("CFPA Scratch Page at address 0x{0:X}",
                    _params.CfpaScratchAddress));
            }
            else
            {
                throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error while reading CFPA Scratch Page.", _params.DutId));
            }

            // 2nd page CFPA Ping
            if (pageBlank)
            {
                rm = new ISPReadMemory(_data.Packetizer);
                // The CFPA pages are adjacent, so the ping page is one page after scratch: with a
                // PageSize of 512, it is 512 bytes past CfpaScratchAddress.
                if (rm.Execute(_params.CfpaScratchAddress + (UInt32) _params.PageSize, (uint) _params.PageSize, 0)) 
                {
                    List<UInt32> respValues = rm.GetResponseValues();
                    NxpLPC55S69Helper.Initialize(dataIn, 0xFF);
                    dataIn = rm.GetInData();
                    pageBlank = NxpLPC55S69Helper.CheckPageIsEmpty(respValues, dataIn, (int)_params.PageSize, "CFPA Ping");
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, String.Format("CFPA Ping Page at address 0x{0:X}",
                        _params.CfpaScratchAddress + (UInt32) _params.PageSize));
                }
                else
                {
                    throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error while reading CFPA Ping Page.", _params.DutId));
                }
            }

            // 3rd page: CFPA Pong
            if (pageBlank)
            {
                rm = new ISPReadMemory(_data.Packetizer);
                // The pong page is two pages after scratch, 1024 bytes past it when PageSize is
                // 512; the sum is computed in UInt32.
                if (rm.Execute(_params.CfpaScratchAddress + (2 * (UInt32) _params.PageSize), (uint) _params.PageSize, 0)) 
                {
                    List<UInt32> respValues = rm.GetResponseValues();
                    NxpLPC55S69Helper.Initialize(dataIn, 0xFF);
                    dataIn = rm.GetInData();
                    pageBlank = NxpLPC55S69Helper.CheckPageIsEmpty(respValues, dataIn, (int)_params.PageSize, "CFPA Pong");
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, String.Format("CFPA Pong Page at address 0x{0:X}",
                        _params.CfpaScratchAddress + (2 * (UInt32) _params.PageSize)));
                }
                else
                {
                    throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error while reading CFPA Pong Page.", _params.DutId));
                }
            }

            // 4th page: CMPA; Execute only if 1st 3 pages are blank
            dataIn = new byte[_params.PageSize];
            // The CMPA page has its own base address and is read only when all three CFPA pages
            // were blank.
            if (pageBlank)
            {
                ISPReadMemory rmCmpa = new ISPReadMemory(_data.Packetizer);
                if (rmCmpa.Execute(_params.CmpaAddress, (uint) _params.PageSize, 0)) 
                {
                    List<UInt32> respValues = rmCmpa.GetResponseValues();
                    NxpLPC55S69Helper.Initialize(dataIn, 0xFF);
                    dataIn = rmCmpa.GetInData();
                    pageBlank = NxpLPC55S69Helper.CheckPageIsEmpty(respValues, dataIn, (int)_params.PageSize, "CMPA");
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, String.Format("CMPA Page at address 0x{0:X}", _params.CmpaAddress));
                }
                else
                {
                    throw new ViperException(ErrorCodes.TEST_FAILURE, String.Format("DUT{0}: Error while reading CMPA Page.", _params.DutId));
                }

            }//end of pageBlank

            // This is the only place a non-blank page is reported; reading problems are thrown
            // earlier with TEST_FAILURE instead.
            if (!pageBlank)
            {
                // The message names all four pages because Run keeps only one flag and does not
                // record which page failed.
                throw new ViperException(ErrorCodes.BLANK_CHECK_FAILURE, String.Format(" DUT{0}: Blank Check for CMPA or CFPA SCRATCH or CFPA PING or CFPA PONG pages failed.", _params.DutId));
            }

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT {0} - Leaving {1} ", _params.DutId,
                System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);
        }
        
        /// <summary>
        /// Validate and Test report false and add nothing to errors.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }
        public bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }
        /// <summary>
        /// Put and Get return null, and PutData and GetData return empty arrays, whatever input
        /// they receive.
        /// </summary>
        public string Put(string cmd)
        {
            return null;
        }
        public string Get(string msg)
        {
            return null;
        }
        public byte[] PutData(byte[] data)
        {
            return new byte[0];
        }
        public byte[] GetData(byte[] data)
        {
            return new byte[0];
        }
        /// <summary>
        /// False, so this step is not marked for serial execution.
        /// </summary>
        public bool RunSerial
        {
            get
            {
                return false;
            }
        }
    }
}

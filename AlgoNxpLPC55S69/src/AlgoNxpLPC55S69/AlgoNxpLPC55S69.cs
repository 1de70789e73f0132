/*
 * Sets up a programming driver for the LPC55S69 part: the constructor fixes the device description
 * and flash layout, and Init builds one parameter object and hands it, with the data object, to
 * the power, erase, pre-region and flash-region operations. ConstructOperationQueue then picks
 * from those operations an ordered queue based on the flow type and the blank check/erase
 * selection. Operations fill NxpLpc55S69Data as they run, and CollectDeviceInfo turns it into JSON
 * and then resets it. Init must run before queue construction, the empty socket test or Put,
 * because they use objects that only Init creates.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.DriverBase.Driver;
using AlgoBase;
using AlgoFoundation;
using AlgoPhy;
using AlgoUartDesignNxpLpc55S69;
using ViperExceptions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using AlgoPhy.FpgaDesign;

namespace AlgoNxpLPC55S69
{
    [Serializable]
    public class AlgoNxpLPC55S69 : BaseAlgo, IDriverOperationQueue
    {
        /// <summary>
        /// ConstructOperationQueue compares this value with JobBceProcessLPC members: Erase or
        /// BlankCheckErase adds a whole-device erase, and BlankCheck or BlankCheckErase adds region
        /// blank checks. The constructor sets it to None.
        /// </summary>
        [ProcessAttributes("BlankCheck/Erase Selection:",
            "It will enable or disable the BlankCheck and/or Erase operation", typeof(JobBceProcessLPC))]
        public Enum JobBceProcessEnum { get; set; }

        /// <summary>
        /// When true, ConstructOperationQueue requires an enabled NxpLPC55S69ReadAndLog pre-region
        /// operation, and CollectDeviceInfo adds the SystemDevId and DevMaskRevision entries.
        /// </summary>
        [Configurable("Read and Log Device data", ConfigurationAccess.ReadWriteAccess,
            "Enable/Disable Read and Log Device data. The following data will be logged System Device ID, Device Mask Revision, Bootloader Version, Protocol Version, Flash Size.")]
        public bool ReadAndLog { get; set; }

        /// <summary>
        /// Used both as the flash region's slice size and as the divisor that gives NumUserPages.
        /// </summary>
        [Configurable("Smallest Possible amount of bytes that can be programmed", ConfigurationAccess.ReadOnly,
            "Can be as small a one Byte.")]
        public long PageSize { get; set; }

        [Configurable("MCU Flash Size", ConfigurationAccess.Invisible, "Flash Size specific to device version")]
        public uint McuFlashSize { get; set; }

        /// <summary>
        /// Set to McuFlashSize, so the scratch page starts directly after the user flash, at
        /// 0x9DE00.
        /// </summary>
        [Configurable("CFPA Scratch Page Address", ConfigurationAccess.Invisible,
            "Start address of Scratch Page for Customer In-Field Programmable Area")]
        public uint CfpaScratchAddress { get; set; }

        /// <summary>
        /// Three pages past the end of user flash: 0x9DE00 + 3 * 512 (0x600) = 0x9E400.
        /// </summary>
        [Configurable("CMPA Page Address", ConfigurationAccess.Invisible,
            "Start address of Customer Manufacturing Programmable Area")]
        public uint CmpaAddress { get; set; }

        public int BaudRate { get; set; }

        /// <summary>
        /// Built in Init. The same object goes to every operation created there, so a later change
        /// such as the one in Put is seen by all of them.
        /// </summary>
        public NxpLPC55S69Helper.NxpLPC55S69Parameters NxpLpc55S69Param { get; set; }

        /// <summary>
        /// Created in the constructor and initialised in Init. Operations fill it in, and
        /// CollectDeviceInfo reads it and then resets it.
        /// </summary>
        public NxpLPC55S69Data NxpLpc55S69Data { get; set; }

        [MemoryRegionAttribute("LPC55S69 Flash ")]
        public NxpLPC55S69MemRegion NxpLpc55S69Flash { get; set; }


        public AlgoNxpLPC55S69() : base()
        {
            FamilyFlag = DriverFamilyFlag.LPC;
            ReleaseStatus = DriverReleaseStatus.Released;
            Name = "NXP LPC55S6x support";
            DriverFeature = "NXP LPC55S6x support - w DMA";
            Keywords = "Provisioning NXP LPC55S6x";
            AlgoTypeVersion = 1;
            Version = 0;
            AlgoFlavor = 0;
            DeviceId = 0x4421;
            MemorySize = "640KB";
            Manufacturer = ManufacturerList.Nxp;
            DeviceMenuName = "LPC55S69";
            DevicePackage = "HLQFP100";
            AdapterListString = "140111";
            IoVoltageLevels = VoltageLevels.V18;

            PartNamesString = "LPC55S69JBD100";

            //MB3Flasher Specific

            McuFlashSize = 0x9DE00u; //646656 bytes = 631.5 KB
            PageSize = 512;
            // 646656 / 512 = 1263 whole pages. Init uses this as the flash region's slice count.
            NumUserPages = McuFlashSize / PageSize;
            CfpaScratchAddress = McuFlashSize;
            CmpaAddress = McuFlashSize + 3 * (uint)PageSize;

            ChipId = new byte[] { 0x20 };

            // Depends on DeviceId, Version, AlgoTypeVersion and AlgoFlavor, so it must come after
            // all four are set.
            DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);



            BaudRate = 1000977;

            PinResourceFilter = new string[] { "EX5", "EX6", "EX7", "EX8" };

            // Defaults give data programming with verify and no erase or blank check.
            // IsSecurityProgrammingEnabled therefore returns false until the selection changes.
            JobProcessEnum = JobSecureProcessLPC.DataProgrammingVerify;
            JobBceProcessEnum = JobBceProcessLPC.None;

            ReadAndLog = false;

            //Data
            NxpLpc55S69Data = new NxpLPC55S69Data();

            //Versioning
            AlgoVersioning = new AlgoVersioning("MB_3_V02", "1.8.0.66");

            AlgoPerformance = new AlgoPerformance();

            FootNotes = AlgoFootnotes;
        }

        /// <summary>
        /// Builds every operation object; the constructor alone leaves PowerUp, the pre-region
        /// operations and the flash region unset.
        /// </summary>
        public override void Init()
        {
            AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
            PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);

            // The "as" cast gives null when FpgaApi does not implement IAlgoFpgaMB3, and that
            // value is what every operation below receives.
            FpgaApiMb3 = FpgaApi as IAlgoFpgaMB3; //added for MB3 driver
            // Copies geometry and user settings into the parameter object. JobProcess is stored as
            // an int copy, so a change to JobProcessEnum after Init does not reach the operations.
            NxpLpc55S69Param = new NxpLPC55S69Helper.NxpLPC55S69Parameters
            {
                PageSize = PageSize,
                NumUserPages = NumUserPages,
                McuFlashSize = McuFlashSize,
                CfpaScratchAddress = CfpaScratchAddress,
                CmpaAddress = CmpaAddress,

                //From user GUI/App
                DutId = DutId,
                BaudRate = BaudRate,
                JobProcess = Convert.ToInt32(JobProcessEnum),
                ReadAndLog = ReadAndLog,
                AlgoUartDesignNxpLpc55S69 = new AlgoUartDesignNxpLpc55S69.AlgoUartDesignNxpLpc55S69(FpgaApiMb3)
            };

            NxpLpc55S69Data.Init(this);

            PowerUp = new NxpLPC55S69PowerUpOperation(FpgaApiMb3, NxpLpc55S69Param);
            PowerDown = new NxpLPC55S69PowerDownOperation(FpgaApiMb3, NxpLpc55S69Param);

            EraseOperation = new NxpLPC55S69EraseOperation(NxpLpc55S69Param, NxpLpc55S69Data);
            // The list order here does not set run order. ConstructOperationQueue picks each
            // operation by type and enqueues ReadAndLog before CheckCfgArea.
            PreRegionOperations.Add(new NxpLPC55S69MicroblazeSetup(FpgaApiMb3, NxpLpc55S69Param));
            PreRegionOperations.Add(new NxpLPC55S69EnterProgMode(FpgaApiMb3, NxpLpc55S69Param, NxpLpc55S69Data));
            PreRegionOperations.Add(new NxpLPC55S69CheckCfgArea(FpgaApiMb3, NxpLpc55S69Param, NxpLpc55S69Data));
            PreRegionOperations.Add(new NxpLPC55S69ReadAndLog(FpgaApiMb3, NxpLpc55S69Param, NxpLpc55S69Data));

            IDictionary<string, string> options = new Dictionary<string, string>();

            // One flash region of NumUserPages slices, each PageSize bytes, with an empty options
            // dictionary.
            NxpLpc55S69Flash = new NxpLPC55S69MemRegion("LPC55S69 Flash", NumUserPages, PageSize, 0, 0, PageSize, false, 0, options);

            // The blank check goes in the region's separate BlankCheckOperation list, not in
            // Operations, so it runs only through the BlankChecks queue entry.
            NxpLpc55S69Flash.BlankCheckOperation.Add(new NxpLPC55S69BlankCheck(FpgaApiMb3, NxpLpc55S69Param, NxpLpc55S69Data, PageSize, true));
            MemoryRegions.Add(NxpLpc55S69Flash);
            NxpLpc55S69Flash.Operations.Add(new NxpLPC55S69WriteOperation(FpgaApiMb3, NxpLpc55S69Param, NxpLpc55S69Data));
            NxpLpc55S69Flash.Operations.Add(new NxpLPC55S69ReadOperation(FpgaApiMb3, NxpLpc55S69Param, NxpLpc55S69Data));
            NxpLpc55S69Flash.Operations.Add(new NxpLPC55S69VerifyOperation(FpgaApiMb3, NxpLpc55S69Param, NxpLpc55S69Data));
        }

        /// <summary>
        /// ConstructOperationQueue for GUI (Algo Test Tools) and SPS (Production Flow) flows...
        /// </summary>
        /// <param name="type">ExecutionFlowType Enum</param>
        /// <param name="enabledRegions">[StartIunc] [StopIunc]</param>
        /// <returns>DriverOperation Queue from ExecutionFlowType and JobBceProcessLPC selection</returns>
        public virtual Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
        {
            var queue = new Queue<DriverOperation>();
            var processStart = Convert.ToInt32(JobProcessEnum);
            // Used to pick the optional erase and blank check steps below.
            var opSelection = Convert.ToInt32(JobBceProcessEnum);

            // User flow order: microblaze setup, enter programming mode, optional read-and-log,
            // config area check, optional erase, optional blank check, then programming and CRC
            // read. Each required pre-region operation must be present and enabled. Single also
            // throws InvalidOperationException if more than one enabled match exists.
            if (type == ExecutionFlowType.UserSpecified)
            {
                if (PreRegionOperations.Any(x => (x is NxpLPC55S69MicroblazeSetup && x.Enabled) == true))
                {
                    queue.Enqueue(new DriverOperation(DriverOperationType.Region,
                        PreRegionOperations.Single(x => (x is NxpLPC55S69MicroblazeSetup && x.Enabled) == true)));
                }
                else
                {
                    throw new ViperException(ErrorCodes.AlgoConstructOperationQueue, $"DUT{NxpLpc55S69Param.DutId}, Error adding NxpLPC55S69MicroblazeSetup operation.");
                }
                if (PreRegionOperations.Any(x => (x is NxpLPC55S69EnterProgMode && x.Enabled) == true))
                {
                    queue.Enqueue(new DriverOperation(DriverOperationType.Region,
                        PreRegionOperations.Single(x => (x is NxpLPC55S69EnterProgMode && x.Enabled) == true)));
                }
                else
                {
                    throw new ViperException(ErrorCodes.AlgoConstructOperationQueue, $"DUT{NxpLpc55S69Param.DutId}, Error adding NxpLPC55S69EnterProgMode operation.");
                }
                if (ReadAndLog)
                {
                    if (PreRegionOperations.Any(x => (x is NxpLPC55S69ReadAndLog && x.Enabled) == true))
                    {
                        queue.Enqueue(new DriverOperation(DriverOperationType.Region,
                            PreRegionOperations.Single(x => (x is NxpLPC55S69ReadAndLog && x.Enabled) == true)));
                    }
                    else
                    {
                        throw new ViperException(ErrorCodes.AlgoConstructOperationQueue, $"DUT{NxpLpc55S69Param.DutId}, Error adding NxpLPC55S69ReadAndLog operation.");
                    }
                }
                if (PreRegionOperations.Any(x => (x is NxpLPC55S69CheckCfgArea && x.Enabled) == true))
                {
                    queue.Enqueue(new DriverOperation(DriverOperationType.Region,
                        PreRegionOperations.Single(x => (x is NxpLPC55S69CheckCfgArea && x.Enabled) == true)));
                }
                else
                {
                    throw new ViperException(ErrorCodes.AlgoConstructOperationQueue, $"DUT{NxpLpc55S69Param.DutId}, Error adding NxpLPC55S69CheckCfgArea operation.");
                }

                //Erase Entire Flash
                if (opSelection == Convert.ToInt32(JobBceProcessLPC.Erase) || opSelection == Convert.ToInt32(JobBceProcessLPC.BlankCheckErase))
                {    //Erase Entire Flash
                    // Erase runs as a DUT-wide operation before any blank check. With
                    // BlankCheckErase, the blank check therefore runs on flash that has just been
                    // erased.
                    if (EraseOperation != null && EraseOperation.Enabled == true)
                    {
                        queue.Enqueue(new DriverOperation(DriverOperationType.DUT, EraseOperation));
                    }
                    else
                    {
                        throw new ViperException(ErrorCodes.AlgoConstructOperationQueue, $"DUT{NxpLpc55S69Param.DutId}, Error adding Erase operation.");
                    }
                }

                //Blank Check for Writekeys and data
                if ((opSelection == Convert.ToInt32(JobBceProcessLPC.BlankCheck) || opSelection == Convert.ToInt32(JobBceProcessLPC.BlankCheckErase)) && enabledRegions != null && enabledRegions.Length > 0)
                {
                    queue.Enqueue(new DriverOperation(DriverOperationType.BlankChecks, null, enabledRegions));
                }

                //write and verify the main data flash
                if (enabledRegions != null && enabledRegions.Length > 0)
                {
                    queue.Enqueue(new DriverOperation(DriverOperationType.DataProg, null, enabledRegions));
                    queue.Enqueue(new DriverOperation(DriverOperationType.ReadCrc, null, enabledRegions));
                }
            }
            else if (type == ExecutionFlowType.Secure) //Not used for LPC...
            {
                // The secure flow needs at least one enabled region, otherwise it throws. Any flow
                // type other than UserSpecified or Secure returns an empty queue.
                if (enabledRegions != null && enabledRegions.Length > 0)
                {
                    queue.Enqueue(new DriverOperation(DriverOperationType.SecureData, null, enabledRegions));
                }
                else
                {
                    throw new ViperException(ErrorCodes.AlgoExecutioQueue, $"DUT{NxpLpc55S69Param.DutId}, Construct Operation Queue failed.");
                }
            }
            return queue;
        }

        public override bool Validate(ref Collection<DriverValidationError> errors)
        {
            // Checks all four operation lists; regions and erase are not passed here.
            return ValidateOperations(ref errors, PreRegionOperations, PreRegionOperationsSet2, PostRegionOperations, PostRegionOperationsSet2);
        }

        //*********************************************  Interface Methods Definition Section ******************************************************//
        /// <summary>
        /// Interface handler for AuxParameter ...so you can define a command like hv_on(dut,val)
        /// </summary>
        /// <param name="cmd">test command</param>
        /// <returns>"ok" if support the test command "unknown command" otherwise</returns>
        public override string Put(string cmd)
        {
            AlgoPhy.FpgaDesign.Logger.Info("DUT{0}: NxpLPC55S69Algo --> Put(string cmd) is called with: '{1}'", DutId, cmd);
            string result = "unknown command";

            // Only these two commands are recognised. Any other string changes nothing and returns
            // "unknown command".
            if (cmd == "algo_read" || cmd == "algo_lfm")
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, " DUT:{0} - algo read", DutId);
                // This changes only the shared parameter object. JobProcessEnum is untouched, so
                // ConstructOperationQueue and IsSecurityProgrammingEnabled still see the earlier
                // selection.
                NxpLpc55S69Param.JobProcess = 255; //As JobOnlyProcess
                result = "ok";
            }

            return result;
        }

        /// <summary>
        /// Download device info from algo once per device in use
        /// </summary>
        /// <returns>json string with 1 ErrorCode, 2 DeviceInformation and 3 ReadAndLogData</returns>
        public override string CollectDeviceInfo()
        {
            Dictionary<string, string> deviceInformation = null;
            Dictionary<string, string> readAndLogData = null;

            deviceInformation = new Dictionary<string, string>();

            // Each entry is added only when its data exists, except FlashSize, which is always
            // written.
            if (NxpLpc55S69Data.UniqueDeviceId != null)
            {
                deviceInformation.Add("UUID", NxpLPC55S69Helper.ConvertByteToString(NxpLpc55S69Data.UniqueDeviceId).Trim());
            }
            if (ReadAndLog && NxpLpc55S69Data.SystemDevId != null)
            {
                deviceInformation.Add("SystemDevId", NxpLPC55S69Helper.ConvertByteToString(NxpLpc55S69Data.SystemDevId).Trim());
            }
            if (ReadAndLog)
            {
                if (NxpLpc55S69Data.SystemDevId != null)
                {
                    // Uses the lowest bit of the last SystemDevId byte. A last byte of 0x03 gives
                    // "1B" and 0x02 gives "0A". An empty array throws IndexOutOfRangeException
                    // here.
                    if ((NxpLpc55S69Data.SystemDevId[NxpLpc55S69Data.SystemDevId.Length - 1] & 0x01) != 0)
                    {
                        deviceInformation.Add("DevMaskRevision", "1B");
                    }
                    else
                    {
                        deviceInformation.Add("DevMaskRevision", "0A");
                    }
                }
                else
                {
                    deviceInformation.Add("DevMaskRevision", "Undefined");
                }
            }
            if (NxpLpc55S69Data.BootloaderVersion != null)
            {
                deviceInformation.Add("BootloaderVersion", NxpLpc55S69Data.BootloaderVersion.Trim());
            }
            if (NxpLpc55S69Data.ProtocolVersion != null)
            {
                deviceInformation.Add("ProtocolVersion", NxpLpc55S69Data.ProtocolVersion.Trim());
            }
            uint mcuFlashSize = NxpLpc55S69Data.FlashSize;
            deviceInformation.Add("FlashSize", mcuFlashSize.ToString());

            // readAndLogData is never filled, so E serialises as null; m is a fixed 2.
            var structData = new { m = 2, I = deviceInformation, E = readAndLogData };

            string strData = JsonConvert.SerializeObject(structData);

            // Reset runs only after the JSON string is built, so the returned string still holds
            // this call's values.
            NxpLpc55S69Data.Reset();

            return strData;
        }

        public override bool DoContinuityTest()
        {
            // No continuity test is done; the method always returns false.
            return false;
        }

        public override bool DoEmptySocketTest()
        {
            AlgoPhy.FpgaDesign.Logger.Info(" *** Dut{0}: NxpLPC55S69Algo - Start Empty Socket Test*** ", DutId);
            bool success = false; //assume result is pass...

            // PowerUp sits outside the try, so if it throws, PowerDown is not run. Once it
            // succeeds, the finally powers down even if setup or the ping throws.
            PowerUp.Run();
            try
            {
                PreRegionOperations.Single(x => (x is NxpLPC55S69MicroblazeSetup && x.Enabled) == true).Run();

                // The method returns true only when Ping returns a nonzero status, and false
                // otherwise.
                int communicationStatusMsg = NxpLpc55S69Data.Packetizer.Ping(3, 200);

                if (communicationStatusMsg != 0000)
                {
                    AlgoPhy.FpgaDesign.Logger.Info(" *** Dut{0}: NxpLPC55S69Algo - Empty Socket Test failed. *** ", DutId);
                    success = true;
                }
            }
            finally
            {
                PowerDown.Run();
            }

            AlgoPhy.FpgaDesign.Logger.Info(" *** Dut{0}: NxpLPC55S69Algo - End Empty Socket Test, --- >>> Result {1}  <<< --- *** ", DutId, success);
            return success;
        }

        public override bool IsSecurityProgrammingEnabled()
        {
            var processStart = Convert.ToInt32(JobProcessEnum);

            // True only for WriteKeysOnly or WriteKeysAndData; any other job selection, including
            // the default, gives false.
            return processStart == Convert.ToInt32(JobSecureProcessLPC.WriteKeysOnly) || processStart == Convert.ToInt32(JobSecureProcessLPC.WriteKeysAndData);
        }

        #region Algo Footnote

        /// <summary>
        /// Shown to users through FootNotes, which the constructor sets.
        /// </summary>
        private const string AlgoFootnotes = @"Support for NXP LPC55S69 Microcontroller based on ARM(R) Cortex(R)-M33 core.
The Option Setting Area is part of the flash user area (0 - 9DE00h - 631KB).

The following Job Process Selections is available:
    A.  DATA PROGRAMMING AND VERIFY - Programs Data Flash with the contents of your binary/hex file(s), and then verifies that programmed contents match the contents of your file(s).

The following Check Operation Selection is available:
    A. Disabled - Only CFPA (Scratch, Ping and Pong), CMPA pages are checked for being Blank; Selected by Default;
    B. Erase Only - Performs erase of entire Flash;
    C. Blank Check Only - Performs Blank Check for defined Memory Regions;
    D. Erase and Blank Check - Performs erase of entire Flash and Blank Check for Memory Regions;";
        #endregion
    }
}

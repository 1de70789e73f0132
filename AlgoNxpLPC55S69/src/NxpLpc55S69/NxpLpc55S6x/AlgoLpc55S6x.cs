/*
 * Configures a programming driver for the LPC55S69JBD100 and turns its settings into an ordered
 * list of device operations. The constructor sets fixed geometry and defaults. Init builds one
 * parameter object, one device data object and one security data object, and shares them across
 * power, erase, pre-region, memory-region and post-region operations. It also builds PKCS#11
 * mechanism and attribute lookup tables. ConstructOperationQueue picks from those lists in a fixed
 * order driven by job and blank-check settings, Validate checks the option set and the flash file
 * layout, and CollectDeviceInfo reports the filled data as JSON and then resets it, so Init must
 * come first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using AlgoFoundation;
using AlgoNxpLPC55S69;
using static AlgoNxpLPC55S69.NxpLPC55S69Helper;
using AlgoPhy;
using AlgoUartDesignNxpLpc55S69;
using DataIO.Logger;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Newtonsoft.Json;
using ViperException = ViperExceptions.ViperException;

namespace NxpLpc55S69.NxpLpc55S6x {
   /// <summary>
   /// Driver definition for one device variant. It inherits the shared LPC55S69 algorithm base and
   /// meets the use-case interface by exposing named PKCS#11 mechanisms and attribute templates
   /// through GetUseCaseMechanism and GetUseCaseObjectTemplate.
   /// </summary>
   public class AlgoLpc55S6x : AlgoNxpLPC55S69.AlgoNxpLPC55S69, IDriverUseCaseDefinitions {
      #region constructors

      /// <summary>
      /// Sets only fixed descriptive values, geometry and defaults; no hardware objects are created
      /// here. Init must run before any operation list or lookup table is used.
      /// </summary>
      public AlgoLpc55S6x() {
         FamilyFlag = DriverFamilyFlag.DF_NXP;
         ReleaseStatus = DriverReleaseStatus.Released;

         Name = "NXP LPC55S69 support";
         DriverFeature = "NXP LPC55S69 support - w DMA";
         Keywords = "Provisioning NXP LPC55S69";
         AlgoTypeVersion = 2;
         Version = 7;
         AlgoFlavor = 0;
         DeviceId = 0x4421;
         MemorySize = "631.5KB";
         Manufacturer = ManufacturerList.Nxp;
         DeviceMenuName = "LPC55S69";
         DevicePackage = "HLQFP100";
         AdapterListString = "140111";
         IoVoltageLevels = VoltageLevels.V33;
         PartNamesString = "LPC55S69JBD100";
         // User flash is 0x9DE00 bytes, which is 646656 bytes or exactly 631.5KB. This matches
         // MemorySize and the footnote range 0 to 9DDFFh, and Validate compares this value against
         // its Prince border table.
         McuFlashSize = 0x9DE00;
         PageSize = 1;
         // With PageSize 1 this yields 0x9DE00 pages of one byte each, so page counts and byte
         // offsets are the same number for the Code Flash region built in Init.
         NumUserPages = McuFlashSize / PageSize;
         // The CFPA scratch area starts exactly at McuFlashSize, directly after user flash.
         // Validate treats any memory range starting below this address as Code Flash and skips
         // ranges at or above it.
         CfpaScratchAddress = 0x9DE00;
         // CMPA sits 0x600 bytes above the CFPA scratch address. Validate derives the serial-data
         // window from it as CmpaAddress + 0x100, which gives 0x9E500, the address quoted in the
         // serial-data property docs.
         CmpaAddress = 0x9E400;
         ChipId = new byte[] {0x20};
         // Must follow the assignments of DeviceId, Version, AlgoTypeVersion and AlgoFlavor,
         // because the id is computed from whatever values they hold at this point.
         DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);

         // Copied once into the parameter object in Init and handed from there to the power-up and
         // other operations; changing the field after Init does not reach them.
         BaudRate = 1000977;
         PinResourceFilter = new[] {"EX5", "EX6", "EX7", "EX8"};
         // Default job process. Init stores it in the parameters as its integer value, and
         // ConstructOperationQueue also converts it to an int.
         JobProcessEnum = JobSecureProcessLPC.SecureProgrammingVerify;
         // With None, ConstructOperationQueue adds neither the global erase nor the blank check;
         // only Erase, BlankCheck and BlankCheckErase enable those steps.
         JobBceProcessEnum = JobBceProcessLPC.None;
         ReadAndLog = false;

         // Both data objects must exist before the assignments below to ImageType, DebugAccess,
         // CheckUuid, UseSerialDataInCustomDef and SerialDataStartAddress. Those properties have
         // no backing field and write into NxpLpc55S6xSecurityData, so moving these two statements
         // later would throw a NullReferenceException.
         NxpLpc55S69Data = new NxpLPC55S69Data();
         NxpLpc55S6xSecurityData = new NxpLpc55S6xSecurityData();

         // These five assignments go through the forwarding properties, so they seed the defaults
         // inside the security data object, which Init later reads back for its own Init call.
         ImageType = ImageTypeOptions.PlainImage;
         DebugAccess = DebugOptions.Default;
         CheckUuid = false;
         UseSerialDataInCustomDef = false;
         SerialDataStartAddress = 0x0;

         AlgoVersioning = new AlgoVersioning("MB_3_V02", "1.8.7.7");
         AlgoPerformance = new AlgoPerformance();
         // User-facing text built by concatenation; the flash range quoted here must stay in step
         // with McuFlashSize.
         FootNotes = "Support for NXP LPC55S69 Microcontroller based on ARM(R) Cortex(R)-M33 core.\r\n" +
                     "Flash size is 631.5KB (0 - 9DDFFh).";
         FootNotes += "\r\nThe following Job Process Selection is available:\r\n" +
                      "    A.  SECURITY PROVISIONING AND VERIFICATION - Configure the device, provision Keys into device, \r\n" +
                      "program Flash with the content of your binary/hex file(s). Beside device's Keys, the algo shall provision \r\n" +
                      "up to 3 symmetric keys, up to 5 asymmetric keys, up to 5 keypair certificates and up to 2 user certificates. \r\n" +
                      "The abstraction of provisioned keys and certificates are achieved by a Runtime Table (mapping) stored at the \r\n" +
                      "end of user flash.";
         FootNotes += "\r\nThe following Check Operation Selections are available:\r\n" +
                      "    A. Disabled - No check is performed for Memory Regions (CFPA, CMPA, Code Flash); Selected by Default;\r\n" +
                      "    B. Erase Only - Performs erase of entire Flash;\r\n" +
                      "    C. Blank Check Only - Performs Blank Check for defined Memory Regions (CFPA, CMPA, Code Flash);\r\n" +
                      "    D. Erase and Blank Check - Performs erase of entire Flash and Blank Check for Memory Regions;";
      }

      #endregion

      #region implementation

      /// <summary>
      /// Builds the object graph for one run. Every operation receives the same NxpLpc55S69Param,
      /// NxpLpc55S69Data and NxpLpc55S6xSecurityData instances, so values one operation writes into
      /// the data objects are visible to later ones and to CollectDeviceInfo at the end.
      /// </summary>
      public override void Init() {
         // The adapter and part lists are parsed from the strings set in the constructor, so edits
         // to those strings take effect here.
         AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
         PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);
         // The as cast yields null when FpgaApi is not an IAlgoFpgaMB3, and that value is passed
         // on unchanged to the UART design and to every operation below.
         FpgaApiMb3 = FpgaApi as IAlgoFpgaMB3;

         // Snapshot of the constructor geometry and settings, taken once. JobProcess holds the
         // enum as an int, and the UART design object is created here around FpgaApiMb3.
         NxpLpc55S69Param = new NxpLPC55S69Parameters {
            PageSize = PageSize,
            NumUserPages = NumUserPages,
            McuFlashSize = McuFlashSize,
            CfpaScratchAddress = CfpaScratchAddress,
            CmpaAddress = CmpaAddress,
            DutId = DutId,
            BaudRate = BaudRate,
            JobProcess = Convert.ToInt32(JobProcessEnum),
            ReadAndLog = ReadAndLog,
            AlgoUartDesignNxpLpc55S69 = new AlgoUartDesignNxpLpc55S69.AlgoUartDesignNxpLpc55S69(FpgaApiMb3)
         };

         // The device data object receives the whole driver, so it can read any field set above.
         NxpLpc55S69Data.Init(this);

         // Passes the security options back into the security data object; each argument is read
         // through a forwarding property, so it is that object's own current value.
         NxpLpc55S6xSecurityData.Init(ImageType, DebugAccess, CheckUuid, UseSerialDataInCustomDef, SerialDataStartAddress);

         //*************************
         // POWERUP
         //*************************
         PowerUp = new NxpLPC55S69PowerUpOperation(
            FpgaApiMb3,
            NxpLpc55S69Param);

         //*************************
         // POWERDOWN
         //*************************
         PowerDown = new NxpLPC55S69PowerDownOperation(
            FpgaApiMb3,
            NxpLpc55S69Param);

         //*************************
         // ERASE OPERATION - Global Erase
         //*************************
         EraseOperation = new NxpLpc55S6xEraseOperation(NxpLpc55S69Param, NxpLpc55S69Data);

         //*************************************************
         // PRE REGION OPERATIONS (OPERATIONS AT Device Level)
         //*************************************************
         //Remote Microblaze Setup
         PreRegionOperations.Add(new NxpLPC55S69MicroblazeSetup(FpgaApiMb3, NxpLpc55S69Param));

         //Enter Program Mode
         PreRegionOperations.Add(new NxpLPC55S69EnterProgMode(FpgaApiMb3, NxpLpc55S69Param, NxpLpc55S69Data));

         //Read ProtocolVersion, DeviceID
         PreRegionOperations.Add(new NxpLPC55S69ReadAndLog(FpgaApiMb3, NxpLpc55S69Param, NxpLpc55S69Data));

         //Run PUF Activation & SB2.1 key code provisioning
         PreRegionOperations.Add(new NxpLpc55S6xPufOperations(FpgaApiMb3, NxpLpc55S69Param, NxpLpc55S69Data, NxpLpc55S6xSecurityData));

         //******************************************************
         // Non-Volatile OPERATIONS 
         //******************************************************
         var tempExtras = new Dictionary<string, string>();

         // CMPA
         NxpLpc55S6XCmpa = new NxpLpc55S6xCmpaMemoryRegion("CMPA", CmpaAddress, tempExtras, NxpLpc55S69Param, NxpLpc55S6xSecurityData);
         // CMPA gets a blank check, then write, read and verify operations, each sized by
         // CMPA_PAGE_SIZE; the CFPA region below repeats the same pattern with CFPA_PAGE_SIZE.
         NxpLpc55S6XCmpa.BlankCheckOperation.Add(new NxpLpc55S6xConfigBlankCheck(FpgaApiMb3, NxpLpc55S69Param, NxpLPC55S69Const.CMPA_PAGE_SIZE, NxpLpc55S69Data));
         // Write and verify also receive the security data, while read and blank check take only
         // the device data.
         NxpLpc55S6XCmpa.Operations.Add(new NxpLpc55S6xConfigWrite(FpgaApiMb3, NxpLpc55S69Param, NxpLPC55S69Const.CMPA_PAGE_SIZE, NxpLpc55S69Data, NxpLpc55S6xSecurityData));
         NxpLpc55S6XCmpa.Operations.Add(new NxpLpc55S6xConfigRead(FpgaApiMb3, NxpLpc55S69Param, NxpLPC55S69Const.CMPA_PAGE_SIZE, NxpLpc55S69Data));
         NxpLpc55S6XCmpa.Operations.Add(new NxpLpc55S6xConfigVerify(FpgaApiMb3, NxpLpc55S69Param, NxpLPC55S69Const.CMPA_PAGE_SIZE, NxpLpc55S69Data, NxpLpc55S6xSecurityData));
         MemoryRegions.Add(NxpLpc55S6XCmpa);

         // CFPA
         NxpLpc55S6XCfpa = new NxpLpc55S6xCfpaMemoryRegion("CFPA", CfpaScratchAddress, tempExtras, NxpLpc55S69Param, NxpLpc55S6xSecurityData);
         // The CFPA region is anchored at the scratch address and shares the same tempExtras
         // dictionary instance with CMPA, which is still empty at this point.
         NxpLpc55S6XCfpa.BlankCheckOperation.Add(new NxpLpc55S6xConfigBlankCheck(FpgaApiMb3, NxpLpc55S69Param, NxpLPC55S69Const.CFPA_PAGE_SIZE, NxpLpc55S69Data));
         NxpLpc55S6XCfpa.Operations.Add(new NxpLpc55S6xConfigWrite(FpgaApiMb3, NxpLpc55S69Param, NxpLPC55S69Const.CFPA_PAGE_SIZE, NxpLpc55S69Data, NxpLpc55S6xSecurityData));
         NxpLpc55S6XCfpa.Operations.Add(new NxpLpc55S6xConfigRead(FpgaApiMb3, NxpLpc55S69Param, NxpLPC55S69Const.CFPA_PAGE_SIZE, NxpLpc55S69Data));
         NxpLpc55S6XCfpa.Operations.Add(new NxpLpc55S6xConfigVerify(FpgaApiMb3, NxpLpc55S69Param, NxpLPC55S69Const.CFPA_PAGE_SIZE, NxpLpc55S69Data, NxpLpc55S6xSecurityData));
         // Regions enter MemoryRegions in the order CMPA, CFPA, Code Flash.
         MemoryRegions.Add(NxpLpc55S6XCfpa);
         
         //******************************************************
         // FLASH OPERATIONS
         //******************************************************
         tempExtras = new Dictionary<string, string>();

         // A fresh dictionary is created first, so the SpecialData flag reaches only the Code
         // Flash region and not the two config regions that hold the earlier instance.
         tempExtras.Add("SpecialData", "true");
         // Code Flash spans NumUserPages pages of PageSize bytes, which is 0x9DE00 one-byte pages,
         // and it also receives the security data.
         NxpLpc55S6XFlash = new NxpLpc55S6xMemRegion("Code Flash", NumUserPages, PageSize, 0, 0, PageSize, false, 0, tempExtras, NxpLpc55S6xSecurityData);
         // Unlike the config regions, Code Flash builds its blank check with the flash page size
         // rather than a config page constant.
         NxpLpc55S6XFlash.BlankCheckOperation.Add(new NxpLpc55S6xBlankCheck(FpgaApiMb3, NxpLpc55S69Param, NxpLpc55S69Data, PageSize));

         MemoryRegions.Add(NxpLpc55S6XFlash);

         //****************************************************
         // PROGRAM, READ and VERIFY
         //****************************************************

         //********************************
         //PROGRAM
         //********************************
         NxpLpc55S6XFlash.Operations.Add(new NxpLpc55S6xWriteOperation(FpgaApiMb3, NxpLpc55S69Param, NxpLpc55S69Data, NxpLpc55S6xSecurityData));
         // Write, read and verify are added to Code Flash in that order. The read operation is the
         // shared LPC55S69 one and takes no security data, while write and verify do.
         NxpLpc55S6XFlash.Operations.Add(new NxpLPC55S69ReadOperation(FpgaApiMb3, NxpLpc55S69Param, NxpLpc55S69Data));
         NxpLpc55S6XFlash.Operations.Add(new NxpLpc55S6xVerifyOperation(FpgaApiMb3, NxpLpc55S69Param, NxpLpc55S69Data, NxpLpc55S6xSecurityData));

         //**************************************************
         // POST REGION OPERATIONS (OPERATIONS AT Device Level)
         //**************************************************

         //*******************************************************************
         // Create Runtime Table (serialization of provisioned Keys/Certificates)
         //*******************************************************************
         PostRegionOperations.Add(new NxpLpc55S6xRuntimeTable(FpgaApiMb3, NxpLpc55S69Param, NxpLpc55S69Data, NxpLpc55S6xSecurityData));

         //**********************************
         // Read state of Config pages
         //**********************************
         PostRegionOperations.Add(new NxpLpc55S6xUpdateConfigPages(FpgaApiMb3, NxpLpc55S69Param, NxpLpc55S69Data, NxpLpc55S6xSecurityData));

         //**********************************
         // Add PKCS#11 mechanisms  to a List
         //**********************************
         NxpLpc55S6XMechanisms = new Dictionary<string, IMechanism> {
            {"CKM_ECDSA_KEY_PAIR_GEN", AlgoUseCaseMech.GetMechanismObject(CKM.CKM_ECDSA_KEY_PAIR_GEN)},
            {"CKM_RSA_PKCS_KEY_PAIR_GEN", AlgoUseCaseMech.GetMechanismObject(CKM.CKM_RSA_PKCS_KEY_PAIR_GEN)},
            {"CKM_ECDSA_SHA256", AlgoUseCaseMech.GetMechanismObject(CKM.CKM_ECDSA_SHA256)},
            {"CKM_AES_CBC_PAD", AlgoUseCaseMech.GetMechanismObject(CKM.CKM_AES_CBC_PAD)},
            {"CKM_SHA1_RSA_PKCS", AlgoUseCaseMech.GetMechanismObject(CKM.CKM_SHA1_RSA_PKCS)},
            {"CKM_SHA256_RSA_PKCS", AlgoUseCaseMech.GetMechanismObject(CKM.CKM_SHA256_RSA_PKCS)},
            {"CKM_AES_CMAC", AlgoUseCaseMech.GetMechanismObject(CKM.CKM_AES_CMAC)},
            {"CKM_AES_CMAC_GENERAL", AlgoUseCaseMech.GetMechanismObject(CKM.CKM_AES_CMAC_GENERAL)}
         };

         //*********************************
         // Add PKCS#11 Attributes to a List
         //*********************************
         NxpLpc55S6XAttributes = new Dictionary<string, List<IObjectAttribute>> {
            {
               "AES_KEY_TEMPLATE", AlgoUseCaseAttr.GetAesKeyAttributes(0)
            },
            {
               "AES_GENERATE_KEY_TEMPLATE", AlgoUseCaseAttr.GetAesKeyAttributes(32)
            },
            {
               "AES_KEY_TEMPLATE_EXTRACTABLE", AlgoUseCaseAttr.GetAesKeyAttributes(0, true)
            },
            {
               "ECC_PRIVATE_SIGNING_KEY_TEMPLATE", AlgoUseCaseAttr.GetEccSigningKeyAttributes("1.2.840.10045.3.1.7")
            },
            {
               "ECDSA_PUBLIC_KEY_TEMPLATE", AlgoUseCaseAttr.GetPublicKeyAttributes("1.2.840.10045.3.1.7")
            },
            {
               "ECDSA_PRIVATE_KEY_TEMPLATE", AlgoUseCaseAttr.GetPrivateKeyAttributes("1.2.840.10045.3.1.7", true)
            },
            {
               "ECDSA_PUBLIC_KEY_192_TEMPLATE", AlgoUseCaseAttr.GetPublicKeyAttributes("1.2.840.10045.3.1.1")
            },
            {
               "ECDSA_PRIVATE_KEY_192_TEMPLATE", AlgoUseCaseAttr.GetPrivateKeyAttributes("1.2.840.10045.3.1.1", true)
            },
            {
               "ECDSA_PUBLIC_KEY_224_TEMPLATE", AlgoUseCaseAttr.GetPublicKeyAttributes("1.3.132.0.33")
            },
            {
               "ECDSA_PRIVATE_KEY_224_TEMPLATE", AlgoUseCaseAttr.GetPrivateKeyAttributes("1.3.132.0.33", true)
            },
            {
               "ECDSA_PUBLIC_KEY_256_TEMPLATE", AlgoUseCaseAttr.GetPublicKeyAttributes("1.2.840.10045.3.1.7")
            },
            {
               "ECDSA_PRIVATE_KEY_256_TEMPLATE", AlgoUseCaseAttr.GetPrivateKeyAttributes("1.2.840.10045.3.1.7", true)
            },
            {
               "ECDSA_PUBLIC_KEY_384_TEMPLATE", AlgoUseCaseAttr.GetPublicKeyAttributes("1.3.132.0.34")
            },
            {
               "ECDSA_PRIVATE_KEY_384_TEMPLATE", AlgoUseCaseAttr.GetPrivateKeyAttributes("1.3.132.0.34", true)
            },
            {
               "ECDSA_PUBLIC_KEY_521_TEMPLATE", AlgoUseCaseAttr.GetPublicKeyAttributes("1.3.132.0.35")
            },
            {
               "ECDSA_PRIVATE_KEY_521_TEMPLATE", AlgoUseCaseAttr.GetPrivateKeyAttributes("1.3.132.0.35", true)
            },
            {
               "ECDSA_PUBLIC_KEY_BRAINPOOL_P256_R1_TEMPLATE", AlgoUseCaseAttr.GetPublicKeyAttributes("1.3.36.3.3.2.8.1.1.7")
            },
            {
               "ECDSA_PRIVATE_KEY_BRAINPOOL_P256_R1_TEMPLATE", AlgoUseCaseAttr.GetPrivateKeyAttributes("1.3.36.3.3.2.8.1.1.7", true)
            },
            {
               "ECDSA_PUBLIC_KEY_BRAINPOOL_P384_R1_TEMPLATE", AlgoUseCaseAttr.GetPublicKeyAttributes("1.3.36.3.3.2.8.1.1.11")
            },
            {
               "ECDSA_PRIVATE_KEY_BRAINPOOL_P384_R1_TEMPLATE",
               AlgoUseCaseAttr.GetPrivateKeyAttributes("1.3.36.3.3.2.8.1.1.11", true)
            },
            {
               "ECDSA_PUBLIC_KEY_BRAINPOOL_P512_R1_TEMPLATE", AlgoUseCaseAttr.GetPublicKeyAttributes("1.3.36.3.3.2.8.1.1.13")
            },
            {
               "ECDSA_PRIVATE_KEY_BRAINPOOL_P512_R1_TEMPLATE",
               AlgoUseCaseAttr.GetPrivateKeyAttributes("1.3.36.3.3.2.8.1.1.13", true)
            },
            {
               "ECDSA_PUBLIC_KEY_SEC_P192_K1_TEMPLATE", AlgoUseCaseAttr.GetPublicKeyAttributes("1.3.132.0.31")
            },
            {
               "ECDSA_PRIVATE_KEY_SEC_P192_K1_TEMPLATE", AlgoUseCaseAttr.GetPrivateKeyAttributes("1.3.132.0.31", true)
            },
            {
               "ECDSA_PUBLIC_KEY_SEC_P224_K1_TEMPLATE", AlgoUseCaseAttr.GetPublicKeyAttributes("1.3.132.0.32")
            },
            {
               "ECDSA_PRIVATE_KEY_SEC_P224_K1_TEMPLATE", AlgoUseCaseAttr.GetPrivateKeyAttributes("1.3.132.0.32", true)
            },
            {
               "ECDSA_PUBLIC_KEY_SEC_P256_K1_TEMPLATE", AlgoUseCaseAttr.GetPublicKeyAttributes("1.3.132.0.10")
            },
            {
               "ECDSA_PRIVATE_KEY_SEC_P256_K1_TEMPLATE", AlgoUseCaseAttr.GetPrivateKeyAttributes("1.3.132.0.10", true)
            },
            {
               "RSA_PUBLIC_KEY_TEMPLATE", AlgoUseCaseAttr.GetRsaPublicKeyAttributes()
            },
            {
               "RSA_PUBLIC_KEY_TEMPLATE_512", AlgoUseCaseAttr.GetRsaPublicKeyAttributesGenerate(512)
            },
            {
               "RSA_PUBLIC_KEY_TEMPLATE_1024", AlgoUseCaseAttr.GetRsaPublicKeyAttributesGenerate(1024)
            },
            {
               "RSA_PUBLIC_KEY_TEMPLATE_1152", AlgoUseCaseAttr.GetRsaPublicKeyAttributesGenerate(1152)
            },
            {
               "RSA_PUBLIC_KEY_TEMPLATE_2048", AlgoUseCaseAttr.GetRsaPublicKeyAttributesGenerate(2048)
            },
            {
               "RSA_PUBLIC_KEY_TEMPLATE_3072", AlgoUseCaseAttr.GetRsaPublicKeyAttributesGenerate(3072)
            },
            {
               "RSA_PUBLIC_KEY_TEMPLATE_4096", AlgoUseCaseAttr.GetRsaPublicKeyAttributesGenerate(4096)
            },
            {
               "RSA_PRIVATE_KEY_TEMPLATE", AlgoUseCaseAttr.GetRsaPrivateKeyAttributes(false)
            },
            {
               "RSA_GENERATE_PUBLIC_KEY_TEMPLATE_512", AlgoUseCaseAttr.GetRsaPublicKeyAttributesGenerate(512)
            },
            {
               "RSA_GENERATE_PUBLIC_KEY_TEMPLATE_1024", AlgoUseCaseAttr.GetRsaPublicKeyAttributesGenerate(1024)
            },
            {
               "RSA_GENERATE_PUBLIC_KEY_TEMPLATE_1152", AlgoUseCaseAttr.GetRsaPublicKeyAttributesGenerate(1152)
            },
            {
               "RSA_GENERATE_PUBLIC_KEY_TEMPLATE_2048", AlgoUseCaseAttr.GetRsaPublicKeyAttributesGenerate(2048)
            },
            {
               "RSA_GENERATE_PUBLIC_KEY_TEMPLATE_3072", AlgoUseCaseAttr.GetRsaPublicKeyAttributesGenerate(3072)
            },
            {
               "RSA_GENERATE_PUBLIC_KEY_TEMPLATE_4096", AlgoUseCaseAttr.GetRsaPublicKeyAttributesGenerate(4096)
            },
            {
               "RSA_GENERATE_PRIVATE_KEY_TEMPLATE", AlgoUseCaseAttr.GetRsaPrivateKeyAttributes(true)
            }
         };
      }

      /// <summary>
      /// Turns the configured lists into an ordered queue. For ProgramAndVerify the order is
      /// Microblaze setup, enter program mode, optional read-and-log, optional PUF operations,
      /// optional erase, optional blank check, write and read on enabledRegions, optional runtime
      /// table, then config page update. Locate yields a single locate entry, and any other flow
      /// type returns an empty queue.
      /// </summary>
      public override Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions) {
         NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "Constructing NxpLpc55S6x Operation Queue.");
         var operationQueue = new Queue<DriverOperation>();
         // Both enums are compared as integers below. operationBce selects the erase and
         // blank-check steps: Erase adds only the erase, BlankCheck adds only the blank check, and
         // BlankCheckErase adds both, with the erase first.
         var operation = Convert.ToInt32(JobProcessEnum);
         var operationBce = Convert.ToInt32(JobBceProcessEnum);
         if (type == ExecutionFlowType.ProgramAndVerify) {

            // Do pre-region ops

            //Remote Microblaze Setup
            if (PreRegionOperations.Any(x => x is NxpLPC55S69MicroblazeSetup && x.Enabled)) {
               // Any proves at least one enabled instance exists. Single then returns it, and
               // Single throws if a second enabled instance of the same type is ever added.
               operationQueue.Enqueue(new DriverOperation(
                  DriverOperationType.ByteTransfer,
                  PreRegionOperations.Single(x => x is NxpLPC55S69MicroblazeSetup && x.Enabled)));
            } else {
               // Setup and program-mode entry are mandatory. A missing or disabled one aborts
               // queue construction with AlgoConfigMissing instead of producing a partial queue.
               throw new ViperException(ErrorCodes.AlgoConfigMissing, $"DUT{NxpLpc55S69Param.DutId}, Error adding NxpLPC55S69MicroblazeSetup operation.");
            }

            //Enter Program Mode
            if (PreRegionOperations.Any(x => x is NxpLPC55S69EnterProgMode && x.Enabled)) {
               operationQueue.Enqueue(new DriverOperation(
                  DriverOperationType.ByteTransfer,
                  PreRegionOperations.Single(x => x is NxpLPC55S69EnterProgMode && x.Enabled)));
            } else {
               throw new ViperException(ErrorCodes.AlgoConfigMissing, $"DUT{NxpLpc55S69Param.DutId}, Error adding NxpLPC55S69EnterProgMode operation.");
            }

            //Read ProtocolVersion, DeviceID
            if (ReadAndLog) {
               // Read-and-log is required only when ReadAndLog is true; with the flag false, its
               // absence is no error and the step is simply left out.
               if (PreRegionOperations.Any(x => x is NxpLPC55S69ReadAndLog && x.Enabled)) {
                  operationQueue.Enqueue(new DriverOperation(
                     DriverOperationType.ByteTransfer,
                     PreRegionOperations.Single(x => x is NxpLPC55S69ReadAndLog && x.Enabled)));
               } else {
                  throw new ViperException(ErrorCodes.AlgoConfigMissing, $"DUT{NxpLpc55S69Param.DutId}, Error adding NxpLPC55S69ReadAndLog operation.");
               }
            }

            //Run PUF Activation & SB2.1 key code provisioning
            if (IsSecurityProgrammingEnabled()) {
               // PUF activation and key provisioning are queued only when the security job process
               // is selected, and always before any erase, blank check or region write.
               if (PreRegionOperations.Any(x => x is NxpLpc55S6xPufOperations && x.Enabled)) {
                  operationQueue.Enqueue(new DriverOperation(
                     DriverOperationType.ByteTransfer,
                     PreRegionOperations.Single(x => x is NxpLpc55S6xPufOperations && x.Enabled)));
               } else {
                  throw new ViperException(ErrorCodes.AlgoConfigMissing, $"DUT{NxpLpc55S69Param.DutId}, Error adding NxpLpc55S6xPufOperations operation.");
               }
            }

            //Erase
            if (operationBce == (int)JobBceProcessLPC.Erase || operationBce == (int)JobBceProcessLPC.BlankCheckErase) {
               //Erase Operation
               if ((EraseOperation != null) && EraseOperation.Enabled) {
                  // The erase entry carries the global EraseOperation and no region list, so it is
                  // not limited to enabledRegions. A null or disabled EraseOperation throws
                  // instead.
                  operationQueue.Enqueue(new DriverOperation(
                     DriverOperationType.Erase,
                     EraseOperation,
                     null));
               } else {
                  throw new ViperException(ErrorCodes.AlgoConfigMissing, $"DUT{NxpLpc55S69Param.DutId}, Error adding Erase operation.");
               }
            }

            //Global Blank Check
            if (operationBce == (int)JobBceProcessLPC.BlankCheck || operationBce == (int)JobBceProcessLPC.BlankCheckErase) {
               // The blank check is left out silently when no regions are enabled, unlike the
               // mandatory steps that throw. Under BlankCheckErase it is queued after the erase.
               // The following write and read entries likewise appear only for a non-empty region
               // list.
               if (enabledRegions != null && enabledRegions.Length > 0) {
                  operationQueue.Enqueue(new DriverOperation(
                     DriverOperationType.BlankCheck,
                     null,
                     enabledRegions));
               }
            }

            // Individual Memory Region Handling
            if (enabledRegions != null && enabledRegions.Length > 0) {

               //Do Program
               operationQueue.Enqueue(new DriverOperation(
                  DriverOperationType.Write,
                  null,
                  enabledRegions));

               //Do Reads
               operationQueue.Enqueue(new DriverOperation(
                  DriverOperationType.Read,
                  null,
                  enabledRegions));
            }

            //Create Runtime table
            if (IsSecurityProgrammingEnabled()) {
               // The runtime table step follows the region write and read entries, and it is
               // required whenever the security job process is selected.
               if (PostRegionOperations.Any(x => x is NxpLpc55S6xRuntimeTable && x.Enabled)) {
                  operationQueue.Enqueue(new DriverOperation(
                     DriverOperationType.ByteTransfer,
                     PostRegionOperations.Single(x => x is NxpLpc55S6xRuntimeTable && x.Enabled)));
               } else {
                  throw new ViperException(ErrorCodes.AlgoConfigMissing, $"DUT{NxpLpc55S69Param.DutId}, Error adding NxpLpc55S6xRuntimeTable operation.");
               }
            }

            //Read state of Config pages
            if (PostRegionOperations.Any(x => x is NxpLpc55S6xUpdateConfigPages && x.Enabled)) {
               // Config page update is mandatory in every ProgramAndVerify queue and is always its
               // last entry.
               operationQueue.Enqueue(new DriverOperation(
                  DriverOperationType.ByteTransfer,
                  PostRegionOperations.Single(x => x is NxpLpc55S6xUpdateConfigPages && x.Enabled)));
            } else {
               throw new ViperException(ErrorCodes.AlgoConfigMissing, $"DUT{NxpLpc55S69Param.DutId}, Error adding NxpLpc55S6xUpdateConfigPages operation.");
            }
         } else if (type == ExecutionFlowType.Locate) {
            // Locate needs at least one enabled region; a null or empty list is reported as an
            // invalid configuration.
            if (enabledRegions != null && enabledRegions.Length > 0) {
               operationQueue.Enqueue(new DriverOperation(
                  DriverOperationType.Locate,
                  null,
                  enabledRegions));
            } else {
               throw new ViperException(ErrorCodes.InvalidAlgoConfiguration, $"DUT{NxpLpc55S69Param.DutId}, Construct Operation Queue failed.");
            }
         }

         // For flow types other than ProgramAndVerify and Locate, nothing was enqueued and the
         // queue comes back empty.
         return operationQueue;
      }

      /// <summary>
      /// Looks up a mechanism built in Init by its CKM name, for example "CKM_AES_CMAC", and
      /// returns null for an unknown key. Init must have run, because the dictionary is created
      /// only there.
      /// </summary>
      public object GetUseCaseMechanism(string key) {
         IMechanism mechanism;
         var tryGetValue = NxpLpc55S6XMechanisms.TryGetValue(key, out mechanism);
         return tryGetValue ? mechanism : null;
      }

      /// <summary>
      /// Returns the stored attribute list itself, or null when the name is absent. A caller that
      /// modifies the list changes it for later lookups. Several names share inputs: each
      /// RSA_PUBLIC_KEY_TEMPLATE_n comes from the same call as RSA_GENERATE_PUBLIC_KEY_TEMPLATE_n,
      /// and AES_KEY_TEMPLATE passes 0 where AES_GENERATE_KEY_TEMPLATE passes 32.
      /// </summary>
      public object GetUseCaseObjectTemplate(string key) {
         List<IObjectAttribute> attributes;
         var tryGetValue = NxpLpc55S6XAttributes.TryGetValue(key, out attributes);
         return tryGetValue ? attributes : null;
      }

      /// <summary>
      /// Returns true when problems were found and false when the configuration passed. Each check
      /// appends its own DriverValidationError and carries on, so a single call reports every
      /// problem.
      /// </summary>
      public override bool Validate(ref Collection<DriverValidationError> errors) {
         var errorList = false;

         // Plain assignment, so this must stay the first check; every later check only sets the
         // flag or ORs into it.
         errorList = ValidateOperations(ref errors, PreRegionOperations, PreRegionOperationsSet2, PostRegionOperations, PostRegionOperationsSet2);

         // Check that SB2.1 Image type is selected with Security Provisioning job process
         if ((ImageTypeOptions.EncSignedImage == NxpLpc55S6xSecurityData.ImageType) && !IsSecurityProgrammingEnabled()) {
            // Invalid configuration
            errors.Add(new DriverValidationError(ErrorCodes.AlgoConfigError, "'AES-256 encrypted and RSA Signed Image in SB2.1 format' option is available only with 'Security Provisioning and Verification' Job Process Selection."));
            errorList = true;
         }

         // Check Start address for Serial Data
         if (NxpLpc55S6xSecurityData.UseSerialDataInCustomDef) {
            // Accepted start addresses run from CmpaAddress + 0x100 up to, but not including,
            // CmpaAddress + 0x1E0. With CmpaAddress 0x9E400 that is 0x9E500 through 0x9E5DF:
            // 0x9E4FF fails the first test and 0x9E5E0 fails the second.
            if ((NxpLpc55S6xSecurityData.SerialDataStartAddress < (CmpaAddress + 0x100)) ||
                !(NxpLpc55S6xSecurityData.SerialDataStartAddress < (CmpaAddress + 0x100 + 0xE0))) {
               // Invalid configuration
               var message = string.Format("Invalid 'Start address' value for Serial Data in CMPA. Valid values are in range [0x{0:X} .. 0x{1:X}].", CmpaAddress + 0x100, CmpaAddress + 0x100 + 0xE0 - 1);
               errors.Add(new DriverValidationError(ErrorCodes.AlgoConfigError, message));
               errorList = true;
            }
         }

         // The config regions run their own checks, and |= keeps an earlier true even when these
         // report nothing.
         errorList |= NxpLpc55S6XCfpa.Validate(ref errors);
         errorList |= NxpLpc55S6XCmpa.Validate(ref errors);

         // One flag per Prince region; the checks below report "no key generated" for a false
         // flag. Index i pairs with princeBorderAddr[i], the exclusive upper address of region i.
         List<bool> princeRegions = new List<bool> {NxpLpc55S6xSecurityData.PrinceRegion0, NxpLpc55S6xSecurityData.PrinceRegion1, NxpLpc55S6xSecurityData.PrinceRegion2};
         List<uint> princeBorderAddr = new List<uint>();

         // The border table is chosen by flash size. For this device McuFlashSize is 0x9DE00 =
         // 646656, exactly 631.5 * 1024, so the fourth branch applies.
         if (McuFlashSize <= (128 * 1024)) {
            princeBorderAddr.Add(128 * 1024);
         } else if (McuFlashSize <= (256 * 1024)) {
            princeBorderAddr.Add(256 * 1024);
         } else if (McuFlashSize <= (512 * 1024)) {
            princeBorderAddr.Add(256 * 1024);
            princeBorderAddr.Add(512 * 1024);
         } else if (McuFlashSize <= (uint) (631.5 * 1024)) {
            // For this device the borders become 0x40000, 0x80000 and (632 - 8) * 1024 = 0x9C000,
            // one per region flag.
            princeBorderAddr.Add(256 * 1024);
            princeBorderAddr.Add(512 * 1024);
            princeBorderAddr.Add((632 - 8) * 1024);
         } else {
            // Invalid Flash size
            var message = string.Format("Not supported Flash size (0x{0:X8}) for Prince Encryption.", McuFlashSize);
            errors.Add(new DriverValidationError(ErrorCodes.AlgoConfigError, message));
            errorList = true;
         }

         // Prepare array for counting how many files are included per each Prince Region
         List<int> fileInPrinceReqion = new List<int>();
         // Per-region file counters, one per flag, all starting at zero. Only files that start
         // inside a region whose flag is true are counted.
         for (int index = 0; index < princeRegions.Count; index++) {
            fileInPrinceReqion.Add(0);
         }

         // For each file in code flash apply follwing checks:
         for (int memRangeIndex = 0; memRangeIndex < MemoryRanges.Count; memRangeIndex++) {
            // Each memory range is one loaded file; its byte offset and length are cast to uint
            // for the address arithmetic below.
            uint memRangeOffset = (uint) MemoryRanges[memRangeIndex].StartByteOffset;
            uint memRangeLength = (uint) MemoryRanges[memRangeIndex].ByteLength;
            // Only ranges starting below the CFPA scratch address, 0x9DE00, are checked here as
            // Code Flash; ranges at or above it skip all of these checks.
            if (memRangeOffset < CfpaScratchAddress) {
               if (NxpLpc55S6xSecurityData.FirmwareProtection) {
                  // When 'Firmware Protection on Chip' is enabled:
                  // - Check that each file is starting at 8K boundry
                  if ((memRangeOffset % NxpLpc55S6xConstants.PRINCE_SUB_REGION_LENGTH) != 0) {
                     // Invalid Offset
                     var message = string.Format("Invalid Offset (0x{0:X8}) for object in Code Flash. When 'Firmware Protection on Chip' is enabled, offset shall be aligned to 8KB (0x2000).", memRangeOffset);
                     errors.Add(new DriverValidationError(ErrorCodes.AlgoConfigError, message));
                     errorList = true;
                  }

                  // Borders ascend, so the first border above the offset marks the region the file
                  // starts in, and the break stops after that one. For example, offset 0x42000 is
                  // not below 0x40000 but is below 0x80000, so index 1 is checked.
                  for (int princeBorderIndex = 0; princeBorderIndex < princeRegions.Count; princeBorderIndex++) {
                     // Check that Princed regions match Memory regions. If not, then one file is splitted accross more regions
                     if (memRangeOffset < princeBorderAddr[princeBorderIndex]) {
                        // A file in a region whose flag is false is an error. Otherwise the file
                        // is counted for the one-file-per-region check after the loop.
                        if (true != princeRegions[princeBorderIndex]) {
                           // Invalid configuration
                           var message = string.Format("No Key generated for Prince Region {0} (file at offset 0x{1:X8}). When 'Firmware Protection on Chip' is enabled, Prince Region Key shall be generated for each Prince Region covered by a file in CodeFlash.", princeBorderIndex, memRangeOffset);
                           errors.Add(new DriverValidationError(ErrorCodes.AlgoConfigError, message));
                           errorList = true;
                        } else {
                           // Count files in current region
                           fileInPrinceReqion[princeBorderIndex]++;
                        }

                        // Chech that each file is included in only one princed region
                        if ((princeBorderAddr[princeBorderIndex] < memRangeOffset + memRangeLength) && (ImageTypeOptions.EncSignedImage != NxpLpc55S6xSecurityData.ImageType)) {
                           // Invalid configuration
                           var message = string.Format("Invalid length(0x{0:X8}) for file at offset 0x{1:X8}. When 'Firmware Protection on Chip' is enabled, each file shall be included in only one Prince Region.", memRangeLength, memRangeOffset);
                           errors.Add(new DriverValidationError(ErrorCodes.AlgoConfigError, message));
                           errorList = true;
                        }

                        // The span test before this break compares the file end against the region
                        // border. Offset 0x3C000 with length 0x4000 ends exactly at 0x40000 and
                        // passes, while length 0x6000 ends at 0x42000 and fails. SB2.1 images
                        // (EncSignedImage) are exempt from this test and from the length test
                        // below.
                        break;
                     }
                  }

                  // Check that one file is not splitted accross different regions
                  if ((ImageTypeOptions.EncSignedImage != NxpLpc55S6xSecurityData.ImageType) && ((((uint) MemoryRanges[memRangeIndex].ByteLength) % NxpLpc55S6xConstants.PRINCE_SUB_REGION_LENGTH) != 0)) {
                     // Invalid configuration
                     var message = string.Format("Invalid length (0x{0:X8}) for object in Code Flash. When 'Firmware Protection on Chip' is enabled, length of object (file) shall be multiple of 8KB (0x2000).", (uint) MemoryRanges[memRangeIndex].ByteLength);
                     // Lengths must be whole Prince sub-regions. A length of 0x3000, for example,
                     // fails against the 8KB unit the message quotes.
                     errors.Add(new DriverValidationError(ErrorCodes.AlgoConfigError, message));
                     errorList = true;
                  }
               } else {
                  // When 'Firmware Protection on Chip' is disabled:
                  // - Check that files are starting at 512 boundry
                  if ((memRangeOffset % 0x0200) != 0) {
                     // Invalid Offset
                     var message = string.Format("Invalid Offset (0x{0:X8}) for object in Code Flash. Offset shall be aligned to 512 (0x200) bytes.", memRangeOffset);
                     // Without firmware protection only 512-byte alignment is needed: 0x1200
                     // passes, while 0x1100 leaves a remainder of 0x100 and fails.
                     errors.Add(new DriverValidationError(ErrorCodes.AlgoConfigError, message));
                     errorList = true;
                  }
               }
            }
         }

         // Check that only one file is included per Prince Region
         for (int index = 0; index < fileInPrinceReqion.Count; index++) {
            // Counters grow only while FirmwareProtection is on, so a count above one means at
            // least two files start in the same region. For example, files at 0x0 and 0x2000 both
            // fall below 0x40000 and give region 0 a count of 2.
            if (fileInPrinceReqion[index] > 1) {
               if (NxpLpc55S6xSecurityData.FirmwareProtection) {
                  // Invalid configuration
                  var message = string.Format("When 'Firmware Protection on Chip' is enabled, multiple files (#{0}) in the same Prince Region (#{1}) are not allowed.", fileInPrinceReqion[index], index);
                  errors.Add(new DriverValidationError(ErrorCodes.AlgoConfigError, message));
                  errorList = true;
               }
            }
         }

         // True means at least one error was added to the collection.
         return errorList;
      }

      /// <summary>
      /// Builds the per-device report as JSON holding Version 2, a DeviceAttributes object and a
      /// KeysAndCertificates object, with every value a string. It must run after the queue has
      /// filled the shared data objects, and it resets both objects before returning, so a repeated
      /// call without a new run reports reset values.
      /// </summary>
      public override String CollectDeviceInfo()
      {
         // Both dictionaries use Add, which throws on a repeated key. Every key below is either
         // fixed or numbered by loop index, so each is added at most once.
         var deviceAttributes = new Dictionary<string, string>();
         var keysAndCertificates = new Dictionary<string, string>();

         // UUID is added only when the device data holds one; the bytes are rendered with
         // ConvertByteToString and trimmed.
         if (NxpLpc55S69Data.UniqueDeviceId != null) { deviceAttributes.Add("UUID", ConvertByteToString(NxpLpc55S69Data.UniqueDeviceId).Trim()); }

         // Collect only if Security Provisioning job process is selected
         if (IsSecurityProgrammingEnabled())
         {
            // The CFPA version appears only for the security job process, as eight uppercase hex
            // digits; a value of 2, for example, becomes "00000002".
            deviceAttributes.Add("CFPAVersion", NxpLpc55S6xSecurityData.CfpaVersion.ToString("X8"));
         }

         // Collect only with dialog configration
         if (ReadAndLog)
         {
            // These attributes appear only when ReadAndLog is set. Each nullable value is skipped
            // when null, while FlashSize is always written in that case.
            if (NxpLpc55S69Data.SystemDevId != null) { deviceAttributes.Add("SystemDevId", ConvertByteToString(NxpLpc55S69Data.SystemDevId).Trim()); }
            if (NxpLpc55S69Data.BootloaderVersion != null) { deviceAttributes.Add("BootloaderVersion", NxpLpc55S69Data.BootloaderVersion.Trim()); }
            if (NxpLpc55S69Data.ProtocolVersion != null) { deviceAttributes.Add("ProtocolVersion", NxpLpc55S69Data.ProtocolVersion.Trim()); }
            deviceAttributes.Add("FlashSize", NxpLpc55S69Data.FlashSize.ToString());
         }

         // All collected information should be presented in HEX ASCII format
         bool readState = NxpLpc55S6xSecurityData.IsRuntimeTableEnabled;
         // In KeysAndCertificates every key is always added, and absent values are written as the
         // string "00", so a consumer always finds the same key set.
         keysAndCertificates.Add("StatusOfRuntimeTable", readState ? "Provisioned" : "NotProvisioned");
         // The start address is formatted as 0x plus eight hex digits; 0x12345, for example,
         // becomes "0x00012345".
         keysAndCertificates.Add("RuntimeTableStartAddress", readState ? String.Format("0x{0:X8}", NxpLpc55S6xSecurityData.RuntimeTblStartAddr) : "00");
         keysAndCertificates.Add("RuntimeTableHash", readState ? ((NxpLpc55S6xSecurityData.RuntimeTblHash != null) ? ConvertByteToString(NxpLpc55S6xSecurityData.RuntimeTblHash) : "00") : "00");

         // Entries are numbered from 1, so index 0 yields StatusOfKeypair1, Keypair1Type and so
         // on. readState is reused, first for the keypair and then for its certificate.
         for (int ix = 0; ix < AlgoConst.NUMBER_OF_KEYPAIRS; ix++)
         {
            readState = NxpLpc55S6xSecurityData.IsKeypairEnabled[ix];
            keysAndCertificates.Add("StatusOfKeypair" + (ix + 1), readState ? "Provisioned" : "Not provisioned");
            keysAndCertificates.Add("Keypair" + (ix + 1) + "Type", readState ? NxpLpc55S6xSecurityData.KeypairType[ix].ToString() : "00");
            keysAndCertificates.Add("Keypair" + (ix + 1) + "Source", readState ? "Generated in HSM, per Device" : "00");
            keysAndCertificates.Add("Keypair" + (ix + 1) + "Public", readState ? ((NxpLpc55S6xSecurityData.KeypairPublic[ix] != null) ? ConvertByteToString(NxpLpc55S6xSecurityData.KeypairPublic[ix]) : "00") : "00");

            readState = NxpLpc55S6xSecurityData.IsKeypairCertEnabled[ix];
            keysAndCertificates.Add("StatusOfKeypairCertificate" + (ix + 1), readState ? "Provisioned" : "Not provisioned");
            keysAndCertificates.Add("KeypairCertificate" + (ix + 1) + "Data", readState ? ((NxpLpc55S6xSecurityData.KeypairCertData[ix] != null) ? ConvertByteToString(NxpLpc55S6xSecurityData.KeypairCertData[ix]) : "00") : "00");
         }

         for (int ix = 0; ix < AlgoConst.NUMBER_OF_SYMM_KEYS; ix++)
         {
            // A symmetric key counts as provisioned when its source is anything other than
            // NotConfigured. The source enum name is written in both cases.
            keysAndCertificates.Add("StatusOfSymmetricKey" + (ix + 1), (NxpLpc55S6xSecurityData.SymmKeySrc[ix] != SymmKeySource.NotConfigured) ? "Provisioned" : "Not provisioned");
            keysAndCertificates.Add("SymmetricKey" + (ix + 1) + "Source", NxpLpc55S6xSecurityData.SymmKeySrc[ix].ToString());
         }

         // User certificate data falls back to "00" both when the certificate is disabled and when
         // its data is null.
         for (int ix = 0; ix < AlgoConst.NUMBER_OF_USERCERT; ix++)
         {
            keysAndCertificates.Add("StatusOfUserCertificate" + (ix + 1), NxpLpc55S6xSecurityData.IsUserCertEnabled[ix] ? "Provisioned" : "Not provisioned");
            keysAndCertificates.Add("UserCertificate" + (ix + 1) + "Data", NxpLpc55S6xSecurityData.IsUserCertEnabled[ix] ? ((NxpLpc55S6xSecurityData.UserCertData[ix] != null) ? ConvertByteToString(NxpLpc55S6xSecurityData.UserCertData[ix]) : "00") : "00");
         }
         keysAndCertificates.Add("SerialDataInCmpaCustomerDefined", NxpLpc55S6xSecurityData.UseSerialDataInCustomDef ? "Yes" : "No");

         // An anonymous object serialized with Json.NET; its property names become the JSON keys
         // Version, DeviceAttributes and KeysAndCertificates.
         var jsonString = JsonConvert.SerializeObject(new { Version = 2, DeviceAttributes = deviceAttributes, KeysAndCertificates = keysAndCertificates });
         // Reset comes after serialization, so the JSON already holds the values when both objects
         // are cleared for the next device.
         NxpLpc55S69Data.Reset();
         NxpLpc55S6xSecurityData.Reset();
         return (jsonString);
      }

      #endregion

      #region property management

      /// <summary>
      /// Dictionary of use-case mechanism objects
      /// </summary>
      [XmlIgnore]
      public Dictionary<string, IMechanism> NxpLpc55S6XMechanisms;

      /// <summary>
      /// Dictionary of use-case attribute objects
      /// </summary>
      [XmlIgnore]
      public Dictionary<string, List<IObjectAttribute>> NxpLpc55S6XAttributes;
      #endregion

      /// <summary>
      /// Holds all security options. The properties below have no storage of their own and read and
      /// write through this object, so it must not be null when they are used.
      /// </summary>
      public NxpLpc55S6xSecurityData NxpLpc55S6xSecurityData { get; set; }

      /// <summary>
      /// Forwarding property. Validate rejects EncSignedImage unless the security job process is
      /// selected, and that image type also lifts the Prince span and length checks.
      /// </summary>
      [SecurityConfigurable(category: "Configure Image Type", configurationAccess: ConfigurationAccess.RunTime, doc: "Type of Image to be provisioned. Valid image types are: \n" + "'Unsigned Image' (raw Image generated by MCUXpresso IDE for LPC55(S)xx device); \n" + "'Unsigned Image with CRC' (supported by non-S versions of LPC55xxx; supported by S versions of LPC55Sxx in development life cycle state);\n" + "'RSA Signed Image' (RSASSA-PKCS1-v1.5 signed image; 2048-bit or 4096-bit RSA keys and X.509 V3 certificates);\n" + "'AES-256 encrypted and RSA Signed Image in SB2.1 format' (Nxp SB2.1 file format; AES-256 encrypted Signed Image)", userHelp: "")]
      public ImageTypeOptions ImageType {
         get { return NxpLpc55S6xSecurityData.ImageType; }
         set { NxpLpc55S6xSecurityData.ImageType = value; }
      }

      /// <summary>
      /// Forwarding property for the debug option held in the security data; CheckUuid below
      /// depends on its value.
      /// </summary>
      [SecurityConfigurable(category: "Configure Debugging Control", configurationAccess: ConfigurationAccess.RunTime, doc: "Available Debugging options:\n" + "Default Debugging - Debug Access is managed by CC_SOCU_PIN, CC_SOCU_DFLT registers in CMPA and DCFG_CC_SOCU_NS_PIN, DCFG_CC_SOCU_NS_DFLT registers in CFPA;\n" + "Authenticated Debugging - Flags in CC_SOCU_PIN (from CMPA) and DCFG_CC_SOCU_NS_PIN (from CFPA) shall be set to '0', flags in CC_SOCU_DFLT (from CMPA) and DCFG_CC_SOCU_NS_DFLT (from CFPA) shall be set to '0';\n" + "Disable Debugging - Flags in CC_SOCU_PIN (from CMPA) and DCFG_CC_SOCU_NS_PIN (from CFPA) shall be set to '1', flags in CC_SOCU_DFLT (from CMPA) and DCFG_CC_SOCU_NS_DFLT (from CFPA) shall be set to '0';")]
      public DebugOptions DebugAccess {
         get { return NxpLpc55S6xSecurityData.DebugAccess; }
         set { NxpLpc55S6xSecurityData.DebugAccess = value; }
      }

      /// <summary>
      /// Maps to UuidCheck on the security data. The DependentConfigurable attribute ties it to
      /// DebugAccess being EnableAuthenticatedDebugging.
      /// </summary>
      [SecurityConfigurable(category: "Enforce UUID Checking", configurationAccess: ConfigurationAccess.RunTime, doc: "Controls whether to enforce UUID check during Debug Credential (DC) validation. If this field is set then only DC containing a UUID attribute that is an exact match to the device can unlock the debug access.")]
      [DependentConfigurable(category: "Configure Debugging Control", condition: Condition.Equal, value: DebugOptions.EnableAuthenticatedDebugging)]
      public bool CheckUuid {
         get { return NxpLpc55S6xSecurityData.UuidCheck; }
         set { NxpLpc55S6xSecurityData.UuidCheck = value; }
      }

      /// <summary>
      /// When true, Validate enforces the serial-data start-address window and CollectDeviceInfo
      /// reports "Yes".
      /// </summary>
      [SecurityConfigurable(category: "Configure Serial Data in CMPA", configurationAccess: ConfigurationAccess.RunTime, doc: "Configure use of serial data in Customer Defined field in CMPA. Customer Defined field sits at address 0x9E500.")]
      public bool UseSerialDataInCustomDef {
         get { return NxpLpc55S6xSecurityData.UseSerialDataInCustomDef; }
         set { NxpLpc55S6xSecurityData.UseSerialDataInCustomDef = value; }
      }

      /// <summary>
      /// The documented range 0x9E500 to 0x9E5DF matches what Validate computes from CmpaAddress.
      /// Changing CmpaAddress moves the checked window but not this text.
      /// </summary>
      [SecurityConfigurable(category: "Start address", configurationAccess: ConfigurationAccess.RunTime, doc: "Start address for serial data in Customer Defined field in CMPA. Valid values are in range (0x9E500 .. 0x9E5DF).", presentation: ConfigurationPresentation.RaHex)]
      [DependentConfigurable(category: "Configure Serial Data in CMPA", condition: Condition.Equal, value: true)]
      public uint SerialDataStartAddress {
         get { return NxpLpc55S6xSecurityData.SerialDataStartAddress; }
         set { NxpLpc55S6xSecurityData.SerialDataStartAddress = value; }
      }

      /// <summary>
      /// Main memory region of LPC55Sxx
      /// </summary>
      [MemoryRegionAttribute("LPC55Sxx")]
      public NxpLpc55S6xMemRegion NxpLpc55S6XFlash { get; set; }

      /// <summary>
      /// Memory region of CFPA, used for:
      /// - CFPA page
      /// - Scratch region
      /// </summary>
      [MemoryRegionAttribute("LPC55Sxx")]
      public NxpLpc55S6xCfpaMemoryRegion NxpLpc55S6XCfpa { get; set; }

      /// <summary>
      /// Memory region for CMPA, used for CMPA Config Page
      /// </summary>
      [MemoryRegionAttribute("LPC55Sxx")]
      public NxpLpc55S6xCmpaMemoryRegion NxpLpc55S6XCmpa { get; set; }
   }
}

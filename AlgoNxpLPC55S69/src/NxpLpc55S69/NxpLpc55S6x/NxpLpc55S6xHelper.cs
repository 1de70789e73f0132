using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Security.Cryptography;
using DataIO.Viper.DriverInterface.Driver.SpecialFeature;
using DataIO.Viper.DriverInterface;
using DataIO.Logger;
using AlgoNxpLPC55S69;
using static AlgoNxpLPC55S69.NxpLPC55S69Helper;
using AlgoNxpLPC55S69.ISPProtocol;
using AlgoBase;
using AlgoSwd;
using AlgoUartDesignNxpLpc55S69;
using AlgoPhy;
using static NxpLpc55S69.NxpLpc55S6x.SwdDebugMboxCmd;
using AlgoFoundation;

namespace NxpLpc55S69.NxpLpc55S6x
{
    [Serializable]
    public static class NxpLpc55S6xHelper
    {
        /// <summary>
        /// DAIOLogger class object instance.
        /// </summary>
        private static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        public class ImageSpecialFeatureConfig : ImageSpecialFeature
        {
            public uint MaskValue;

            public ImageSpecialFeatureConfig() :
                base(0, 0, 4)
            {
                this.MaskValue = 0x00;
            }

            public ImageSpecialFeatureConfig(object defaultValue, long startByteOffset, long byteLength,
                uint maskVal) :
                base(defaultValue, startByteOffset, byteLength)
            {
                this.MaskValue = maskVal;
            }
        }

        /// <summary>
        /// Compare Byte Arrays 
        /// </summary>
        /// <param name="a">first buffer</param>
        /// <param name="b">second buffer</param>
        /// <param name="startIdx">start from ofst</param>
        /// <param name="endIdx">end in lim</param>
        /// <param name="offset">offset to be add to the index when logging error address</param>
        /// <param name="dut">dut id</param>
        /// <returns>ERROR ok or mismatch</returns>
        public static AlgoErrCode CompareByteArrays(byte[] a, byte[] b, int startIdx, int endIdx, UInt32 offset, Int32 dut)
        {
            AlgoErrCode retVal = AlgoErrCode.ERROR_OK; 

            // Do verification
            for (int i = startIdx; i < endIdx; i++)
            {
                if (a[i] != b[i])
                {
                    // Report error
                    Logger.Error($" DUT{dut}: Verify Config Page failed at address : 0x{offset +i:X8}. Value expected: 0x{a[i]:X}, received: 0x{b[i]:X}.");
                    retVal = AlgoErrCode.ERROR_VERIFY_FAILED;
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Executes command to initiate PUF Enroll
        /// </summary>
        /// <param name="param"> Input Parameters of type NxpLPC55S69Parameters </param>
        /// <param name="data"> NxpLPC55S69Data class object</param>
        /// <returns> The error code indicating the pass/fail status of the test operation. </returns>
        public static AlgoErrCode PufEnroll(NxpLPC55S69Parameters param, NxpLPC55S69Data data)
        {
            // Sanity Check
            if (null == param || null == data) { return AlgoErrCode.ERROR_PUF_COMMAND_PARAMS; }
            
            // PUF command: Enroll
            ISPKeyProvision cmdPufEnroll = new ISPKeyProvision(data.Packetizer);
            if (!cmdPufEnroll.Execute(CmdKeyProvOps.kKeyProvisioning_Operation_Enroll, 0, 0))
            {
                Logger.Error($" DUT{param.DutId}: Enroll execution failed.");
                return AlgoErrCode.ERROR_PUF_COMMAND_EXEC;
            }

            // Get command response values
            List<uint> values = cmdPufEnroll.GetResponseValues();

            // Check for correct number of response parameters
            if (2 != values.Count)
            {
                Logger.Error($" DUT{param.DutId}: Enroll command failed, parameters expected 2, parameters received {values.Count}");
                return AlgoErrCode.ERROR_PUF_COMMAND_RESPONSE;
            }

            // Check the command response status
            if (NxpConstants.ISPRespSuccess != values[0])
            {
                Logger.Error($"DUT{param.DutId}: Enroll command failed with status code {values[0]}.");
                return AlgoErrCode.ERROR_PUF_COMMAND_STATUS;
            }

            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Executes command to Set Intrinsic Key
        /// </summary>
        /// <param name="param"> Input Parameters of type NxpLPC55S69Parameters </param>
        /// <param name="data"> NxpLPC55S69Data class object</param>
        /// <param name="keyType">Key Type</param>
        /// <param name="keySize">Key Size</param>
        /// <returns> The error code indicating the pass/fail status of the test operation. </returns>
        public static AlgoErrCode SetIntrinsicKey(NxpLPC55S69Parameters param, NxpLPC55S69Data data, UInt32 keyType, UInt32 keySize)
        {
            // Sanity Check
            if (!(null != param && null != data && keyType != 0) || keySize == 0) { return AlgoErrCode.ERROR_PUF_COMMAND_PARAMS; }

            // PUF command: SetIntrinsicKey
            ISPKeyProvision cmdPufSetIntrinsicKey = new ISPKeyProvision(data.Packetizer);
            if (!cmdPufSetIntrinsicKey.Execute(CmdKeyProvOps.kKeyProvisioning_Operation_SetIntrinsicKey, keyType, keySize))
            {
                Logger.Error($" DUT{param.DutId}: SetIntrinsicKey execution failed.");
                return AlgoErrCode.ERROR_PUF_COMMAND_EXEC;
            }

            // Get command response values
            List<uint> values = cmdPufSetIntrinsicKey.GetResponseValues();

            // Check for correct number of response parameters
            if (2 != values.Count)
            {
                Logger.Error($" DUT{param.DutId}: SetIntrinsicKey command failed, parameters expected 2, parameters received {values.Count}");
                return AlgoErrCode.ERROR_PUF_COMMAND_RESPONSE;
            }

            // Check the command response status
            if (NxpConstants.ISPRespSuccess != values[0])
            {
                Logger.Error($"DUT{param.DutId}: SetIntrinsicKey command failed with status code {values[0]}.");
                return AlgoErrCode.ERROR_PUF_COMMAND_STATUS;
            }

            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Executes command to Set User Key
        /// </summary>
        /// <param name="param"> Input Parameters of type NxpLPC55S69Parameters </param>
        /// <param name="data"> NxpLPC55S69Data class object</param>
        /// <param name="keyType">Key Type</param>
        /// <param name="userKey">User Key</param>
        /// <returns> The error code indicating the pass/fail status of the test operation. </returns>
        public static AlgoErrCode SetUserKey(NxpLPC55S69Parameters param, NxpLPC55S69Data data, UInt32 keyType, byte[] userKey)
        {
            // Sanity Check
            if (!(null != param && null != data && keyType != 0 && null != userKey) || (16 !=userKey.Length && 24 != userKey.Length && 32 != userKey.Length)) { return AlgoErrCode.ERROR_PUF_COMMAND_PARAMS; }

            // PUF command: SetUserKey
            ISPKeyProvision cmdPufSetUserKey = new ISPKeyProvision(data.Packetizer);
            if (!cmdPufSetUserKey.Execute(CmdKeyProvOps.kKeyProvisioning_Operation_SetUserKey, keyType, userKey))
            {
                Logger.Error($" DUT{param.DutId}: SetUserKey execution failed.");
                return AlgoErrCode.ERROR_PUF_COMMAND_EXEC;
            }

            // Get command response values
            List<uint> values = cmdPufSetUserKey.GetResponseValues();

            // Check for correct number of response parameters
            if (2 != values.Count)
            {
                Logger.Error($" DUT{param.DutId}: SetUserKey command failed, parameters expected 2, parameters received {values.Count}");
                return AlgoErrCode.ERROR_PUF_COMMAND_RESPONSE;
            }

            // Check the command response status
            if (NxpConstants.ISPRespSuccess != values[0])
            {
                Logger.Error($"DUT{param.DutId}: SetUserKey command failed with status code {values[0]}.");
                return AlgoErrCode.ERROR_PUF_COMMAND_STATUS;
            }

            return AlgoErrCode.ERROR_OK;
        }


        /// <summary>
        /// Executes command to StorePufKeys
        /// </summary>
        /// <param name="param"> Input Parameters of type NxpLPC55S69Parameters </param>
        /// <param name="data"> NxpLPC55S69Data class object</param>
        /// <returns> The error code indicating the pass/fail status of the test operation. </returns>
        public static AlgoErrCode StorePufKeys(NxpLPC55S69Parameters param, NxpLPC55S69Data data)
        {
            // Sanity Check
            if (null == param || null == data) { return AlgoErrCode.ERROR_PUF_COMMAND_PARAMS; }

            // PUF command: WriteNonVolatile / StorePufKeys
            ISPKeyProvision cmdPufStorePufKeys = new ISPKeyProvision(data.Packetizer);
            // Key type 0 with size 16 is passed for the non-volatile store.
            if (!cmdPufStorePufKeys.Execute(CmdKeyProvOps.kKeyProvisioning_Operation_WriteNonVolatile, 0, 16))
            {
                Logger.Error($" DUT{param.DutId}: WriteNonVolatile execution failed.");
                return AlgoErrCode.ERROR_PUF_COMMAND_EXEC;
            }

            // Get command response values
            List<uint> values = cmdPufStorePufKeys.GetResponseValues();

            // Check for correct number of response parameters
            if (2 != values.Count)
            {
                Logger.Error($" DUT{param.DutId}: WriteNonVolatile command failed, parameters expected 2, parameters received {values.Count}");
                return AlgoErrCode.ERROR_PUF_COMMAND_RESPONSE;
            }

            // Check the command response status
            if (NxpConstants.ISPRespSuccess != values[0])
            {
                Logger.Error($"DUT{param.DutId}: WriteNonVolatile command failed with status code {values[0]}.");
                return AlgoErrCode.ERROR_PUF_COMMAND_STATUS;
            }

            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Executes command to reset the device
        /// </summary>
        /// <param name="param"> Input Parameters of type NxpLPC55S69Parameters </param>
        /// <param name="data"> NxpLPC55S69Data class object</param>
        /// <returns> The error code indicating the pass/fail status of the test operation. </returns>
        public static AlgoErrCode ResetDevice(NxpLPC55S69Parameters param, NxpLPC55S69Data data)
        {
            // Sanity Check
            if (null == param || null == data) { return AlgoErrCode.ERROR_COMMAND_PARAMS; }

            WriteDebugLine(DebugLevel.Warning, "Reset the device.");
            ISPReset cmdReset = new ISPReset(data.Packetizer);
            if (!cmdReset.Execute()) 
            {
                Logger.Error($" DUT{param.DutId}: Reset execution failed.");
                return AlgoErrCode.ERROR_COMMAND_EXEC;
            }

            // Get command response values
            List<uint> values = cmdReset.GetResponseValues();


            // Check for correct number of response parameters
            if (2 != values.Count)
            {
                Logger.Error($" DUT{param.DutId}: Reset command failed, parameters expected 2, parameters received {values.Count}");
                return AlgoErrCode.ERROR_COMMAND_RESPONSE;
            }

            // Check the command response status
            if (NxpConstants.ISPRespSuccess != values[0])
            {
                Logger.Error($"DUT{param.DutId}: Reset command failed with status code {values[0]}.");
                return AlgoErrCode.ERROR_COMMAND_STATUS;
            }

            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Executes command to configure the different PrinceRegion.
        /// </summary>
        /// <param name="param"> Input Parameters of type NxpLPC55S69Parameters </param>
        /// <param name="data"> NxpLPC55S69Data class object</param>
        /// <param name="princeId">princeId to be configured</param>
        /// <param name="startAddress">PrinceRegion start address</param>
        /// <param name="length">PrinceRegion length</param>
        /// <returns> The error code indicating the pass/fail status of the test operation. </returns>
        public static AlgoErrCode ConfigurePrince(NxpLPC55S69Parameters param, NxpLPC55S69Data data, 
            UInt32 princeId, UInt32 startAddress, UInt32 length)
        {
            if (null == param || null == data || princeId > 2)
            {
                return AlgoErrCode.ERROR_PRINCE_CONFIG_PARAMS1;
            }
           
            // Each region must lie inside its own window: region 0 below 0x40000, region 1 in
            // 0x40000..0x80000, region 2 in 0x80000..0x9C000. startAddress + length is uint
            // arithmetic and can wrap to a small value for very large inputs.
            if ((princeId == 0 && ((startAddress + length) > 0x0040000)) ||
                (princeId == 1 && (startAddress < 0x0040000 || (startAddress + length) > 0x80000)) ||
                (princeId == 2 && (startAddress < 0x0080000 || (startAddress + length) > 0x9c000)))
            {
                return AlgoErrCode.ERROR_PRINCE_CONFIG_PARAMS2;
            }

            //value of the PrinceRegion config word is 0x5000000<PrinceId> 
            uint controlValue = 0x50000000 + princeId;

            //use command fill-memory to write the PrinceRegion config word to 0x20007000
            ISPFillMemory cmdSetMemory1 = new ISPFillMemory(data.Packetizer);

            if (!cmdSetMemory1.Execute(0x20007000, 4, controlValue))
            {
                Logger.Error($"DUT{param.DutId}: FillMemory1 command execution failed.");
                return AlgoErrCode.ERROR_COMMAND_EXEC;
            }

            // Get the command response
            List<uint> values = cmdSetMemory1.GetResponseValues();

            // Check for correct number of response parameters
            if (2 != values.Count)
            {
                Logger.Error($" DUT{param.DutId}: FillMemory1 command failed, parameters expected 2, parameters received {values.Count}");
                return AlgoErrCode.ERROR_COMMAND_RESPONSE;
            }

            // Check the command response status
            if (NxpConstants.ISPRespSuccess != values[0])
            {
                Logger.Error( $"DUT{param.DutId}: FillMemory1 command failed with status code {values[0]}.");
                return AlgoErrCode.ERROR_COMMAND_STATUS;
            }

            WriteDebugLine(DebugLevel.Debug, $"DUT{param.DutId}: 'FillMemory 0x20007000 4 0x{controlValue:X8}' command finished successfully.");

            //use command fill-memory to write the PrinceRegion start address to 0x20007004
            ISPFillMemory cmdSetMemory2 = new ISPFillMemory(data.Packetizer);
            if (!cmdSetMemory2.Execute(0x20007004, 4, startAddress))
            {
                Logger.Error($"DUT{param.DutId}: FillMemory2 command execution failed.");
                return AlgoErrCode.ERROR_COMMAND_EXEC;
            }

            // Get the command response
            values.Clear();
            values = cmdSetMemory2.GetResponseValues();

            // Check for correct number of response parameters
            if (2 != values.Count)
            {
                Logger.Error($" DUT{param.DutId}: FillMemory2 command failed, parameters expected 2, parameters received {values.Count}");
                return AlgoErrCode.ERROR_COMMAND_RESPONSE;
            }

            // Check the command response status
            if (NxpConstants.ISPRespSuccess != values[0])
            {
                Logger.Error($"DUT{param.DutId}: FillMemory2 command failed with status code {values[0]}.");
                return AlgoErrCode.ERROR_COMMAND_STATUS;
            }

            WriteDebugLine(DebugLevel.Debug, $"DUT{param.DutId}: 'FillMemory 0x20007004 4 0x{startAddress:X8}' command finished successfully.");

            //use command fill-memory to write the PrinceRegion length to 0x20007008
            ISPFillMemory cmdSetMemory3 = new ISPFillMemory(data.Packetizer);
            if (!cmdSetMemory3.Execute(0x20007008, 4, length))
            {
                Logger.Error($"DUT{param.DutId}: FillMemory3 command execution failed.");
                return AlgoErrCode.ERROR_COMMAND_EXEC;
            }

            // Get the command response
            values.Clear();
            values = cmdSetMemory3.GetResponseValues();

            // Check for correct number of response parameters
            if (2 != values.Count)
            {
                Logger.Error($" DUT{param.DutId}: FillMemory3 command failed, parameters expected 2, parameters received {values.Count}");
                return AlgoErrCode.ERROR_COMMAND_RESPONSE;
            }

            // Check the command response status
            if (NxpConstants.ISPRespSuccess != values[0])
            {
                Logger.Error($"DUT{param.DutId}: FillMemory3 command failed with status code {values[0]}.");
                return AlgoErrCode.ERROR_COMMAND_STATUS;
            }


            WriteDebugLine(DebugLevel.Debug, $"DUT{param.DutId}: 'FillMemory 0x20007008 4 0x{length:X8}' command finished successfully.");

            //use command configure-memory to apply the config to register
            ISPConfigureMemory cmdSetPrince = new ISPConfigureMemory(data.Packetizer);
            // Memory id 0 is passed with the block address 0x20007000.
            if (!cmdSetPrince.Execute(0x20007000, 0))
            {
                Logger.Error($"DUT{param.DutId}: ConfigureMemory command execution failed.");
                return AlgoErrCode.ERROR_COMMAND_EXEC;
            }

            // Get the command response
            values = cmdSetPrince.GetResponseValues();

            // Check for correct number of response parameters
            if (2 != values.Count)
            {
                Logger.Error($" DUT{param.DutId}: ConfigureMemory command failed, parameters expected 2, parameters received {values.Count}");
                return AlgoErrCode.ERROR_COMMAND_RESPONSE;
            }

            // Check the command response status
            if (NxpConstants.ISPRespSuccess != values[0])
            {
                Logger.Error($"DUT{param.DutId}: ConfigureMemory command failed with status code {values[0]}.");
                return AlgoErrCode.ERROR_COMMAND_STATUS;
            }

            WriteDebugLine(DebugLevel.Debug, $"DUT{param.DutId}: 'ConfigureMemory 0 0x20007000' command finished successfully.");

            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Executes command to Reset the device and set it in ISP Mode
        /// </summary>
        /// <param name="api">IAlgoFpgaApi</param>
        /// <param name="param"> Input Parameters of type NxpLPC55S69Parameters </param>
        /// <param name="data"> NxpLPC55S69Data class object</param>
        /// <returns> The error code indicating the pass/fail status of the test operation. </returns>
        public static AlgoErrCode ResetDeviceAndSetIsp(IAlgoFpgaApi api, NxpLPC55S69Parameters param, NxpLPC55S69Data data)
        {
            AlgoErrCode retVal = AlgoErrCode.ERROR_OK;


            // Reset Device
            retVal = NxpLpc55S6xHelper.ResetDevice(param, data);
            if (AlgoErrCode.ERROR_OK != retVal)
            {
                Logger.Error($" DUT{param.DutId}: Reset failed with error {retVal}.");
                return retVal;
            }

            // The ISP mode entry result is not checked; the ping below is the only check that the
            // bootloader answered.
            NxpLPC55S69Helper.EnterISPMode(api);

            // Ping and Sync the device. Blocking call with a retry count of 3 and delay of 200ms between the retries.
            // Call with retries required when a Reset Device is executed.
            int retryCount = data.Packetizer.Ping(3, 200);
            // A non-zero retry count is treated as failure.
            if (0 != retryCount)
            {
                retVal = AlgoErrCode.ERROR_PING_COMMAND;
            }

            return retVal;
        }

        ///<summary>
        /// Executes SP.80038B to generate processor-dependent key given a secret base key and device unique number
        /// </summary>
        /// <param name="data"> NxpLPC55S69Data class object containing data </param>
        /// <param name="keyHandle">Key handle </param>
        /// <param name="prefix"> prefix</param>
        /// <param name="uuid"> uuid</param>
        /// <param name="postfix"> postfix</param>
        /// <param name="diversifiedKey">Diversified key output</param>
        /// <returns> The error code indicating the pass/fail status of the test operation. </returns>
        public static AlgoErrCode KdfNistSp80038B(NxpLPC55S69Data data, 
            string keyHandle, byte[] prefix, byte[] uuid, byte[] postfix, out byte[] diversifiedKey)
        {
            // The message is prefix, uuid and postfix concatenated. For example, 1 + 16 + 1 bytes
            // gives 18. Any null argument throws here.
            byte[] message = new byte[prefix.Length + uuid.Length + postfix.Length];
            Array.Copy(prefix, 0, message, 0, prefix.Length);
            Array.Copy(uuid, 0, message, prefix.Length, uuid.Length);
            Array.Copy(postfix, 0, message, prefix.Length + uuid.Length, postfix.Length);
            WriteDebugBuffer("KdfNistSp80038B message is : ", message, (DebugLevel)(Constants.HsmFuncOutput 
                | Constants.HsmFuncInput));

            diversifiedKey = null;
            try
            {
                // AES-CMAC yields exactly one AES block, which is used directly as the derived
                // key.
                diversifiedKey = data.ptr.HsmCall.Sign("CKM_AES_CMAC", keyHandle, message);
            }
            catch (Exception)
            {
                return AlgoErrCode.ERROR_HSM_SIGN;
            }

            if (null == diversifiedKey || Constants.AesBlockSize != diversifiedKey.Length)
            {
                return AlgoErrCode.ERROR_SP80038B_INVALID_KEY;
            }

            return AlgoErrCode.ERROR_OK;
        }

        ///<summary>
        /// Executes KBKDF based on NIST SP 800-108 to generate key apppended with Device unique Id
        /// </summary>
        /// <param name="data"> NxpLPC55S69Data class object containing data </param>
        /// <param name="dutId">DUT id</param>
        /// <param name="key">key derivation key</param>
        /// <param name="label">label data</param>
        /// <param name="uuid">uuid</param>
        /// <param name="keyId">key id</param>
        /// <param name="diversifiedKey">Diversified key output</param>
        /// <returns> The error code indicating the pass/fail status of the test operation. </returns>
        public static AlgoErrCode KdfNistSp800108(NxpLPC55S69Data data, Int32 dutId, byte[] key, byte[] label, 
            byte[] uuid, byte keyId, out byte[] diversifiedKey)
        {
            WriteDebugLine(DebugLevel.Debug, "DUT{0} KdfNistSp800108 keyId={1} DevUniqueId={2}",
                    dutId, keyId, NxpLPC55S69Helper.ConvertByteToString(uuid));

            diversifiedKey = null;

            if (Constants.AesKeyLen16 != key.Length)
            {
                Logger.Error($" DUT{dutId}: KdfNistSp800108 failed due to invalid KDK size");
                return AlgoErrCode.ERROR_INVALID_KDK_SIZE;
            }

            // The fixed message layout is key, counter=1, label, 0x00 separator, uuid, keyId and
            // output length 0x80 (128 bits, big endian). A single counter block suffices because
            // only 128 bits are needed.
            byte[] counter = { 0x00, 0x00, 0x00, 0x01 };
            byte[] compressionByte = { keyId };
            // Bit length is 128. 16 bytes is represented by 0x80
            byte[] bitLength = { 0x00, 0x00, 0x00, 0x80 };

            List<byte[]> byteList = new List<byte[]>();
            byteList.Add(key);
            byteList.Add(counter);
            byteList.Add(label);
            byteList.Add(new byte[] { 0x00 });
            byteList.Add(uuid);
            byteList.Add(compressionByte);
            byteList.Add(bitLength);

            byte[]  message = byteList.SelectMany(bytes => bytes).ToArray();
            WriteDebugLine(DebugLevel.Debug, "DUT{0} KdfNistSp800108 message length={1} ",
                    dutId, message.Length);

            byte[] digest = null;

            try
            {
                // The digest must be full SHA-256 length; only its first 16 bytes become the key.
                digest = data.ptr.InvokeProvideChipData(dutId, "hmac-sha256-message-authentication", "none", message);
            }
            catch (Exception e)
            {
                Logger.Error($" DUT{dutId}: KdfNistSp800108 failed due to InvokeProvideChipData with error {e.Message}");
                return AlgoErrCode.ERROR_HSM_INVOKEPROVIDECHIPDATA;
            }

            // Only the first 16 bytes of the digest are used
            if (null == digest || Constants.ReqSHA256DigestSize != digest.Length)
            {
                Logger.Error($" DUT{dutId}: KdfNistSp800108 failed due to invalid diversified key size");
                return AlgoErrCode.ERROR_SP800108_INVALID_KEY;
            }

            diversifiedKey = new byte[Constants.AesKeyLen16];
            Array.Copy(digest, 0, diversifiedKey, 0, Constants.AesKeyLen16);
            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Encrypt the key using the HSM KEK
        /// </summary>
        /// <param name="data">Object containing the data</param>
        /// <param name="dutId">DUT Id</param>
        /// <param name="keyHandle">HSM KEK key handle</param>
        /// <param name="inputKey">INPUT key to be encrypted</param>
        /// <param name="encryptedKey">Encrypted key</param>
        /// <returns>The algo error code</returns>
        public static AlgoErrCode EncryptKeyForRuntimeTable(NxpLPC55S69Data data, Int32 dutId, 
            string keyHandle, byte[] inputKey, out byte[] encryptedKey)
        {
            encryptedKey = null;

            try
            {
                encryptedKey = data.ptr.HsmCall.Encrypt("CKM_AES_CBC_PAD", keyHandle, inputKey);
            }
            catch (Exception e)
            {
                Logger.Error($" DUT{dutId}: HsmCall.Encrypt failed with exception message {e.Message}");
                return AlgoErrCode.ERROR_HSMCALL_ENCRYPT;
            }

            if (null == encryptedKey)
            {
                return AlgoErrCode.ERROR_ENCRYPTEDKEY_NULL;
            }
       
            // Round-trips the ciphertext through the HSM to confirm it decrypts back to the input
            // before the ciphertext is handed back. Note that encryptedKey stays set even when
            // this check fails.
            byte[] decryptedKey;
            AlgoErrCode retVal = DecryptKeyForRuntimeTable(data, dutId, keyHandle, encryptedKey, out decryptedKey);
            if (AlgoErrCode.ERROR_OK != retVal)
            {
               return retVal;
            }

            if (!decryptedKey.SequenceEqual(inputKey))
            {
                return AlgoErrCode.ERROR_VALIDATE_ENCRYPTEDKEY;
            }
            
            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Decrypt the key using the HSM KEK
        /// </summary>
        /// <param name="data">Object contains the data</param>
        /// <param name="dutId">DUT Id</param>
        /// <param name="keyHandle">HSM KEK key handle</param>
        /// <param name="encryptedKey">Encrypted key to be decrypted</param>
        /// <param name="decryptedKey">Decrypted key</param>
        /// <returns>The algo error code</returns>
        public static AlgoErrCode DecryptKeyForRuntimeTable(NxpLPC55S69Data data, Int32 dutId, 
            string keyHandle, byte[] encryptedKey, out byte[] decryptedKey)
        {
            // This logs encryptedKey before any null check, and the length cast to ushort
            // truncates above 65535.
            NxpLPC55S69Helper.WriteDebugBuffer("Encrypted key: ", encryptedKey, (ushort)encryptedKey.Length, 0, (DebugLevel)(Constants.HsmFuncInput 
                | Constants.HsmFuncOutput));

            decryptedKey = null;
            try
            {
                decryptedKey = data.ptr.HsmCall.Decrypt("CKM_AES_CBC_PAD", keyHandle, encryptedKey);
            }
            catch (Exception e)
            {
                Logger.Error($" DUT{dutId}: HsmCall.Decrypt failed with exception message {e.Message}");
                return AlgoErrCode.ERROR_HSMCALL_DECRYPT;
            }

            if (null == decryptedKey)
            {
                return AlgoErrCode.ERROR_DECRYPTEDKEY_NULL;
            }

            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Program the flash using non dma
        /// </summary>
        /// <param name="data">Object containing the data</param>
        /// <param name="addr">start address of the flash</param>
        /// <param name="buff">buffer of data to be programmed</param>
        /// <returns>The algo error code</returns>
        public static AlgoErrCode ProgramFlashNonDma(NxpLPC55S69Data data, uint addr, byte[] buff)
        {
            ISPWriteMemory cmdWriteMem = new ISPWriteMemory(data.Packetizer);

            if (!cmdWriteMem.Execute(buff, addr, (uint)buff.Length, 0u))
            {
                return AlgoErrCode.ERROR_PROG_FLASH_ERR1;
            }

            List<uint> values = cmdWriteMem.GetResponseValues();

            // Check for correct number of response parameters
            if (2 != values.Count)
            {
                return AlgoErrCode.ERROR_PROG_FLASH_ERR2;
            }

            // Check the command response status
            if (NxpConstants.ISPRespSuccess != values[0])
            {
                return AlgoErrCode.ERROR_PROG_FLASH_ERR3;
            }

            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Read the content of the flash using non dma
        /// </summary>
        /// <param name="data">Object containing the data</param>
        /// <param name="addr">start address of the flash to read</param>
        /// <param name="len">length of the flash to read</param>
        /// <param name="buff">buffer to contain the flash content</param>
        /// <returns>The algo error code</returns>
        public static AlgoErrCode ReadFlashNonDma(NxpLPC55S69Data data, uint addr, uint len, ref byte[] buff)
        {
            ISPReadMemory cmdReadMem = new ISPReadMemory(data.Packetizer);

            if (!cmdReadMem.Execute(addr, len, 0u))
            {
                return AlgoErrCode.ERROR_READ_FLASH_ERR1;
            }

            List<uint> values = cmdReadMem.GetResponseValues();

            // Check for correct number of response parameters
            if (2 != values.Count)
            {
                return AlgoErrCode.ERROR_READ_FLASH_ERR2;
            }

            // Check the command response status
            if (NxpConstants.ISPRespSuccess != values[0])
            {
                return AlgoErrCode.ERROR_READ_FLASH_ERR3;
            }

            // Update the buffer
            buff = cmdReadMem.GetInData();

            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Provide the length of the target RSA key component
        /// </summary>
        /// <param name="keypairType"> RSA keypair type</param>
        /// <param name="rsaComponent"> RSA key component</param>
        /// <returns> The length of the component</returns>
        public static int RsaComponentSize(KeypairType keypairType, RsaComponent rsaComponent)
        {
            switch (keypairType)
            {
                case KeypairType.Rsa512:
                    switch (rsaComponent)
                    {
                        case RsaComponent.PublicModulus: return NxpConstants.Rsa512Size64;
                        case RsaComponent.PublicExponent: return NxpConstants.Fixed24bitExponentKeysize;
                        case RsaComponent.PrivateExponent: return NxpConstants.Rsa512Size64;
                        case RsaComponent.Prime1: return NxpConstants.Rsa512Size32;
                        case RsaComponent.Prime2: return NxpConstants.Rsa512Size32;
                        case RsaComponent.Exponent1: return NxpConstants.Rsa512Size32;
                        case RsaComponent.Exponent2: return NxpConstants.Rsa512Size32;
                        case RsaComponent.Coefficient: return NxpConstants.Rsa512Size32;
                    }
                    break;
                case KeypairType.Rsa1024:
                    switch (rsaComponent)
                    {
                        case RsaComponent.PublicModulus: return NxpConstants.Rsa1024Size128;
                        case RsaComponent.PublicExponent: return NxpConstants.Fixed24bitExponentKeysize;
                        case RsaComponent.PrivateExponent: return NxpConstants.Rsa1024Size128;
                        case RsaComponent.Prime1: return NxpConstants.Rsa1024Size64;
                        case RsaComponent.Prime2: return NxpConstants.Rsa1024Size64;
                        case RsaComponent.Exponent1: return NxpConstants.Rsa1024Size64;
                        case RsaComponent.Exponent2: return NxpConstants.Rsa1024Size64;
                        case RsaComponent.Coefficient: return NxpConstants.Rsa1024Size64;
                    }
                    break;
                case KeypairType.Rsa1152:
                    switch (rsaComponent)
                    {
                        case RsaComponent.PublicModulus: return NxpConstants.Rsa1152Size144;
                        case RsaComponent.PublicExponent: return NxpConstants.Fixed24bitExponentKeysize;
                        case RsaComponent.PrivateExponent: return NxpConstants.Rsa1152Size144;
                        case RsaComponent.Prime1: return NxpConstants.Rsa1152Size72;
                        case RsaComponent.Prime2: return NxpConstants.Rsa1152Size72;
                        case RsaComponent.Exponent1: return NxpConstants.Rsa1152Size72;
                        case RsaComponent.Exponent2: return NxpConstants.Rsa1152Size72;
                        case RsaComponent.Coefficient: return NxpConstants.Rsa1152Size72;
                    }
                    break;
                case KeypairType.Rsa2048:
                    switch (rsaComponent)
                    {
                        case RsaComponent.PublicModulus: return NxpConstants.Rsa2048Size256;
                        case RsaComponent.PublicExponent: return NxpConstants.Fixed24bitExponentKeysize;
                        case RsaComponent.PrivateExponent: return NxpConstants.Rsa2048Size256;
                        case RsaComponent.Prime1: return NxpConstants.Rsa2048Size128;
                        case RsaComponent.Prime2: return NxpConstants.Rsa2048Size128;
                        case RsaComponent.Exponent1: return NxpConstants.Rsa2048Size128;
                        case RsaComponent.Exponent2: return NxpConstants.Rsa2048Size128;
                        case RsaComponent.Coefficient: return NxpConstants.Rsa2048Size128;
                    }
                    break;
                case KeypairType.Rsa3072:
                    switch (rsaComponent)
                    {
                        case RsaComponent.PublicModulus: return NxpConstants.Rsa3072Size384;
                        case RsaComponent.PublicExponent: return NxpConstants.Fixed24bitExponentKeysize;
                        case RsaComponent.PrivateExponent: return NxpConstants.Rsa3072Size384;
                        case RsaComponent.Prime1: return NxpConstants.Rsa3072Size192;
                        case RsaComponent.Prime2: return NxpConstants.Rsa3072Size192;
                        case RsaComponent.Exponent1: return NxpConstants.Rsa3072Size192;
                        case RsaComponent.Exponent2: return NxpConstants.Rsa3072Size192;
                        case RsaComponent.Coefficient: return NxpConstants.Rsa3072Size192;
                    }
                    break;
                case KeypairType.Rsa4096:
                    switch (rsaComponent)
                    {
                        case RsaComponent.PublicModulus: return NxpConstants.Rsa4096Size512;
                        case RsaComponent.PublicExponent: return NxpConstants.Fixed24bitExponentKeysize;
                        case RsaComponent.PrivateExponent: return NxpConstants.Rsa4096Size512;
                        case RsaComponent.Prime1: return NxpConstants.Rsa4096Size256;
                        case RsaComponent.Prime2: return NxpConstants.Rsa4096Size256;
                        case RsaComponent.Exponent1: return NxpConstants.Rsa4096Size256;
                        case RsaComponent.Exponent2: return NxpConstants.Rsa4096Size256;
                        case RsaComponent.Coefficient: return NxpConstants.Rsa4096Size256;
                    }
                    break;
            }
            // Returns 0 for any unlisted keypair or component, so callers must treat 0 as
            // unsupported.
            return 0;
        }

        /// <summary>
        /// Add a prefix Byte to an byte array
        /// </summary>
        /// <param name="inputArray">The byte array to add prefix </param>
        /// <param name="firstByte">The Byte to be added</param>
        public static void AddPrefixByteToArray(ref byte[] inputArray, byte firstByte)
        {
            byte[] tempArray = new byte[inputArray.Length + 1];
            inputArray.CopyTo(tempArray, 1);
            tempArray[0] = firstByte;
            inputArray = tempArray;
        }

        /// <summary>
        /// Remove the first Byte from an byte array
        /// </summary>
        /// <param name="inputArray">The byte array to remove the first byte from </param>
        private static void RemoveFirstByteFromArray(ref byte[] inputArray)
        {
            byte[] tempArray = new byte[inputArray.Length - 1];
            Array.Copy(inputArray, 1, tempArray, 0, inputArray.Length - 1);
            inputArray = tempArray;
        }

        /// <summary>
        /// Reduce the size of byte array to the expectedSize
        /// </summary>
        /// <param name="inputArray">Byte array to reduce </param>
        /// <param name="expectedSize">Expected Size</param>
        /// <returns>The status of Adjustment</returns>
        public static bool AdjustKeyComponentSize(ref byte[] inputArray, int expectedSize)
        {
            // Handles DER-style integers: a single leading 0x00 added for sign is dropped, and
            // shorter values are left-padded with zeros. Anything else longer than expectedSize is
            // rejected.
            if (null == inputArray || 0 == inputArray.Length)
                return false;

            // remove preceding 0x00 if key component is not the same expectedSize
            int currentSize = inputArray.Length;

            if (currentSize == expectedSize)
                return true;

            // remove unneccessary byte 0x00 at the beginning of the component, if inputArray is bigger by 1 byte 
            if ((currentSize == expectedSize + 1) && (0x00 == inputArray[0]))
            {
                WriteDebugLine(DebugLevel.Debug, "adjustKeyComponentSize: remove 1st byte 0x00. ");
                RemoveFirstByteFromArray(ref inputArray);
                return true;
            }

            // in some case, component might be shorter than specified key component size, then append preceding
            // byte 0x00 to make it fit into target key component size.
            if (inputArray.Length > expectedSize)
            {
                return false;
            }

            // Pads one byte at a time, reallocating the array on each pass.
            while (inputArray.Length < expectedSize)
            {
                WriteDebugLine(DebugLevel.Debug, "adjustKeyComponentSize: insert 0x00 at the beginning. ");
                AddPrefixByteToArray(ref inputArray, 0x00);
            }

            return true;
        }

        /// <summary>
        /// Calculate the size of PublicKey Tag
        /// </summary>
        /// <param name="keypairType"> RSA keypair type</param>
        /// <returns>The size of PublicKey Tag</returns>
        public static int PublicKeySize(KeypairType keypairType)
        {
            // ECC sizes are uncompressed points: 1 + 2 * coordinate bytes. For example, P-256
            // gives 1 + 2*32 = 65 and P-521 gives 1 + 2*66 = 133. RSA sizes are the modulus
            // length.
            switch (keypairType)
            {
                case KeypairType.EccP192:
                case KeypairType.EccSecp192k1:
                    return 49;
                case KeypairType.EccP224:
                case KeypairType.EccSecp224k1:
                    return 57;
                case KeypairType.EccP256:
                case KeypairType.EccBrainpool256:               
                case KeypairType.EccSecp256k1:
                    return 65;
                case KeypairType.EccP384:
                case KeypairType.EccBrainpool384:                  
                    return 97;
                case KeypairType.EccBrainpool512:
                    return 129;
                case KeypairType.EccP521:
                    return 133;                    
                case KeypairType.Rsa512:
                    return NxpConstants.Rsa512Size64;
                case KeypairType.Rsa1024:
                    return NxpConstants.Rsa1024Size128;
                case KeypairType.Rsa1152:
                    return NxpConstants.Rsa1152Size144;
                case KeypairType.Rsa2048:
                    return NxpConstants.Rsa2048Size256;
                case KeypairType.Rsa3072:
                    return NxpConstants.Rsa3072Size384;
                case KeypairType.Rsa4096:
                    return NxpConstants.Rsa4096Size512;
            }
            return 0;
        }

        /// <summary>
        /// Execute Erase Flash all Command
        /// </summary>
        /// <param name="data">Object containing the data</param>
        /// <returns>The algo error code</returns>
        public static AlgoErrCode EraseAllFlash(NxpLPC55S69Data data)
        {
            ISPFlashEraseAll cmdEraseFlash = new ISPFlashEraseAll(data.Packetizer);

            if (!cmdEraseFlash.Execute(0u))
            {
                return AlgoErrCode.ERROR_ERASE_ALL_FLASH_ERR1;
            }

            List<uint> values = cmdEraseFlash.GetResponseValues();

            // Check for correct number of response parameters
            if (2 != values.Count)
            {
                return AlgoErrCode.ERROR_ERASE_ALL_FLASH_ERR2;
            }

            // Check the command response status
            if (NxpConstants.ISPRespSuccess != values[0])
            {
                return AlgoErrCode.ERROR_ERASE_ALL_FLASH_ERR3;
            }

            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Execute Erase Flash region Command
        /// </summary>
        /// <param name="data">Object containing the data</param>
        /// <param name="addr">Start address</param>
        /// <param name="len">Length to erase</param>
        /// <returns>The algo error code</returns>
        public static AlgoErrCode EraseFlashRegion(NxpLPC55S69Data data, UInt32 addr, UInt32 len)
        {
            ISPFlashEraseRegion cmdEraseFlash = new ISPFlashEraseRegion(data.Packetizer);

            if (!cmdEraseFlash.Execute(addr, len))
            {
                return AlgoErrCode.ERROR_ERASE_FLASH_REGION_ERR1;
            }

            List<uint> values = cmdEraseFlash.GetResponseValues();

            // Check for correct number of response parameters
            if (2 != values.Count)
            {
                // Region erase reuses the erase-all error codes for response failures.
                return AlgoErrCode.ERROR_ERASE_ALL_FLASH_ERR2;
            }

            // Check the command response status
            if (NxpConstants.ISPRespSuccess != values[0])
            {
                return AlgoErrCode.ERROR_ERASE_ALL_FLASH_ERR3;
            }

            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// SWD_Write32/SWD_Read32 return true on failure here, so a true result maps to
        /// ERROR_SWD_COMM.
        /// </summary>
        public static AlgoErrCode SendDebugMboxCmd(NxpLPC55S69Parameters swdParam, AlgoNxpDebugMboxCmd cmd)
        {
            AlgoErrCode retVal = AlgoErrCode.ERROR_OK;

            if (true == swdParam.AlgoUartDesignNxpLpc55S69.SWD_Write32(SwdDebugMboxCmd.SWD_AP_REQUEST_WR, (UInt32)cmd))
            {
                retVal = AlgoErrCode.ERROR_SWD_COMM;
            }
            else
            {
                // Gives the mailbox 50 ms to process the command before the return register is
                // read.
                Thread.Sleep(50);
                UInt32 debugMboxCsw = 0;
                if (true == swdParam.AlgoUartDesignNxpLpc55S69.SWD_Read32(SwdDebugMboxCmd.SWD_AP_RETURN_RD, ref debugMboxCsw) ||
                   true == swdParam.AlgoUartDesignNxpLpc55S69.SWD_Read32(SwdCommand.SWD_DP_RDBUFF_RD, ref debugMboxCsw))
                {
                    retVal = AlgoErrCode.ERROR_SWD_COMM;
                }
                else
                {
                    // Debug Mailbox completed Successfully
                    UInt32 respLen =  ((debugMboxCsw >> 16) & 0x7FFF);
                    UInt32 respSts = (debugMboxCsw & 0xFFFF);
                    if (respLen != 0)
                    {
                        retVal = AlgoErrCode.ERROR_INVALID_RESPONSE_LEN;
                    }
                    else if (respSts != 0)
                    {
                        retVal = AlgoErrCode.ERROR_INVALID_RESPONSE_STATUS;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Brings up the SWD port, selects the debug mailbox AP and sends START_DM_AP, BULK_ERASE,
        /// SET_FA_MODE and EXIT_DM_AP in that order. As in the caller, failures are logged and
        /// recorded but never stop the sequence, so later steps run on a port that may not be
        /// ready.
        /// </summary>
        public static AlgoErrCode SetFaultAnalysisMode(NxpLPC55S69Parameters param)
        {
            AlgoErrCode retVal = AlgoErrCode.ERROR_OK;

            param.AlgoUartDesignNxpLpc55S69.SWD_Init();
            Thread.Sleep(100);

            UInt32 swdOut = 0;
            if (true == param.AlgoUartDesignNxpLpc55S69.SWD_Read32(SwdCommand.SWD_DP_IDCODE_RD, ref swdOut))
            {
                Logger.Error($" DUT{param.DutId} Error while reading SWD IDCODE");
                retVal = AlgoErrCode.ERROR_READ_IDCODE;
            }
            Logger.Info($" DUT{param.DutId} SWD IDCODE is 0x{swdOut:X}");

            // Clears the sticky compare, error and overrun flags so that earlier faults do not
            // make the following DP/AP accesses fail.
            UInt32 abortVal = SwdRegisterBits.SWD_DP_ABORT_STKCMPCLR | SwdRegisterBits.SWD_DP_ABORT_STKERRCLR | SwdRegisterBits.SWD_DP_ABORT_ORUNERRCLR;
            if (true == param.AlgoUartDesignNxpLpc55S69.SWD_Write32(SwdCommand.SWD_DP_ABORT_WR, abortVal))
            {
                Logger.Error($" DUT{param.DutId}: Error while clearing SWD errors/stick flags ");
                retVal = AlgoErrCode.ERROR_CLEAR_STICKY_BITS;
            }

            UInt32 swdPowerUpVal = SwdRegisterBits.SWD_DP_CTRLSTAT_CSYSPWRUPREQ | SwdRegisterBits.SWD_DP_CTRLSTAT_CDBGPWRUPREQ;
            if (true == param.AlgoUartDesignNxpLpc55S69.SWD_Write32(SwdCommand.SWD_DP_CTRLSTAT_WR, swdPowerUpVal))
            {
                Logger.Error($" DUT{param.DutId}: Error SWD powerup chip ");
                retVal = AlgoErrCode.ERROR_SWD_POWERUP;
            }

            UInt32 swdMailboxIdr = 0;
            // The AP IDR is read through a posted read: the AP read returns stale data and the
            // real value comes from the following RDBUFF read. The same pattern is used for every
            // AP read in this file.
            if (true == param.AlgoUartDesignNxpLpc55S69.SWD_Write32(SwdCommand.SWD_DP_SELECT_WR, 0x20000F0) ||
                true == param.AlgoUartDesignNxpLpc55S69.SWD_Read32(SwdCommand.SWD_AP_IDR_RD, ref swdMailboxIdr) ||
                true == param.AlgoUartDesignNxpLpc55S69.SWD_Read32(SwdCommand.SWD_DP_RDBUFF_RD, ref swdMailboxIdr))
            {
                Logger.Error($" DUT{param.DutId}: Error while reading Debug Mailbox IDR");
                retVal = AlgoErrCode.ERROR_READ_MAILBOX_IDR;
            }
            Logger.Info($" DUT{param.DutId} Debug Mailbox IDR is 0x{swdMailboxIdr:X}");

            // Use DM AP for debug mailbox access
            param.ApSelectInitVal = 0x02000000;
            if (true == param.AlgoUartDesignNxpLpc55S69.SWD_Write32(SwdCommand.SWD_DP_SELECT_WR, param.ApSelectInitVal))
            {
                Logger.Error($" DUT{param.DutId}: Error while selecting DMP AP index 2");
                retVal = AlgoErrCode.ERROR_SELECT_DM_AP;
            }

            // 0x21 sets both RESYNC_REQ and CHIP_RESET_REQ in the mailbox CSW, which resets the
            // chip into mailbox mode.
            if (true == param.AlgoUartDesignNxpLpc55S69.SWD_Write32(SwdDebugMboxCmd.SWD_AP_CSW_WR, 0x21))
            {
                Logger.Error($" DUT{param.DutId}: Error while setting DM RESYNC_REQ + CHIP_RESET_REQ");
                retVal = AlgoErrCode.ERROR_RESYNC_REQ;
            }

            // Resync sequence: should be polled at AP0xD0 until it
            // reads normal control bits(0x00000xxx)
            Thread.Sleep(30);
            // The loop starts at MaxValue so it runs at least once. It stops when the low byte of
            // CSW reads zero, or after 10 polls of 30 ms each. Hitting the limit is not reported
            // as an error.
            UInt32 dmCtrl = UInt32.MaxValue;
            UInt32 pollCntr = 0;
            while (dmCtrl != 0 && pollCntr < 10)
            {
                if (true == param.AlgoUartDesignNxpLpc55S69.SWD_Read32(SwdCommand.SWD_AP_CSW_RD, ref dmCtrl) ||
                    (true == param.AlgoUartDesignNxpLpc55S69.SWD_Read32(SwdCommand.SWD_DP_RDBUFF_RD, ref dmCtrl)))
                {
                    Logger.Error($" DUT{param.DutId}: Error while polling CSW register");
                    retVal = AlgoErrCode.ERROR_POLLING_CSW;
                }
                Logger.Info($" DUT{param.DutId} CSW is 0x{dmCtrl:X}");
                dmCtrl &= 0xFF;
                Thread.Sleep(30);
                pollCntr++;
            }

            if (AlgoErrCode.ERROR_OK != SendDebugMboxCmd(param, AlgoNxpDebugMboxCmd.START_DM_AP))
            {
                Logger.Error($" DUT{param.DutId}: START_DM_AP command failed");
                retVal = AlgoErrCode.ERROR_START_DM_AP;
            }

            if (AlgoErrCode.ERROR_OK != SendDebugMboxCmd(param, AlgoNxpDebugMboxCmd.BULK_ERASE))
            {
                Logger.Error($" DUT{param.DutId}: BULK_ERASE command failed");
                retVal = AlgoErrCode.ERROR_SET_FA_MODE;
            }

            if (AlgoErrCode.ERROR_OK != SendDebugMboxCmd(param, AlgoNxpDebugMboxCmd.SET_FA_MODE))
            {
                Logger.Error($" DUT{param.DutId}: SET_FA_MODE command failed");
                retVal = AlgoErrCode.ERROR_SET_FA_MODE;
            }

            if (AlgoErrCode.ERROR_OK != SendDebugMboxCmd(param, AlgoNxpDebugMboxCmd.EXIT_DM_AP))
            {
                Logger.Error($" DUT{param.DutId}: EXIT_DM_AP command failed");
                retVal = AlgoErrCode.ERROR_EXIT_DM_AP;
            }

            return retVal;
        }

        /// <summary>
        /// Deliberately leaves the part unusable: erases flash, overwrites the key store with fixed
        /// or intrinsic keys, rewrites CFPA and CMPA, power-cycles and enters fault analysis mode.
        /// Each step runs even when an earlier one fails, so as much of the sequence as possible is
        /// applied; the returned code is that of the last failing step.
        /// </summary>
        public static AlgoErrCode PutModuleInUnusableState(NxpLPC55S69Parameters param, NxpLPC55S69Data data)
        {
            AlgoErrCode retVal = AlgoErrCode.ERROR_OK;
            
            // Erase the Flash
            if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.EraseAllFlash(data))
            {
                retVal = AlgoErrCode.ERROR_PUTMODULEINUNUSABLESTATE_ERR1;
            }

            // Enroll the device
            if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.PufEnroll(param, data))
            {
                retVal = AlgoErrCode.ERROR_PUTMODULEINUNUSABLESTATE_ERR7;
            }

            // Write the key to PUF
            if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.SetUserKey(param, data, 11,
                NxpLPC55S69Helper.Initialize(new byte[Constants.AesKeyLen32], 0xFF)))
            {
                retVal = AlgoErrCode.ERROR_PUTMODULEINUNUSABLESTATE_ERR8;
            }

            // Write the key to PUF
            if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.SetUserKey(param, data, 3,
                NxpLPC55S69Helper.Initialize(new byte[Constants.AesKeyLen32], 0xFF)))
            {
                retVal = AlgoErrCode.ERROR_PUTMODULEINUNUSABLESTATE_ERR9;
            }                

            // Write the key to PUF
            if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.SetIntrinsicKey(param, data,
                12, NxpConstants.PufKeySize16))
            {
                retVal = AlgoErrCode.ERROR_PUTMODULEINUNUSABLESTATE_ERR10;
            }

            // Write the key to PUF
            if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.SetIntrinsicKey(param, data,
                7, NxpConstants.PufKeySize16))
            {
                retVal = AlgoErrCode.ERROR_PUTMODULEINUNUSABLESTATE_ERR11;
            }

            // Write the key to PUF
            if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.SetIntrinsicKey(param, data,
                8, NxpConstants.PufKeySize16))
            {
                retVal = AlgoErrCode.ERROR_PUTMODULEINUNUSABLESTATE_ERR12;
            }

            // Write the key to PUF
            if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.SetIntrinsicKey(param, data,
                9, NxpConstants.PufKeySize16))
            {
                retVal = AlgoErrCode.ERROR_PUTMODULEINUNUSABLESTATE_ERR13;
            }
            
            // Write the key to PUF
            if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.StorePufKeys(param, data))
            {
                retVal = AlgoErrCode.ERROR_PUTMODULEINUNUSABLESTATE_ERR14;
            }
            
            // Read the CFPA page
            byte[] readBuff = new byte[NxpConstants.CfpaSize512];
            if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.ReadFlashNonDma(data, param.CfpaScratchAddress, (uint)readBuff.Length, ref readBuff))
            {
                retVal = AlgoErrCode.ERROR_PUTMODULEINUNUSABLESTATE_ERR2;
            }

            // Program CFPA again
            byte[] writeCfpaBuff = NxpLPC55S69Helper.Initialize(new byte[NxpConstants.CfpaSize512], 0x00);
            // CFPA pages are written with a sequence number one higher than the page read back. If
            // the read failed, readBuff is still the zero-filled array it was created as (or
            // whatever the read returned), so the value written is then 1 or that value plus one.
            UInt32 sequenceNumber = BitConverter.ToUInt32(readBuff, 4);
            // Adding one wraps from 0xFFFFFFFF to 0, since the addition is unchecked uint
            // arithmetic.
            byte[] bytesToCopy = BitConverter.GetBytes(sequenceNumber + 1);
            Buffer.BlockCopy(bytesToCopy, 0, writeCfpaBuff, 4, 4);
            // Each 4-byte group here and in CMPA below is written as value, inverted value pairs.
            // For example, 0x02 sits opposite 0xFD and 0x80 opposite 0x7F, so changing one byte of
            // a pair without its partner leaves a mismatched pair.
            writeCfpaBuff[32] = 0xFF;
            writeCfpaBuff[33] = 0x02;
            writeCfpaBuff[34] = 0x00;
            writeCfpaBuff[35] = 0xFD;
            writeCfpaBuff[36] = 0x80;
            writeCfpaBuff[37] = 0x00;
            writeCfpaBuff[38] = 0x7F;
            writeCfpaBuff[39] = 0xFF;
            if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.ProgramFlashNonDma(data, param.CfpaScratchAddress, writeCfpaBuff))
            {
                retVal = AlgoErrCode.ERROR_PUTMODULEINUNUSABLESTATE_ERR3;
            }

            // Program CMPA
            byte[] writeCmpaBuff = NxpLPC55S69Helper.Initialize(new byte[NxpConstants.CmpaSize512], 0x00);            
            // CMPA fields are placed relative to offset 16; the bytes at 16+0..16+7 repeat the
            // value/inverse pattern used in CFPA.
            writeCmpaBuff[16 + 13] = 0x3C;
            writeCmpaBuff[16 + 15] = 0xC0;
            writeCmpaBuff[16 + 0] = 0xFF;
            writeCmpaBuff[16 + 1] = 0x03;
            writeCmpaBuff[16 + 2] = 0x00;
            writeCmpaBuff[16 + 3] = 0xFC;
            writeCmpaBuff[16 + 4] = 0x80;
            writeCmpaBuff[16 + 5] = 0x01;
            writeCmpaBuff[16 + 6] = 0x7F;
            writeCmpaBuff[16 + 7] = 0xFE;

            // The last 32 bytes of the 512-byte CMPA hold a SHA-256 of the first 480 bytes (512 -
            // 32). Every field must therefore be set before this hash, or the written digest will
            // not match the page.
            SHA256 sha256hash = new SHA256Managed();
            byte[] calculatedHash = sha256hash.ComputeHash(writeCmpaBuff, 0, (NxpConstants.CmpaSize512 - 32));
            Array.Copy(calculatedHash, 0, writeCmpaBuff, (NxpConstants.CmpaSize512 - 32), 32);
            // SHA-256 always yields 32 bytes, so this check can only pass. The copy above runs
            // before it.
            if (32 != calculatedHash.Length)
            {
                retVal = AlgoErrCode.ERROR_PUTMODULEINUNUSABLESTATE_ERR4;
            }
            if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.ProgramFlashNonDma(data, param.CmpaAddress, writeCmpaBuff))
            {
                retVal = AlgoErrCode.ERROR_PUTMODULEINUNUSABLESTATE_ERR5;
            }

            // Power down MCU
            data.ptr.PowerDown.Run();
            Thread.Sleep(50);
            data.ptr.PowerUp.Run();
            MicroBlazeHandler.LoadByteCode(param.AlgoUartDesignNxpLpc55S69, data.ptr.FpgaApiMb3);
            param.AlgoUartDesignNxpLpc55S69.HandshakeWithMbCodeAtStartup();

            // Set device in Fault Analysis Mode
            AlgoErrCode setFaErrCode = NxpLpc55S6xHelper.SetFaultAnalysisMode(param);
            if (AlgoErrCode.ERROR_OK != setFaErrCode)
            {
                retVal = setFaErrCode;
            }
            return retVal;
        }
    }
}

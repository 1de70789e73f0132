/*
 * Programs the two 512-byte configuration pages: CMPA at the CMPA address and CFPA at the CFPA
 * scratch address. Each page is first read from the device. Fields taken from the stored images in
 * the shared data object are merged into it, and when security programming is on, debug settings,
 * serial data and a runtime table hash are added. The merged page is then programmed and read back
 * for comparison. Last, the CMPA digest area is filled, either from a SHA-256 computed here or
 * from the stored page. Any failure jumps to one exit path, which tries to make the module
 * unusable and then throws.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

using AlgoFoundation;
using AlgoNxpLPC55S69;
using AlgoPhy;

using DataIO.Logger;
using DataIO.Viper.DriverBase;
using DataIO.Viper.DriverInterface.Driver;
using NxpLpc55S69.NxpLpc55S6x;

using ViperExceptions;

namespace NxpLpc55S69.NxpLpc55S6x
{
    /// <summary>
    /// One run step that changes the device. Run needs the helper data object, the parameters and
    /// the security settings passed to the constructor, and it uses them in place rather than
    /// copying them.
    /// </summary>
    [Serializable]
    public class NxpLpc55S6xUpdateConfigPages : IRun, IOperation
    {
        /// <summary>
        /// A single logger shared by every instance; used for the error lines on each failure path
        /// in Run.
        /// </summary>
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        readonly IAlgoFpgaMB3 _api;
        /// <summary>
        /// Starts true in the constructor and can be changed only through the Enabled property.
        /// </summary>
        bool _enabled;
        NxpLPC55S69Helper.NxpLPC55S69Parameters _params;
        /// <summary>
        /// Supplies the packetizer used for the ping, the stored CMPA and CFPA page images, and the
        /// object that reports whether security programming is enabled.
        /// </summary>
        NxpLPC55S69Data _data;
        /// <summary>
        /// Holds the debug and hash options read here. Run also writes CfpaVersion back into it
        /// after the CFPA page is programmed.
        /// </summary>
        NxpLpc55S6xSecurityData _secData;

        public NxpLpc55S6xUpdateConfigPages(IAlgoFpgaMB3 api, NxpLPC55S69Helper.NxpLPC55S69Parameters param, NxpLPC55S69Data data,
            NxpLpc55S6xSecurityData secData)
        {
            _api = api;
            _params = param;
            _data = data;
            _secData = secData;
            _enabled = true;
        }

        #region Implementation of DriverInterface.Driver.IRun
        public bool Optional => false;

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name => "Update Config Pages";

        public bool ModifiesDevice => true;
        #endregion

        #region Update CMPA Page

        /// <summary>
        /// Merges the stored CMPA image into the page read from the device. It copies bytes 0–31,
        /// 48–79 and 112–479 from stored, so bytes 32–47, 80–111 and the digest area 480–511 keep
        /// the device values. Both arrays must be exactly 512 bytes and non-null, or it returns
        /// ERROR_INVALID_LENGTH without changing anything.
        /// </summary>
        public AlgoErrCode UpdateCmpaPage(ref byte[] buffer, byte[] stored)
        {
            if (!((buffer != null && stored != null) && (stored.Length == 512 && buffer.Length == 512)))
                return AlgoErrCode.ERROR_INVALID_LENGTH;
            //copy hash of root key 0 the public key
            Buffer.BlockCopy(stored, 0, buffer, 0, 32);
            Buffer.BlockCopy(stored, 48, buffer, 48, 32);   //CLOCK_TRIM;NXP_CFG
            Buffer.BlockCopy(stored, 112, buffer, 112, 144);
            Buffer.BlockCopy(stored, 256, buffer, 256, 224);
            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Writes two 32-bit words at CMPA offsets 16 and 20, in host byte order. Run calls this
        /// after UpdateCmpaPage, so these words replace the stored bytes that were copied there.
        /// With authenticated debugging and UuidCheck on, the first word goes 0xFFFF0000 →
        /// 0xFFFF8000 after the OR, then 0x7FFF8000 after the AND. With DebugAlwaysEnabled the
        /// buffer is left untouched. Any other DebugAccess value that matches no case writes two
        /// zero words.
        /// </summary>
        public AlgoErrCode UpdateCmpaDebugFields(ref byte[] buffer)
        {
            if (!((buffer != null) && (buffer.Length == 512)))
                return AlgoErrCode.ERROR_INVALID_LENGTH;
            UInt32 data01 = 0x0, data02 = 0x0;
            switch (_secData.DebugAccess)
            {
                case DebugOptions.EnableAuthenticatedDebugging:
                    data01 = 0xFFFF0000; data02 = 0xFFFF0000;

                    if (_secData.UuidCheck)
                    {
                        data01 |= 0x8000;
                        data01 &= 0x7FFFFFFF;
                    }
                    break;

                case DebugOptions.DisableDebugging:
                    data01 = 0xFC0003FF; data02 = 0xFFFF0000;
                    break;
            }
            // The write happens for every mode except DebugAlwaysEnabled, so the defaults of zero
            // in the declarations are what reach the page when the switch matches nothing.
            if (_secData.DebugAccess != DebugOptions.DebugAlwaysEnabled)
            {
                Byte[] tmpBuf = new byte[4];
                tmpBuf = BitConverter.GetBytes(data01);
                Buffer.BlockCopy(tmpBuf, 0, buffer, 16, 4);
                tmpBuf = BitConverter.GetBytes(data02);
                Buffer.BlockCopy(tmpBuf, 0, buffer, 20, 4);
            }
            return AlgoErrCode.ERROR_OK;
        }
        #endregion

        #region Update CFPA Page
        /// <summary>
        /// Builds the new CFPA page. The buffer must already hold the page read from the device,
        /// because the version word at offset 4 is read from it and incremented: for example, a
        /// device value of 5 becomes 6. In the default unchecked context, 0xFFFFFFFF wraps to 0.
        /// Bytes 0–3, 8–43 and 216–479 come from stored. Bytes 44–47 and 480–511 are zeroed. Bytes
        /// 48–215 keep the device values.
        /// </summary>
        public AlgoErrCode UpdateCfpaPage(ref byte[] buffer, byte[] stored)
        {
            if (!((buffer != null && stored != null) && (stored.Length == 512 && buffer.Length == 512)))
                return AlgoErrCode.ERROR_INVALID_LENGTH;

            Buffer.BlockCopy(stored, 0, buffer, 0, 4);

            UInt32 secVer = BitConverter.ToUInt32(buffer, 4);
            byte[] data = new byte[4];
            data = BitConverter.GetBytes(secVer + 0x1);
            Buffer.BlockCopy(data, 0, buffer, 4, 4);

            Buffer.BlockCopy(stored, 8, buffer, 8, 24);
            Buffer.BlockCopy(stored, 32, buffer, 32, 8);
            Buffer.BlockCopy(stored, 40, buffer, 40, 4);

            // Zeroes the four bytes at offset 44. Run's read-back comparison skips these bytes.
            byte[] ibrHidePufKeyCode = NxpLPC55S69Helper.Initialize(new byte[4], 0);
            Buffer.BlockCopy(ibrHidePufKeyCode, 0, buffer, 44, 4);

            Buffer.BlockCopy(stored, 216, buffer, 216, 40);
            Buffer.BlockCopy(stored, 256, buffer, 256, 224);

            //Clear the SHA-256 digest field.
            byte[] dg = NxpLPC55S69Helper.Initialize(new byte[32], 0);
            Buffer.BlockCopy(dg, 0, buffer, 480, 32);
            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// The CFPA counterpart of UpdateCmpaDebugFields, writing at offsets 32 and 36 instead of
        /// 16 and 20. The disabled-debug word differs from the CMPA one. Because Run calls this
        /// after UpdateCfpaPage, these words replace the stored bytes 32–39 whenever the mode is
        /// not DebugAlwaysEnabled.
        /// </summary>
        public AlgoErrCode UpdateCfpaDebugFields(ref byte[] buffer)
        {
            if (!((buffer != null) && (buffer.Length == 512)))
                return AlgoErrCode.ERROR_INVALID_LENGTH;
            UInt32 data01 = 0x0, data02 = 0x0;
            switch (_secData.DebugAccess)
            {
                case DebugOptions.EnableAuthenticatedDebugging:
                    data01 = 0xFFFF0000; data02 = 0xFFFF0000;
                    if (_secData.UuidCheck)
                    {
                        data01 |= 0x8000;
                        data01 &= 0x7FFFFFFF;
                    }
                    break;

                case DebugOptions.DisableDebugging:
                    data01 = 0xFD0002FF; data02 = 0xFFFF0000;
                    break;
            }
            if (_secData.DebugAccess != DebugOptions.DebugAlwaysEnabled)
            {
                //update {CR_ISP_FLASH_DEBUG_FEATURES} and {CR_ISP_FLASH_DEBUG_FEATURES_MASK} in CFPA page
                Byte[] tmpBuf = new byte[4];
                tmpBuf = BitConverter.GetBytes(data01);
                Buffer.BlockCopy(tmpBuf, 0, buffer, 32, 4);
                tmpBuf = BitConverter.GetBytes(data02);
                Buffer.BlockCopy(tmpBuf, 0, buffer, 36, 4);
            }
            return AlgoErrCode.ERROR_OK;
        }
        #endregion

        #region Add Customer Defined Data 

        /// <summary>
        /// Places the customer serial data at its address minus the CMPA base. For example, a start
        /// address 0x40 above the base gives offset 64. Every target byte must be zero after the
        /// merge, or it returns ERROR_FIELD_NOT_EMPTY and copies nothing. An offset that runs past
        /// the buffer makes the indexer throw IndexOutOfRangeException, which is not one of the
        /// error codes.
        /// </summary>
        public AlgoErrCode AddSerialDataInCmpa(ref byte[] buffer)
        {
            int offset = (int)(_secData.SerialDataStartAddress - _params.CmpaAddress);

            for (int i = offset; i < offset + _secData.SerialDataInCustomDef.Length; i++)
            {
                if (buffer[i] != 0x0)
                    return AlgoErrCode.ERROR_FIELD_NOT_EMPTY;
            }

            // Add serial data
            Buffer.BlockCopy(_secData.SerialDataInCustomDef, 0, buffer, offset, _secData.SerialDataInCustomDef.Length);
            return AlgoErrCode.ERROR_OK;
        }

        /// <summary>
        /// Shared by both pages. The caller supplies the offset relative to that page's base. The
        /// same all-zero check applies as for serial data: a non-zero byte returns
        /// ERROR_FIELD_NOT_EMPTY and leaves the buffer unchanged.
        /// </summary>
        public AlgoErrCode AddRunTimeTblHashInConfigPage(int offset, ref byte[] buffer)
        {
            for (int i = offset; i < offset + _secData.RuntimeTblHash.Length; i++)
            {
                if (buffer[i] != 0x0)
                    return AlgoErrCode.ERROR_FIELD_NOT_EMPTY;
            }

            // Add RuntimeTblHash
            Buffer.BlockCopy(_secData.RuntimeTblHash, 0, buffer, offset, _secData.RuntimeTblHash.Length);
            return AlgoErrCode.ERROR_OK;
        }
        #endregion

        /// <summary>
        /// Does the CMPA page first, then the CFPA page, then the CMPA digest. Each step sets err
        /// and jumps to exit_processing on failure, so later steps never run after an error. No
        /// value is returned: success means the method returns normally, and failure means a
        /// ViperException is thrown.
        /// </summary>
        public void Run()
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT {0} - Entering {1} ", _params.DutId, MethodBase.GetCurrentMethod().DeclaringType.Name);

            AlgoErrCode err = AlgoErrCode.ERROR_OK;

            // The ping must return 0. Any other value skips all flash access and goes straight to
            // the failure path with ERROR_PING_COMMAND.
            int ret = _data.Packetizer.Ping(3, 200);            
            if (ret != 0)
            {
                err = AlgoErrCode.ERROR_PING_COMMAND;
            }
            else
            {
                #region Updating CMPA Page

                Byte[] bufCmpa = null;
                err = NxpLpc55S6xHelper.ReadFlashNonDma(_data, _params.CmpaAddress, 512u, ref bufCmpa);
                if (AlgoErrCode.ERROR_OK != err)
                {
                    Logger.Error(" DUT{0}: Reading CMPA failed with error {1}.", _params.DutId, err);
                    goto exit_processing;
                }
                NxpLPC55S69Helper.WriteDebugBuffer("CMPA read from device: ", bufCmpa, (UInt16)bufCmpa.Length, 0, DebugLevel.Tracing);
                NxpLPC55S69Helper.WriteDebugBuffer("CMPA stored: ", _data.CmpaPage, (UInt16)_data.CmpaPage.Length, 0, DebugLevel.Tracing);

                // Update CMPA page
                err = UpdateCmpaPage(ref bufCmpa, _data.CmpaPage);
                if (AlgoErrCode.ERROR_OK != err)
                {
                    Logger.Error(" DUT{0}: Updating CMPA Page failed with error {1}.", _params.DutId, err);
                    goto exit_processing;
                }

                // if security programming is enabled, update CMPA page.
                if (true == _data.ptr.IsSecurityProgrammingEnabled())
                {
                    // Update CMPA page debug fields
                    err = UpdateCmpaDebugFields(ref bufCmpa);
                    if (AlgoErrCode.ERROR_OK != err)
                    {
                        Logger.Error(" DUT{0}: Updating CMPA Debug fields failed with error {1}.", _params.DutId, err);
                        goto exit_processing;
                    }

                    // Update CMPA customer defined data
                    if (_secData.UseSerialDataInCustomDef)
                    {
                        err = AddSerialDataInCmpa(ref bufCmpa);
                        if (AlgoErrCode.ERROR_OK != err)
                        {
                            Logger.Error(" DUT{0}: Updating CMPA Customer Defined field with Serial Data failed with error {1}.", _params.DutId, err);
                            goto exit_processing;
                        }
                    }

                    // Update runtime table hash
                    if ((true == _secData.IsRuntimeTblHashEnabled) &&
                        (_secData.RuntimeTblHashAddr > _params.CmpaAddress))
                    {
                        NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, "RuntimeTblHashAddr: 0x{0:X}",
                             _secData.RuntimeTblHashAddr);
                        NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, "Add Runtime Table Hash at offset : 0x{0:X}",
                            (int)(_secData.RuntimeTblHashAddr - _params.CmpaAddress));
                        // Add RuntimeTblHash
                        err = AddRunTimeTblHashInConfigPage((int)(_secData.RuntimeTblHashAddr - _params.CmpaAddress), ref bufCmpa);
                        if (AlgoErrCode.ERROR_OK != err)
                        {
                            Logger.Error(" DUT{0}: Updating CMPA Customer Defined field with RuntimeTable Hash failed with error {1}.", _params.DutId, err);
                            goto exit_processing;
                        }
                    }
                }

                // This dump and the next print the same buffer, one at tracing level and one at
                // debugging level.
                NxpLPC55S69Helper.WriteDebugBuffer("CMPA updated: ", bufCmpa, (UInt16)bufCmpa.Length, 0, DebugLevel.Tracing);

                NxpLPC55S69Helper.WriteDebugBuffer("Final CMPA: ", bufCmpa, (UInt16)bufCmpa.Length, 0, DebugLevel.Debugging);

                // Write updated CMPA data to CMPA Page.
                err = NxpLpc55S6xHelper.ProgramFlashNonDma(_data, _params.CmpaAddress, bufCmpa);
                if (AlgoErrCode.ERROR_OK != err)
                {
                    Logger.Error(" DUT{0}: Writing CMPA failed with error {1}.", _params.DutId, err);
                    goto exit_processing;
                }

                // Read CMPA data and verify
                Byte[] bufCmpa2 = null;
                // Reads the page back after programming. All 512 bytes must match the written
                // buffer, and the first difference fails with ERROR_VERIFY_FAILED.
                err = NxpLpc55S6xHelper.ReadFlashNonDma(_data, _params.CmpaAddress, 512u, ref bufCmpa2);
                if (AlgoErrCode.ERROR_OK != err)
                {
                    Logger.Error(" DUT{0}: Reading CMPA failed with error {1}.", _params.DutId, err);
                    goto exit_processing;
                }

                for (int i = 0; i < 512; i++)
                {
                    if (bufCmpa[i] != bufCmpa2[i])
                    {
                        err = AlgoErrCode.ERROR_VERIFY_FAILED;
                        Logger.Error(" DUT{0}: Verifying CMPA failed with error {1}.", _params.DutId, err);
                        goto exit_processing;
                    }
                }
                #endregion

                #region Updating CFPA Page                
                Byte[] bufCfpa = null;
                // Read  CFPA page
                err = NxpLpc55S6xHelper.ReadFlashNonDma(_data, _params.CfpaScratchAddress, 512u, ref bufCfpa);
                if (AlgoErrCode.ERROR_OK != err)
                {
                    Logger.Error(" DUT{0}: Reading CFPA failed with error {1}.", _params.DutId, err);
                    goto exit_processing;
                }

                NxpLPC55S69Helper.WriteDebugBuffer("CFPA read from device: ", bufCfpa, (UInt16)bufCfpa.Length, 0, DebugLevel.Tracing);
                NxpLPC55S69Helper.WriteDebugBuffer("CFPA stored: ", _data.CfpaPage, (UInt16)_data.CfpaPage.Length, 0, DebugLevel.Tracing);

                // Update CFPA page
                err = UpdateCfpaPage(ref bufCfpa, _data.CfpaPage);
                if (AlgoErrCode.ERROR_OK != err)
                {
                    Logger.Error(" DUT{0}: Updating CFPA Page failed with error {1}.", _params.DutId, err);
                    goto exit_processing;
                }

                // if security programming is enabled, update CFPA page.
                if (true == _data.ptr.IsSecurityProgrammingEnabled())
                {
                    // Update CFPA page debug fields
                    err = UpdateCfpaDebugFields(ref bufCfpa);
                    if (AlgoErrCode.ERROR_OK != err)
                    {
                        Logger.Error(" DUT{0}: Updating CFPA Debug fields failed with error {1}.", _params.DutId, err);
                        goto exit_processing;
                    }

                    // Update runtime table hash
                    if ((true == _secData.IsRuntimeTblHashEnabled) &&
                        (_secData.RuntimeTblHashAddr < _params.CmpaAddress))
                    {
                        NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, "RuntimeTblHashAddr: 0x{0:X}",
                                                             _secData.RuntimeTblHashAddr);
                        NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, "Add Runtime Table Hash at offset : 0x{0:X}",
                            _secData.RuntimeTblHashAddr - _params.CfpaScratchAddress);
                        // Add RuntimeTblHash 
                        err = AddRunTimeTblHashInConfigPage((int)(_secData.RuntimeTblHashAddr - _params.CfpaScratchAddress), ref bufCfpa);
                        if (AlgoErrCode.ERROR_OK != err)
                        {
                            Logger.Error(" DUT{0}: Updating CFPA Customer Defined field with RuntimeTable Hash failed with error {1}.", _params.DutId, err);
                            goto exit_processing;
                        }
                    }
                }

                NxpLPC55S69Helper.WriteDebugBuffer("Final CFPA: ", bufCfpa, (UInt16)bufCfpa.Length, 0, DebugLevel.Debugging);

                // Write updated CFPA data to CFPA scratch page.
                err = NxpLpc55S6xHelper.ProgramFlashNonDma(_data, _params.CfpaScratchAddress, bufCfpa);
                if (AlgoErrCode.ERROR_OK != err)
                {
                    Logger.Error(" DUT{0}: Writing CFPA failed with error {1}.", _params.DutId, err);
                    goto exit_processing;
                }

                // Store secure version
                _secData.CfpaVersion = BitConverter.ToUInt32(bufCfpa, 4);

                // Read CFPA page data and verify
                Byte[] bufCfpa2 = null;

                // Read CFPA scratch page data
                err = NxpLpc55S6xHelper.ReadFlashNonDma(_data, _params.CfpaScratchAddress, 512u, ref bufCfpa2);
                if (AlgoErrCode.ERROR_OK != err)
                {
                    Logger.Error(" DUT{0}: Reading CFPA failed with error {1}.", _params.DutId, err);
                    goto exit_processing;
                }

                // Verify CFPA page up to the PUF key code field
                err = NxpLpc55S6xHelper.CompareByteArrays(bufCfpa, bufCfpa2, 0, 44,
                                                              _params.CfpaScratchAddress, _params.DutId);
                if (AlgoErrCode.ERROR_OK != err)
                {
                    Logger.Error(" DUT{0}: Verify CFPA Page failed with error {1}.", _params.DutId, err);
                    goto exit_processing;
                }

                // Verify CFPA page from the PUF key code field up to the digest
                err = NxpLpc55S6xHelper.CompareByteArrays(bufCfpa, bufCfpa2, 48, 480,
                                                           _params.CfpaScratchAddress, _params.DutId);
                if (AlgoErrCode.ERROR_OK != err)
                {
                    Logger.Error(" DUT{0}: Verify CFPA Page failed with error {1}.", _params.DutId, err);
                    goto exit_processing;
                }

                // Check if the stored CMPA page holds a digest.
                Boolean isCmpaPageUsed = false;
                // Any non-zero byte in the stored page's digest area, offsets 480–511, means that
                // digest must also be written to the device.
                for (int i = 480; i < 512; i++)
                { 
                    if (_data.CmpaPage[i] != 0)
                    {
                        isCmpaPageUsed = true;
                        break;
                    }
                }
               
                // Either option re-reads the CMPA page that was just programmed and verified. Only
                // its last 32 bytes are changed, and then the page is programmed a second time.
                if ((_secData.GenCmpaSha256 == true) || (isCmpaPageUsed == true))
                {
                    // Read CMPA data
                    Byte[] bufCmpa3 = null;
                    err = NxpLpc55S6xHelper.ReadFlashNonDma(_data, _params.CmpaAddress, 512u, ref bufCmpa3);
                    if (AlgoErrCode.ERROR_OK != err)
                    {
                        Logger.Error(" DUT{0}: Reading CMPA failed with error {1}.", _params.DutId, err);
                        goto exit_processing;
                    }

                    if (_secData.GenCmpaSha256 == true)
                    {
                        // Calculate hash of the CMPA page.
                        Byte[] hash = null;
                        using (SHA256 sha256 = new SHA256Managed())
                        {
                            // The SHA-256 covers bytes 0–479 of the page as read back, so it
                            // reflects the debug fields, serial data and hash just added. The
                            // 32-byte result fills 0x1E0–0x1FF, which is bytes 480–511.
                            hash = sha256.ComputeHash(bufCmpa3, 0, 480);
                        }

                        if (hash.Length != 32)
                        {
                            Logger.Error(" DUT{0}: Updating CMPA Sha-256 field failed with error {1}.", _params.DutId, err);
                            err = AlgoErrCode.ERROR_INVALID_LENGTH;
                            goto exit_processing;
                        }
                        // update sha to the end of the buffer.
                        Buffer.BlockCopy(hash, 0, bufCmpa3, 0x1E0, 32);
                    }
                    else
                    {
                        // update sha to the end of the buffer.
                        Buffer.BlockCopy(_data.CmpaPage, 0x1E0, bufCmpa3, 0x1E0, 32);
                    }

                    NxpLPC55S69Helper.WriteDebugBuffer("CMPA with SHA-256 Digest: ", bufCmpa3, (UInt16)bufCmpa3.Length, 0, DebugLevel.Debugging);

                    err = NxpLpc55S6xHelper.ProgramFlashNonDma(_data, _params.CmpaAddress, bufCmpa3);
                    if (AlgoErrCode.ERROR_OK != err)
                    {
                        Logger.Error(" DUT{0}: Writing CMPA failed with error {1}.", _params.DutId, err);
                        goto exit_processing;
                    }
                }
                #endregion
            }
        // Every failure, including the ping, arrives here with err set. The module is put into an
        // unusable state first. If that also fails, only a log line is added, and the
        // ViperException is still thrown with the original error code.
        exit_processing:
            if (AlgoErrCode.ERROR_OK != err)
            {
                if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.PutModuleInUnusableState(_params, _data))
                {
                    Logger.Error(" DUT{0}: Error occurred while putting module in unusable state.", _params.DutId);
                }
                throw new ViperException(ErrorCodes.GeneralException, string.Format("DUT{0}: PUF configuration failed with error {1}.", _params.DutId, err));
            }
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, " DUT {0} - Leaving {1} ", _params.DutId, MethodBase.GetCurrentMethod().DeclaringType.Name);
        }

        #region IOperation
        /// <summary>
        /// Reports false without adding anything to errors. Test below behaves the same way.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }
        #endregion

        #region Remote Support

        /// <summary>
        /// The remote-support members take no action. The string calls return null, and the data
        /// calls return an empty array.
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

        public bool RunSerial => false;
        #endregion
    }
}

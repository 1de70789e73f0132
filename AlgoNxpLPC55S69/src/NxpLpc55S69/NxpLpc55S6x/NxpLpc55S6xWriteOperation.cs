/*
 * Write operation that programs flash from slice data and prepares PRINCE encryption regions first
 * when security programming calls for it. BeginWrite pings the device. Under security programming
 * it then either configures PRINCE regions and erases the target range (firmware protection), or
 * resets the device into ISP once and erases (PRINCE enabled through CMPA bytes). After a second
 * ping it sends the data as an SB file for encrypted signed images, or as a plain memory write
 * otherwise. EndWrite waits for the matching DMA transfer and records the highest flash address
 * written in the security data; any error disables the module and throws a hardware error.
 */
using System;
using System.Collections.Generic;
using DataIO.Viper.DriverInterface.Driver;
using AlgoNxpLPC55S69;
using AlgoPhy;
using ViperExceptions;
using AlgoFoundation;
using AlgoNxpLPC55S69.ISPProtocol;
namespace NxpLpc55S69.NxpLpc55S6x
{
    [Serializable]
    public class NxpLpc55S6xWriteOperation : NxpLpc55S6xMemRegionOperations
    {
        /// <summary>
        /// Security options that select the write path; the class also updates its DeviceIsReset
        /// and LastByteWrittenInFlash, so later calls that share this object see those values.
        /// </summary>
        NxpLpc55S6xSecurityData _secData;

        /// <summary>
        /// Configures the Prince regions when writing signed-encrypted binary files.
        /// </summary>
        /// <param name="startAddress">The data's address.</param>
        /// <param name="dataLength">Byte length of the data.</param>
        /// <returns>Returns ERROR_OK if successful.</returns>
        public AlgoErrCode ConfigurePrinceForSbFile(UInt32 startAddress, UInt32 dataLength)
        {
            AlgoErrCode retVal = AlgoErrCode.ERROR_OK;

            // Enable flag per PRINCE region; index i matches regAddr[i] and regSize[i] below.
            List<bool> prinRegs = new List<bool>
            {
                _secData.PrinceRegion0,
                _secData.PrinceRegion1,
                _secData.PrinceRegion2
            };

            List<uint> regAddr = new List<uint>();
            List<uint> regSize = new List<uint>();

            // Region layout by flash size: up to 131072 bytes gives one 128 KiB region; up to
            // 262144 gives one 256 KiB region; up to 524288 gives two 256 KiB regions; up to
            // 646656 gives three regions of 262144, 262144 and 114688 bytes, starting at 0, 262144
            // and 524288.
            if (_param.McuFlashSize <= 131072) // 128KB
            {
                regAddr.Add(0);
                regSize.Add(131072);

            }
            else if (_param.McuFlashSize <= 262144) // 256KB
            {
                regAddr.Add(0);
                regSize.Add(262144);
            }
            else if (_param.McuFlashSize <= 524288) // 512K
            {
                regAddr.Add(0);
                regSize.Add(262144);
                regAddr.Add(262144);
                regSize.Add(262144);
            }
            else if (_param.McuFlashSize <= 646656) // 632KB
            {
                regAddr.Add(0);
                regSize.Add(262144);
                regAddr.Add(262144);
                regSize.Add(262144);
                regAddr.Add(262144 * 2);
                regSize.Add(114688);
            }
            else
            {
                // A flash size beyond the last limit has no layout, so nothing is configured or
                // erased.
                retVal = AlgoErrCode.ERROR_PRINCE_CONFIG;
                return retVal;
            }

            UInt32 currAddr = startAddress;
            // The length is rounded up to whole 8 KiB sectors. For example, 20000 bytes becomes
            // 24576, and anything from 1 to 8192 becomes 8192.
            UInt32 currDataLength = (dataLength + NxpLpc55S6xConstants.PRINCE_SUB_REGION_LENGTH - 1) / NxpLpc55S6xConstants.PRINCE_SUB_REGION_LENGTH * NxpLpc55S6xConstants.PRINCE_SUB_REGION_LENGTH;

            // Walks the regions in address order and consumes the rounded length starting from
            // currAddr; regions that end at or before currAddr are skipped.
            for (int i = 0; i < regAddr.Count; i++)
            {
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, "Index: {0}", i);
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, "Current address: 0x{0:X8}", currAddr);
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, "Current length: 0x{0:X8}", currDataLength);
                if (currAddr < (regAddr[i] + regSize[i]))
                {
                    // The data runs past this region's end, so the region is configured and erased
                    // from currAddr to its end and the remainder continues into the next region.
                    // Example with 512 KiB flash, start 245760 and length 40000 rounded to 40960:
                    // region 0 takes 16384 bytes, then currAddr becomes 262144 with 24576 left for
                    // region 1.
                    if ((currAddr + currDataLength) > (regAddr[i] + regSize[i]))
                    {
                        // A disabled region that the data must cross fails the whole configuration
                        // with ERROR_PRINCE_CONFIG.
                        if (prinRegs[i] == true)
                        {
                            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, String.Format("Configure Prince region {0} - address {1}, length {2}.",
                                        (UInt32)i, currAddr, regSize[i]));
                            UInt32 writtenBytes = (regAddr[i] + regSize[i] - currAddr);
                            retVal = NxpLpc55S6xHelper.ConfigurePrince(_param, _data, (UInt32)i, currAddr, writtenBytes);
                            if (AlgoErrCode.ERROR_OK != retVal)
                            {
                                return retVal;
                            }

                            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, "Erase Prince Region {0}.", i);
                            // Each region is erased right after it is configured, so a later
                            // failure leaves earlier regions already configured and erased.
                            retVal = NxpLpc55S6xHelper.EraseFlashRegion(_data, currAddr, writtenBytes);
                            if (AlgoErrCode.ERROR_OK != retVal)
                            {
                                return retVal;
                            }

                            currDataLength -= writtenBytes;
                            // The next pass starts exactly at the next region's start, and
                            // currDataLength now holds only the bytes beyond this region.
                            currAddr = regAddr[i] + regSize[i];
                        }
                        else
                        {
                            retVal = AlgoErrCode.ERROR_PRINCE_CONFIG;
                            return retVal;
                        }
                    }
                    else
                    {
                        // The remaining data ends inside this region, so it is configured and
                        // erased for the remaining length only, and the loop stops.
                        if (prinRegs[i] == true)
                        {
                            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, String.Format("Configure final Prince region {0} - address {1}, length {2}.",
                                        (UInt32)i, currAddr, currDataLength));
                            retVal = NxpLpc55S6xHelper.ConfigurePrince(_param, _data, (UInt32)i, currAddr, currDataLength);
                            if (AlgoErrCode.ERROR_OK != retVal)
                            {
                                return retVal;
                            }

                            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, "Erase Prince Region {0}.", i);
                            retVal = NxpLpc55S6xHelper.EraseFlashRegion(_data, currAddr, currDataLength);
                            if (AlgoErrCode.ERROR_OK != retVal)
                            {
                                return retVal;
                            }
                            break;
                        }
                        else
                        {
                            retVal = AlgoErrCode.ERROR_PRINCE_CONFIG;
                            return retVal;
                        }

                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// Configures the Prince regions when writing signed-encrypted and non-encrypted binary files.
        /// </summary>
        /// <param name="startAddress">The data's address.</param>
        /// <param name="dataLength">Byte length of the data.</param>
        /// <returns>Returns ERROR_OK if successful.</returns>
        public AlgoErrCode ConfigPrinceForImage(UInt32 startAddress, UInt32 dataLength)
        {
            AlgoErrCode retVal = AlgoErrCode.ERROR_OK;
            // Uses the same region table as ConfigurePrinceForSbFile, but here the range must lie
            // wholly inside one region, the length is not rounded, and nothing is erased.
            List<bool> prinRegs = new List<bool>
            {
                _secData.PrinceRegion0,
                _secData.PrinceRegion1,
                _secData.PrinceRegion2
            };
            List<uint> regAddr = new List<uint>();
            List<uint> regSize = new List<uint>();

            if (_param.McuFlashSize <= 131072) // 128KB
            {
                regAddr.Add(0);
                regSize.Add(131072);
            }
            else if (_param.McuFlashSize <= 262144) // 256KB
            {
                regAddr.Add(0);
                regSize.Add(262144);
            }
            else if (_param.McuFlashSize <= 524288) // 512K
            {
                regAddr.Add(0);
                regSize.Add(262144);
                regAddr.Add(262144);
                regSize.Add(262144);
            }
            else if (_param.McuFlashSize <= 646656) // 632KB
            {
                regAddr.Add(0);
                regSize.Add(262144);
                regAddr.Add(262144);
                regSize.Add(262144);
                regAddr.Add(262144 * 2);
                regSize.Add(114688);
            }
            else
            {
                retVal = AlgoErrCode.ERROR_PRINCE_CONFIG;
                return retVal;
            }

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "Prince Lists created.");
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "No. of elements in RegsAddrList: {0}.", regAddr.Count);

            // Only the first region that contains the whole range is configured; BeginWrite erases
            // the range afterwards.
            for (int i = 0; i < regAddr.Count; i++)
            {
                // Example with 512 KiB flash: start 262144 and length 4096 fail region 0 because
                // 266240 exceeds 262144, and fit region 1. A range that lies in no single region
                // matches none, and ERROR_OK is returned with nothing configured.
                if ((startAddress >= regAddr[i]) && ((startAddress + dataLength) <= (regAddr[i] + regSize[i])))
                {
                    if (prinRegs[i] == true)
                    {
                        NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, String.Format("Configure Prince Region {0} - (start Addr, length): (0x{1:X8} - 0x{2:X8}).",
                                                                     (UInt32)i, startAddress, dataLength));
                        retVal = NxpLpc55S6xHelper.ConfigurePrince(_param, _data, (UInt32)i, startAddress, dataLength);
                        if (AlgoErrCode.ERROR_OK != retVal)
                        {
                            return retVal;
                        }
                    }
                    else
                    {
                        // A containing region that is disabled yields ERROR_PRINCE0_CONFIG, a
                        // different code from the SB-file path.
                        retVal = AlgoErrCode.ERROR_PRINCE0_CONFIG;
                        return retVal;
                    }
                    break;
                }
            }
            return retVal;
        }

        #region ctor

        public NxpLpc55S6xWriteOperation(IAlgoFpgaMB3 api, NxpLPC55S69Helper.NxpLPC55S69Parameters param, NxpLPC55S69Data data, 
            NxpLpc55S6xSecurityData secData) : base(param, data)
        {
            _api = api;
            _secData = secData;
        }
        #endregion

        #region NxpLPC55S69MemRegionOperations impl

        public override string Name { get { return "Write operation"; } }

        public override void BeginWrite(IMultiSlice slice)
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info,  " Dut {0} - Entering {1} ", _param.DutId, System.Reflection.MethodBase.GetCurrentMethod().Name);
            AlgoErrCode retVal = AlgoErrCode.ERROR_OK;

            // A failed first ping skips all preparation and writing; retVal carries the error to
            // the shared failure path at the end.
            int result = _data.Packetizer.Ping(3, 200);
            if (0 != result)
            {
                retVal = AlgoErrCode.ERROR_PING_COMMAND;
            }
            else
            {
                // Byte length of this slice group; it sets the PRINCE sizing, the erase length and
                // the write length alike.
                int binSize = (Int32)(slice.NumberOfSlices * _currentRegion.SliceSizeBytes);

                //Trigger prince data key encryption in case of firmware protection or if it is enabled through registers.
                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "Is Security Programming enabled: {0}", _data.ptr.IsSecurityProgrammingEnabled().ToString());
                // Preparation happens only under security programming; otherwise control goes
                // straight to the second ping and a plain memory write.
                if (_data.ptr.IsSecurityProgrammingEnabled())
                {
                    if (_secData.FirmwareProtection)
                    {
                        if (ImageTypeOptions.EncSignedImage == _secData.ImageType)
                        {
                            // The SB path configures and erases the regions itself, so no separate
                            // erase follows it.
                            retVal = ConfigurePrinceForSbFile(_startOffset, (UInt32)binSize);
                            if (AlgoErrCode.ERROR_OK != retVal)
                            {
                                // error message to file
                                Logger.Error(" DUT{0}: Configure Prince for SB file failed.", _param.DutId);
                            }
                        }
                        else
                        {
                            // The image path only configures PRINCE; on success the exact byte
                            // range is erased next.
                            retVal = ConfigPrinceForImage(_startOffset, (UInt32)binSize);
                            if (AlgoErrCode.ERROR_OK != retVal)
                            {
                                // error message to file
                                Logger.Error(" DUT{0}: Configure Prince for Image failed.", _param.DutId);
                            }
                            else
                            {
                                NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Warning, String.Format("Erase Prince Region 0x{0:X5} - 0x{1:X5}.",
                                                                         _startOffset, (UInt32)(_startOffset + binSize)));
                                retVal = NxpLpc55S6xHelper.EraseFlashRegion(_data, _startOffset, (UInt32)binSize);
                                if (AlgoErrCode.ERROR_OK != retVal)
                                {
                                    // error message to file
                                    Logger.Error(" DUT{0}: Erase Prince Region failed.", _param.DutId);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without firmware protection, any nonzero CMPA byte from 36 to 47 leads
                        // to a reset into ISP and an erase of the range before writing.
                        bool EncIsEnabled = PrinceEncIsEnabledByRegisters();
                        NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "Device needs to be reset and erased: {0}", EncIsEnabled.ToString());
                        if (EncIsEnabled)
                        {
                            // DeviceIsReset lives in the security data, so after one successful
                            // reset later calls skip it. A failed reset leaves the flag false and
                            // also skips the erase.
                            if (false == _secData.DeviceIsReset)
                            {
                                retVal = NxpLpc55S6xHelper.ResetDeviceAndSetIsp(_api, _param, _data);
                                if (AlgoErrCode.ERROR_OK == retVal)
                                {
                                    _secData.DeviceIsReset = true;
                                }
                            }

                            if (AlgoErrCode.ERROR_OK == retVal)
                            {
                                retVal = NxpLpc55S6xHelper.EraseFlashRegion(_data, _startOffset, (UInt32)binSize);
                                if (AlgoErrCode.ERROR_OK != retVal)
                                {
                                    // error message to file
                                    Logger.Error(" DUT{0}: Erase Prince Region failed.", _param.DutId);
                                }
                            }
                        }
                    }
                }

                // Each preparation error has already been logged; a non-OK code here skips the
                // write entirely.
                if (AlgoErrCode.ERROR_OK == retVal)
                {
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "Writing {0} bytes at address 0x{1:X8}.",
                                 binSize, _startOffset);

                    //Must do a ping for some reason, otherwise it sticks in bank 0 and no longer continues downloading
                    result = _data.Packetizer.Ping(3, 200);
                    if (0 != result)
                    {
                        retVal = AlgoErrCode.ERROR_PING_COMMAND;
                    }
                    else
                    {
                        // Exactly one transfer starts. An SB file is sent under security
                        // programming with an encrypted signed image, and a plain memory write at
                        // _startOffset happens in every other case. This mirrors the condition
                        // EndWrite uses to pick its wait.
                        if (_data.ptr.IsSecurityProgrammingEnabled())
                        {
                            if (ImageTypeOptions.EncSignedImage == _secData.ImageType)
                            {
                                ISPReceiveSbFile receiveSbFile = new ISPReceiveSbFile(_data.Packetizer, _param.AlgoUartDesignNxpLpc55S69, true);
                                if (!receiveSbFile.Execute(slice.Data, (uint)binSize))
                                {
                                    retVal = AlgoErrCode.ERROR_COMMAND_EXEC;
                                }
                            }
                        }
                        //Write non encrypted images
                        if (!((_data.ptr.IsSecurityProgrammingEnabled()) && ImageTypeOptions.EncSignedImage == _secData.ImageType))
                        {
                            ISPWriteMemory writeMem = new ISPWriteMemory(_data.Packetizer, _param.AlgoUartDesignNxpLpc55S69, true);
                            if (!writeMem.Execute(slice.Data, _startOffset, (uint)binSize, 0))
                            {
                                retVal = AlgoErrCode.ERROR_COMMAND_EXEC;
                            }
                        }
                    }
                }
            }
            // Any error disables the module, logging only if that also fails, and is raised as a
            // HW_ERROR exception.
            if (AlgoErrCode.ERROR_OK != retVal)
            {
                if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.PutModuleInUnusableState(_param, _data))
                {
                    Logger.Error(" DUT{0}: Error occurred while putting module in unusable state.", _param.DutId);
                }
                throw new ViperException(ErrorCodes.HW_ERROR, String.Format("DUT{0}: Write() failed with error {1}.", _param.DutId, retVal));
            }
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info,  " Dut {0} - Leaving {1} ", _param.DutId, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        #endregion

        #region NxpLPC55S69MemRegionOperations impl

        public override void EndWrite(IMultiSlice slice)
        {
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info,  " Dut {0} - Entering {1} ", _param.DutId, System.Reflection.MethodBase.GetCurrentMethod().Name);
            AlgoErrCode retVal = AlgoErrCode.ERROR_OK;

            UInt32 binSize = (UInt32)(slice.NumberOfSlices * _currentRegion.SliceSizeBytes);

            MbApiResponse response = new MbApiResponse() { Fail = true, ResponseString = "DMA Operation in Progress" };

            // Same test as the transfer choice in BeginWrite, so the SB receive wait pairs with
            // the SB file and the block wait pairs with the memory write.
            if ((_data.ptr.IsSecurityProgrammingEnabled()) && ImageTypeOptions.EncSignedImage == _secData.ImageType)
            {
                response = _param.AlgoUartDesignNxpLpc55S69.UART_WaitReceiveSbDma(_startOffset, binSize);
            }
            else
            {
                response = _param.AlgoUartDesignNxpLpc55S69.UART_WaitBlockDma(_startOffset, binSize);
            }

            // A failed wait maps to ERROR_COMMAND_STATUS and leaves LastByteWrittenInFlash
            // unchanged.
            if (response.Fail)
            {
                retVal = AlgoErrCode.ERROR_COMMAND_STATUS;
            }
            else
            {
                // Inclusive end address; for example, offset 0x2000 with 0x800 bytes gives 0x27FF.
                UInt32 LastByteWritten = _startOffset + binSize - 1;
                // Only a higher address is stored, so the field holds the running maximum over all
                // successful writes that share this security data.
                if (LastByteWritten > _secData.LastByteWrittenInFlash)
                {
                    NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Debug, "Address of last byte written in Flash: 0x{0:X8}", LastByteWritten);
                    _secData.LastByteWrittenInFlash = LastByteWritten;
                }

            }
            if (AlgoErrCode.ERROR_OK != retVal)
            {
                if (AlgoErrCode.ERROR_OK != NxpLpc55S6xHelper.PutModuleInUnusableState(_param, _data))
                {
                    Logger.Error(" DUT{0}: Error occurred while putting module in unusable state.", _param.DutId);
                }
                throw new ViperException(ErrorCodes.HW_ERROR, String.Format("DUT{0}: Write() failed with error {1}.", _param.DutId, retVal));
            }
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info,  " Dut {0} - Leaving {1} ", _param.DutId, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
        #endregion

    }
}

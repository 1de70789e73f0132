/*
 * Shared base for operations that consume region data slice by slice. BeginRange records the
 * region and turns the starting slice index into a byte offset, and derived classes implement
 * BeginWrite and EndWrite on top of those two values, so BeginRange has to run first. The
 * constructor keeps the parameter and data objects and starts the operation enabled. The base
 * never assigns _api, so a derived constructor has to. Most other interface members return fixed
 * values, and PrinceEncIsEnabledByRegisters reads part of the CMPA page in the data object so
 * derived operations can tell whether PRINCE encryption is on.
 */
using System;
using DataIO.Logger;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;

using AlgoFoundation;
using AlgoNxpLPC55S69;
using AlgoPhy;
using ViperExceptions;

using AlgoNxpLPC55S69.ISPProtocol;

namespace NxpLpc55S69.NxpLpc55S6x
{
    [Serializable]
    public abstract class NxpLpc55S6xMemRegionOperations :
        IConsumeDataV3
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        protected bool _enabled;
        protected NxpLPC55S69Helper.NxpLPC55S69Parameters _param;
        protected IAlgoFpgaApi _api;
        protected NxpLPC55S69Data _data;
        protected IMemoryRegion _currentRegion;
        /// <summary>
        /// Byte offset of the current range within the region; BeginRange sets it and derived
        /// BeginWrite and EndWrite read it as the device address.
        /// </summary>
        protected UInt32 _startOffset;

        #region ctor
        protected NxpLpc55S6xMemRegionOperations(NxpLPC55S69Helper.NxpLPC55S69Parameters param, NxpLPC55S69Data data)
        {
            _param = param;
            _data = data;
            _enabled = true;
        }
        #endregion

        #region IOperation impl
        public long SliceSize => 1;
        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            _currentRegion = region;
            // Example: start slice index 16 with 512-byte slices gives offset 8192 (0x2000); the
            // product is cast to 32 bits.
            _startOffset = (UInt32)(startSliceIndex * region.SliceSizeBytes );

            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info,  " DUT {0} - {1}, Start Slice Index {2}. Slize Size Bytes {3}", _param.DutId, System.Reflection.MethodBase.GetCurrentMethod().Name, startSliceIndex, region.SliceSizeBytes);
        }

        public abstract void BeginWrite(IMultiSlice slice);

        public void EndRange(int[] rangeCrc)
        {
        }
        public void EndRange()
        {
            throw new NotSupportedException();
        }
        public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }
        public bool Optional => false;

        public virtual bool Enabled 
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }
        public virtual string Name { get { return "Undefined"; } }
        public bool ModifiesDevice { get { return true; } }

        #endregion

        #region IConsumeData impl
        public abstract void EndWrite(IMultiSlice slice);

        public virtual bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }
        #endregion 

        #region IMetaData impl
        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }
        #endregion

        /// <summary>
        /// This function determines if PRINCE AES encryption is enabled by properties entered by the user.
        /// </summary>
        /// <returns></returns>
        public bool PrinceEncIsEnabledByRegisters()
        {   
            bool EncIsEnabled = false;
            // Scans CMPA page bytes 36 through 47, twelve bytes in all. The first nonzero byte
            // returns true and ends the scan, and an all-zero span returns false.
            for (int i = 36; i < 36 + 12; i++)
            {
                if (_data.CmpaPage[i] != 0)
                {
                    EncIsEnabled = true;
                    break;
                }
            }
            return EncIsEnabled;
        }
    }
}

/*
 * Abstract base for operations that consume data slices. BeginRange records the target region and
 * turns the starting slice index into a byte offset. Subclasses use that region and offset in
 * their BeginWrite and EndWrite pair. BeginRange must therefore run before BeginWrite, since
 * _currentRegion starts out null.
 */
using System;
using System.Collections.ObjectModel;
using AlgoNxpLPC55S69.ISPProtocol;
using DataIO.Logger;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using AlgoPhy;
using AlgoFoundation;

namespace AlgoNxpLPC55S69
{
    [Serializable]
    public abstract class NxpLPC55S69MemRegionOperations: IConsumeDataV3
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Reports the configured PageSize, while offsets and lengths are computed from
        /// region.SliceSizeBytes, so the two must agree.
        /// </summary>
        public long SliceSize => _param.PageSize;
        protected bool _enabled;
        protected NxpLPC55S69Helper.NxpLPC55S69Parameters _param;
        /// <summary>
        /// Not set by this constructor; each subclass constructor assigns it.
        /// </summary>
        protected IAlgoFpgaApi _api;
        protected NxpLPC55S69Data _data;
        protected IMemoryRegion _currentRegion;
        protected uint _startOffset;

        protected NxpLPC55S69MemRegionOperations(NxpLPC55S69Helper.NxpLPC55S69Parameters param, NxpLPC55S69Data data)
        {
            _param = param;
            _data = data;
            _enabled = true;
        }

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            _currentRegion = region;
            // The byte offset is the slice index times the region slice size, so index 4 with
            // 512-byte slices gives 2048. The long product is cast to uint.
            _startOffset = (uint)(startSliceIndex * region.SliceSizeBytes);
            NxpLPC55S69Helper.WriteDebugLine(DebugLevel.Info, $" DUT {_param.DutId} - {System.Reflection.MethodBase.GetCurrentMethod().Name}, Start Slice Index {startSliceIndex}. Slize Size Bytes {region.SliceSizeBytes}");
        }

        public void EndRange(int[] rangeCrc)
        {
                  
        }

        public void EndRange()
        {
        }

        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public bool Optional => false;

        public virtual bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public virtual string Name => "Undefined";
        public bool ModifiesDevice => true;

        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }

        public abstract void BeginWrite(IMultiSlice slice);
        public abstract void EndWrite(IMultiSlice slice);
    }
}

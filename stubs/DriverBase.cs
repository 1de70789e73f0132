// Stand-in for the host SDK's driver base (DataIO.Viper.DriverBase.Driver): a memory region of
// the device and the operations the host runs over it.
using System.Collections.Generic;
using DataIO.Viper.DriverInterface.Driver;

namespace DataIO.Viper.DriverBase.Driver
{
    public class MemoryRegionV3 : IMemoryRegion
    {
        public string Name { get; }
        public long NumberOfSlices { get; }
        public long SliceSizeBytes { get; }
        public long StartAddress { get; }
        public byte BlankState { get; }
        public long MemoryMapOffset { get; }
        public List<IOperation> BlankCheckOperation { get; } = new List<IOperation>();
        public List<IOperation> Operations { get; } = new List<IOperation>();

        public MemoryRegionV3(string name, long numSlices, long sliceSize, long startAddress, byte blankState, long memoryMapOffset)
        {
            Name = name;
            NumberOfSlices = numSlices;
            SliceSizeBytes = sliceSize;
            StartAddress = startAddress;
            BlankState = blankState;
            MemoryMapOffset = memoryMapOffset;
        }
    }

    public class MemoryRegionV4 : MemoryRegionV3
    {
        public long MinSubRangeSize { get; }
        public bool SingleImagePerRegion { get; }
        public IDictionary<string, string> RegionFeature { get; }

        public MemoryRegionV4(string name, long numSlices, long sliceSize, long startAddress, byte blankState, long minSubRangeSize, bool singleImagePerRegion, long memoryMapOffset, IDictionary<string, string> regionFeature)
            : base(name, numSlices, sliceSize, startAddress, blankState, memoryMapOffset)
        {
            MinSubRangeSize = minSubRangeSize;
            SingleImagePerRegion = singleImagePerRegion;
            RegionFeature = regionFeature;
        }
    }
}

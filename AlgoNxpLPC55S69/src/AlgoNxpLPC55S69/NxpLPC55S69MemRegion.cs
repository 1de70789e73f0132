/*
 * Region descriptor that adds nothing to MemoryRegionV4 and forwards every constructor argument
 * unchanged to it.
 */
using System;
using System.Collections.Generic;
using DataIO.Viper.DriverBase.Driver;

namespace AlgoNxpLPC55S69
{
    [Serializable]
    public class NxpLPC55S69MemRegion:MemoryRegionV4
    {
        public NxpLPC55S69MemRegion(string name, long numSlices, long sliceSize, long startAddress, byte blankState, long minSubRangeSize, bool singleImagePerRegion, long memoryMapOffset, IDictionary<string, string> regionFeature) : base(name, numSlices, sliceSize, startAddress, blankState, minSubRangeSize, singleImagePerRegion, memoryMapOffset, regionFeature)
        {
        }
    }
}

/*
 * Memory region that hands every layout argument unchanged to the MemoryRegionV4 base constructor
 * and also stores the security data object passed to it in _secData.
 */
using System;
using System.Collections.Generic;
using AlgoNxpLPC55S69;
namespace NxpLpc55S69.NxpLpc55S6x
{
    [Serializable]
    public class NxpLpc55S6xMemRegion : DataIO.Viper.DriverBase.Driver.MemoryRegionV4
    {
        NxpLpc55S6xSecurityData _secData;

        public NxpLpc55S6xMemRegion(string name, long numSlices, long sliceSize, long startAddress, byte blankState, long minSubRangeSize, 
            bool singleImagePerRegion, long memoryMapOffset, IDictionary<string, string> regionFeature, NxpLpc55S6xSecurityData secData)
            :
            base(name, numSlices, sliceSize, startAddress, blankState, minSubRangeSize, singleImagePerRegion, memoryMapOffset, regionFeature)
        {
            _secData = secData;
        }
    }

}

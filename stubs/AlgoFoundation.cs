// Stand-in for the host SDK's foundation types (AlgoFoundation): the error codes and the
// descriptive objects an algorithm hands to the host.
namespace AlgoFoundation
{
    public enum ErrorCodes
    {
        Failed = 1,
        GeneralException,
        HW_ERROR,
        Phy,
        FpgaSupplyException,
        DEVICE_COMM_ERROR,
        TEST_FAILURE,
        BLANK_CHECK_FAILURE,
        ERROR_BLANKCHECK,
        ERROR_BLANK_CHECK,
        ERROR_BULKERASE,
        ERROR_PROGRAM_FAILED,
        ERROR_READ_FAILED,
        ERROR_VERIFY_FAILED,
        VERIFY_FAILED,
        AlgoBlankCheckOperation,
        AlgoConfigError,
        AlgoConfigMissing,
        AlgoConstructOperationQueue,
        AlgoExecutioQueue,
        ExecutionPartiallyCompleted,
        InvalidAlgoConfiguration,
        FileReadDataLengthInvalid,
        FlexWriteDataLengthInvalid,
        NxpLPC55S69BinfileWriteOpInvalidSlices,
        NxpLPC55S69ReadOpInvalidSlices,
        NxpLPC55S69VerifyOpInvalidSlices
    }

    public class AlgoVersioning
    {
        public string MbDesignVersion { get; }
        public string AlgoVersion { get; }

        public AlgoVersioning(string mbDesignVersion, string algoVersion)
        {
            MbDesignVersion = mbDesignVersion;
            AlgoVersion = algoVersion;
        }
    }

    public class AlgoPerformance
    {
    }
}

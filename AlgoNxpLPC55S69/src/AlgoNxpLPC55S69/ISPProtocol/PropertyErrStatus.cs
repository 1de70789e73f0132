namespace AlgoNxpLPC55S69.ISPProtocol
{
    // NOTE: Enum values must match EXACTLY between AlgoLpc55S6x and BootFirmware
    public enum PropertyErrStatus : ushort
    {
        /// <summary>
        /// Property errors occupy the 10300 range; a value here is returned as a status, not as
        /// property data.
        /// </summary>
        kStatus_UnknownProperty = 10300,
        kStatus_ReadOnlyProperty = 10301,
        kStatus_InvalidPropertyValue = 10302,
    };
}

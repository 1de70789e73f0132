namespace AlgoNxpLPC55S69.ISPProtocol
{
    // NOTE: Enum values must match EXACTLY between AlgoLpc55S6x and BootFirmware

    public enum StatusGroups : ushort
    {
        /// <summary>
        /// A group number times 100 gives its first status code, for example UART group 10 starts
        /// at 1000.
        /// </summary>
        kStatusGroup_Generic = 0,
        kStatusGroup_FLASH = 1,
        kStatusGroup_UART = 10,
        kStatusGroup_ApplicationRangeStart = 100,
    };
}

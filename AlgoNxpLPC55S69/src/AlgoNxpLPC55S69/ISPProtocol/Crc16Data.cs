namespace AlgoNxpLPC55S69.ISPProtocol
{
    //! \brief Data structure used for CRC-16 calculations.
    public struct Crc16Data
    {
        /// <summary>
        /// Running CRC state; update_array_crc16 seeds this to continue a checksum.
        /// </summary>
        public ushort currentCrc;   //!< Value of CRC so far.
    }
}

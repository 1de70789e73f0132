/*
 * Enumerations for UART baud-rate choices, debug-output levels keyed to terminal color codes, and
 * job-option selectors; System.ComponentModel Description attributes carry their display text.
 */
using System.ComponentModel;

namespace AlgoNxpLPC55S69
{
    /// <summary>
    /// Baud rates.
    /// </summary>
    public enum BaudRates
    {

        /// <summary>
        /// Each member's numeric value is the rate itself in bits per second, so casting a member
        /// to int yields the baud rate.
        /// </summary>
        [Description("9600 ")]
        At9600 = 9600,

        [Description("19200 ")]
        At19200 = 19200,

        [Description("38400 ")]
        At38400 = 38400,

        [Description("57600 ")]
        Default57600 = 57600,

        [Description("115200 - Default Baud Rate")]
        At115200 = 115200,

        [Description("230400 ")]
        At230400 = 230400,

        [Description("460800 ")]
        At460800 = 460800,

        [Description("921600 ")]
        At921600 = 921600,

        [Description("1000000 ")]
        At1000000 = 1000000,

        [Description("1000977")]
        At1000977 = 1000977,

        [Description("1500000 ")]
        At1500000 = 1500000,

        [Description("2000000 ")]
        At2000000 = 2000000,

        [Description("3000000 ")]
        At3000000 = 3000000,

        [Description("3500000 ")]
        At3500000 = 3500000,

        [Description("3750000 ")]
        At3750000 = 3750000,

    }


    /// <summary>
    /// Debug level.
    /// </summary>
    public enum DebugLevel : short
    {
        /// <summary>
        /// Each level takes its value from DebugColorCodes, so giving two levels the same color
        /// would make them equal enum values that cannot be told apart; the ten colors used here
        /// all differ.
        /// </summary>
        All = DebugColorCodes.WHITE,
        Debug = DebugColorCodes.GREEN,
        Info = DebugColorCodes.LIGHT_BLUE,
        Warning = DebugColorCodes.YELLOW,
        Error = DebugColorCodes.LIGHT_RED,
        Critical = DebugColorCodes.RED,
        Mandatory = DebugColorCodes.MAGENTA,
        Tracing = DebugColorCodes.CYAN,
        Debugging = DebugColorCodes.LIGHT_CYAN,
        Verbose = DebugColorCodes.LIGHT_MAGENTA
    }
    
    /// <summary>
    /// Debug color codes.
    /// </summary>
    public enum DebugColorCodes : short
    {
        /// <summary>
        /// Values follow ANSI SGR foreground color codes: 31 to 37 select normal colors and 91 to
        /// 96 select bright ones.
        /// </summary>
        RED = 31,
        GREEN = 32,
        YELLOW = 33,
        BLUE = 34,
        MAGENTA = 35,
        CYAN = 36,
        WHITE = 37,
        LIGHT_RED = 91,
        LIGHT_YELLOW = 93,
        LIGHT_BLUE = 94,
        LIGHT_MAGENTA = 95,
        LIGHT_CYAN = 96
    }

    /// <summary>
    /// Members after None are numbered implicitly: Erase is 1, BlankCheck is 2 and BlankCheckErase
    /// is 3.
    /// </summary>
    public enum JobBceProcessLPC
    {
        [Description("Disabled")]
        None = 0,

        [Description("Erase only")]
        Erase,

        [Description("Blank Check only")]
        BlankCheck,

        [Description("Erase and Blank Check")]
        BlankCheckErase,
    }

    /// <summary>
    /// Values are explicit and skip 1 and 2, so the numbering is not contiguous; WriteKeysOnly
    /// carries no Description attribute.
    /// </summary>
    public enum JobSecureProcessLPC
    {
        [Description("Data Programming and Verify ")]
        DataProgrammingVerify = 0,

        WriteKeysOnly = 3,

        // The secure algorithm's SecureProgrammingVerify job.
        WriteKeysAndData = 4,
    }
}

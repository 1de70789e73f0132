/*
 * Prints log lines to the console; text without arguments skips string.Format, so braces print
 * unchanged.
 */
using System;

namespace AlgoPhy.FpgaDesign
{
    public static class Logger
    {
        public static void Info(string format, params object[] args)
        {
            Console.WriteLine(args.Length == 0 ? format : string.Format(format, args));
        }
    }
}

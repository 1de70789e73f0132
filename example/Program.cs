using System;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The exit code is Run's: 0 on success, 1 for a ViperException and 2 for validation
            // errors.
            return HostRunner.Run(args, Console.Out);
        }
    }
}

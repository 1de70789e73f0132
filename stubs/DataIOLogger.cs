// Stand-in for the host SDK's logger (DataIO.Logger): writes each line to the console.
using System;

namespace DataIO.Logger
{
    public class DAIOLogger
    {
        private readonly string _name;

        public DAIOLogger(string name)
        {
            _name = name;
        }

        public void Info(string format, params object[] args)
        {
            Console.WriteLine("INFO  {0}: {1}", _name, Format(format, args));
        }

        public void Error(string format, params object[] args)
        {
            Console.WriteLine("ERROR {0}: {1}", _name, Format(format, args));
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }

    public static class DAIOLogManager
    {
        public static DAIOLogger GetCurrentClassLogger()
        {
            var caller = new System.Diagnostics.StackFrame(1, false).GetMethod()?.DeclaringType;
            return new DAIOLogger(caller?.Name ?? "Algo");
        }
    }
}

/*
 * Gives each test a fresh temporary folder for its input files and chip state. It runs HostRunner
 * in-process with "--device <state file>" placed before the test's arguments, so every run in one
 * test works on the same chip. Output is captured in a StringWriter and returned with the exit
 * code. Chip reloads the state file on each read and so reflects the latest run. Dispose deletes
 * the folder and all it holds.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using Stubs;

namespace Tests
{
    /// <summary>
    /// Runs the host example as the README runs it, with files and a chip state in a temporary
    /// folder.
    /// </summary>
    public sealed class Host : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("lpc55-").FullName;

        public string Device => Path.Combine(_folder, "chip.state");

        public string File(string name, byte[] data)
        {
            string path = Path.Combine(_folder, name);
            System.IO.File.WriteAllBytes(path, data);
            return path;
        }

        public static byte[] Pattern(int length, int seed)
        {
            var random = new Random(seed);
            // The same seed gives the same bytes, so tests can rebuild expected data.
            return Enumerable.Range(0, length).Select(_ => (byte)random.Next(1, 256)).ToArray();
        }

        public (int Code, string Output) Run(params string[] args)
        {
            var output = new StringWriter();
            int code = HostRunner.Run(new[] { "--device", Device }.Concat(args).ToArray(), output);
            return (code, output.ToString());
        }

        public ProgrammerHead Chip => ProgrammerHead.Load(Device);

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }
    }
}

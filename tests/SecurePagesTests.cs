/*
 * Runs the secure algorithm through Host and reads configuration words straight from chip memory:
 * the CMPA page at 0x9E400 and the CFPA page at 0x9DE00. Those pages get their content from
 * settings and from 512-byte page files given at those addresses. Runs in one test share the chip
 * file, so a later run sees an earlier run's result. Exit code 0 means success, 1 a failed
 * operation and 2 a validation error, in which case nothing is written. The last test calls
 * AlgoLpc55S6x directly to resolve use-case names.
 */
using System;
using System.Linq;
using System.Text;
using AlgoBase;
using Net.Pkcs11Interop.HighLevelAPI;
using NxpLpc55S69.NxpLpc55S6x;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Secure provisioning (AlgoLpc55S6x) through the host example: configuration pages, code
    /// flash, checks and error paths.
    /// </summary>
    public class SecurePagesTests
    {
        private const int Cmpa = 0x9E400, Cfpa = 0x9DE00;

        private static uint Word(byte[] memory, int address)
        {
            // BitConverter reads the four bytes in the machine's byte order.
            return BitConverter.ToUInt32(memory, address);
        }

        private static string[] Secure(Host host, params string[] args)
        {
            // Adds "--algo secure" ahead of the test's arguments.
            return new[] { "--algo", "secure" }.Concat(args).ToArray();
        }

        [Fact]
        public void ProvisionsAPlainImageWithBothPagesAndCommitsThem()
        {
            using var host = new Host();
            byte[] image = Host.Pattern(2048, 20);
            string page = host.File("page.bin", new byte[512]);

            // Both page files are all zero, so the first CMPA word of 0x10 comes from the BootCfg
            // setting.
            var (code, output) = host.Run(Secure(host, "--set", "BootCfg=0x00000010",
                host.File("app.bin", image) + "@0x0", page + "@0x9E400", page + "@0x9DE00"));

            Assert.Equal(0, code);
            var chip = host.Chip;
            Assert.Equal(image, chip.Memory.Take(image.Length));
            Assert.Equal(0x10u, Word(chip.Memory, Cmpa));
            // On a fresh chip the committed CFPA version, at offset 4, becomes 1.
            Assert.Equal(1u, Word(chip.Memory, Cfpa + 4));
            Assert.Contains("\"CFPAVersion\":\"00000001\"", output);
            Assert.Contains("\"UUID\":\"", output);
        }

        [Fact]
        public void TheCommittedCfpaVersionFollowsTheChips()
        {
            using var host = new Host();
            var chip = host.Chip;
            // A chip whose CFPA version is 5 must come out at 6, one more than the chip held.
            chip.Memory[Cfpa + 4] = 5;
            chip.Save(host.Device);

            var (code, output) = host.Run(Secure(host, host.File("app.bin", Host.Pattern(512, 21)) + "@0x0"));

            Assert.Equal(0, code);
            Assert.Equal(6u, Word(host.Chip.Memory, Cfpa + 4));
            Assert.Contains("\"CFPAVersion\":\"00000006\"", output);
        }

        [Fact]
        public void DebugAccessAndSerialDataLandInThePages()
        {
            using var host = new Host();
            string app = host.File("app.bin", Host.Pattern(512, 22)) + "@0x0";

            // One run sets both debug access and serial data, which goes to 0x9E500 inside the
            // CMPA page and must begin with SerialPrefix.
            Assert.Equal(0, host.Run(Secure(host, "--set", "DebugAccess=DisableDebugging", "--set", "UseSerialDataInCustomDef=true",
                "--set", "SerialDataStartAddress=0x9E500", app)).Code);
            var chip = host.Chip;
            Assert.Equal(0xFC0003FFu, Word(chip.Memory, Cmpa + 16));
            Assert.Equal(0xFFFF0000u, Word(chip.Memory, Cmpa + 20));
            Assert.Equal(0xFD0002FFu, Word(chip.Memory, Cfpa + 32));
            Assert.Equal(ChipDataServices.SerialPrefix, Encoding.ASCII.GetString(chip.Memory, 0x9E500, ChipDataServices.SerialPrefix.Length));

            // A second run on the same chip rewrites the debug words, so the pages do not keep the
            // first run's values.
            Assert.Equal(0, host.Run(Secure(host, "--set", "DebugAccess=EnableAuthenticatedDebugging", app)).Code);
            Assert.Equal(0xFFFF0000u, Word(host.Chip.Memory, Cmpa + 16));
            Assert.Equal(0xFFFF0000u, Word(host.Chip.Memory, Cfpa + 32));
        }

        [Fact]
        public void EraseAndBlankCheckCoverCodeFlashAndPages()
        {
            using var host = new Host();
            string page = host.File("page.bin", new byte[512]);
            // Old data at 0x4000 must be gone after BlankCheckErase, although the new file covers
            // only 0x0 to 0x1FF.
            host.Run(Secure(host, host.File("old.bin", Host.Pattern(512, 23)) + "@0x4000"));

            var (code, _) = host.Run(Secure(host, "--set", "JobBceProcessEnum=BlankCheckErase",
                host.File("app.bin", Host.Pattern(512, 24)) + "@0x0", page + "@0x9E400"));

            Assert.Equal(0, code);
            Assert.All(host.Chip.Memory.Skip(0x4000).Take(512), b => Assert.Equal(0, b));
        }

        [Fact]
        public void ANonBlankPageFailsTheBlankCheckAndLeavesTheChipUnusable()
        {
            using var host = new Host();
            string page = host.File("page.bin", new byte[512]);
            // This run leaves BootCfg in the CMPA page, so blank-checking that page afterwards
            // must fail.
            host.Run(Secure(host, "--set", "BootCfg=0x00000010", host.File("app.bin", Host.Pattern(512, 25)) + "@0x0", page + "@0x9E400"));

            var (code, output) = host.Run(Secure(host, "--set", "JobBceProcessEnum=BlankCheck", page + "@0x9E400"));

            Assert.Equal(1, code);
            Assert.Contains("ERROR_BLANK_CHECK", output);
            var chip = host.Chip;
            // After the failure the chip is left in fault-analysis mode with its key store
            // written. The word at CMPA+16 equals the value the DisableDebugging run in
            // DebugAccessAndSerialDataLandInThePages produced.
            Assert.True(chip.FaultAnalysisMode);
            Assert.True(chip.KeyStoreWritten);
            Assert.Equal(0xFC0003FFu, Word(chip.Memory, Cmpa + 16));
        }

        [Theory]
        [InlineData("BootCfg=0x0000000F", "page.bin@0x9E400")]
        [InlineData("DcfgCcSocuNsPin=0x00010000", "page.bin@0x9DE00")]
        [InlineData("FirmwareProtection=true", "app.bin@0x0")]
        [InlineData(null, "app.bin@0x100")]
        [InlineData("RuntimeTableEnabled=true", "app.bin@0x0")]
        [InlineData("RuntimeTableEnabled=true UserKey=GeneratedInHSM SymmKey1Enabled=true", "app.bin@0x0")]
        public void ValidationErrorsStopTheRunBeforeAnythingIsWritten(string setting, string file)
        {
            using var host = new Host();
            host.File("page.bin", new byte[512]);
            host.File("app.bin", Host.Pattern(512, 26));
            // The cases give bare file names, which are joined to the test folder here.
            string folder = System.IO.Path.GetDirectoryName(host.Device);

            // A case can hold several settings separated by spaces, and each becomes its own --set
            // pair.
            string[] set = setting == null ? new string[0] : setting.Split(' ').SelectMany(s => new[] { "--set", s }).ToArray();
            var (code, output) = host.Run(Secure(host, set.Append(System.IO.Path.Combine(folder, file)).ToArray()));

            Assert.Equal(2, code);
            Assert.Contains("Validation error", output);
            // The whole of memory, not just the file range, must still be zero.
            Assert.All(host.Chip.Memory, b => Assert.Equal(0, b));
        }

        [Fact]
        public void LocateNamesTheRegionOfEachFileAndRunsNothing()
        {
            using var host = new Host();
            string page = host.File("page.bin", new byte[512]);

            // The Locate flow prints each file's region and runs nothing, so the chip stays
            // unenrolled.
            var (code, output) = host.Run(Secure(host, "--flow", "Locate", page + "@0x9E400", host.File("app.bin", new byte[512]) + "@0x0"));

            Assert.Equal(0, code);
            Assert.Contains("at 0x9E400: region 0 CMPA", output);
            Assert.Contains("at 0x0: region 2 Code Flash", output);
            Assert.False(host.Chip.Enrolled);
        }

        [Fact]
        public void UseCaseNamesResolveToTheRegisteredObjects()
        {
            var algo = new AlgoLpc55S6x();
            algo.Init();

            // Registered names resolve to a mechanism or a non-empty attribute list, and unknown
            // names give null.
            Assert.IsAssignableFrom<IMechanism>(algo.GetUseCaseMechanism("CKM_AES_CBC_PAD"));
            Assert.NotEmpty((System.Collections.Generic.List<IObjectAttribute>)algo.GetUseCaseObjectTemplate("AES_KEY_TEMPLATE"));
            Assert.Null(algo.GetUseCaseMechanism("CKM_DES"));
            Assert.Null(algo.GetUseCaseObjectTemplate("DES_KEY_TEMPLATE"));
        }
    }
}

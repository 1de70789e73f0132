/*
 * Drives the LPC55S69 algorithms through the Host helper, which gives each test its own temporary
 * folder and chip state file. Each test runs the host with path@address arguments and --set
 * options. It then checks the exit code and the printed text, or reloads the chip state from disk
 * to inspect memory. Runs within one test share the chip file, so an earlier run sets up what a
 * later run sees. In these tests exit code 0 means success and 1 means a failed operation.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs of AlgoNxpLPC55S69 through the host example.
    /// </summary>
    public class DataProgrammingTests
    {
        [Fact]
        public void ProgramAndVerifyWritesBothFilesAndReportsTheDevice()
        {
            using var host = new Host();
            // Pattern draws each byte from 1 to 255 and never 0, so every written byte differs
            // from the erased state, which these tests read as 0.
            byte[] first = Host.Pattern(3000, 1), second = Host.Pattern(700, 2);

            // The second file sits at 0x10000, well past the 3000 bytes of the first, so the two
            // ranges cannot overlap.
            var (code, output) = host.Run(host.File("a.bin", first) + "@0x0", host.File("b.bin", second) + "@0x10000");

            Assert.Equal(0, code);
            var chip = host.Chip;
            Assert.Equal(first, chip.Memory.Take(first.Length));
            Assert.Equal(second, chip.Memory.Skip(0x10000).Take(second.Length));
            Assert.Contains("\"BootloaderVersion\":\"K3.0.0\"", output);
            Assert.Contains("\"ProtocolVersion\":\"P1.2.0\"", output);
            // The reported size, 646656, equals 0x9DE00, the address SecurePagesTests calls Cfpa.
            Assert.Contains("\"FlashSize\":\"646656\"", output);
            // Each UUID word is shown most significant byte first.
            var uuid = chip.Uuid.Chunk(4).SelectMany(word => word.Reverse()).Select(b => b.ToString("X2"));
            // For a UUID whose first stored bytes are 01 02 03 04, the expected text begins "04 03
            // 02 01".
            Assert.Contains("\"UUID\":\"" + string.Join(" ", uuid) + "\"", output);
        }

        [Fact]
        public void EraseRemovesEarlierContentOutsideTheFiles()
        {
            using var host = new Host();
            // The first run leaves 1024 bytes at 0x20000, outside the range of the second run's
            // file, so a zero result there shows that Erase cleared more than the new file's
            // range.
            host.Run(host.File("old.bin", Host.Pattern(1024, 3)) + "@0x20000");

            var (code, _) = host.Run("--set", "JobBceProcessEnum=Erase", host.File("new.bin", Host.Pattern(512, 4)) + "@0x0");

            Assert.Equal(0, code);
            Assert.All(host.Chip.Memory.Skip(0x20000).Take(1024), b => Assert.Equal(0, b));
        }

        [Fact]
        public void BlankCheckPassesOnAnErasedChipAndNamesTheFirstProgrammedAddress()
        {
            using var host = new Host();
            string file = host.File("a.bin", Host.Pattern(512, 5));

            // The first run passes on a fresh chip and then programs the file, so the identical
            // second run finds 0x400 already programmed.
            Assert.Equal(0, host.Run("--set", "JobBceProcessEnum=BlankCheck", file + "@0x400").Code);
            var (code, output) = host.Run("--set", "JobBceProcessEnum=BlankCheck", file + "@0x400");

            Assert.Equal(1, code);
            Assert.Contains("AlgoBlankCheckOperation", output);
            // The failing address is printed as eight hex digits.
            Assert.Contains("address: 0x00000400", output);
        }

        [Fact]
        public void EraseAndBlankCheckProgramsAPreviouslyProgrammedChip()
        {
            using var host = new Host();
            byte[] data = Host.Pattern(512, 6);
            // This content at 0x1000 would fail a plain blank check. The run still succeeds and
            // leaves 0x1000 zero, which shows that BlankCheckErase erases before it checks.
            host.Run(host.File("old.bin", Host.Pattern(512, 7)) + "@0x1000");

            var (code, _) = host.Run("--set", "JobBceProcessEnum=BlankCheckErase", host.File("a.bin", data) + "@0x0");

            Assert.Equal(0, code);
            Assert.Equal(data, host.Chip.Memory.Take(512));
            Assert.All(host.Chip.Memory.Skip(0x1000).Take(512), b => Assert.Equal(0, b));
        }

        [Fact]
        public void ReadAndLogAddsTheSystemDeviceId()
        {
            using var host = new Host();

            var (code, output) = host.Run("--set", "ReadAndLog=true", host.File("a.bin", Host.Pattern(512, 8)) + "@0x0");

            Assert.Equal(0, code);
            // ReadAndLog adds both fields. DevMaskRevision matches the third byte of SystemDevId.
            Assert.Contains("\"SystemDevId\":\"00 A0 1B 01\"", output);
            Assert.Contains("\"DevMaskRevision\":\"1B\"", output);
        }

        /// <summary>
        /// The addresses span 0x9DE00 to 0x9E5FF, the last byte of the 512-byte page at 0x9E400. A
        /// single non-zero byte anywhere in that span must stop the run.
        /// </summary>
        [Theory]
        [InlineData(0x9DE00)]
        [InlineData(0x9E200)]
        [InlineData(0x9E5FF)]
        public void AChipWithAConfigurationPageInUseIsRefusedBeforeAnythingIsWritten(int address)
        {
            using var host = new Host();
            var chip = host.Chip;
            chip.Memory[address] = 0x5A;
            // Save writes the edited memory back to the device file. Without it, the run would
            // read the untouched chip.
            chip.Save(host.Device);

            var (code, output) = host.Run(host.File("a.bin", Host.Pattern(512, 9)) + "@0x0");

            Assert.Equal(1, code);
            Assert.Contains("BLANK_CHECK_FAILURE", output);
            // The first 512 bytes still being zero shows the check ran before any programming.
            Assert.All(host.Chip.Memory.Take(512), b => Assert.Equal(0, b));
        }

        [Fact]
        public void AConfigurationPageThatCannotBeReadIsRefusedBeforeAnythingIsWritten()
        {
            using var host = new Host();

            // 0xA0000 lies past the 646656 bytes (0x9DE00) that ProgramAndVerify reports as flash
            // size.
            var (code, output) = host.Run("--set", "CmpaAddress=0xA0000", host.File("a.bin", Host.Pattern(512, 11)) + "@0x0");

            Assert.Equal(1, code);
            Assert.Contains("TEST_FAILURE", output);
            Assert.All(host.Chip.Memory.Take(512), b => Assert.Equal(0, b));
        }

        [Fact]
        public void EmptySocketTestTellsAnEmptySocketFromAChip()
        {
            using var host = new Host();

            // --empty-socket prints only True or False, and --no-chip makes the socket read as
            // empty.
            Assert.Equal("False", host.Run("--empty-socket").Output.Trim());
            Assert.Equal("True", host.Run("--empty-socket", "--no-chip").Output.Trim());

            var (code, output) = host.Run("--no-chip", host.File("a.bin", Host.Pattern(512, 10)) + "@0x0");
            Assert.Equal(1, code);
            // Without a chip, a programming run fails with a communication error rather than a
            // blank-check or verify error.
            Assert.Contains("DEVICE_COMM_ERROR", output);
        }

        [Fact]
        public void PutAnswersTheReadCommandOnly()
        {
            using var host = new Host();

            // --put passes one command string, and only algo_read gets "ok".
            Assert.Equal("ok", host.Run("--put", "algo_read").Output.Trim());
            Assert.Equal("unknown command", host.Run("--put", "algo_erase").Output.Trim());
        }

        [Fact]
        public void OnlyTheSecureAlgorithmsJobIsASecurityJob()
        {
            // Both objects are built directly here without the host, since the flag needs no chip.
            Assert.False(new AlgoNxpLPC55S69.AlgoNxpLPC55S69().IsSecurityProgrammingEnabled());
            Assert.True(new NxpLpc55S69.NxpLpc55S6x.AlgoLpc55S6x().IsSecurityProgrammingEnabled());
        }

        [Fact]
        public void TheSecureFlowWithoutRegionsIsRefused()
        {
            using var host = new Host();

            var (code, output) = host.Run("--flow", "Secure");

            Assert.Equal(1, code);
            // The output names AlgoExecutioQueue, spelled as the algorithm prints it.
            Assert.Contains("AlgoExecutioQueue", output);
        }
    }
}

/*
 * Runs the secure algorithm through Host with key and certificate settings, then checks what the
 * chip state holds: key-store slots, words in the page at 0x9E400, recorded SB images, and the
 * JSON output. Expected keys are recomputed independently here, with AES-CMAC for the SP 800-38B
 * derivation and HMAC-SHA256 for the SP 800-108 one. Both derivations take the UUID in the byte
 * order the algorithm uses. Key-store contents are compared against these values byte-reversed.
 */
using System;
using System.Formats.Asn1;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Secure provisioning through the host example with keys in SoftHSM2: PUF keys, PRINCE,
    /// SB2.1 and the runtime table.
    /// </summary>
    public class SecureKeysTests
    {
        /// <summary>
        /// This fixed 16-byte value serves as the AES-128 key for the CMAC path, the HMAC key for
        /// the SP 800-108 path, and the user key itself when it is provided directly.
        /// </summary>
        private static readonly byte[] Kdk = Host.Pattern(16, 30);

        private static (int Code, string Output) RunSecure(Host host, params string[] settings)
        {
            // Arguments containing '=' become "--set name=value" pairs, and the rest, such as
            // path@address, pass through unchanged. For example, "UserKey=X" becomes "--set",
            // "UserKey=X".
            var args = new[] { "--algo", "secure" }.Concat(settings.SelectMany(s => s.Contains('=') ? new[] { "--set", s } : new[] { s }));
            return host.Run(args.ToArray());
        }

        /// <summary>The chip's UUID as the algorithm holds it: each word most significant byte first.</summary>
        private static byte[] AlgorithmUuid(Host host)
        {
            // Bytes 01 02 03 04 05 06 07 08 become 04 03 02 01 08 07 06 05.
            return host.Chip.Uuid.Chunk(4).SelectMany(word => word.Reverse()).ToArray();
        }

        private static byte[] Reversed(byte[] key)
        {
            // The key store holds keys in reverse byte order, so expected values are reversed
            // before they are compared.
            return key.Reverse().ToArray();
        }

        /// <summary>AES-CMAC (NIST SP 800-38B) of one message.</summary>
        private static byte[] Cmac(byte[] key, byte[] message)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            // Shift doubles a block in GF(2^128). It shifts the whole 16 bytes left by one bit,
            // carrying each byte's top bit in from the next byte. When the top bit of byte 0 falls
            // out, it XORs the Rb constant 0x87 into the last byte.
            byte[] Shift(byte[] block)
            {
                var shifted = new byte[16];
                for (int i = 0; i < 16; i++)
                {
                    shifted[i] = (byte)((block[i] << 1) | (i < 15 ? block[i + 1] >> 7 : 0));
                }
                if ((block[0] & 0x80) != 0)
                {
                    shifted[15] ^= 0x87;
                }
                return shifted;
            }
            // The subkeys are K1 = double(AES(key, zero block)) and K2 = double(K1).
            byte[] k1 = Shift(aes.EncryptEcb(new byte[16], PaddingMode.None)), k2 = Shift(k1);
            // There is at least one block, so an empty message is still MACed as one padded block.
            // A 20-byte message gives (20+15)/16 = 2 blocks.
            int blocks = Math.Max(1, (message.Length + 15) / 16);
            // The last block is complete only if the message is non-empty and its length is a
            // multiple of 16. A complete block is XORed with K1. Otherwise it is padded with 0x80
            // and zeros and XORed with K2.
            bool complete = message.Length > 0 && message.Length % 16 == 0;
            // For 20 bytes this takes bytes 16 to 19, appends 0x80, and fills to 16 bytes with
            // zeros. For 32 bytes it takes bytes 16 to 31 unchanged.
            byte[] last = message.Skip((blocks - 1) * 16).Concat(complete ? new byte[0] : new byte[] { 0x80 }).Concat(new byte[16]).Take(16).ToArray();
            byte[] state = new byte[16];
            for (int b = 0; b < blocks; b++)
            {
                byte[] block = b < blocks - 1 ? message.Skip(b * 16).Take(16).ToArray() : last.Select((x, i) => (byte)(x ^ (complete ? k1 : k2)[i])).ToArray();
                // CBC chaining starts from a zero state: each block is XORed into the state and
                // encrypted, and the final state is the tag.
                state = aes.EncryptEcb(state.Select((x, i) => (byte)(x ^ block[i])).ToArray(), PaddingMode.None);
            }
            return state;
        }

        [Theory]
        [InlineData("ProvidedByUser")]
        [InlineData("GeneratedInHSM")]
        [InlineData("NistSp80038BKdf")]
        [InlineData("NistSp800108Kdf")]
        public void PufEnrolmentSetsTheUserKeyFromEachSource(string source)
        {
            using var host = new Host();
            string kdk = "@" + host.File("kdk.bin", Kdk);
            string app = host.File("app.bin", Host.Pattern(512, 31)) + "@0x0";
            // GeneratedInHSM needs no setting beyond UserKey itself.
            var settings = source switch
            {
                "ProvidedByUser" => new[] { "UserKeyByUser=" + kdk },
                "NistSp80038BKdf" => new[] { "UserKeyKdk38B=" + kdk, "UserKeyMessgPrefix=0102", "UserKeyMessgPostfix=0304" },
                "NistSp800108Kdf" => new[] { "UserKeyKdk108=" + kdk, "UserKeyMessgLabel=0A0B" },
                _ => new string[0]
            };

            // The order is UserKey=source, then the source's settings, then the application file.
            var (code, _) = RunSecure(host, new[] { "UserKey=" + source }.Concat(settings).Append(app).ToArray());

            Assert.Equal(0, code);
            var chip = host.Chip;
            Assert.True(chip.Enrolled && chip.KeyStoreWritten);
            byte[] uuid = AlgorithmUuid(host);
            // For 38B the message is the prefix 01 02, the UUID and the postfix 03 04. For 108 it
            // is the counter 1 as four big-endian bytes, the label 0A 0B, a zero byte, the UUID
            // and a fixed trailer, hashed with HMAC-SHA256 and cut to the first 16 bytes.
            // GeneratedInHSM has no expected value.
            byte[] expected = source switch
            {
                "ProvidedByUser" => Kdk,
                "NistSp80038BKdf" => Cmac(Kdk, new byte[] { 1, 2 }.Concat(uuid).Concat(new byte[] { 3, 4 }).ToArray()),
                "NistSp800108Kdf" => HMACSHA256.HashData(Kdk, new byte[] { 0, 0, 0, 1, 0x0A, 0x0B, 0 }.Concat(uuid)
                    .Concat(new byte[] { 1, 0, 0, 0, 0x80 }).ToArray()).Take(16).ToArray(),
                _ => null
            };
            if (expected != null)
            {
                Assert.Equal(Reversed(expected), chip.KeyStore[11]);
            }
            else
            {
                // A key generated in the HSM cannot be predicted, so only its 32-byte length is
                // checked.
                Assert.Equal(32, chip.KeyStore[11].Length);
            }
        }

        [Fact]
        public void SbUdsAndPrinceKeysReachTheKeyStore()
        {
            using var host = new Host();
            byte[] sbKey = Host.Pattern(32, 32);

            // This run requests an SB key from a 32-byte file, UDS key generation and three PRINCE
            // regions together.
            var (code, _) = RunSecure(host, "SbKey=ProvidedByUser", "SbKeyByUser=@" + host.File("sb.key", sbKey), "GenerateUdsKey=true",
                "PrinceRegion0=true", "PrinceRegion1=true", "PrinceRegion2=true", host.File("app.bin", Host.Pattern(512, 33)) + "@0x0");

            Assert.Equal(0, code);
            var chip = host.Chip;
            Assert.Equal(Reversed(sbKey), chip.KeyStore[3]);
            // The values in slots 12, 7, 8 and 9 are not derived by the test, so only their
            // 16-byte lengths are checked.
            Assert.All(new uint[] { 12, 7, 8, 9 }, type => Assert.Equal(16, chip.KeyStore[type].Length));
            Assert.True(chip.KeyStoreWritten);
        }

        [Fact]
        public void FirmwareProtectionConfiguresPrinceForTheImage()
        {
            using var host = new Host();
            byte[] image = Host.Pattern(0x2000, 34);

            // An 8 KiB image at 0x40000 with firmware protection and PRINCE region 1 enabled.
            var (code, _) = RunSecure(host, "FirmwareProtection=true", "PrinceRegion1=true", host.File("app.bin", image) + "@0x40000");

            Assert.Equal(0, code);
            var chip = host.Chip;
            Assert.Equal(image, chip.Memory.Skip(0x40000).Take(image.Length));
            // The image must read back in plain form. The word 40 bytes into the page at 0x9E400
            // must be 1, and slot 8 must hold a 16-byte key.
            Assert.Equal(1u, BitConverter.ToUInt32(chip.Memory, 0x9E400 + 40));
            Assert.Equal(16, chip.KeyStore[8].Length);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnSb21ImageGoesThroughReceiveSbFile(bool protect)
        {
            using var host = new Host();
            byte[] sbFile = Host.Pattern(1000, 35);
            // The same SB run is tried with and without protection.
            string[] protection = protect ? new[] { "FirmwareProtection=true", "PrinceRegion0=true" } : new string[0];

            // Rotkh is given as 64 hex characters from 32 bytes. An all-zero page file goes to
            // 0x9E400 next to the SB file at 0x0.
            var (code, _) = RunSecure(host, protection.Concat(new[] { "ImageType=EncSignedImage", "SbKey=ProvidedByUser",
                "SbKeyByUser=@" + host.File("sb.key", Host.Pattern(32, 36)), "SecureBootCfg=0x40000000", "Rotkh=" + Convert.ToHexString(Host.Pattern(32, 37)),
                host.File("app.sb2", sbFile) + "@0x0", host.File("cmpa.bin", new byte[512]) + "@0x9E400" }).ToArray());

            Assert.Equal(0, code);
            var chip = host.Chip;
            // The SB file is recorded whole as a single image, and code flash at 0x0 stays zero,
            // so it is not written as plain data.
            Assert.Equal(sbFile, Assert.Single(chip.SbImages));
            Assert.All(chip.Memory.Take(sbFile.Length), b => Assert.Equal(0, b));
            // A protected image shorter than a PRINCE sub-region still gets its whole first 8 KiB.
            Assert.Equal(protect ? 1u : 0u, BitConverter.ToUInt32(chip.Memory, 0x9E400 + 36));
        }

        [Fact]
        public void TheRuntimeTableHoldsHsmKeysAndCertificatesAndItsHashLandsInTheCmpa()
        {
            using var host = new Host();
            // A P-256 key signs a self-signed certificate whose DER bytes serve as the template.
            // The same key is later passed as the signing key for certificate 1.
            using var issuer = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var request = new CertificateRequest("CN=LPC55S69 device", issuer, HashAlgorithmName.SHA256);
            byte[] template = request.CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddYears(1)).RawData;
            // The user certificate is random bytes, and the test expects them back unchanged.
            byte[] userCertificate = Host.Pattern(300, 38);

            var (code, output) = RunSecure(host, "UserKey=ProvidedByUser", "UserKeyByUser=@" + host.File("kek.bin", Kdk),
                "RuntimeTableEnabled=true", "SymmetricKeysEnabled=true", "SymmKey1Enabled=true", "AesKey1=@" + host.File("aes.bin", Host.Pattern(16, 39)),
                "Keypair1Enabled=true", "Keypair1Type=EccP256", "ProvisionCertificate1=Yes", "UniqueDeviceId1=Yes",
                "CertificateTemplate1=@" + host.File("template.der", template), "Cert1SignatureType=Ecc256",
                "Cert1EccSigningKey=@" + host.File("issuer.p8", issuer.ExportPkcs8PrivateKey()),
                "Keypair2Enabled=true", "Keypair2Type=Rsa1024",
                "UserCertificate1Enabled=true", "UserCertificate1=@" + host.File("user.der", userCertificate),
                "EnableRuntimeTblHash=true", "RuntimeTblHashAddr=0x9E500", host.File("app.bin", Host.Pattern(512, 40)) + "@0x0");

            Assert.Equal(0, code);
            // The report is the last output line that starts with "{", and the key and certificate
            // fields sit under KeysAndCertificates.
            var info = (JObject)JObject.Parse(output.Split('\n').Last(l => l.StartsWith("{")))["KeysAndCertificates"];
            Assert.All(new[] { "StatusOfRuntimeTable", "StatusOfSymmetricKey1", "StatusOfKeypair1", "StatusOfKeypair2", "StatusOfKeypairCertificate1", "StatusOfUserCertificate1" },
                key => Assert.StartsWith("Provisioned", (string)info[key]));
            // Hex fields are printed with spaces between bytes, so spaces are removed before
            // decoding.
            byte[] Hex(string key) => Convert.FromHexString(((string)info[key]).Replace(" ", ""));

            var chip = host.Chip;
            int start = Convert.ToInt32((string)info["RuntimeTableStartAddress"], 16);
            byte[] hash = Hex("RuntimeTableHash");
            // The hash covers memory from the table start up to, but not including, 0x9DE00. A
            // start of 0x9D000 would give 0xE00 bytes.
            Assert.Equal(SHA256.HashData(chip.Memory.Skip(start).Take(0x9DE00 - start).ToArray()), hash);
            // The same 32-byte hash must also appear at RuntimeTblHashAddr, 0x9E500.
            Assert.Equal(hash, chip.Memory.Skip(0x9E500).Take(32));
            // 0x9DDFF is the last byte of the hashed range.
            Assert.Equal(7, chip.Memory[0x9DDFF]);
            Assert.Equal(userCertificate, Hex("UserCertificate1Data"));

            // A certificate is a sequence of the to-be-signed part, the algorithm identifier,
            // which is skipped, and the signature bit string. The signature is checked with the
            // issuer key in DER sequence form.
            var certificate = new AsnReader(Hex("KeypairCertificate1Data"), AsnEncodingRules.DER).ReadSequence();
            byte[] tbs = certificate.ReadEncodedValue().ToArray();
            certificate.ReadSequence();
            byte[] signature = certificate.ReadBitString(out _);
            Assert.True(issuer.VerifyData(tbs, signature, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence));
            // The certificate's public key must match Keypair1Public given as the uncompressed
            // point: 04, then X, then Y.
            var point = X509CertificateLoader.LoadCertificate(Hex("KeypairCertificate1Data")).GetECDsaPublicKey().ExportParameters(false).Q;
            Assert.Equal(Hex("Keypair1Public"), point.X.Prepend((byte)4).Concat(point.Y));
        }
    }
}

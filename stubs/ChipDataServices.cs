// Stand-in for the host's chip-data services (BaseAlgo.InvokeProvideChipData), with .NET's own
// cryptography: the next record of the job's serial-number stream, HMAC-SHA256 for the SP 800-108
// key derivation, and decoding of keys the HSM hands out as DER.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace AlgoBase
{
    public static class ChipDataServices
    {
        /// <summary>The serial records start with this text; an 8-byte counter follows.</summary>
        public const string SerialPrefix = "LPC55S69SERI";
        private static long _serial;

        public static byte[] Provide(int dutId, string function, string argument, byte[] data)
        {
            switch (function + "/" + argument)
            {
                case "CryptokiCall/GetNextSerialRecord":
                    byte[] counter = BitConverter.GetBytes(Interlocked.Increment(ref _serial));
                    Array.Reverse(counter);
                    return Encoding.ASCII.GetBytes(SerialPrefix).Concat(counter).ToArray();
                case "hmac-sha256-message-authentication/none":
                    // The message carries its 16-byte key in front of the data (SP 800-108 with
                    // HMAC as PRF).
                    return HMACSHA256.HashData(data.Take(16).ToArray(), data.Skip(16).ToArray());
                case "decode-asymmetric-key/rsa-private":
                    using (var rsa = RSA.Create())
                    {
                        rsa.ImportPkcs8PrivateKey(data, out _);
                        var parameters = rsa.ExportParameters(false);
                        var output = new MemoryStream();
                        new XmlSerializer(typeof(object[])).Serialize(output, new object[] { parameters.Modulus, parameters.Exponent });
                        return output.ToArray();
                    }
                case "decode-asymmetric-key/ec-public":
                    using (var ec = ECDiffieHellman.Create())
                    {
                        ec.ImportSubjectPublicKeyInfo(data, out _);
                        var point = ec.ExportParameters(false).Q;
                        return new byte[] { 0x04 }.Concat(point.X).Concat(point.Y).ToArray();
                    }
                default:
                    throw new NotSupportedException($"Chip-data service '{function}' ({argument})");
            }
        }
    }
}

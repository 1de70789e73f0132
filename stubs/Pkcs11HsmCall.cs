// Stand-in for the host's HSM calls (BaseAlgo.HsmCall): hands each call on to a PKCS#11 token
// through Pkcs11Interop, here Debian's SoftHSM2 module. Mechanism and template names resolve
// through the algorithm's IDriverUseCaseDefinitions; handles are the objects' PKCS#11 handles. A
// token of its own is initialised on a free slot when there is none yet. SoftHSM2 has no
// CKM_ECDSA_SHA256, so that mechanism is SHA-256 followed by CKM_ECDSA.
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using AlgoFoundation;
using DataIO.Viper.DriverInterface.Driver;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace AlgoBase
{
    public class Pkcs11HsmCall : IHsmCall
    {
        public const string ModulePath = "/usr/lib/softhsm/libsofthsm2.so";
        private const string TokenLabel = "lpc55-host";
        private const string SoPin = "87654321", UserPin = "123456";
        private const string EcPublicKeyOid = "1.2.840.10045.2.1";

        private static readonly object LibraryLock = new object();
        private static IPkcs11Library _library;
        private static ISlot _slot;

        private readonly IDriverUseCaseDefinitions _definitions;
        private ISession _session;

        public Pkcs11HsmCall(IDriverUseCaseDefinitions definitions)
        {
            _definitions = definitions;
        }

        private static Pkcs11InteropFactories Factories => AlgoUseCaseMech.Factories;

        private ISession Session
        {
            get
            {
                if (_session == null)
                {
                    _session = OpenSession();
                }
                return _session;
            }
        }

        private static ISession OpenSession()
        {
            lock (LibraryLock)
            {
                if (_library == null)
                {
                    NativeLibrary.SetDllImportResolver(typeof(Pkcs11InteropFactories).Assembly,
                        (name, assembly, path) => name == "libdl" ? NativeLibrary.Load("libdl.so.2") : IntPtr.Zero);
                    _library = Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Factories, ModulePath, AppType.MultiThreaded);
                    var slots = _library.GetSlotList(SlotsType.WithTokenPresent);
                    _slot = slots.FirstOrDefault(s => s.GetTokenInfo().TokenFlags.TokenInitialized && s.GetTokenInfo().Label == TokenLabel);
                    if (_slot == null)
                    {
                        _slot = slots.First(s => !s.GetTokenInfo().TokenFlags.TokenInitialized);
                        _slot.InitToken(SoPin, TokenLabel);
                        using (var so = _slot.OpenSession(SessionType.ReadWrite))
                        {
                            so.Login(CKU.CKU_SO, SoPin);
                            so.InitPin(UserPin);
                            so.Logout();
                        }
                    }
                }
                var session = _slot.OpenSession(SessionType.ReadWrite);
                try
                {
                    session.Login(CKU.CKU_USER, UserPin);
                }
                catch (Pkcs11Exception e) when (e.RV == CKR.CKR_USER_ALREADY_LOGGED_IN)
                {
                }
                return session;
            }
        }

        private IMechanism Mechanism(string name)
        {
            return (IMechanism)_definitions.GetUseCaseMechanism(name)
                ?? throw new ArgumentException($"Unknown mechanism {name}");
        }

        private List<IObjectAttribute> Template(string name)
        {
            var template = (List<IObjectAttribute>)_definitions.GetUseCaseObjectTemplate(name)
                ?? throw new ArgumentException($"Unknown object template {name}");
            return new List<IObjectAttribute>(template);
        }

        private static IObjectHandle Handle(string handle)
        {
            return Factories.ObjectHandleFactory.Create(ulong.Parse(handle));
        }

        private static string Name(IObjectHandle handle)
        {
            return handle.ObjectId.ToString();
        }

        private List<IObjectAttribute> Attributes(string handle, params CKA[] types)
        {
            return Session.GetAttributeValue(Handle(handle), types.ToList());
        }

        public byte[] GetRandom(uint length)
        {
            return Session.GenerateRandom((int)length);
        }

        /// <summary>
        /// A secret key's value; a public key as SubjectPublicKeyInfo DER, a private key as PKCS#8
        /// DER.
        /// </summary>
        public byte[] GetDataObject(string handle)
        {
            var kind = Attributes(handle, CKA.CKA_CLASS, CKA.CKA_KEY_TYPE);
            var objectClass = (CKO)kind[0].GetValueAsUlong();
            var keyType = (CKK)kind[1].GetValueAsUlong();
            if (objectClass == CKO.CKO_SECRET_KEY || objectClass == CKO.CKO_DATA)
            {
                return Attributes(handle, CKA.CKA_VALUE)[0].GetValueAsByteArray();
            }
            if (keyType == CKK.CKK_EC)
            {
                var ec = Attributes(handle, CKA.CKA_EC_PARAMS, objectClass == CKO.CKO_PUBLIC_KEY ? CKA.CKA_EC_POINT : CKA.CKA_VALUE);
                string curve = new AsnReader(ec[0].GetValueAsByteArray(), AsnEncodingRules.DER).ReadObjectIdentifier();
                byte[] value = ec[1].GetValueAsByteArray();
                return objectClass == CKO.CKO_PUBLIC_KEY
                    ? EcPublicKeyInfo(curve, new AsnReader(value, AsnEncodingRules.DER).ReadOctetString())
                    : EcPrivateKeyInfo(curve, value);
            }
            using (var rsa = RSA.Create())
            {
                if (objectClass == CKO.CKO_PUBLIC_KEY)
                {
                    var pub = Attributes(handle, CKA.CKA_MODULUS, CKA.CKA_PUBLIC_EXPONENT);
                    rsa.ImportParameters(new RSAParameters { Modulus = pub[0].GetValueAsByteArray(), Exponent = pub[1].GetValueAsByteArray() });
                    return rsa.ExportSubjectPublicKeyInfo();
                }
                var p = Attributes(handle, CKA.CKA_MODULUS, CKA.CKA_PUBLIC_EXPONENT, CKA.CKA_PRIVATE_EXPONENT, CKA.CKA_PRIME_1,
                    CKA.CKA_PRIME_2, CKA.CKA_EXPONENT_1, CKA.CKA_EXPONENT_2, CKA.CKA_COEFFICIENT).Select(a => a.GetValueAsByteArray()).ToArray();
                int half = (p[0].Length + 1) / 2;
                rsa.ImportParameters(new RSAParameters
                {
                    Modulus = p[0], Exponent = p[1], D = Pad(p[2], p[0].Length), P = Pad(p[3], half), Q = Pad(p[4], half),
                    DP = Pad(p[5], half), DQ = Pad(p[6], half), InverseQ = Pad(p[7], half)
                });
                return rsa.ExportPkcs8PrivateKey();
            }
        }

        private static byte[] Pad(byte[] value, int length)
        {
            return value.Length >= length ? value : new byte[length - value.Length].Concat(value).ToArray();
        }

        private static byte[] EcPublicKeyInfo(string curve, byte[] point)
        {
            var writer = new AsnWriter(AsnEncodingRules.DER);
            using (writer.PushSequence())
            {
                using (writer.PushSequence())
                {
                    writer.WriteObjectIdentifier(EcPublicKeyOid);
                    writer.WriteObjectIdentifier(curve);
                }
                writer.WriteBitString(point);
            }
            return writer.Encode();
        }

        private static byte[] EcPrivateKeyInfo(string curve, byte[] scalar)
        {
            var key = new AsnWriter(AsnEncodingRules.DER);
            using (key.PushSequence())
            {
                key.WriteInteger(1);
                key.WriteOctetString(scalar);
            }
            var writer = new AsnWriter(AsnEncodingRules.DER);
            using (writer.PushSequence())
            {
                writer.WriteInteger(0);
                using (writer.PushSequence())
                {
                    writer.WriteObjectIdentifier(EcPublicKeyOid);
                    writer.WriteObjectIdentifier(curve);
                }
                writer.WriteOctetString(key.Encode());
            }
            return writer.Encode();
        }

        public byte[] Sign(string mechanism, string keyHandle, byte[] data)
        {
            if (mechanism == "CKM_ECDSA_SHA256")
            {
                return Session.Sign(Factories.MechanismFactory.Create(CKM.CKM_ECDSA), Handle(keyHandle), SHA256.HashData(data));
            }
            return Session.Sign(Mechanism(mechanism), Handle(keyHandle), data);
        }

        public byte[] Encrypt(string mechanism, string keyHandle, byte[] data)
        {
            return Session.Encrypt(Mechanism(mechanism), Handle(keyHandle), data);
        }

        public byte[] Decrypt(string mechanism, string keyHandle, byte[] data)
        {
            return Session.Decrypt(Mechanism(mechanism), Handle(keyHandle), data);
        }

        /// <summary>
        /// Imports a key under the named template: a secret key's value, or a private key given as
        /// PKCS#8 DER.
        /// </summary>
        public string CreateObjectFromBinary(string templateKey, byte[] data)
        {
            var template = Template(templateKey);
            var attributes = Factories.ObjectAttributeFactory;
            CKK keyType = (CKK)template.First(a => a.Type == (ulong)CKA.CKA_KEY_TYPE).GetValueAsUlong();
            if (keyType == CKK.CKK_AES)
            {
                template.RemoveAll(a => a.Type == (ulong)CKA.CKA_VALUE_LEN);
                template.Add(attributes.Create(CKA.CKA_VALUE, data));
            }
            else if (keyType == CKK.CKK_EC)
            {
                using (var ec = ECDsa.Create())
                {
                    ec.ImportPkcs8PrivateKey(data, out _);
                    template.Add(attributes.Create(CKA.CKA_VALUE, ec.ExportParameters(true).D));
                }
            }
            else
            {
                using (var rsa = RSA.Create())
                {
                    rsa.ImportPkcs8PrivateKey(data, out _);
                    var p = rsa.ExportParameters(true);
                    template.Add(attributes.Create(CKA.CKA_MODULUS, p.Modulus));
                    template.Add(attributes.Create(CKA.CKA_PUBLIC_EXPONENT, p.Exponent));
                    template.Add(attributes.Create(CKA.CKA_PRIVATE_EXPONENT, p.D));
                    template.Add(attributes.Create(CKA.CKA_PRIME_1, p.P));
                    template.Add(attributes.Create(CKA.CKA_PRIME_2, p.Q));
                    template.Add(attributes.Create(CKA.CKA_EXPONENT_1, p.DP));
                    template.Add(attributes.Create(CKA.CKA_EXPONENT_2, p.DQ));
                    template.Add(attributes.Create(CKA.CKA_COEFFICIENT, p.InverseQ));
                }
            }
            return Name(Session.CreateObject(template));
        }

        public string[] GenerateKeyPair(string mechanism, string publicTemplateKey, string privateTemplateKey)
        {
            Session.GenerateKeyPair(Mechanism(mechanism), Template(publicTemplateKey), Template(privateTemplateKey),
                out IObjectHandle publicKey, out IObjectHandle privateKey);
            return new[] { Name(publicKey), Name(privateKey) };
        }

        /// <summary>
        /// The template certificate's to-be-signed part with the given public key, serial number
        /// and signature algorithm; empty arguments keep the template's values.
        /// </summary>
        public byte[] UpdateCertificate(byte[] template, byte[] issuerCertificate, byte[] issuerKey, byte[] publicKey, string subject,
            byte[] serialNumber, string notBefore, string notAfter, string extensions, string signatureAlgorithm)
        {
            var certificate = new AsnReader(template, AsnEncodingRules.DER).ReadSequence();
            var tbs = certificate.ReadSequence();
            var writer = new AsnWriter(AsnEncodingRules.DER);
            using (writer.PushSequence())
            {
                if (tbs.PeekTag().HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 0)))
                {
                    writer.WriteEncodedValue(tbs.ReadEncodedValue().Span);
                }
                var templateSerial = tbs.ReadEncodedValue();
                if (serialNumber != null && serialNumber.Length > 0)
                {
                    writer.WriteIntegerUnsigned(Unsigned(serialNumber));
                }
                else
                {
                    writer.WriteEncodedValue(templateSerial.Span);
                }
                var templateAlgorithm = tbs.ReadEncodedValue();
                WriteAlgorithm(writer, signatureAlgorithm, templateAlgorithm);
                writer.WriteEncodedValue(tbs.ReadEncodedValue().Span);     // issuer
                writer.WriteEncodedValue(tbs.ReadEncodedValue().Span);     // validity
                writer.WriteEncodedValue(tbs.ReadEncodedValue().Span);     // subject
                var templateKey = tbs.ReadEncodedValue();
                writer.WriteEncodedValue(publicKey != null && publicKey.Length > 0 ? PublicKeyInfo(templateKey.ToArray(), publicKey) : templateKey.Span);
                while (tbs.HasData)
                {
                    writer.WriteEncodedValue(tbs.ReadEncodedValue().Span);
                }
            }
            return writer.Encode();
        }

        private static void WriteAlgorithm(AsnWriter writer, string name, ReadOnlyMemory<byte> fallback)
        {
            string oid = name == "SHA256ECDSA" ? "1.2.840.10045.4.3.2" : name == "SHA256RSA" ? "1.2.840.113549.1.1.11"
                : name == "SHA1RSA" ? "1.2.840.113549.1.1.5" : name;
            if (string.IsNullOrEmpty(oid))
            {
                writer.WriteEncodedValue(fallback.Span);
                return;
            }
            using (writer.PushSequence())
            {
                writer.WriteObjectIdentifier(oid);
                if (!oid.StartsWith("1.2.840.10045"))
                {
                    writer.WriteNull();
                }
            }
        }

        /// <summary>
        /// The new key in the template key's form: an EC point on the template's curve, or an RSA
        /// modulus with the template's public exponent.
        /// </summary>
        private static byte[] PublicKeyInfo(byte[] templateKeyInfo, byte[] publicKey)
        {
            var info = new AsnReader(templateKeyInfo, AsnEncodingRules.DER).ReadSequence();
            var algorithm = info.ReadSequence();
            string keyAlgorithm = algorithm.ReadObjectIdentifier();
            if (keyAlgorithm == EcPublicKeyOid)
            {
                return EcPublicKeyInfo(algorithm.ReadObjectIdentifier(), publicKey);
            }
            using (var templateRsa = RSA.Create())
            using (var rsa = RSA.Create())
            {
                templateRsa.ImportSubjectPublicKeyInfo(templateKeyInfo, out _);
                rsa.ImportParameters(new RSAParameters { Modulus = publicKey, Exponent = templateRsa.ExportParameters(false).Exponent });
                return rsa.ExportSubjectPublicKeyInfo();
            }
        }

        /// <summary>
        /// A DER certificate from the to-be-signed part and its signature; an ECDSA signature
        /// (r followed by s) is put in its DER form.
        /// </summary>
        public byte[] MergeCertificateSignature(byte[] encodedCertificate, byte[] signature, string signatureType)
        {
            bool ecdsa = signatureType.StartsWith("1.2.840.10045");
            byte[] value = ecdsa ? DerEcdsaSignature(signature) : signature;
            var writer = new AsnWriter(AsnEncodingRules.DER);
            using (writer.PushSequence())
            {
                writer.WriteEncodedValue(encodedCertificate);
                WriteAlgorithm(writer, signatureType, null);
                writer.WriteBitString(value);
            }
            byte[] certificate = writer.Encode();
            X509CertificateLoader.LoadCertificate(certificate).Dispose();
            return certificate;
        }

        private static byte[] Unsigned(byte[] value)
        {
            byte[] trimmed = value.SkipWhile(b => b == 0).ToArray();
            return trimmed.Length == 0 ? new byte[1] : trimmed;
        }

        private static byte[] DerEcdsaSignature(byte[] signature)
        {
            int half = signature.Length / 2;
            var writer = new AsnWriter(AsnEncodingRules.DER);
            using (writer.PushSequence())
            {
                writer.WriteIntegerUnsigned(Unsigned(signature.Take(half).ToArray()));
                writer.WriteIntegerUnsigned(Unsigned(signature.Skip(half).ToArray()));
            }
            return writer.Encode();
        }
    }
}

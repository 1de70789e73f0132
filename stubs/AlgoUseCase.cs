// Stand-in for the host SDK's PKCS#11 use-case helpers (AlgoFoundation): the mechanisms and object
// templates an algorithm registers by name, as Pkcs11Interop objects, and the size constants of
// the host's crypto calls.
using System.Collections.Generic;
using System.Formats.Asn1;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace AlgoFoundation
{
    public static class Constants
    {
        public const int AesBlockSize = 16;
        public const int AesKeyLen16 = 16;
        public const int AesKeyLen32 = 32;
        public const int ReqSHA256DigestSize = 32;
        public const int HsmFuncInput = 0x1;
        public const int HsmFuncOutput = 0x2;
    }

    public static class AlgoUseCaseMech
    {
        public static readonly Pkcs11InteropFactories Factories = new Pkcs11InteropFactories();

        public static IMechanism GetMechanismObject(CKM mechanism)
        {
            if (mechanism == CKM.CKM_AES_CBC_PAD)
            {
                // The host's fixed IV for key wrapping with AES-CBC.
                return Factories.MechanismFactory.Create(mechanism, new byte[16]);
            }
            return Factories.MechanismFactory.Create(mechanism);
        }
    }

    public static class AlgoUseCaseAttr
    {
        private static IObjectAttribute Attr(CKA type, object value)
        {
            var factory = AlgoUseCaseMech.Factories.ObjectAttributeFactory;
            switch (value)
            {
                case bool b: return factory.Create(type, b);
                case CKO o: return factory.Create(type, o);
                case CKK k: return factory.Create(type, k);
                case byte[] bytes: return factory.Create(type, bytes);
                default: return factory.Create(type, (ulong)(int)value);
            }
        }

        private static byte[] CurveParameters(string curveOid)
        {
            var writer = new AsnWriter(AsnEncodingRules.DER);
            writer.WriteObjectIdentifier(curveOid);
            return writer.Encode();
        }

        public static List<IObjectAttribute> GetAesKeyAttributes(int keyLength, bool extractable = false)
        {
            var attributes = new List<IObjectAttribute>
            {
                Attr(CKA.CKA_CLASS, CKO.CKO_SECRET_KEY),
                Attr(CKA.CKA_KEY_TYPE, CKK.CKK_AES),
                Attr(CKA.CKA_TOKEN, false),
                Attr(CKA.CKA_ENCRYPT, true),
                Attr(CKA.CKA_DECRYPT, true),
                Attr(CKA.CKA_SIGN, true),
                Attr(CKA.CKA_VERIFY, true),
                // The algorithm reads the value of every AES key it names (GetDataObject), with the
                // "extractable" template or without, so this host keeps all of them readable.
                Attr(CKA.CKA_SENSITIVE, false),
                Attr(CKA.CKA_EXTRACTABLE, true)
            };
            if (keyLength > 0)
            {
                attributes.Add(Attr(CKA.CKA_VALUE_LEN, keyLength));
            }
            return attributes;
        }

        public static List<IObjectAttribute> GetEccSigningKeyAttributes(string curveOid)
        {
            return new List<IObjectAttribute>
            {
                Attr(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY),
                Attr(CKA.CKA_KEY_TYPE, CKK.CKK_EC),
                Attr(CKA.CKA_TOKEN, false),
                Attr(CKA.CKA_SIGN, true),
                Attr(CKA.CKA_EC_PARAMS, CurveParameters(curveOid))
            };
        }

        public static List<IObjectAttribute> GetPublicKeyAttributes(string curveOid)
        {
            return new List<IObjectAttribute>
            {
                Attr(CKA.CKA_TOKEN, false),
                Attr(CKA.CKA_VERIFY, true),
                Attr(CKA.CKA_EC_PARAMS, CurveParameters(curveOid))
            };
        }

        public static List<IObjectAttribute> GetPrivateKeyAttributes(string curveOid, bool extractable)
        {
            return new List<IObjectAttribute>
            {
                Attr(CKA.CKA_TOKEN, false),
                Attr(CKA.CKA_SIGN, true),
                Attr(CKA.CKA_SENSITIVE, !extractable),
                Attr(CKA.CKA_EXTRACTABLE, extractable)
            };
        }

        public static List<IObjectAttribute> GetRsaPublicKeyAttributes()
        {
            return new List<IObjectAttribute>
            {
                Attr(CKA.CKA_CLASS, CKO.CKO_PUBLIC_KEY),
                Attr(CKA.CKA_KEY_TYPE, CKK.CKK_RSA),
                Attr(CKA.CKA_TOKEN, false),
                Attr(CKA.CKA_VERIFY, true)
            };
        }

        public static List<IObjectAttribute> GetRsaPublicKeyAttributesGenerate(int modulusBits)
        {
            return new List<IObjectAttribute>
            {
                Attr(CKA.CKA_TOKEN, false),
                Attr(CKA.CKA_VERIFY, true),
                Attr(CKA.CKA_MODULUS_BITS, modulusBits),
                Attr(CKA.CKA_PUBLIC_EXPONENT, new byte[] { 0x01, 0x00, 0x01 })
            };
        }

        public static List<IObjectAttribute> GetRsaPrivateKeyAttributes(bool generate)
        {
            var attributes = new List<IObjectAttribute>
            {
                Attr(CKA.CKA_TOKEN, false),
                Attr(CKA.CKA_SIGN, true),
                Attr(CKA.CKA_SENSITIVE, !generate),
                Attr(CKA.CKA_EXTRACTABLE, generate)
            };
            if (!generate)
            {
                attributes.Insert(0, Attr(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY));
                attributes.Insert(1, Attr(CKA.CKA_KEY_TYPE, CKK.CKK_RSA));
            }
            return attributes;
        }
    }
}

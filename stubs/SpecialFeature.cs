// Stand-in for the host SDK's special features (DataIO.Viper.DriverInterface.Driver.SpecialFeature):
// configuration values that the host fills in from the job - fields of a device image, keys it
// keeps in its HSM, certificate templates.
namespace DataIO.Viper.DriverInterface.Driver.SpecialFeature
{
    public enum SecurityDataUser
    {
        User = 0,
        Sb = 3
    }

    public class ImageSpecialFeature
    {
        public object Value { get; set; }
        public long StartByteOffset { get; }
        public long ByteLength { get; }

        public ImageSpecialFeature(object defaultValue, long startByteOffset, long byteLength)
        {
            Value = defaultValue;
            StartByteOffset = startByteOffset;
            ByteLength = byteLength;
        }
    }

    /// <summary>
    /// A key the host imports into its HSM under UseCaseTemplateKey; Handle names it there.
    /// </summary>
    public class KeySpecialFeature
    {
        public SecurityDataUser User { get; }
        public string UseCaseTemplateKey { get; set; }
        public string Handle { get; set; }
        public byte[] EncryptedData { get; set; }

        public KeySpecialFeature(SecurityDataUser user, bool required)
        {
            User = user;
        }
    }

    public class CertificateTemplateSpecialFeature
    {
        public SecurityDataUser User { get; }
        public object Value { get; set; }

        public CertificateTemplateSpecialFeature(SecurityDataUser user, bool required)
        {
            User = user;
        }
    }
}

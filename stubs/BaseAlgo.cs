// Stand-in for the host SDK's algorithm base class (AlgoBase.BaseAlgo): the descriptive
// properties the host reads, the head it hands in, and the operations and regions the algorithm
// registers for the host to run.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlgoFoundation;
using AlgoPhy;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoBase
{
    public class MemoryRange
    {
        public long StartByteOffset { get; set; }
        public long ByteLength { get; set; }
    }

    /// <summary>
    /// The host's HSM: mechanisms and templates are named as the algorithm's
    /// IDriverUseCaseDefinitions names them, objects by their handle.
    /// </summary>
    public interface IHsmCall
    {
        byte[] GetDataObject(string handle);
        byte[] GetRandom(uint length);
        byte[] Sign(string mechanism, string keyHandle, byte[] data);
        byte[] Encrypt(string mechanism, string keyHandle, byte[] data);
        byte[] Decrypt(string mechanism, string keyHandle, byte[] data);
        string CreateObjectFromBinary(string templateKey, byte[] data);
        string[] GenerateKeyPair(string mechanism, string publicTemplateKey, string privateTemplateKey);
        byte[] UpdateCertificate(byte[] template, byte[] issuerCertificate, byte[] issuerKey, byte[] publicKey, string subject,
            byte[] serialNumber, string notBefore, string notAfter, string extensions, string signatureAlgorithm);
        byte[] MergeCertificateSignature(byte[] encodedCertificate, byte[] signature, string signatureType);
    }

    public class BaseAlgo
    {
        public DriverFamilyFlag FamilyFlag { get; set; }
        public DriverReleaseStatus ReleaseStatus { get; set; }
        public string Name { get; set; }
        public string DriverFeature { get; set; }
        public string Keywords { get; set; }
        public int AlgoTypeVersion { get; set; }
        public int Version { get; set; }
        public int AlgoFlavor { get; set; }
        public int DeviceId { get; set; }
        public string MemorySize { get; set; }
        public ManufacturerList Manufacturer { get; set; }
        public string DeviceMenuName { get; set; }
        public string DevicePackage { get; set; }
        public string AdapterListString { get; set; }
        public VoltageLevels IoVoltageLevels { get; set; }
        public string PartNamesString { get; set; }
        public long NumUserPages { get; set; }
        public byte[] ChipId { get; set; }
        public int DriverId { get; set; }
        public string[] PinResourceFilter { get; set; }
        public Enum JobProcessEnum { get; set; }
        public AlgoVersioning AlgoVersioning { get; set; }
        public AlgoPerformance AlgoPerformance { get; set; }
        public string FootNotes { get; set; }
        public List<string> AdapterIds { get; set; }
        public List<string> PartNames { get; set; }

        /// <summary>The programmer head, handed in by the host before Init.</summary>
        public IAlgoFpgaApi FpgaApi { get; set; }
        public IAlgoFpgaMB3 FpgaApiMb3 { get; set; }
        public int DutId { get; set; }

        public IRun PowerUp { get; set; }
        public IRun PowerDown { get; set; }
        public IRun EraseOperation { get; set; }
        public List<IRun> PreRegionOperations { get; } = new List<IRun>();
        public List<IRun> PreRegionOperationsSet2 { get; } = new List<IRun>();
        public List<IRun> PostRegionOperations { get; } = new List<IRun>();
        public List<IRun> PostRegionOperationsSet2 { get; } = new List<IRun>();
        public List<MemoryRegionV3> MemoryRegions { get; } = new List<MemoryRegionV3>();

        /// <summary>The device ranges the job's files occupy, filled in by the host.</summary>
        public List<MemoryRange> MemoryRanges { get; } = new List<MemoryRange>();

        /// <summary>The host's HSM, handed in by the host.</summary>
        public IHsmCall HsmCall { get; set; }

        public int CalculateDriverId(int deviceId, int version, int algoTypeVersion, int algoFlavor)
        {
            return (deviceId << 16) | ((version & 0xFF) << 8) | ((algoTypeVersion & 0xF) << 4) | (algoFlavor & 0xF);
        }

        public List<string> CreateAdapterListFromAdapterString(string adapters)
        {
            return SplitList(adapters);
        }

        public List<string> CreatePartNamesListFromPartNamesString(string partNames)
        {
            return SplitList(partNames);
        }

        private static List<string> SplitList(string text)
        {
            return (text ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
        }

        /// <summary>
        /// Runs Validate of every operation in the lists; true when any of them found an error.
        /// </summary>
        public bool ValidateOperations(ref Collection<DriverValidationError> errors, params IEnumerable<IRun>[] operationLists)
        {
            bool failed = false;
            foreach (var list in operationLists)
            {
                foreach (var operation in list)
                {
                    failed |= operation.Validate(errors);
                }
            }
            return failed;
        }

        /// <summary>
        /// The host's chip-data services: serial records, HMAC and key decoding.
        /// </summary>
        public byte[] InvokeProvideChipData(int dutId, string function, string argument, byte[] data)
        {
            return ChipDataServices.Provide(dutId, function, argument, data);
        }

        public virtual void Init()
        {
        }

        public virtual bool Validate(ref Collection<DriverValidationError> errors)
        {
            return false;
        }

        public virtual string Put(string cmd)
        {
            return null;
        }

        public virtual string CollectDeviceInfo()
        {
            return null;
        }

        public virtual bool DoContinuityTest()
        {
            return false;
        }

        public virtual bool DoEmptySocketTest()
        {
            return false;
        }

        public virtual bool IsSecurityProgrammingEnabled()
        {
            return false;
        }
    }
}

// Stand-in for the host SDK's driver interface (DataIO.Viper.DriverInterface.Driver): the
// operation interfaces an algorithm implements, the queue items it builds for the host, and the
// attributes that mark its configurable properties.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AlgoFoundation;

namespace DataIO.Viper.DriverInterface.Driver
{
    public interface IOperation
    {
        bool Enabled { get; set; }
        bool Validate(Collection<DriverValidationError> errors);
    }

    public interface IRun : IOperation
    {
        void Run();
    }

    public interface IMemoryRegion
    {
        long SliceSizeBytes { get; }
        long MemoryMapOffset { get; }
    }

    public interface IMultiSlice
    {
        long NumberOfSlices { get; }
        long Length { get; }
        long SliceOffset { get; }
        byte[] Data { get; }
    }

    public interface IConsumeDataV3 : IOperation
    {
        void BeginRange(IMemoryRegion region, long startSliceIndex);
        void BeginWrite(IMultiSlice slice);
        void EndWrite(IMultiSlice slice);
        void EndRange(int[] rangeCrc);
    }

    public interface IRepeatDataV3 : IConsumeDataV3
    {
    }

    public interface IProduceDataV3 : IOperation
    {
        void BeginRange(IMemoryRegion region, long startSliceIndex);
        void Read(IMultiSlice dataSlice);
        void EndRange(int[] rangeCrc);
    }

    public interface IDriverOperationQueue
    {
        Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions);
    }

    public enum ExecutionFlowType
    {
        UserSpecified,
        Secure,
        ProgramAndVerify,
        Locate
    }

    public enum DriverOperationType
    {
        Region,
        DUT,
        BlankChecks,
        DataProg,
        ReadCrc,
        SecureData,
        ByteTransfer,
        Erase,
        BlankCheck,
        Write,
        Read,
        Locate
    }

    public class DriverOperation
    {
        public DriverOperationType Type { get; }
        public IOperation Operation { get; }
        public int[] EnabledRegions { get; }

        public DriverOperation(DriverOperationType type, IOperation operation) : this(type, operation, null)
        {
        }

        public DriverOperation(DriverOperationType type, IOperation operation, int[] enabledRegions)
        {
            Type = type;
            Operation = operation;
            EnabledRegions = enabledRegions;
        }
    }

    public class DriverValidationError
    {
        public int Code { get; }
        public string Message { get; }

        public DriverValidationError(ErrorCodes code, string message) : this((int)code, message)
        {
        }

        public DriverValidationError(DriverErrorCategory category, string message) : this((int)category, message)
        {
        }

        public DriverValidationError(ValidationLevels level, string message) : this((int)level, message)
        {
        }

        public DriverValidationError(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public override string ToString()
        {
            return $"{Code}: {Message}";
        }
    }

    public enum DriverErrorCategory
    {
        Configuration = 32
    }

    public enum ValidationLevels
    {
        Error = 32
    }

    public interface IRegionValidation
    {
        bool Validate(ref Collection<DriverValidationError> errors);
    }

    /// <summary>
    /// Resolves the mechanism and object-template names an algorithm hands to the HSM.
    /// </summary>
    public interface IDriverUseCaseDefinitions
    {
        object GetUseCaseMechanism(string key);
        object GetUseCaseObjectTemplate(string key);
    }

    public enum ConfigurationAccess
    {
        Invisible,
        ReadWriteAccess,
        ReadOnly,
        RunTime
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurableAttribute : Attribute
    {
        public string Name { get; }
        public ConfigurationAccess Access { get; }
        public string Doc { get; }

        public ConfigurationPresentation Presentation { get; }
        public string Category { get; }

        public ConfigurableAttribute(string name, ConfigurationAccess access, string doc)
        {
            Name = name;
            Access = access;
            Doc = doc;
        }

        public ConfigurableAttribute(string name, ConfigurationAccess access, string doc, ConfigurationPresentation presentation)
            : this(name, access, doc)
        {
            Presentation = presentation;
        }

        public ConfigurableAttribute(string name, ConfigurationAccess access, string doc, string category, ConfigurationPresentation presentation)
            : this(name, access, doc, presentation)
        {
            Category = category;
        }
    }

    public enum ConfigurationPresentation
    {
        ASCII,
        ByteArrayValue,
        Checkbox,
        HexValue,
        MultiLine,
        MultiLineBrowse,
        Number,
        RaHex
    }

    public enum Condition
    {
        Equal = 0
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SecurityConfigurableAttribute : Attribute
    {
        public string Category { get; }
        public ConfigurationAccess ConfigurationAccess { get; }
        public string Doc { get; }
        public ConfigurationPresentation Presentation { get; }
        public string UserHelp { get; }
        public string Group { get; set; }
        public bool GroupInIRunContainer { get; set; }

        public SecurityConfigurableAttribute(string category, ConfigurationAccess configurationAccess, string doc,
            ConfigurationPresentation presentation = ConfigurationPresentation.ASCII, string userHelp = null)
        {
            Category = category;
            ConfigurationAccess = configurationAccess;
            Doc = doc;
            Presentation = presentation;
            UserHelp = userHelp;
        }
    }

    /// <summary>
    /// Shows a property only while the property named by category meets the condition.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class DependentConfigurableAttribute : Attribute
    {
        public string Category { get; }
        public Condition Condition { get; }
        public object Value { get; }
        public object DependentValues { get; }

        public DependentConfigurableAttribute(string category, Condition condition = Condition.Equal, object value = null, object dependentValues = null)
        {
            Category = category;
            Condition = condition;
            Value = value;
            DependentValues = dependentValues;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ProcessAttributesAttribute : Attribute
    {
        public string Name { get; }
        public string Doc { get; }
        public Type EnumType { get; }

        public ProcessAttributesAttribute(string name, string doc, Type enumType)
        {
            Name = name;
            Doc = doc;
            EnumType = enumType;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class MemoryRegionAttribute : Attribute
    {
        public string Name { get; }

        public MemoryRegionAttribute(string name)
        {
            Name = name;
        }
    }

    public enum DriverFamilyFlag
    {
        LPC,
        DF_NXP
    }

    public enum DriverReleaseStatus
    {
        Released
    }

    public enum ManufacturerList
    {
        Nxp
    }
}

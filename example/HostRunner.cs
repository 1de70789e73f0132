// The host's part of a programming run, and no more: it creates an algorithm, hands it the
// programmer head, applies the job's settings, calls Init, Validate and ConstructOperationQueue,
// runs the queue between PowerUp and PowerDown and prints the device info.
//   Example [--algo data|secure] [--device STATE] [--no-chip] [--flow NAME] [--set NAME=VALUE]...
//           [--empty-socket] [--put CMD] [FILE@ADDRESS]...
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using AlgoBase;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.DriverInterface.Driver.SpecialFeature;
using Stubs;
using ViperExceptions;

namespace Example
{
    public static class HostRunner
    {
        /// <summary>
        /// One FILE@ADDRESS argument. RegionIndex stays 0 until Run matches the file to a region
        /// after Init, because the regions exist only from then on.
        /// </summary>
        private class ImageFile
        {
            public string Path;
            public long Address;
            public byte[] Data;
            public int RegionIndex;
        }

        /// <summary>
        /// The buffer handed to the data operations. Length is Data's byte count, and
        /// NumberOfSlices is the number of whole region slices it covers. Only Slice sets
        /// SliceOffset; every other buffer leaves it at 0.
        /// </summary>
        private class MultiSlice : IMultiSlice
        {
            public long NumberOfSlices { get; set; }
            public long Length { get; set; }
            public long SliceOffset { get; set; }
            public byte[] Data { get; set; }
        }

        /// <summary>
        /// Returns 0 when the run completes, 1 on a ViperException and 2 when validation reports
        /// errors. Other exceptions reach the caller, such as those from a bad argument, an
        /// unreadable file or an unknown setting.
        /// </summary>
        public static int Run(string[] args, TextWriter output)
        {
            string algoName = "data", device = null, flowName = null, put = null;
            bool noChip = false, emptySocket = false;
            var settings = new List<KeyValuePair<string, string>>();
            var files = new List<ImageFile>();
            // An option that takes a value consumes the next argument through ++i, so such an
            // option given last throws IndexOutOfRangeException. Any argument that is not an
            // option is read as FILE@ADDRESS.
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--algo": algoName = args[++i]; break;
                    case "--device": device = args[++i]; break;
                    case "--no-chip": noChip = true; break;
                    case "--flow": flowName = args[++i]; break;
                    case "--empty-socket": emptySocket = true; break;
                    case "--put": put = args[++i]; break;
                    case "--set":
                        // Splits at the first '=' only, so "Key=a=b" sets Key to "a=b". Text
                        // without '=' makes pair[1] throw.
                        string[] pair = args[++i].Split('=', 2);
                        settings.Add(new KeyValuePair<string, string>(pair[0], pair[1]));
                        break;
                    default:
                        // The last '@' separates the address, so "dir@x/a.bin@0x1000" gives path
                        // dir@x/a.bin and address 0x1000. Without any '@', at is -1 and Substring
                        // throws.
                        int at = args[i].LastIndexOf('@');
                        files.Add(new ImageFile
                        {
                            Path = args[i].Substring(0, at),
                            Address = (long)ParseNumber(args[i].Substring(at + 1)),
                            Data = File.ReadAllBytes(args[i].Substring(0, at))
                        });
                        break;
                }
            }

            ProgrammerHead head = ProgrammerHead.Load(device);
            head.ChipPresent = !noChip;
            BaseAlgo algo = algoName == "secure" ? new NxpLpc55S69.NxpLpc55S6x.AlgoLpc55S6x() : new AlgoNxpLPC55S69.AlgoNxpLPC55S69();
            algo.FpgaApi = head;
            algo.DutId = 1;
            // Key settings need this HSM, because Apply registers key bytes through HsmCall.
            if (algo is IDriverUseCaseDefinitions definitions)
            {
                algo.HsmCall = new Pkcs11HsmCall(definitions);
            }
            try
            {
                // Settings are applied in two passes. Those naming a property of the algorithm
                // itself are set here, before Init, so Init sees them; ToList forces this pass to
                // run now. The rest wait for the regions and operations that Init creates.
                var pending = settings.Where(s => !Apply(algo, algo, s.Key, s.Value)).ToList();
                algo.Init();
                // Each pending setting goes to the first target with a property of that name,
                // searching regions, then pre-region operations, then post-region operations. Any
                // stops at the first success, so a name shared by several targets is set on one
                // only.
                var targets = algo.MemoryRegions.Cast<object>().Concat(algo.PreRegionOperations).Concat(algo.PostRegionOperations).ToList();
                foreach (var setting in pending)
                {
                    if (!targets.Any(t => Apply(algo, t, setting.Key, setting.Value)))
                    {
                        throw new ArgumentException($"No configurable property {setting.Key}");
                    }
                }

                // Both tests run after the settings and Init but skip validation and programming,
                // and they return 0 whatever they print. If both options are given, --empty-socket
                // wins.
                if (emptySocket)
                {
                    output.WriteLine(algo.DoEmptySocketTest());
                    return 0;
                }
                if (put != null)
                {
                    output.WriteLine(algo.Put(put));
                    return 0;
                }

                foreach (var file in files)
                {
                    // A file must lie wholly inside one region, and the first such region in list
                    // order wins. For example, a region at 0x0 with 4 slices of 512 bytes covers
                    // 0x0 to 0x7FF, so a 0x100-byte file at 0x780 ends at 0x880 and fits no
                    // region.
                    file.RegionIndex = algo.MemoryRegions.FindIndex(r => file.Address >= r.MemoryMapOffset
                        && file.Address + file.Data.Length <= r.MemoryMapOffset + r.NumberOfSlices * r.SliceSizeBytes);
                    if (file.RegionIndex < 0)
                    {
                        throw new ArgumentException($"{file.Path} at 0x{file.Address:X} lies in no memory region");
                    }
                    algo.MemoryRanges.Add(new MemoryRange { StartByteOffset = file.Address, ByteLength = file.Data.Length });
                }

                var errors = new Collection<DriverValidationError>();
                // Validate returns true when it finds errors, as BaseAlgo.ValidateOperations does,
                // so true ends the run with exit code 2.
                if (algo.Validate(ref errors))
                {
                    foreach (var error in errors)
                    {
                        output.WriteLine($"Validation error {error}");
                    }
                    return 2;
                }

                // A --flow name must match an ExecutionFlowType member exactly, case included, or
                // Enum.Parse throws.
                var flow = flowName != null ? Enum.Parse<ExecutionFlowType>(flowName)
                    : algo is NxpLpc55S69.NxpLpc55S6x.AlgoLpc55S6x ? ExecutionFlowType.ProgramAndVerify : ExecutionFlowType.UserSpecified;
                // Only regions that received a file are enabled, each once and in ascending order:
                // files in regions 2, 0 and 2 give {0, 2}.
                int[] enabledRegions = files.Select(f => f.RegionIndex).Distinct().OrderBy(r => r).ToArray();
                var queue = ((IDriverOperationQueue)algo).ConstructOperationQueue(flow, enabledRegions);

                // An exception from a queue item skips PowerDown and CollectDeviceInfo.
                algo.PowerUp.Run();
                foreach (var item in queue)
                {
                    RunItem(algo, head, item, files, output);
                }
                algo.PowerDown.Run();
                output.WriteLine(algo.CollectDeviceInfo());
                return 0;
            }
            catch (ViperException e)
            {
                output.WriteLine($"ViperException {e.ErrorCode}: {e.Message}");
                return 1;
            }
            finally
            {
                // The head's state is saved whenever a device name was given, including after a
                // failure or an early return.
                if (device != null)
                {
                    head.Save(device);
                }
            }
        }

        /// <summary>
        /// Runs one queue item according to its Type. Run-style items are simply run, data items
        /// drive the data interfaces of each enabled region's operations, and Locate only prints.
        /// Any other type does nothing.
        /// </summary>
        private static void RunItem(BaseAlgo algo, ProgrammerHead head, DriverOperation item, List<ImageFile> files, TextWriter output)
        {
            var regions = (item.EnabledRegions ?? new int[0]).Select(i => algo.MemoryRegions[i]).ToList();
            switch (item.Type)
            {
                // These items must carry an IRun as their Operation, or the cast throws
                // InvalidCastException.
                case DriverOperationType.Region:
                case DriverOperationType.ByteTransfer:
                case DriverOperationType.DUT:
                case DriverOperationType.Erase:
                    ((IRun)item.Operation).Run();
                    break;
                case DriverOperationType.BlankChecks:
                case DriverOperationType.BlankCheck:
                    foreach (var region in regions)
                    {
                        // Each enabled blank-check operation receives one buffer spanning the
                        // whole region from slice 0; for example, 4 slices of 512 bytes give 2048
                        // bytes. The buffer is filled with 0, not with the region's BlankState.
                        foreach (var check in region.BlankCheckOperation.OfType<IRepeatDataV3>().Where(o => o.Enabled))
                        {
                            long length = region.NumberOfSlices * region.SliceSizeBytes;
                            var slice = new MultiSlice { NumberOfSlices = region.NumberOfSlices, Length = length, Data = new byte[length] };
                            check.BeginRange(region, 0);
                            check.BeginWrite(slice);
                            check.EndWrite(slice);
                            check.EndRange(new int[0]);
                        }
                    }
                    break;
                case DriverOperationType.DataProg:
                case DriverOperationType.Write:
                    foreach (var region in regions)
                    {
                        // Each enabled consumer receives every file of this region as its own
                        // range. The head gets the slice bytes between BeginWrite and EndWrite.
                        foreach (var consumer in region.Operations.OfType<IConsumeDataV3>().Where(o => o.Enabled))
                        {
                            foreach (var file in files.Where(f => algo.MemoryRegions[f.RegionIndex] == region))
                            {
                                var slice = Slice(region, file, out long startSlice);
                                consumer.BeginRange(region, startSlice);
                                consumer.BeginWrite(slice);
                                head.PushWriteData(slice.Data, slice.Data.Length);
                                consumer.EndWrite(slice);
                                consumer.EndRange(new int[0]);
                            }
                        }
                    }
                    break;
                case DriverOperationType.ReadCrc:
                case DriverOperationType.Read:
                    foreach (var region in regions)
                    {
                        foreach (var producer in region.Operations.OfType<IProduceDataV3>().Where(o => o.Enabled))
                        {
                            foreach (var file in files.Where(f => algo.MemoryRegions[f.RegionIndex] == region))
                            {
                                var expected = Slice(region, file, out long startSlice);
                                // The read buffer has the same size as the padded file slice, so
                                // the two compare byte for byte, padding and image fields
                                // included.
                                var slice = new MultiSlice { NumberOfSlices = expected.NumberOfSlices, Length = expected.Length, Data = new byte[expected.Data.Length] };
                                producer.BeginRange(region, startSlice);
                                producer.Read(slice);
                                producer.EndRange(new int[0]);
                                // ReadCrc checks the programmed content against the file; a plain Read only
                                // reads it back (config pages are committed after the Read step).
                                int difference = Enumerable.Range(0, slice.Data.Length).FirstOrDefault(i => slice.Data[i] != expected.Data[i], -1);
                                if (item.Type == DriverOperationType.ReadCrc && difference >= 0)
                                {
                                    throw new ViperException(AlgoFoundation.ErrorCodes.VERIFY_FAILED,
                                        $"Read back of {file.Path} differs from the file at 0x{region.MemoryMapOffset + startSlice * region.SliceSizeBytes + difference:X}");
                                }
                            }
                        }
                    }
                    break;
                case DriverOperationType.Locate:
                    foreach (var file in files)
                    {
                        output.WriteLine($"{file.Path} at 0x{file.Address:X}: region {file.RegionIndex} {algo.MemoryRegions[file.RegionIndex].Name}");
                    }
                    break;
            }
        }

        /// <summary>
        /// The file as whole slices of its region, padded with the region's blank value.
        /// </summary>
        private static MultiSlice Slice(MemoryRegionV3 region, ImageFile file, out long startSlice)
        {
            // Example: a region at 0x1000 with 256-byte slices and BlankState 0xFF, and a 300-byte
            // file at 0x1180. Then offset is 384, startSlice 1, lead 128 and slices (128 + 300 +
            // 255) / 256 = 2, giving 512 bytes of 0xFF with the file at bytes 128 to 427.
            long offset = file.Address - region.MemoryMapOffset;
            startSlice = offset / region.SliceSizeBytes;
            long lead = offset - startSlice * region.SliceSizeBytes;
            long slices = (lead + file.Data.Length + region.SliceSizeBytes - 1) / region.SliceSizeBytes;
            byte[] data = Enumerable.Repeat(region.BlankState, (int)(slices * region.SliceSizeBytes)).ToArray();
            Array.Copy(file.Data, 0, data, lead, file.Data.Length);
            // The region's image fields hold the bytes at their addresses.
            foreach (var feature in region.GetType().GetProperties().Select(p => p.GetValue(region)).OfType<ImageSpecialFeature>())
            {
                // A value that is not a byte array is converted to a uint, and BitConverter lays
                // it out in the machine's byte order. On a little-endian host, 0x12345678 becomes
                // 78 56 34 12.
                byte[] value = feature.Value as byte[] ?? BitConverter.GetBytes(System.Convert.ToUInt32(feature.Value));
                // A field that does not lie wholly inside the buffer is skipped. Otherwise at most
                // ByteLength bytes overwrite the file data, and a shorter value leaves the rest of
                // the field unchanged.
                long at = feature.StartByteOffset - region.MemoryMapOffset - startSlice * region.SliceSizeBytes;
                if (at >= 0 && at + feature.ByteLength <= data.Length)
                {
                    Array.Copy(value, 0, data, at, Math.Min(value.Length, feature.ByteLength));
                }
            }
            return new MultiSlice { NumberOfSlices = slices, Length = data.Length, SliceOffset = startSlice, Data = data };
        }

        /// <summary>
        /// A 0x or 0X prefix selects hex, otherwise decimal, so 0x1F and 31 both give 31. A
        /// negative or too-large number throws OverflowException.
        /// </summary>
        private static ulong ParseNumber(string text)
        {
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? ulong.Parse(text.Substring(2), NumberStyles.HexNumber)
                : ulong.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text starting with @ names a file, whose bytes are returned whatever the type. Every
        /// type without its own branch is parsed as a number and converted.
        /// </summary>
        private static object Convert(Type type, string text, Type enumType)
        {
            if (text.StartsWith("@"))
            {
                return File.ReadAllBytes(text.Substring(1));
            }
            // && binds tighter than ||, so this accepts either a concrete enum type or a property
            // declared as Enum whose attribute supplies the enum type. An Enum property without
            // that attribute falls through to the numeric conversion, which fails.
            if (type == typeof(Enum) && enumType != null || type.IsEnum)
            {
                return Enum.Parse(type.IsEnum ? type : enumType, text);
            }
            if (type == typeof(bool))
            {
                return bool.Parse(text);
            }
            if (type == typeof(byte[]))
            {
                // Spaces are removed first, so "DE AD BE EF" gives four bytes; an odd number of
                // digits throws FormatException.
                return System.Convert.FromHexString(text.Replace(" ", ""));
            }
            // For example, 0x10 for an int gives 16; a value outside the type's range throws
            // OverflowException.
            return System.Convert.ChangeType(ParseNumber(text), type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets a configurable property of target as the host's job settings do; false when target
        /// has no property of that name.
        /// </summary>
        private static bool Apply(BaseAlgo algo, object target, string name, string text)
        {
            PropertyInfo property = target.GetType().GetProperty(name);
            if (property == null)
            {
                return false;
            }
            Type enumType = property.GetCustomAttribute<ProcessAttributesAttribute>()?.EnumType;
            object current = property.GetValue(target);
            // The setting goes into the existing feature object, so the feature's other fields,
            // such as its offset and length, stay as they were.
            if (current is ImageSpecialFeature feature)
            {
                // The new value keeps the type of the current one, or uint when none is set yet.
                feature.Value = Convert(feature.Value?.GetType() ?? typeof(uint), text, null);
            }
            else if (current is CertificateTemplateSpecialFeature template)
            {
                template.Value = Convert(typeof(byte[]), text, null);
            }
            else if (current is KeySpecialFeature key)
            {
                // The key bytes are stored and also registered with the HSM under the key's
                // use-case template, and the handle returned replaces the previous one.
                key.EncryptedData = (byte[])Convert(typeof(byte[]), text, null);
                key.Handle = algo.HsmCall.CreateObjectFromBinary(key.UseCaseTemplateKey, key.EncryptedData);
            }
            else
            {
                property.SetValue(target, Convert(property.PropertyType, text, enumType));
            }
            return true;
        }
    }
}

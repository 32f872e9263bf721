// Stand-in for Windows WMI (System.Management), which throws NotImplementedException under Mono.
// Only the members that ApplicationServicesClientHelper (hardware ID) and IxvivikSerialPort (port discovery) call. The Win32_* classes are
// answered from what Linux shows in /proc, /sys and /etc/machine-id; a class or query this
// stand-in does not know gives no instances.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    /// <summary>
    /// Username and Password are never read here; WMI would use them to connect to the scope's
    /// machine.
    /// </summary>
    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class ManagementScope
    {
        /// <summary>
        /// The options are dropped here, where the real scope keeps them as its Options.
        /// </summary>
        public ManagementScope(string path, ConnectionOptions options)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        /// <summary>The property's value, or null when the instance has no such property.</summary>
        public object this[string propertyName]
        {
            // A missing property gives null here; WMI throws a ManagementException for a property
            // the class does not have.
            get { return properties.TryGetValue(propertyName, out object value) ? value : null; }
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> items;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> items)
        {
            this.items = items.ToList();
        }

        public int Count
        {
            get { return items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        /// <summary>Holds no unmanaged objects here.</summary>
        public void Dispose()
        {
        }
    }

    public class ManagementClass
    {
        private readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(LinuxWmi.Instances(className));
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ObjectQuery query;

        /// <summary>
        /// The scope is ignored, so every query is answered from this machine, where WMI would run
        /// it on the scope's machine and namespace.
        /// </summary>
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.query = query;
        }

        /// <summary>Answers "SELECT * FROM Win32_Class" queries; any other query gives no instances.</summary>
        public ManagementObjectCollection Get()
        {
            // Only the word after FROM is used, so a select list or WHERE clause is not applied:
            // every instance of the class comes back with all its properties, where WMI would
            // filter them.
            string[] words = (query.QueryString ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int from = Array.FindIndex(words, w => w.Equals("FROM", StringComparison.OrdinalIgnoreCase));
            string className = from >= 0 && from + 1 < words.Length ? words[from + 1] : string.Empty;
            return new ManagementObjectCollection(LinuxWmi.Instances(className));
        }

        /// <summary>Holds no unmanaged objects here.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>Builds Win32_* instances from what Linux shows.</summary>
    internal static class LinuxWmi
    {
        private static string Read(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            }
            catch (Exception)
            {
                return null; // e.g. root-only files under /sys/class/dmi/id
            }
        }

        private static string Dmi(string name)
        {
            return Read("/sys/class/dmi/id/" + name) ?? Read("/sys/firmware/devicetree/base/" + name)?.TrimEnd('\0');
        }

        private static string CpuInfo(string key)
        {
            foreach (string line in (Read("/proc/cpuinfo") ?? string.Empty).Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && line.Substring(0, colon).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(colon + 1).Trim();
            }
            return null;
        }

        private static ManagementObject Instance(params object[] pairs)
        {
            var properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                if (pairs[i + 1] != null)
                    properties[(string)pairs[i]] = pairs[i + 1];
            }
            return new ManagementObject(properties);
        }

        internal static IEnumerable<ManagementObject> Instances(string className)
        {
            // Class names match case-sensitively here, unlike WMI, where "win32_processor" also
            // names the class.
            switch (className)
            {
                case "Win32_Processor":
                    // x86 shows "flags" and "cpuid level"; ARM shows the implementer and part.
                    string processorId = CpuInfo("Serial") ?? (CpuInfo("vendor_id") != null
                        ? CpuInfo("vendor_id") + CpuInfo("cpu family") + CpuInfo("model")
                        : CpuInfo("CPU implementer") + CpuInfo("CPU part") + CpuInfo("CPU variant"));
                    return new[] { Instance("ProcessorID", processorId, "Name", CpuInfo("model name")) };
                case "Win32_BIOS":
                    return new[] { Instance("Manufacturer", Dmi("bios_vendor"), "SMBIOSBIOSVersion", Dmi("bios_version"),
                        "Version", Dmi("bios_version"), "ReleaseDate", Dmi("bios_date"), "SerialNumber", Dmi("product_serial")) };
                case "Win32_BaseBoard":
                    return new[] { Instance("Manufacturer", Dmi("board_vendor"), "Product", Dmi("board_name") ?? Dmi("model"),
                        "Name", "Base Board", "Version", Dmi("board_version"), "SerialNumber", Read("/etc/machine-id")) };
                case "Win32_MotherboardDevice":
                    return new[] { Instance("Name", "Motherboard", "Caption", "Motherboard", "Description", "Motherboard",
                        "DeviceID", "Motherboard") };
                case "Win32_DiskDrive":
                    return DiskDrives();
                default:
                    return new ManagementObject[0];
            }
        }

        private static IEnumerable<ManagementObject> DiskDrives()
        {
            if (!Directory.Exists("/sys/block"))
                yield break;
            foreach (string block in Directory.GetDirectories("/sys/block").OrderBy(d => d))
            {
                if (!Directory.Exists(Path.Combine(block, "device")))
                    continue; // loop, ram and other virtual devices
                string removable = Read(Path.Combine(block, "removable"));
                yield return Instance("Name", "/dev/" + Path.GetFileName(block),
                    "Model", Read(Path.Combine(block, "device/model")) ?? Path.GetFileName(block),
                    "Manufacturer", Read(Path.Combine(block, "device/vendor")),
                    "InterfaceType", removable == "1" ? "USB" : "IDE",
                    "Signature", Read(Path.Combine(block, "size")));
            }
        }
    }
}

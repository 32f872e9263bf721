/*
 * Finds serial port names on Windows through four independent probes and merges their results into
 * one array without repeating names. The probes open each numbered device with CreateFile, read
 * the DOS device list with QueryDosDevice, ask GetDefaultCommConfig for numbers 1 to 255, and run
 * a WMI query. Each probe catches and logs its own exceptions and returns null, and the merge
 * treats a null as contributing nothing. SendReceiveRequest uses the port settings to open a
 * SerialPortWrapper, sends once, reads one reply and closes it.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Ixvivik.SerialPort.SerialPortHelper
{
    public class SerialPortHelper
    {
        /// <summary>
        /// Plain struct with sequential layout, passed by reference to SetupDiEnumDeviceInfo.
        /// </summary>
        public struct DeviceInfo
        {
            public int cbSize;

            public Guid ClassGuid;

            public int DevInst;

            public ulong Reserved;
        }

        /// <summary>
        /// Only passed as an output buffer to GetDefaultCommConfig and never read here, so only its
        /// layout and size matter; it embeds SerialPortWrapper.Dcb.
        /// </summary>
        private struct CommConfig
        {
            private int dwSize;

            private short wVersion;

            private short wReserved;

            private SerialPortWrapper.Dcb dcb;

            private int dwProviderSubType;

            private int dwProviderOffset;

            private int dwProviderSize;

            private byte wcProviderData;
        }

        private const int ERROR_SHARING_VIOLATION = 32;

        private const int ERROR_GEN_FAILURE = 31;

        private const short INVALID_HANDLE_VALUE = -1;

        /// <summary>
        /// GENERIC_READ and GENERIC_WRITE are ORed together in CreateFile to ask for read-write
        /// access.
        /// </summary>
        private const uint GENERIC_READ = 2147483648u;

        private const uint GENERIC_WRITE = 1073741824u;

        private const uint OPEN_EXISTING = 3u;

        public const int RegDisposition_OpenExisting = 1;

        public const int CM_REGISTRY_HARDWARE = 0;

        public const int CR_SUCCESS = 0;

        public const int CR_NO_SUCH_VALUE = 37;

        public const int CR_INVALID_DATA = 31;

        public const int DIGCF_PRESENT = 2;

        public const int DIOCR_INSTALLER = 1;

        public const int MAXIMUM_ALLOWED = 33554432;

        private const int ERROR_ACCESS_DENIED = 5;

        /// <summary>
        /// Logger shared by every static method here; each probe writes its failure here before
        /// returning null.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(SerialPortHelper));

        /// <summary>
        /// When called with a null device name, QueryDosDevice fills the buffer with every DOS
        /// device name, each ended by a NUL.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "QueryDosDevice", SetLastError = true)]
        private static extern uint QueryDosDevice(string deviceName, IntPtr targetPath, uint max);

        [DllImport("kernel32.dll", EntryPoint = "CreateFile", SetLastError = true)]
        private static extern IntPtr CreateFile(string fileName, uint desiredAccess, int shareMode, IntPtr securityAttributes, uint creationDisposition, int flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto, EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", EntryPoint = "GetDefaultCommConfig", SetLastError = true)]
        private static extern int GetDefaultCommConfig(string name, ref CommConfig commConfig, ref int size);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiClassGuidsFromName")]
        private static extern bool SetupDiClassGuidsFromName(string className, ref Guid classGuidList, uint classGuidListSize, ref uint requiredSize);

        [DllImport("setupapi.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr SetupDiGetClassDevsA(ref Guid ClassGuid, uint Enumerator, IntPtr hwndParent, uint Flags);

        [DllImport("setupapi.dll")]
        public static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, uint MemberIndex, ref DeviceInfo DeviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Ansi)]
        public static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        [DllImport("setupapi.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr SetupDiGetClassDevsA(ref Guid ClassGuid, uint samDesired, uint Flags, ref string hwndParent, IntPtr Reserved);

        [DllImport("setupapi.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr SetupDiOpenClassRegKeyExA(ref Guid ClassGuid, uint samDesired, int Flags, IntPtr MachineName, uint Reserved);

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi)]
        public static extern uint RegQueryValueA(IntPtr KeyClass, uint SubKey, string ClassDescription, ref uint sizeB);

        /// <summary>
        /// Gets all the valid COM ports on the current system
        /// </summary>
        /// <returns>An array of the names of the serial ports found</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string[] GetCOMPorts()
        {
            // Enables all four probes.
            return GetCOMPorts(true, true, true, true);

        }

        /// <summary>
        /// Gets all the valid COM ports on the current system
        /// </summary>
        /// <param name="useCreateFile">Use the CreateFile method to get a list</param>
        /// <param name="useQueryDosDevice">Use the QueryDosDevice method to get a list</param>
        /// <param name="useCommConfig">Use the GetDefaultCommConfig method to get a list</param>
        /// <param name="useWMI">Use WMI to get a list</param>
        /// <returns>The names of the serial ports</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string[] GetCOMPorts(bool useCreateFile, bool useQueryDosDevice, bool useCommConfig, bool useWMI)
        {
            try
            {
                // An array stays null when its probe is turned off or fails, and MergeArrayNoDups
                // skips it.
                string[] createFilePorts = null;
                string[] dosDevicePorts = null;
                string[] commConfigPorts = null;
                string[] wmiPorts = null;

                if (useCreateFile)
                    createFilePorts = GetCOMPortsUsingCreateFile();
                if (useQueryDosDevice)
                    dosDevicePorts = GetCOMPortsUsingQueryDOSDevice();
                if (useCommConfig)
                    commConfigPorts = GetCOMPortsUsingGetDefaultCommConfig();
                if (useWMI)
                    wmiPorts = GetCOMPortsUsingWMI(StringResources.ai4L7ZD4n(0), null, null, false);

                // The CreateFile results come first and keep their order; each later probe only
                // appends names not already present. For example, p1, p3 merged with p3, p4 gives
                // p1, p3, p4.
                string[] ports = MergeArrayNoDups(createFilePorts, dosDevicePorts);
                ports = MergeArrayNoDups(ports, commConfigPorts);
                ports = MergeArrayNoDups(ports, wmiPorts);

                return ports;
            }
            catch (Exception ex)
            {
                // Catches exceptions thrown outside the probes, such as in the merge; callers then
                // get null rather than an exception.
                log.Error(StringResources.ai4L7ZD4n(22), ex);
                return null;
            }
        }

        /// <summary>
        /// If one array is null, the other is returned as the same reference, unchanged. Otherwise
        /// the first array is copied in full and each item of the second is appended unless already
        /// present; comparison uses string equality, which is case-sensitive. A repeat inside the
        /// second array is also dropped, because its first copy is already in the list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static string[] MergeArrayNoDups(string[] first, string[] second)
        {
            if (first == null && second == null)
                return null;
            if (first != null && second == null)
                return first;
            if (second != null && first == null)
                return second;
            ArrayList merged = new ArrayList(first);
            foreach (string port in second)
            {
                if (!merged.Contains(port))
                    merged.Add(port);
            }
            return (string[])merged.ToArray(typeof(string));
        }

        /// <summary>
        /// Uses the CreateFile kernel32 method to find all valid COM ports including virtual ones (i.e. USB to Serial) on the current system.  
        /// The ports are returned in the order of their port numbers.
        /// Note: CreateFile will find ports in the 1-255 range.
        /// </summary>
        /// <returns>An array of port names</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string[] GetCOMPortsUsingCreateFile()
        {
            ArrayList ports = new ArrayList();
            try
            {
                // Tries numbers 1 to 255, each opened for existing devices only, with a share mode
                // of 0 so no other user may share the handle.
                for (int portNumber = 1; portNumber < 256; ++portNumber)
                {
                    IntPtr handle = CreateFile(StringResources.ai4L7ZD4n(136) + portNumber, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                    // Access denied, general failure and sharing violation still count as a port,
                    // for example one another program holds open; any other error means the number
                    // is skipped.
                    if (handle.ToInt32() == INVALID_HANDLE_VALUE)
                    {
                        switch (Marshal.GetLastWin32Error())
                        {
                            case ERROR_ACCESS_DENIED:
                            case ERROR_GEN_FAILURE:
                            case ERROR_SHARING_VIOLATION:
                                ports.Add(StringResources.ai4L7ZD4n(154) + portNumber);
                                break;
                            default:
                                break;
                        }
                    }
                    else
                        ports.Add(StringResources.ai4L7ZD4n(164) + portNumber);
                    // The handle is closed before the next number, so the probe does not keep any
                    // port open.
                    CloseHandle(handle);
                }
                // The list is ordered by port number because the loop counts upward.
                return (string[])ports.ToArray(typeof(string));
            }
            catch (Exception ex)
            {
                log.Error(StringResources.ai4L7ZD4n(174), ex);
                return null;
            }
        }

        /// <summary>
        /// Uses the QueryDosDevice kernel32 method to find all valid COM ports including virtual ones (i.e. USB to Serial) on the current system.  
        /// </summary>
        /// <returns>An array of port names</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string[] GetCOMPortsUsingQueryDOSDevice()
        {
            ArrayList ports = new ArrayList();
            try
            {
                // On these platforms the probe returns null, which the merge ignores.
                if (Environment.OSVersion.Platform == PlatformID.WinCE
                    || Environment.OSVersion.Platform == PlatformID.Win32S
                    || Environment.OSVersion.Platform == PlatformID.Win32Windows)
                    return null;

                // A length of 0 means no call has succeeded yet, so the loop repeats until
                // QueryDosDevice returns a non-zero character count.
                int length = 0;
                // The buffer starts at 100 bytes and grows tenfold on error 2 or 122 (100, 1000,
                // 10000 and so on). Each pass allocates a fresh buffer and frees it in finally.
                int size = 100;

                while (length == 0)
                {
                    IntPtr buffer = Marshal.AllocHGlobal(size);
                    if (buffer != IntPtr.Zero)
                    {
                        try
                        {
                            length = (int)QueryDosDevice(null, buffer, (uint)size);
                            if (length != 0)
                            {
                                // The buffer is read as ANSI text of the returned length and split
                                // on NUL; empty pieces left by the terminators contain no match
                                // and are skipped.
                                string[] names = Marshal.PtrToStringAnsi(buffer, length).Split('\0');
                                foreach (string name in names)
                                {
                                    // For each name containing the resource marker, everything
                                    // from three characters past the match is kept as the number.
                                    // For example, a match at index 0 in a five-character name
                                    // gives Substring(3, 2), its last two characters.
                                    int startIndex = name.IndexOf(StringResources.ai4L7ZD4n(288));
                                    if (startIndex > -1)
                                    {
                                        string number = name.Substring(startIndex + 3, name.Length - startIndex - 3);
                                        ports.Add(StringResources.ai4L7ZD4n(298) + number);
                                    }
                                }
                                // Length is now non-zero, so the while test fails and the loop
                                // ends after finally frees the buffer.
                                continue;
                            }
                            // The length is still 0 here, so after the size grows the loop retries
                            // with a larger buffer.
                            if (Marshal.GetLastWin32Error() == 2 || Marshal.GetLastWin32Error() == 122)
                            {
                                size *= 10;
                                continue;
                            }
                            // Any other error is thrown here; the inner catch logs it and passes it
                            // to the outer one, which ends the loop with null.
                            Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                            continue;
                        }
                        catch (Exception ex)
                        {
                            log.Error(StringResources.ai4L7ZD4n(308), ex);
                            throw;
                        }
                        finally
                        {
                            // Runs on success, on retry and on exception, so every buffer is freed
                            // exactly once.
                            Marshal.FreeHGlobal(buffer);
                        }
                    }
                    else
                        throw new OutOfMemoryException();
                }
                // The order is the order in which QueryDosDevice lists the names, not port number
                // order.
                return (string[])ports.ToArray(typeof(string));
            }
            catch (Exception ex)
            {
                log.Error(StringResources.ai4L7ZD4n(430), ex);
                return null;
            }
        }

        /// <summary>
        /// Uses the GetDefaultCommConfig kernel32 method to find all valid COM ports including virtual ones (i.e. USB to Serial) on the current system.  
        /// The ports are returned in the order of their port numbers.
        /// </summary>
        /// <returns>An array of port names</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string[] GetCOMPortsUsingGetDefaultCommConfig()
        {
            ArrayList ports = new ArrayList();
            try
            {
                // One CommConfig is reused for every number, and what the call writes into it is
                // discarded.
                CommConfig commConfig = new CommConfig();

                // The size is passed by reference, and the same variable is reused across all 255
                // calls, so any value the API writes back carries into the next call.
                int size = 52;

                for (int portNumber = 1; portNumber < 256; ++portNumber)
                {
                    // A positive return means the API recognised that name, so the number is
                    // listed; the loop counts upward, so the output is ordered.
                    if (GetDefaultCommConfig(StringResources.ai4L7ZD4n(552) + portNumber, ref commConfig, ref size) > 0)
                        ports.Add(StringResources.ai4L7ZD4n(562) + portNumber);
                }
                return (string[])ports.ToArray(typeof(string));
            }
            catch (Exception ex)
            {
                log.Error(StringResources.ai4L7ZD4n(572), ex);
                return null;
            }
        }

        /// <summary>
        /// Gets all the valid COM ports using WMI on the current system.
        /// </summary>
        /// <returns>A string array of the ports found, or null on error</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string[] GetCOMPortsUsingWMI(string machineName, string username, string password, bool description)
        {
            ArrayList ports = new ArrayList();
            string[] result;

            try
            {
                ConnectionOptions connectionOptions = new ConnectionOptions();
                // Credentials are set only when both are non-null; otherwise the ConnectionOptions
                // defaults apply.
                if (username != null && password != null)
                {
                    connectionOptions.Username = username;
                    connectionOptions.Password = password;
                }
                // The scope path puts machineName between two resource strings; GetCOMPorts passes
                // a resource string as the machine name.
                ManagementScope managementScope = new ManagementScope(StringResources.ai4L7ZD4n(706) + machineName + StringResources.ai4L7ZD4n(714), connectionOptions);
                ObjectQuery objectQuery = new ObjectQuery(StringResources.ai4L7ZD4n(740));
                using ManagementObjectSearcher mos = new ManagementObjectSearcher(managementScope, objectQuery);
               
                using ManagementObjectCollection mocol = mos.Get();
            
                
                
                // The searcher and collection are using declarations, so both are disposed when
                // the try block ends, even when an exception is thrown.
                foreach (ManagementObject mo in mocol)
                {
                    // With description set and its property non-null, that property is added.
                    // Otherwise a second property is checked and added if present, so a missing
                    // description falls back to it. Objects where both are null add nothing.
                    if(description && ((string)mo[StringResources.ai4L7ZD4n(804)] !=null))
                        ports.Add((string)mo[StringResources.ai4L7ZD4n(816)]);
                    else if ((string)mo[StringResources.ai4L7ZD4n(828)] != null)
                        ports.Add((string)mo[StringResources.ai4L7ZD4n(848)]);
            
                }
                // The result is null only when the catch below runs; a query that finds nothing
                // gives an empty array.
                result = (string[])ports.ToArray(typeof(string));
            }
            catch (Exception ex)
            {
                log.Error(StringResources.ai4L7ZD4n(868), ex);
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Returns null when Init reports failure; otherwise it sends pData once, reads one reply
        /// with ReceiveBytes, closes the wrapper and returns that reply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] SendReceiveRequest(string COM, byte[] pData, COMPortParams paramz)
        {
            SerialPortWrapper spw = new SerialPortWrapper();
            if (!spw.Init(COM, paramz))
                return null;
            spw.Send(pData);
            byte[] bdata =  spw.ReceiveBytes();
            spw.Close();
            return bdata;
        }

        /// <summary>
        /// String counterpart of the byte overload: same order of Init, one Send, one ReceiveString
        /// and Close, with null when Init fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string SendReceiveRequest(string COM, string pData, COMPortParams paramz)
        {
            SerialPortWrapper spw = new SerialPortWrapper();
            if (!spw.Init(COM, paramz))
                return null;
            spw.Send(pData);
            string sdata = spw.ReceiveString();
            spw.Close();
            return sdata;
        }

       
    }
}

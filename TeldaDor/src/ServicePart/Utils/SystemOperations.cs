/*
 * Describes the host machine once, through a lazily created shared instance, and offers other
 * Windows lookups on demand. The private constructor runs on first access to Instance. It sums
 * installed memory through WMI, falling back to GlobalMemoryStatusEx, then reads CPU and OS
 * details and works out the elevation state. Each failure is logged, and "N/A" is stored for
 * missing text instead of throwing. The remaining methods query the system fresh on each call and
 * touch none of the collected fields.
 */
using System;
using System.IO;
using System.Management;
using System.Security.Principal;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;
using TeldaDor.Common;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace TeldaDor.ServicePart.Utils
{
    public class SystemOperations : IDisposable
    {
        private static readonly object SyncRoot = new object();

        private static readonly string NoInfo = "N/A";

        /// <summary>
        /// The null check is repeated inside the lock so two threads racing on first access still
        /// build only one object. Volatile makes the finished object visible to threads that skip
        /// the lock.
        /// </summary>
        private static volatile SystemOperations _instance;
        public static SystemOperations Instance
        {
            get {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                            _instance = new SystemOperations();
                    }
                }
                return _instance;
            }
        }

        private readonly string _osVersion;
        private readonly string _deviceName;

        private Process _currentProcess;
          
        public static string GetUserName()
        {
            return Environment.UserName;
        }

        public string GetDeviceName()
        {
            return _deviceName;
        }

        public string GetOsVersion()
        {
            return _osVersion;
        }

        /// <summary>
        /// Left at the enum's default value if GetElevationStatusInit throws during construction.
        /// </summary>
        private ElevationStatus _elevationStatus;
        public ElevationStatus GetElevationStatus()
        {
            return _elevationStatus;
        }

        /// <summary>
        /// Each lookup below catches and logs its own failure, so a missing WMI class or an access
        /// error does not stop construction. The first Instance read blocks while all these queries
        /// run.
        /// </summary>
        private SystemOperations()
        {
            _currentProcess = Process.GetCurrentProcess();
            string modelOperatingSystem = null;
            string osArchitecture = null;

            Log.Info(this, "Collecting initial system info...");

            ulong deviceMemory = 0;
            try
            {
                // Sums Capacity in bytes over all memory modules. If the query throws midway, the
                // partial sum already added is kept, and the fallback below is skipped.
                IEnumerable<ManagementObject> collection = new ManagementObjectSearcher("SELECT Capacity FROM Win32_PhysicalMemory").Get().Cast<ManagementObject>();

                foreach (ManagementObject managementObject in collection)
                {
                    deviceMemory += Convert.ToUInt64(managementObject.Properties["Capacity"].Value);
                }
            }
            catch (Exception ex)
            {
                Log.Error(this, "Failed to get memory using ManagementObjectSearcher: " + ex.Message);
            }

            // Zero means the query failed before adding anything or found no modules, so the total
            // physical memory from the Win32 call is used instead.
            if (deviceMemory == 0)
            {
                Log.Info(this, "Memory zero capacity. Extracting using GlobalMemoryStatusEx...");
                try
                {
                    var status = new Common.Unmanaged.MEMORYSTATUSEX();
                    if (Common.Unmanaged.GlobalMemoryStatusEx(status))
                    {
                        Log.Info(this, "Extracted! Size: " + status.ullTotalPhys);
                        deviceMemory = status.ullTotalPhys;
                    }
                    else
                    {
                        Log.Error(this, "GlobalMemoryStatusEx returned false, last error: " + Marshal.GetLastWin32Error());
                    }
                }
                catch(Exception ex)
                {
                    Log.Error(this, "Exception while extracting memory using GlobalMemoryStatusEx: " + ex.Message);
                }
            }

            string cpuModel = null;
            string cpuSpeed = null;
            try
            {
                var mos = new ManagementObjectSearcher("SELECT Name, MaxClockSpeed from Win32_Processor");

                var col = mos.Get().Cast<ManagementObject>();
                var first = col.First();
                cpuModel = (string)first["Name"];
                // MaxClockSpeed must unbox as uint. If it doesn't, the cast throws after cpuModel
                // is already set, so only the speed falls back to N/A.
                cpuSpeed = Convert.ToString((uint)first["MaxClockSpeed"]);
            }
            catch (Exception ex)
            {
                Log.Error(this, "Failed to get cpu using ManagementObjectSearcher: " + ex.Message);
            }

            try
            {
                var mos = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");

                var col = mos.Get().Cast<ManagementObject>();
                var first = col.First();
                modelOperatingSystem = (string)first["Caption"];
                osArchitecture = (string)first["OSArchitecture"];
            }
            catch (Exception ex)
            {
                // The Environment fallback runs only when the WMI query throws. If the query
                // succeeds but returns an empty Caption or OSArchitecture, those are set to N/A
                // below instead.
                try
                {
                    Log.Error(this, "Failed to get os info using ManagementObjectSearcher: " + ex.Message);

                    var os = Environment.OSVersion;

                    if (string.IsNullOrEmpty(modelOperatingSystem)) modelOperatingSystem = os.VersionString;
                    if (string.IsNullOrEmpty(osArchitecture)) osArchitecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                }
                catch (Exception ex2)
                {
                    Log.Error(this, "Failed to extract info: " + ex2.Message);
                }
            }

            if (string.IsNullOrEmpty(cpuModel)) cpuModel = NoInfo;
            if (string.IsNullOrEmpty(cpuSpeed)) cpuSpeed = NoInfo;
            if (string.IsNullOrEmpty(modelOperatingSystem)) modelOperatingSystem = NoInfo;
            if (string.IsNullOrEmpty(osArchitecture)) osArchitecture = NoInfo;

            _osVersion = modelOperatingSystem.Trim() + " (" + osArchitecture.Trim() + ")";
            // Worked example: 8589934592 bytes divides to 8192, giving "<cpu name> (3600 MHz) 8192
            // RAM". The figure is whole mebibytes, rounded down. All text parts are non-null here
            // because of the N/A checks above, so Trim cannot fail.
            _deviceName = cpuModel.Trim() + " (" + cpuSpeed.Trim() + " MHz) " + (deviceMemory / 1024 / 1024) + " RAM";

            Log.Info(this, "OS version: " + _osVersion);
            Log.Info(this, "Result device name: " + _deviceName);

            try
            {
                _elevationStatus = GetElevationStatusInit();
                Log.Info(this, "Elevation status: " + _elevationStatus);
            }
            catch (Exception ex)
            {
                Log.Error(this, "Failed to get elevation: " + ex.Message);
            }

            Log.Info(this, "System info collected.");
        }

        /// <summary>
        /// A second call does nothing because the field is nulled. The shared _instance is not
        /// cleared, so Instance keeps returning this same object afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_currentProcess != null)
            {
                _currentProcess.Dispose();
                _currentProcess = null;
            }
        }

        /// <summary>
        /// Returns false both when the category is absent and when the check itself throws, so
        /// callers can't tell the two apart.
        /// </summary>
        private bool CounterCategoryExist(string categoryName)
        {
            try
            {
                return PerformanceCounterCategory.Exists(categoryName);
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens HKLM in the view matching the OS bitness, so a 32-bit process on 64-bit Windows
        /// reads the 64-bit key rather than the redirected one. Returns null when the key is
        /// missing, and also when MachineGuid is absent, since casting a null value gives null.
        /// </summary>
        public string ExtractDeviceId()
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                using (var regKey = baseKey.OpenSubKey(@"Software\Microsoft\Cryptography"))
                {
                    if (regKey == null)
                    {
                        baseKey.Close();
                        return null;
                    }

                    string deviceId = (string)regKey.GetValue("MachineGuid");
                    baseKey.Close();
                    regKey.Close();
                    return deviceId;
                }
            }
        }

        /// <summary>
        /// Resolves the local host name through DNS and keeps each address that isn't IPv6, in the
        /// order returned. Resolution errors are not caught and reach the caller. A host with only
        /// IPv6 addresses yields an empty list.
        /// </summary>
        public List<string> GetNetworkIPs()
        {
            var ips = new List<string>();
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetworkV6) continue;

                ips.Add(ip.ToString());
            }
            return ips;
        }

        /// <summary>
        /// True only when EnableLUA exists and equals the boxed int 1. A missing key or value, a 0,
        /// or a value of another type such as the string "1" all give false.
        /// </summary>
        bool IsUacEnabled()
        {
            string uacRegistryKey = @"Software\Microsoft\Windows\CurrentVersion\Policies\System";
            string uacRegistryValue = "EnableLUA";

            using (RegistryKey uacKey = Registry.LocalMachine.OpenSubKey(uacRegistryKey, false))
            {
                if(uacKey == null) return false;

                object val = uacKey.GetValue(uacRegistryValue);
                if(val == null) return false;

                return val.Equals(1);
            }
        }

        /// <summary>
        /// Throws ApplicationException when the process token can't be opened, and the constructor
        /// catches this. Without UAC, membership in the local Administrators role alone decides
        /// whether the result is Elevated.
        /// </summary>
        ElevationStatus GetElevationStatusInit()
        {
            UInt32 TOKEN_QUERY = 0x0008;
            UInt32 TOKEN_READ = 0x00020000 | TOKEN_QUERY;
            // With UAC on, the token's elevation type decides the result. Only Full is Elevated, and
            // Default or Limited are NotElevated.
            if (IsUacEnabled())
            {
                IntPtr tokenHandle;
                if (!Common.Unmanaged.OpenProcessToken(
                    Process.GetCurrentProcess().Handle,
                    TOKEN_READ,
                    out tokenHandle))
                {
                    throw new ApplicationException("Could not get process token.  Win32 Error Code: " +
                        Marshal.GetLastWin32Error());
                }

                Common.Unmanaged.TOKEN_ELEVATION_TYPE elevationResult = Common.Unmanaged.TOKEN_ELEVATION_TYPE.TokenElevationTypeDefault;

                int elevationResultSize = Marshal.SizeOf((int)elevationResult);
                uint returnedSize = 0;

                IntPtr elevationTypePtr = Marshal.AllocHGlobal(elevationResultSize);

                bool success = Common.Unmanaged.GetTokenInformation(tokenHandle,
                    Common.Unmanaged.TOKEN_INFORMATION_CLASS.TokenElevationType, elevationTypePtr,
                    (uint)elevationResultSize, out returnedSize);
                if (success)
                {
                    elevationResult = (Common.Unmanaged.TOKEN_ELEVATION_TYPE)Marshal.ReadInt32(elevationTypePtr);
                    return elevationResult == Common.Unmanaged.TOKEN_ELEVATION_TYPE.TokenElevationTypeFull ? ElevationStatus.Elevated : ElevationStatus.NotElevated;
                }
                else
                {
                    return ElevationStatus.Error;
                }
            }
            else 
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                if (identity == null)
                    return ElevationStatus.Error;

                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator) ? ElevationStatus.Elevated : ElevationStatus.NotElevated;
            }
        }

        /// <summary>
        /// Scans only processes in the caller's session. It returns the first one whose main module
        /// file name matches exactly, using case-sensitive Equals, or null if none does. Processes
        /// whose modules can't be read throw, and the empty catch skips them.
        /// </summary>
        public Process FindWatcherProcess()
        {
            Process[] processList = Process.GetProcesses();
            int currentSessionId = Process.GetCurrentProcess().SessionId;
            Process[] onlyCurrentSessionProcesses = processList.Where(p => p.SessionId == currentSessionId).ToArray();
            foreach (var process in onlyCurrentSessionProcesses)
            {
                try
                {
                    if (Path.GetFileName(process.Modules[0].FileName).Equals("KKMWatcher.exe"))
                    {
                        return process;
                    }
                }
                catch (Exception)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// GetProcessesByName expects the name without the .exe extension. A result of -1 marks a
        /// failed lookup so it isn't confused with zero matches.
        /// </summary>
        public int CountProcessesByName(string name)
        {
            try
            {
                return Process.GetProcessesByName(name).Length;
            }
            catch(Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Runs the command through cmd /c with no window and blocks until it exits. Its output is
        /// read and dropped, not returned.
        /// </summary>
        public void ExecuteCmd(string command)
        {
            Process process = new Process()
            {
                StartInfo = new ProcessStartInfo("cmd.exe", "/c " + command)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.GetEncoding(866),
                },
            };

            process.Start();
            // Both redirected streams are read asynchronously and discarded so the child can't
            // stall on a full pipe while WaitForExit waits; there is no timeout.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();
            process.Close();
        }
    }
}

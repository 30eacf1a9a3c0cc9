/*
 * Collects host details once per process and exposes them as properties. Hardware and OS data come
 * from WMI, culture and time zone from .NET, and a MAC address from the network interfaces.
 * MachineGuid comes from the registry, and an id comes from temp\Guid.xml. The first read of
 * Instance creates the object under a lock and runs ReadInfo, which fills the properties once,
 * with no later refresh. Most reads catch their own failures, so a missing source leaves its
 * property null, empty or zero. BelviLixParamFactory copies these values into each event's device,
 * user and geo data.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace ZenveTor.Utils
{
    public class LocalInfoReader
    {
        /// <summary>
        ///     MAC地址
        /// </summary>
        public string MACAddress { get; private set; }

        /// <summary>
        ///     本机IP
        /// </summary>
        public string IPAddress { get; private set; }

        /// <summary>
        ///     系统时区
        /// </summary>
        public string TimeZone { get; private set; }

        /// <summary>
        ///     语言
        /// </summary>
        public string Language { get; private set; }

        /// <summary>
        ///     国家
        /// </summary>
        public string Country { get; private set; }

        /// <summary>
        ///     系统述更新时间
        /// </summary>
        public long UpdateTime { get; private set; }

        /// <summary>
        ///     系统安装时间
        /// </summary>
        public long InstallTime { get; private set; }

        /// <summary>
        ///     是否模拟器Desktop：桌面应用；（这个属性默认）
        /// </summary>
        public string Category => "desk";

        /// <summary>
        ///     唯一的系统名称Windows
        /// </summary>
        public string OS => "Windows";

        /// <summary>
        ///     操作系统版本
        /// </summary>
        public string OSVersion { get; private set; }

        /// <summary>
        ///     设备品牌
        /// </summary>
        public string DeviceBrand { get; private set; }

        /// <summary>
        ///     设备型号
        /// </summary>
        public string DeviceModels { get; private set; }

        /// <summary>
        ///     物理内存
        /// </summary>
        public string PhysicalMemory { get; private set; }

        /// <summary>
        ///     屏幕高度
        /// </summary>
        public int ScreenHeight { get; private set; }

        /// <summary>
        ///     屏幕宽度
        /// </summary>
        public int ScreenWidth { get; private set; }

        /// <summary>
        ///     统一Pad/Phone的模式下的设备分辨率
        ///     尺寸大小： 长_高
        /// </summary>
        public string ScreenResolution { get; private set; }

        /// <summary>
        ///     从系统读取的Guid
        /// </summary>
        public string Guid { get; private set; }

        /// <summary>
        ///     从系统取得的唯一标识符
        /// </summary>
        public string Uuid { get; private set; }

        private static LocalInfoReader localInfoReader;
        private static readonly object instanceLock = new object();

        public string MachineGUID { get; private set; }
        /// <summary>
        /// CpuId has a public setter, so callers can replace the value that ReadInfo stored.
        /// </summary>
        public string CpuId { get; set; }

        /// <summary>
        /// Private, so Instance is the only way to create an object, and ReadInfo always runs on
        /// it.
        /// </summary>
        private LocalInfoReader()
        {
        }

        public static LocalInfoReader Instance
        {
            get
            {
                // The lock makes a second thread wait until the first has built and read the one
                // instance.
                lock (instanceLock)
                if (localInfoReader == null)
                {
                    // Values are captured once here. Later changes in the same process, such as a
                    // new IP address or time zone, are not seen.
                    localInfoReader = new LocalInfoReader();
                    localInfoReader.ReadInfo();
                }

                return localInfoReader;
            }
        }

        /// <summary>
        /// Runs one WQL query and returns the first non-null value of the named property, cast to
        /// T. It returns default(T) when no row has a value or when a ManagementException or
        /// InvalidCastException occurs. Other exception types propagate to the caller.
        /// </summary>
        private T ReadByWMI<T>(string wmiScope, string wmiObjName, string wmiObjProperty, string condition = null)
        {
            // For example, ("Win32_Computersystem", "Model") gives "Select Model FROM
            // Win32_Computersystem", and a condition appends a where clause.
            var query = string.IsNullOrWhiteSpace(condition)
                ? "Select " + wmiObjProperty + " FROM " + wmiObjName
                : "Select " + wmiObjProperty + " FROM " + wmiObjName + " where " + condition;
            try
            {
                using var win32_Processor = new ManagementObjectSearcher(wmiScope, query);
                using var managementObjectCollection = win32_Processor.Get();
                var result = default(T);
                // Rows whose property is null are skipped, and the first non-null value wins.
                foreach (var managementObject in managementObjectCollection)
                {
                    var wmiValue = managementObject[wmiObjProperty];

                    if (wmiValue == null)
                        continue;

                    // This is an unboxing cast, so T must match the stored type exactly;
                    // TotalPhysicalMemory needs ulong, not long. A mismatch ends in the
                    // InvalidCastException branch and returns default(T).
                    result = (T) wmiValue;
                    managementObject.Dispose();
                    return result;
                }

                // Reached when there are no rows or only null values. It gives null for strings
                // and arrays and 0 for numbers.
                return result;
            }
            catch (ManagementException)
            {
                Console.WriteLine("查询失败");
                return default;
            }
            catch (InvalidCastException)
            {
                Console.WriteLine("转换值失败");
                return default;
            }
        }

        private void ReadInfo()
        {
            // deviceModels holds Manufacturer and deviceBrand holds Model. The crossed assignments
            // at the end put Manufacturer in DeviceBrand and Model in DeviceModels.
            var deviceModels = ReadByWMI<string>(@"root\cimv2", "Win32_Computersystem", "Manufacturer");
            var deviceBrand = ReadByWMI<string>(@"root\cimv2", "Win32_Computersystem", "Model");
            var physicalMemory = ReadByWMI<ulong>(@"root\cimv2", "Win32_Computersystem", "TotalPhysicalMemory");
            // Takes the first monitor row with a non-null value. With no such row, the height and
            // width end up 0.
            var screenHeight = ReadByWMI<uint>(@"root\cimv2", "Win32_DesktopMonitor", "ScreenHeight");
            var screenWidth = ReadByWMI<uint>(@"root\cimv2", "Win32_DesktopMonitor", "ScreenWidth");
            var country = System.Globalization.CultureInfo.CurrentUICulture.Name;
            var language = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // This is the base offset without daylight saving. For example, it is "08:00:00" for
            // UTC+8 or "-05:00:00" for UTC-5.
            var timeZone = TimeZoneInfo.Local.BaseUtcOffset.ToString();
            var os_version = ReadByWMI<string>(@"root\cimv2", "Win32_OperatingSystem", "Version");
            var os_arch = ReadByWMI<string>(@"root\cimv2", "Win32_OperatingSystem", "OSArchitecture");
            // Queries only adapters with IP enabled and a MAC address. IPAddress later takes the
            // first entry of the first matching adapter's address array.
            var ipAddress = ReadByWMI<string[]>(@"root\cimv2", "Win32_NetworkAdapterConfiguration ", "IPAddress",
                "IPEnabled  = true and MacAddress is not null");
            MACAddress = GetMacByNetworkInterface();
            // The file is written by BelviLixParamFactory.Initialize. It is read only here, once,
            // so Initialize has to run before the first access to Instance, or Guid stays null for
            // the whole process.
            if (File.Exists(Path.Combine(Path.GetTempPath(), "Guid.xml")))
                try
                {
                    // The raw file text is used as is, including any surrounding whitespace.
                    Guid = File.ReadAllText(Path.Combine(Path.GetTempPath(), "Guid.xml"));
                }
                catch (Exception)
                {
                }

            try
            {
                // Uuid takes the UUID of the first product row. An error leaves it null.
                using (var uuidSearcher =
                    new ManagementObjectSearcher(new SelectQuery("select * from Win32_ComputerSystemProduct")))
                {
                    foreach (var o in uuidSearcher.Get())
                        using (var share = o as ManagementObject)
                        {
                            Uuid = share["UUID"].ToString();
                            break;
                        }
                }
            }
            catch (Exception)
            {
                //ignore
            }

            MachineGUID = GetMachineGUID();
            CpuId = GetCPUId();
            // With no enabled adapter, or an empty address list, IPAddress stays null.
            if (ipAddress != null && ipAddress.Length != 0)
                IPAddress = ipAddress[0];
            // Both parts are required. For example, "10.0.19045" and "64-bit" give
            // "10.0.19045-64-bit", and otherwise OSVersion stays null.
            if (os_version != null && os_arch != null)
                OSVersion = os_version + "-" + os_arch;

            TimeZone = timeZone;
            Language = language;
            Country = country;
            // The uint values are cast to int, and a failed WMI read gives 0.
            ScreenHeight = (int) screenHeight;
            ScreenWidth = (int) screenWidth;
            // The first two divisions are integer divisions and the last is floating point, then
            // the result is rounded up. For example, 8,500,000,000 bytes gives 8300781, then 8106,
            // then 7.92, which becomes "8GB". A failed read gives "0GB".
            PhysicalMemory = Math.Ceiling(physicalMemory / 1024 / 1024 / 1024d) + "GB";
            DeviceModels = deviceBrand;
            DeviceBrand = deviceModels;
        }

        /// <summary>
        /// Returns the ProcessorId of the first processor instance. It returns "" when there is no
        /// instance or when any step throws, such as a null property value.
        /// </summary>
        public string GetCPUId()
        {
            try
            {
                var mc = new ManagementClass("Win32_Processor");
                foreach (var o in mc.GetInstances())
                {
                    var mo = (ManagementObject) o;
                    return mo.Properties["ProcessorId"].Value.ToString();
                }

                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Reads MachineGuid under HKLM\SOFTWARE\Microsoft\Cryptography through both the 64-bit and
        /// the 32-bit registry views, and prefers the 64-bit value. "default" marks a missing
        /// value. A missing key makes OpenSubKey return null, the next call throws, and the method
        /// returns "".
        /// </summary>
        public string GetMachineGUID()
        {
            try
            {
                var baseKey64 =
                    RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                var baseKey32 =
                    RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

                var key64 =
                    baseKey64.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography",
                        RegistryKeyPermissionCheck.ReadSubTree);
                var key32 =
                    baseKey32.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography",
                        RegistryKeyPermissionCheck.ReadSubTree);

                var value64 = key64.GetValue("MachineGuid", "default");
                var value32 = key32.GetValue("MachineGuid", "default");

                key64.Close();
                key32.Close();

                baseKey64.Close();
                baseKey32.Close();


                key64.Dispose();
                key32.Dispose();

                baseKey64.Dispose();
                baseKey32.Dispose();

                if (value64 != null && value64.ToString() != "default")
                    return value64.ToString();
                if (value32 != null && value32.ToString() != "default")
                    return value32.ToString();

                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        ///     取系统的NetWork信息
        /// </summary>
        public string GetMacByNetworkInterface()
        {
            // Returns the address of the first Up interface as colon-separated upper-case hex,
            // skipping known virtual-machine vendor prefixes. If none is found, it falls back to
            // the system product UUID. On an exception it returns whatever value it held at that
            // point.
            var macByNetworkInterface = string.Empty;

            try
            {
                var nis = NetworkInterface.GetAllNetworkInterfaces();
                // Each prefix is the first three address bytes in upper-case hex without
                // separators, which matches BitConverter's output once the colons are removed.
                var prefiexs = new[]
                {
                    "000569", "000C29", "005056", "001C14", // VMware
                    "001C42", // parallels
                    "0003FF", // microsoft virtual pc
                    "000F4B", // virtual iron 4
                    "00163E", // red hat xen , oracle vm , xen source 
                    "080027" // virtualbox
                };

                foreach (var ni in nis)
                    if (ni.OperationalStatus == OperationalStatus.Up)
                    {
                        // For example, bytes 08 00 27 AB CD EF become "08-00-27-AB-CD-EF" and then
                        // "08:00:27:AB:CD:EF".
                        macByNetworkInterface = BitConverter.ToString(ni.GetPhysicalAddress().GetAddressBytes());
                        macByNetworkInterface = macByNetworkInterface.Replace("-", ":");
                        // Interfaces with no physical address, such as loopback, give an empty
                        // string and are passed over.
                        if (!string.IsNullOrEmpty(macByNetworkInterface))
                        {
                            // 过滤虚拟机网卡
                            var currmac = macByNetworkInterface.Replace(":", "").Substring(0, 6);
                            // The example's "080027" is in the list, so that value is cleared and
                            // the loop moves on. The first address not in the list ends the loop.
                            if (!prefiexs.Contains(currmac))
                                break;
                            macByNetworkInterface = string.Empty;
                        }
                    }

                // The fallback is a UUID, not a MAC. MACAddress, and the DeviceID, OAID and UserID
                // built from it, may therefore hold that UUID.
                if (string.IsNullOrEmpty(macByNetworkInterface))
                    using (var uuidSearcher =
                        new ManagementObjectSearcher(new SelectQuery("select * from Win32_ComputerSystemProduct")))
                    {
                        foreach (var o in uuidSearcher.Get())
                            using (var share = o as ManagementObject)
                            {
                                macByNetworkInterface = share["UUID"].ToString();
                                break;
                            }
                    }
            }
            catch (Exception)
            {
                //ignore
            }

            return macByNetworkInterface;
        }
    }
}

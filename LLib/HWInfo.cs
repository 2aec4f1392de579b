/*
 * Builds hardware-derived identifiers for this machine from the Windows registry and WMI.
 * GetDeviceId hashes the Windows product ID plus MAC address with MD5. If that hash comes back
 * empty, it tries the system disk serial, then a mix of CPU, board, BIOS, video and MAC values.
 * Most lookups go through Identifier, which reads one property from the first suitable instance of
 * a WMI class and yields an empty string when none qualifies.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Management;

namespace LLib
{
    public static class HWInfo
    {
        public static string GetDeviceId()
        {
            var s = Cryptography.MD5Hash(GetWindowProductId() + MacId());
            if (string.IsNullOrEmpty(s))
            {
                s = Cryptography.MD5Hash(DiskSerial());
                if (string.IsNullOrEmpty(s))
                {
                    s = Cryptography.MD5Hash(CpuId() + BaseId() + BiosId() + GraphicName() + MacId());
                }
            }
            return s;
        }

        static string GetWindowProductId()
        {
            RegistryKey subkey;
            // The registry view is matched to the OS bitness, so a 32-bit process on 64-bit
            // Windows reads the native key rather than the redirected 32-bit view.
            if (Environment.Is64BitOperatingSystem)
            {
                subkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                subkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }
            // If the key or the ProductId value is absent, this throws, and nothing here catches
            // it, so the exception leaves GetDeviceId.
            return subkey.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion").GetValue("ProductId").ToString();
        }

        public static string DiskSerial()
        {
            // Reduces the system directory to its drive, e.g. C:\Windows\System32 gives "C:\" and
            // then "C:", the form Win32_LogicalDisk.DeviceID uses.
            var driveLetter = Path.GetPathRoot(Environment.SystemDirectory).TrimEnd('\\');
            // Follows the system logical disk to its partitions, then each partition to its
            // physical drives, and returns the first drive serial that converts to a string.
            using (var disks = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + driveLetter + @"'} WHERE ResultClass=Win32_DiskPartition"))
            {
                foreach (var disk in disks.Get())
                {
                    using (var diskDrives = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + (disk["DeviceID"]?.ToString() ?? "") + "'} WHERE ResultClass=Win32_DiskDrive"))
                    {
                        foreach (var diskDrive in diskDrives.Get())
                        {
                            try
                            {
                                // A missing SerialNumber throws here and is swallowed, so the loop
                                // moves on to the next drive.
                                return diskDrive["SerialNumber"].ToString();
                            }
                            catch { }
                        }
                    }
                }
            }
            // Reached when no drive behind the system partition gave a serial; falls back to any
            // disk drive.
            return DiskId();
        }

        public static string DiskId()
        {
            return Identifier("Win32_DiskDrive", "SerialNumber");
        }

        /// <summary>
        /// CPUのID取得
        /// </summary>
        public static string CpuId()
        {
            return Identifier("Win32_Processor", "ProcessorId");
        }

        public static string BaseId()
        {
            return Identifier("Win32_BaseBoard", "SerialNumber");
        }

        public static string BiosId()
        {
            return Identifier("Win32_BIOS", "SerialNumber");
        }

        public static string GraphicName()
        {
            return Identifier("Win32_VideoController", "Name");
        }

        public static string MacId()
        {
            // Only adapters whose IPEnabled flag is true are considered. The result is upper-cased
            // and is empty when none reports a MAC.
            return Identifier("Win32_NetworkAdapterConfiguration", "MACAddress", "IPEnabled").ToUpper();
        }

        /// <summary>
        /// Returns wmiProperty of the first instance that passes the optional wmiMustBeTrue flag
        /// and whose value converts to a string, or "" otherwise.
        /// </summary>
        static string Identifier(string wmiClass, string wmiProperty, string wmiMustBeTrue = null)
        {
            string result = "";

            var mc = new ManagementClass(wmiClass);
            foreach (ManagementObject mo in mc.GetInstances())
            {
                // The flag is compared as the text "True". This check sits outside the try, so an
                // exception here leaves the method.
                if (string.IsNullOrEmpty(wmiMustBeTrue) || mo[wmiMustBeTrue].ToString() == "True")
                {
                    try
                    {
                        result = mo[wmiProperty].ToString();
                        break;
                    }
                    catch { }
                }
            }

            return result;
        }
    }
}

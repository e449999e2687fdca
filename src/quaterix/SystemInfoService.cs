/*
 * Reads the machine facts that the GİB e-signature checker and the chat assistant show: the
 * operating system, its architecture, and the status of Java Web Start, the AKİS card driver and
 * the .jnlp file association, each as a Turkish status text.
 */
using System;
using System.IO;
using System.Management;
using Microsoft.Win32;

namespace quaterix
{
    public class SystemInfoService
    {
        /// <summary>
        /// Only the first row of the WMI query is used. A WMI failure, or no row at all, falls back
        /// to Environment.OSVersion.VersionString.
        /// </summary>
        public string GetOsInfo()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption, Version FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject os in searcher.Get())
                    {
                        // Returning inside the loop stops at the first row; Trim removes the space
                        // when either field is empty.
                        return $"{os["Caption"]} {os["Version"]}".Trim();
                    }
                }
            }
            catch (Exception)
            {
                // WMI yoksa aşağıdaki genel bilgiye düş
            }
            return Environment.OSVersion.VersionString;
        }

        public string GetArchitecture()
        {
            return Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
        }

        /// <summary>
        /// A null or empty launcher path means Java is not installed. Anything Program's lookup
        /// throws becomes "Hata: " plus the message.
        /// </summary>
        public string CheckJavaStatus()
        {
            try
            {
                string javaWsPath = Program.GetJavaWsPathFromRegistry();
                return string.IsNullOrEmpty(javaWsPath) ? "Java Yüklü Değil" : "Yüklü: " + javaWsPath;
            }
            catch (Exception ex)
            {
                return "Hata: " + ex.Message;
            }
        }

        public string CheckAkisStatus()
        {
            try
            {
                // The 64-bit view is checked first and then the 32-bit view, so an entry written
                // by a 32-bit installer is also found. The first matching entry wins.
                foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
                {
                    using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (RegistryKey? uninstallKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
                    {
                        if (uninstallKey == null)
                        {
                            continue;
                        }
                        foreach (string subKeyName in uninstallKey.GetSubKeyNames())
                        {
                            using (RegistryKey? entry = uninstallKey.OpenSubKey(subKeyName))
                            {
                                string? displayName = entry?.GetValue("DisplayName")?.ToString();
                                // Matches either spelling of the name anywhere in DisplayName,
                                // ignoring case; entries with no DisplayName are skipped.
                                if (displayName != null && (displayName.IndexOf("AKİS", StringComparison.OrdinalIgnoreCase) >= 0 || displayName.IndexOf("AKIS", StringComparison.OrdinalIgnoreCase) >= 0))
                                {
                                    // For example, DisplayName "AKİS Kart İzleme Aracı" with
                                    // DisplayVersion "1.4.6" gives "Yüklü: AKİS Kart İzleme Aracı
                                    // 1.4.6". With no version, Trim drops the trailing space.
                                    return $"Yüklü: {displayName} {entry.GetValue("DisplayVersion")}".Trim();
                                }
                            }
                        }
                    }
                }
                return "AKİS Yüklü Değil";
            }
            catch (Exception ex)
            {
                return "Hata: " + ex.Message;
            }
        }

        /// <summary>
        /// The per-user choice's ProgId is read first, then the .jnlp default value, and then that
        /// ProgId's open command. The command is sorted into four outcomes: no association, a wrong
        /// program, a launcher that is not on disk, or correct.
        /// </summary>
        public string CheckJnlpStatus()
        {
            try
            {
                string? progId = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.jnlp\UserChoice", "ProgId", null) as string;
                if (string.IsNullOrEmpty(progId))
                {
                    progId = Registry.GetValue(@"HKEY_CLASSES_ROOT\.jnlp", "", null) as string;
                }
                string? command = string.IsNullOrEmpty(progId) ? null : Registry.GetValue($@"HKEY_CLASSES_ROOT\{progId}\shell\open\command", "", null) as string;
                if (string.IsNullOrEmpty(command))
                {
                    return "İlişkilendirme Yok";
                }

                // Komutun ilk parçası çalıştırılacak dosyadır: "C:\...\javaws.exe" "%1"
                string exePath = command.StartsWith("\"") ? command.Substring(1, command.IndexOf('"', 1) - 1) : command.Split(' ')[0];
                // exePath is the text inside the leading quotes, or up to the first space. A
                // leading quote with no closing one makes IndexOf return -1, Substring throws, and
                // the catch below returns "Hata: ". The name is whatever follows the last slash or
                // backslash, or the whole path when there is none.
                string exeName = exePath.Substring(exePath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                // Only these two launcher names count, in any case. For example, "notepad.exe
                // \"%1\"" is reported as wrong, along with its full command.
                if (!exeName.Equals("javaws.exe", StringComparison.OrdinalIgnoreCase) && !exeName.Equals("jp2launcher.exe", StringComparison.OrdinalIgnoreCase))
                {
                    return "Yanlış İlişkilendirme: " + command;
                }
                // The name can be right while the file is absent: "/yok/bin/javaws.exe" gives
                // "javaws.exe bulunamadı: /yok/bin/javaws.exe".
                if (!File.Exists(exePath))
                {
                    return exeName + " bulunamadı: " + exePath;
                }
                return "Doğru İlişkilendirme: " + exePath;
            }
            catch (Exception ex)
            {
                return "Hata: " + ex.Message;
            }
        }

        /// <summary>
        /// The lines are joined with \n. The Java line calls Program.GetJavaWsPathFromRegistry
        /// directly, without the catch in CheckJavaStatus, so anything it throws reaches the
        /// caller.
        /// </summary>
        public string GetDetailedSystemInfo()
        {
            return $"İşletim Sistemi: {GetOsInfo()}\n" +
                   $"Mimari: {GetArchitecture()}\n" +
                   $"Bilgisayar Adı: {Environment.MachineName}\n" +
                   $".NET Sürümü: {Environment.Version}\n" +
                   $"İşlemci Sayısı: {Environment.ProcessorCount}\n" +
                   $"Java Yolu: {Program.GetJavaWsPathFromRegistry()}";
        }
    }
}

/*
 * Starts a single-instance Windows Forms app that gates its main form behind a locally stored,
 * AES-encrypted credential file and a server-side device check. Main first handles a /fixjnlp mode
 * that rewrites the .jnlp file association and exits. Otherwise it takes a global mutex, and a
 * second launch hands its file argument to the first instance through a shared file and brings
 * that window forward. The first instance then takes one of three paths: with no credential file
 * it shows the login dialog; with a file and internet it checks the expiry and asks the server;
 * with a file and no internet it relies on the stored expiry date alone. Static email, password
 * and expiry fields are filled along the way and passed to the main form, and Log appends each
 * step to a text file.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text.Json;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Management;
using System.Threading;
using Microsoft.Win32;

namespace quaterix
{
    static partial class Program
    {
        // Uygulamanın çalıştığı dizini almak için:
        static readonly string appBaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

        // Uygulama için veri klasörleri
        static readonly string localAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GlobalQuateRix");
        /// <summary>
        /// Per-user roaming folder that holds the hand-off file between instances.
        /// </summary>
        static readonly string roamingAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GlobalQuateRix");

        // Dosya yolları
        internal static readonly string logFilePath = Path.Combine(localAppDataFolder, "log.txt");
        /// <summary>
        /// Holds the Base64 text of the AES-encrypted string "email|password|expiry". Whether this
        /// file exists decides which startup path Main takes, and Logout deletes it.
        /// </summary>
        static string encryptedFilePath = Path.Combine(localAppDataFolder, "encrypted_credentials.txt");
        /// <summary>
        /// Fallback device identity, used only when WMI yields no disk serial; Logout deletes it,
        /// so the next fallback generates a new GUID.
        /// </summary>
        static string computerIdFilePath = Path.Combine(localAppDataFolder, "computer_id.txt");
        /// <summary>
        /// A second instance writes the path it was asked to open here before it brings the first
        /// instance's window forward.
        /// </summary>
        internal static string transferFilePath = Path.Combine(roamingAppDataFolder, "file_transfer.txt");

        // Kullanıcı bilgileri
        static string email;
        static string password;
        /// <summary>
        /// These are filled by ShowLoginForm, ValidateCredentialsAsync or the offline branch of
        /// Main, then handed to Form1 by RunMainForm; if none of those succeeds they keep their
        /// default values.
        /// </summary>
        static DateTime expireTime;

        /// <summary>
        /// Both strings are padded with spaces or cut to 32 and 16 characters before UTF-8
        /// encoding, so encryption and decryption must use the same two values for stored files to
        /// stay readable.
        /// </summary>
        static string encryptionKey = "your-encryption-key";
        static string iv = "your-iv-vector";

        // Uygulama zaten çalışıyor mu kontrolü için Mutex
        private static Mutex singleInstanceMutex;

        /// <summary>
        /// These two imports are used only by BringRunningInstanceToFront, which finds the first
        /// instance's window by its title and raises it.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Main is async because of the credential validation call, so StartMainForm checks the
        /// current thread's apartment and synchronization context itself rather than relying on
        /// this attribute alone.
        /// </summary>
        [STAThread]
        static async Task Main(string[] args)
        {
            // Klasörleri hazırla
            Directory.CreateDirectory(localAppDataFolder);

            // .jnlp düzeltme komutu kontrolü
            if (args.Length > 0 && args[0].Equals("/fixjnlp", StringComparison.OrdinalIgnoreCase))
            {
                // This mode runs before the mutex is taken, so it works even while another
                // instance is open, and it only logs without showing any UI.
                Log("'/fixjnlp' argümanı ile başlatıldı. .jnlp düzeltme işlemi gerçekleştirilecek.");
                PerformJnlpFix();
                // Normal uygulama akışını atla ve çık
                return;
            }

            // Çalışma dizinini uygulamanın bulunduğu dizine ayarla
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            // Mutex oluştur ve kontrol et
            Log("Mutex oluşturuluyor...");
            bool createdNew;
            // The Global\ prefix makes the name visible across all sessions on the machine;
            // createdNew is false when another process already created the mutex, which is how a
            // second launch is detected.
            singleInstanceMutex = new Mutex(true, "Global\\quaterix_SingleInstanceMutex", out createdNew);
            Log($"Mutex oluşturuldu: {createdNew}");

            if (!createdNew)
            {
                // Uygulama zaten çalışıyor
                Log("Mevcut uygulama zaten çalışıyor.");

                // Dosya yolu argümanı varsa, çalışan örneğe gönder
                if (args.Length > 0)
                {
                    // Only the first argument is forwarded; when the shell opens an associated
                    // file, the file's path arrives here.
                    SendFilePathToRunningInstance(args[0]);
                }

                return; // Yeni örneği başlatmayı iptal et
            }

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                Log("Uygulama başlatılıyor...");

                // A failed request or a non-2xx reply from the base URL counts as no internet, so
                // a server outage sends a user with stored credentials down the offline path.
                bool isInternetConnected = IsInternetAvailable();
                Log($"İnternet bağlantısı mevcut: {isInternetConnected}");

                // Hesap dosyası var mı kontrol et
                bool hasAccountFile = File.Exists(encryptedFilePath);

                // Eğer hesap yoksa ve internet bağlantısı yoksa hata ver
                if (!hasAccountFile && !isInternetConnected)
                {
                    Log("İlk giriş için internet bağlantısı gerekiyor fakat internet yok.");
                    // Without a stored file there is nothing to check offline, so the first login
                    // needs the server.
                    MessageBox.Show("İlk giriş için internet bağlantısı gerekiyor. Lütfen internet bağlantınızı kontrol edip tekrar deneyin.",
                        "Bağlantı Hatası", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Hesap yoksa login gerekli
                if (!hasAccountFile)
                {
                    // This runs only on the no-account path, so the .xml association is written
                    // again at each fresh login, including after Logout.
                    SetDefaultApplicationForXml(); // .xml dosya türü varsayılan uygulama yapılıyor
                    Log("Hesap dosyası bulunamadı. LoginForm başlatılıyor...");

                    bool loginSuccessful = ShowLoginForm();

                    if (loginSuccessful)
                    {
                        StartMainForm(args);
                    }
                    else
                    {
                        // Giriş yapılmadı, uygulamayı kapat
                        Application.Exit();
                    }
                }
                // İnternet bağlantısı varsa ve hesap bilgileri var
                else if (isInternetConnected)
                {
                    // Re-validate credentials if internet is available
                    if (await ValidateCredentialsAsync())
                    {
                        Log("Geçerli oturum bulundu ve internet bağlantısı var. Ana form başlatılıyor...");
                        StartMainForm(args);
                    }
                    else
                    {
                        // Credentials invalid, log out and show message
                        Logout();
                        // Logout has already removed the credential file, so the next launch goes
                        // straight to the login dialog.
                        MessageBox.Show("Oturum süreniz doldu veya başka bir cihazdan giriş yapıldı. Lütfen tekrar giriş yapın.",
                            "Oturum Süresi Doldu", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        Application.Exit();
                    }
                }
                // Internet yok ama kayıtlı kullanıcı var - lisans süresi kontrolü yap
                else if (!isInternetConnected)
                {
                    // Offline, the stored expiry date is the only check. IsCredentialValid uses
                    // local variables, so the static fields are still empty at this point and are
                    // loaded just below.
                    bool isValid = IsCredentialValid(encryptedFilePath); // Lisans süresini kontrol et
                    if (!isValid)
                    {
                        Log("Lisans süresi dolmuş. Uygulama kapatılıyor...");
                        MessageBox.Show("Lisans süresi dolmuş. Uygulama kapatılıyor...", "Lisans Süresi Doldu", MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                        Logout(); // Çıkış yap
                        Application.Exit(); // Uygulamayı kapat
                        return;
                    }

                    try
                    {
                        // expireTime değişkenini şifreli dosyadan oku
                        string encryptedCredentials = File.ReadAllText(encryptedFilePath);
                        string[] decryptedCredentials = DecryptCredentials(encryptedCredentials).Split('|');
                        email = decryptedCredentials[0];
                        password = decryptedCredentials[1];
                        // IsCredentialValid has already confirmed three fields and a parsable
                        // date, so this parse normally succeeds; any failure is only logged, and
                        // the main form still starts with whatever fields were set before it.
                        expireTime = DateTime.Parse(decryptedCredentials[2]); // expireTime değişkenini burada atıyoruz
                        Log("Oturum bilgileri yüklendi: " + email);
                    }
                    catch (Exception ex)
                    {
                        Log("Oturum bilgileri yüklenirken hata: " + ex.Message);
                    }
                    Log("Geçerli oturum bulundu fakat internet bağlantısı yok. Ana form başlatılıyor...");
                    StartMainForm(args); // Ana formu başlat
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the login dialog, form creation or the main form's run end up
                // here, after which Main returns.
                Log("Hata: " + ex.Message);
                MessageBox.Show("Hata: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Mutex'i serbest bırakma - program sonlandığında otomatik olarak yapılacak
                // Dispose çağırmıyoruz ki mutex boş kalmasın
                _ = singleInstanceMutex;
            }
        }

        // Lisans süresi kontrolü
        static bool IsCredentialValid(string encryptedFilePath)
        {
            // Any read, Base64 or decryption failure lands in the catch below and counts as
            // expired.
            try
            {
                if (!File.Exists(encryptedFilePath))
                {
                    Log("Kimlik bilgisi dosyası bulunamadı.");
                    return false;
                }

                string encryptedContent = File.ReadAllText(encryptedFilePath);
                string[] credentials = DecryptCredentials(encryptedContent).Split('|');

                if (credentials.Length < 3)
                {
                    Log("Kimlik bilgisi dosyası hatalı format içeriyor.");
                    return false;
                }

                // This local expireTime shadows the static field, so the check leaves shared state
                // untouched.
                if (!DateTime.TryParse(credentials[2], out DateTime expireTime))
                {
                    Log("Tarih formatı geçersiz.");
                    return false;
                }

                bool isValid = DateTime.Now < expireTime;
                Log($"Kimlik bilgisi kontrolü: Geçerlilik süresi {expireTime}, Durum: {(isValid ? "Geçerli" : "Geçersiz")}");
                return isValid;
            }
            catch (Exception ex)
            {
                Log("Kimlik bilgisi kontrolü sırasında hata: " + ex.Message);
                return false;
            }
        }

        // Dosya yolunu çalışan örneğe göndermek için
        static void SendFilePathToRunningInstance(string filePath)
        {
            try
            {
                // Eğer çift tırnak varsa temizle
                if (filePath.StartsWith("\"") && filePath.EndsWith("\""))
                {
                    // Example: "\"C:\docs\a.xml\"" becomes C:\docs\a.xml, while a path quoted on
                    // only one side is left unchanged. A lone quote character gives a length of
                    // -1, which throws and is logged by the catch.
                    filePath = filePath.Substring(1, filePath.Length - 2);
                }

                Log("Mevcut uygulamaya dosya gönderiliyor: " + filePath);

                // Dosya yolunu paylaşılan transfer dosyasına kaydet
                File.WriteAllText(transferFilePath, filePath);
                Log("Transfer dosyası oluşturuldu: " + transferFilePath);

                // Dosyanın kaydedildiğinden emin olmak için kısa bir bekleme
                Thread.Sleep(500);

                // Çalışan pencereyi öne getirmeyi dene
                BringRunningInstanceToFront();
            }
            catch (Exception ex)
            {
                Log("Dosya yolu iletme hatası: " + ex.Message);
            }
        }

        // Çalışan ana pencereyi sabit başlığından bulup öne getirir
        static void BringRunningInstanceToFront()
        {
            // The title must match Form1.WindowTitle exactly; if no top-level window has it, the
            // handle is zero and nothing happens.
            IntPtr hWnd = FindWindow(null, Form1.WindowTitle);
            if (hWnd != IntPtr.Zero)
            {
                SetForegroundWindow(hWnd);
            }
        }

        // Login formunu göster ve kullanıcı bilgilerini al
        static bool ShowLoginForm()
        {
            LoginForm loginForm = new LoginForm();
            // ShowDialog blocks until the dialog closes, and only an OK result counts as a
            // successful login.
            DialogResult result = loginForm.ShowDialog();

            if (result == DialogResult.OK)
            {
                // Kullanıcı bilgilerini ayarla
                email = loginForm.Email;
                password = loginForm.Password;
                // The expiry is set in memory to 30 days from this moment; this method does not
                // write it to the credential file.
                expireTime = DateTime.Now.AddDays(30);

                // Başarılı giriş
                return true;
            }

            return false;
        }

        // Ana formu başlat
        static void StartMainForm(string[] args)
        {
            // UI thread olarak başlatıldığından emin ol (STA)
            if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA || System.Threading.SynchronizationContext.Current == null)
            {
                // After the await in Main, code can continue on a thread-pool thread that has no
                // UI synchronization context. WinForms needs an STA thread, so a dedicated one is
                // created here.
                Log("Yeni STA thread oluşturuluyor...");
                // Eğer mevcut thread STA değilse veya UI context'i yoksa, yeni bir STA thread oluştur
                Thread staThread = new Thread(() => RunMainForm(args));
                staThread.SetApartmentState(ApartmentState.STA);
                staThread.Start();
                // Join keeps Main from returning, and so the process from ending, until
                // Application.Run on that thread finishes when the main form closes.
                staThread.Join(); // Thread'in tamamlanmasını bekle
            }
            else
            {
                Log("UI thread, doğrudan ana formu çalıştırılıyor...");
                // Mevcut thread zaten STA ve UI context'i var ise doğrudan başlat
                RunMainForm(args);
            }
        }

        // UI formunu çalıştırır
        static void RunMainForm(string[] args)
        {
            // Application.Run starts the message loop on the calling thread and returns only when
            // the form closes.
            Log("Ana form başlatılıyor...");
            // Ana formu gerekli bilgilerle başlat
            Application.Run(new Form1(email, password, expireTime, args, ""));
        }

        /// <summary>
        /// Loads the stored credentials into the static fields, then accepts them only if the local
        /// expiry is still ahead and the server confirms this machine's ID for the email. The
        /// fields stay set even when the result is false. A missing file, bad Base64, a wrong key
        /// or fewer than three fields all throw and give false, which makes Main log the user out.
        /// </summary>
        static async Task<bool> ValidateCredentialsAsync()
        {
            try
            {
                // Şifreli dosyadan kimlik bilgilerini oku ve çöz
                string encryptedCredentials = File.ReadAllText(encryptedFilePath);
                string[] decryptedCredentials = DecryptCredentials(encryptedCredentials).Split('|');
                email = decryptedCredentials[0];
                password = decryptedCredentials[1];
                expireTime = DateTime.Parse(decryptedCredentials[2]);

                // The ID is computed before the expiry check, so its WMI query runs even for an
                // expired session.
                string computerId = GetComputerId();

                // Önce expiretime kontrolü yap
                bool isValid = DateTime.Now < expireTime;

                // Expiretime geçerliyse sunucu kontrolü yap
                if (isValid)
                {
                    isValid = await ValidateComputerIdAsync(email, computerId);
                }

                if (isValid)
                {
                    Log("Geçerli oturum bulundu.");
                    return true;
                }

                Log("Oturum süresi dolmuş veya başka bir cihazdan giriş yapılmış.");
                return false;
            }
            catch (Exception ex)
            {
                Log("Hata: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reverses EncryptCredentials: it Base64-decodes the text, decrypts it with the defaults
        /// of Aes.Create (CBC with PKCS7 padding) and reads the result as UTF-8. Bad Base64 throws
        /// FormatException, and a mismatched key or corrupted data usually throws
        /// CryptographicException; each caller in this class wraps the call in a try.
        /// </summary>
        static string DecryptCredentials(string encryptedText)
        {
            using (Aes aesAlg = Aes.Create())
            {
                // A key shorter than 32 characters gets trailing spaces up to 32 and a longer one
                // is cut to its first 32, which gives a 256-bit key when all characters are ASCII.
                aesAlg.Key = System.Text.Encoding.UTF8.GetBytes(encryptionKey.PadRight(32).Substring(0, 32));
                aesAlg.IV = System.Text.Encoding.UTF8.GetBytes(iv.PadRight(16).Substring(0, 16));

                var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                using (var msDecrypt = new MemoryStream(Convert.FromBase64String(encryptedText)))
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                using (var srDecrypt = new StreamReader(csDecrypt))
                {
                    return srDecrypt.ReadToEnd();
                }
            }
        }

        // Uygulamayı ".xml" dosya türü için varsayılan uygulama olarak ayarlar.
        static void SetDefaultApplicationForXml()
        {
            try
            {
                string extension = ".xml";
                string progId = "QuateRix";

                // Mevcut olan .xml dosya türünün progId'sini kontrol et
                object? currentProgId = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Classes\" + extension, "", null);
                // Registry.GetValue returns null when the key is missing, so a first run falls
                // through to the writes below, while an existing association to this ProgId skips
                // them.
                if (currentProgId != null && currentProgId.ToString() == progId)
                {
                    Log($"{extension} dosya türü zaten varsayılan uygulama olarak ayarlanmış.");
                    return;
                }

                // The writes go to HKEY_CURRENT_USER\Software\Classes and affect only the current
                // user. The shell replaces %1 with the opened file's path, which reaches Main as
                // args[0].
                string appPath = Application.ExecutablePath;

                // .xml anahtarının varsayılan değerini ayarla
                Registry.SetValue(@"HKEY_CURRENT_USER\Software\Classes\" + extension, "", progId);

                // ProgId'nin açma komutunu ayarla
                Registry.SetValue(@"HKEY_CURRENT_USER\Software\Classes\" + progId + @"\shell\open\command", "", $"\"{appPath}\" \"%1\"");

                // ProgId'ye uygulamanın kendi simgesini ekle
                Registry.SetValue(@"HKEY_CURRENT_USER\Software\Classes\" + progId + @"\DefaultIcon", "", $"\"{appPath}\",0");

                Log($"{extension} dosya türü varsayılan uygulama olarak ayarlandı.");
            }
            catch (Exception ex)
            {
                Log("Varsayılan uygulama ayarlanırken bir hata oluştu: " + ex.Message);
            }
        }


        /// <summary>
        /// Returns true only when the server answers 2xx with a JSON object whose status property
        /// is the string "success". A non-2xx reply throws from EnsureSuccessStatusCode. A reply
        /// without a status property throws KeyNotFoundException, which the JsonException handler
        /// does not catch but the outer handler does. Every failure is logged and gives false.
        /// </summary>
        static async Task<bool> ValidateComputerIdAsync(string email, string computerId)
        {
            using (HttpClient client = new HttpClient())
            {
                string url = $"{AppConfig.BaseUrl}/?/webservice/member/get/validateComputerId&email={email}&computerId={computerId}";
                try
                {
                    HttpResponseMessage response = await client.GetAsync(url);
                    response.EnsureSuccessStatusCode();

                    string responseBody = await response.Content.ReadAsStringAsync();
                    try
                    {
                        JsonElement jsonResponse = JsonDocument.Parse(responseBody).RootElement;
                        return jsonResponse.GetProperty("status").GetString() == "success";
                    }
                    catch (JsonException ex)
                    {
                        Log("Geçersiz JSON yanıtı alındı: " + ex.Message);
                        Log("Sunucu yanıtı: " + responseBody);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Log("Bilgisayar kimliği doğrulama hatası: " + ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Prefers a disk serial from WMI, which survives deletion of the app data folder. Only
        /// when WMI fails or returns an empty string does it fall back to a GUID kept in
        /// computer_id.txt, which is created the first time it is needed.
        /// </summary>
        public static string GetComputerId()
        {
            // Öncelikle WMI kullanarak disk seri numarasını almayı dene
            try
            {
                string diskSerial = GetHardDriveSerialNumber();
                if (!string.IsNullOrEmpty(diskSerial))
                {
                    Log($"Bilgisayar kimliği alındı: {diskSerial}");
                    return diskSerial;
                }
            }
            catch (Exception ex)
            {
                Log($"Bilgisayar kimliği alınırken hata oluştu: {ex.Message}");
            }

            // Eski yöntem - dosyaya kaydet
            if (!File.Exists(computerIdFilePath))
            {
                string newComputerId = Guid.NewGuid().ToString();
                File.WriteAllText(computerIdFilePath, newComputerId);
            }
            // The value is read back from the file in both the new and the existing case, so the
            // file content is the single source of the fallback ID.
            return File.ReadAllText(computerIdFilePath);
        }

        // WMI sorgu yardımı ile bilgisayarın disk seri numarasını alır
        private static string GetHardDriveSerialNumber()
        {
            try
            {
                // Sistem diskinin seri numarasını al
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
                {
                    // Takes the first physical drive, in WMI's enumeration order, whose serial is
                    // not blank after trimming; this need not be the system disk.
                    foreach (ManagementObject drive in searcher.Get())
                    {
                        if (drive["SerialNumber"] != null)
                        {
                            string serialNumber = drive["SerialNumber"].ToString().Trim();
                            if (!string.IsNullOrEmpty(serialNumber))
                            {
                                return serialNumber;
                            }
                        }
                    }
                }

                // Yedek olarak sabit disk bilgisi
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"SELECT * FROM Win32_LogicalDisk WHERE DeviceID='" + Path.GetPathRoot(Environment.SystemDirectory).Replace("\\", "") + "'"))
                {
                    // The query above turns the system root, for example "C:\" from
                    // Path.GetPathRoot, into the DeviceID "C:" by removing the backslash, and
                    // reads that volume's serial.
                    foreach (ManagementObject disk in searcher.Get())
                    {
                        if (disk["VolumeSerialNumber"] != null)
                        {
                            // Unlike the first query, this value is not checked for blankness; an
                            // empty result still reaches GetComputerId, which then uses the file
                            // fallback.
                            return disk["VolumeSerialNumber"].ToString().Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"Disk seri numarası alınırken hata: {ex.Message}");
            }

            // Eğer disk seri numarası bulunamazsa boş string döndür
            return string.Empty;
        }

        /// <summary>
        /// Opens the file in append mode for each message and closes it at once. It needs
        /// localAppDataFolder to exist, which is why Main creates that folder before the first
        /// call, and any I/O error propagates to the caller.
        /// </summary>
        static void Log(string message)
        {
            using (StreamWriter writer = new StreamWriter(logFilePath, true))
            {
                writer.WriteLine($"{DateTime.Now}: {message}");
            }
        }

        /// <summary>
        /// Removes only the two local files and leaves the in-memory email, password and expiry as
        /// they are.
        /// </summary>
        public static void Logout()
        {
            // Şifreli dosyayı sil
            if (File.Exists(encryptedFilePath))
            {
                File.Delete(encryptedFilePath);
            }

            // Bilgisayar kimliği dosyasını sil
            if (File.Exists(computerIdFilePath))
            {
                File.Delete(computerIdFilePath);
            }
        }

        /// <summary>
        /// The expiry is written in the current culture's default DateTime format and read back
        /// with DateTime.Parse or TryParse, which use the current culture too, so both sides must
        /// run under the same culture. Fields are split on | when read, so neither email nor
        /// password may contain that character.
        /// </summary>
        static void SaveCredentials(string email, string password, DateTime expireTime)
        {
            string credentials = $"{email}|{password}|{expireTime}";
            string encryptedCredentials = EncryptCredentials(credentials);
            File.WriteAllText(encryptedFilePath, encryptedCredentials);
        }

        /// <summary>
        /// Produces Base64 text that DecryptCredentials reverses, using the same key and IV
        /// derivation.
        /// </summary>
        static string EncryptCredentials(string plainText)
        {
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = System.Text.Encoding.UTF8.GetBytes(encryptionKey.PadRight(32).Substring(0, 32));
                aesAlg.IV = System.Text.Encoding.UTF8.GetBytes(iv.PadRight(16).Substring(0, 16));

                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(plainText);
                    }
                    // The writer and crypto stream are closed by the using block just above, which
                    // flushes the final padded block into the memory stream before ToArray reads
                    // it.
                    return Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
        }

        static bool IsInternetAvailable()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(5);
                    // .Result blocks the calling thread for up to the 5-second timeout. A timeout
                    // or network error throws, wrapped in AggregateException, and the bare catch
                    // turns it into false.
                    var response = client.GetAsync(AppConfig.BaseUrl).Result;
                    return response.IsSuccessStatusCode;
                }
            }
            catch
            {
                return false;
            }
        }

        // javaws.exe ve jp2launcher.exe yolunu registryden bulmaya çalışan metod
        internal static string GetJavaWsPathFromRegistry()
        {
            string? javaWsPath = null;
            try
            {
                // jp2launcher.exe is tried through all three sources before javaws.exe is tried at
                // all, so a jp2launcher found anywhere wins over a javaws in the registered JRE.
                string[] executablesToFind = { "jp2launcher.exe", "javaws.exe" };

                foreach (var exeName in executablesToFind)
                {
                    // Önce JRE anahtarlarını kontrol et
                    using (RegistryKey? jreKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\JavaSoft\Java Runtime Environment"))
                    {
                        if (jreKey != null)
                        {
                            // CurrentVersion holds the name of a subkey under this key; that
                            // subkey's JavaHome is the install folder whose bin folder is checked.
                            string? currentVersion = jreKey.GetValue("CurrentVersion")?.ToString();
                            if (!string.IsNullOrEmpty(currentVersion))
                            {
                                using (RegistryKey? versionKey = jreKey.OpenSubKey(currentVersion))
                                {
                                    string? javaHome = versionKey?.GetValue("JavaHome")?.ToString();
                                    if (!string.IsNullOrEmpty(javaHome))
                                    {
                                        string potentialPath = Path.Combine(javaHome, "bin", exeName);
                                        if (File.Exists(potentialPath))
                                        {
                                            javaWsPath = potentialPath;
                                            Log(exeName + " JRE üzerinden bulundu: " + javaWsPath);
                                            return javaWsPath;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Daha yeni Java sürümleri için Java Web Start anahtarını kontrol et
                    using (RegistryKey? webStartKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\JavaSoft\Java Web Start"))
                    {
                        if (webStartKey != null)
                        {
                            string? javaHomeFromWebStart = webStartKey.GetValue("JavaHome")?.ToString();
                            if (!string.IsNullOrEmpty(javaHomeFromWebStart))
                            {
                                string potentialPath = Path.Combine(javaHomeFromWebStart, "bin", exeName);
                                if (File.Exists(potentialPath))
                                {
                                    javaWsPath = potentialPath;
                                    Log(exeName + " Java Web Start anahtarı üzerinden bulundu: " + javaWsPath);
                                    return javaWsPath;
                                }
                            }
                        }
                    }

                    // Diğer yaygın Java kurulum yolları
                    string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    string programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86); // x86 için

                    string[] commonJavaDirs = {
                        Path.Combine(programFiles, "Java"),
                        Path.Combine(programFilesX86, "Java"),
                        Path.Combine(programFiles, "AdoptOpenJDK"),
                        Path.Combine(programFilesX86, "AdoptOpenJDK")
                    };

                    foreach (var javaDir in commonJavaDirs)
                    {
                        if (Directory.Exists(javaDir))
                        {
                            // Searches every subfolder. An exception here, such as access denied
                            // on one subfolder, ends the whole search through the outer catch, and
                            // the method then returns null.
                            string[] files = Directory.GetFiles(javaDir, exeName, SearchOption.AllDirectories);
                            if (files.Length > 0)
                            {
                                // With several installs, the first match in the file-system
                                // enumeration order is used.
                                javaWsPath = files[0]; // İlk bulunan yolu al
                                Log(exeName + " yaygın dosya yollarında arandı ve bulundu: " + javaWsPath);
                                return javaWsPath;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log("GetJavaWsPathFromRegistry sırasında hata: " + ex.Message);
            }

            if (string.IsNullOrEmpty(javaWsPath))
            {
                 Log("javaws.exe veya jp2launcher.exe yolu registry veya yaygın yollardan bulunamadı.");
            }

            // Returns null when nothing was found, so callers must check for null or empty.
            return javaWsPath;
        }

        // .jnlp dosya ilişkilendirmesini düzeltir.
        // Bu metod, '/fixjnlp' argümanı ile çağrıldığında çalıştırılır.
        static void PerformJnlpFix()
        {
            Log("PerformJnlpFix başlatıldı.");
            try
            {
                // Mevcut javaws.exe yolunu bul
                string javaWsFullPath = GetJavaWsPathFromRegistry();
                // Without a launcher path there is nothing to point the association at, so no
                // registry key is touched.
                if (string.IsNullOrEmpty(javaWsFullPath))
                {
                    Log("javaws.exe yolu bulunamadığı için .jnlp düzeltme işlemi yapılamadı.");
                    return;
                }
                Log("javaws.exe düzeltme için kullanılacak yol: " + javaWsFullPath);

                // FileExts anahtarını silme işlemi (daha genel bir temizlik)
                try
                {
                    // Deleting the whole per-user FileExts\.jnlp tree removes Explorer's
                    // remembered choices for the extension; the false argument means a missing key
                    // is not an error.
                    using (RegistryKey? fileExtsKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts", true))
                    {
                        if (fileExtsKey != null)
                        {
                            fileExtsKey.DeleteSubKeyTree(".jnlp", false); // .jnlp ile ilgili tüm anahtarları temizle
                            Log("HKCU Explorer FileExts\\.jnlp tüm anahtarlar silindi.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log("FileExts anahtarları silinirken hata: " + ex.Message);
                }

                // UserChoice anahtarını doğrudan ayarlama
                // Bu, mevcut kullanıcının tercihini doğrudan JNLPFile olarak ayarlar.
                try
                {
                    // CreateSubKey recreates the key that was just deleted, and clearing any
                    // remaining values first leaves ProgId as its only value.
                    using (RegistryKey? userChoiceKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.jnlp\UserChoice", true))
                    {
                        if (userChoiceKey != null)
                        {
                            // Eğer zaten JNLPFile olarak ayarlıysa, tekrar denemeye gerek yok ama garantiyi korumak için tekrar ayarlayalım.
                            foreach (string valueName in userChoiceKey.GetValueNames())
                            {
                                userChoiceKey.DeleteValue(valueName, false);
                            }
                            userChoiceKey.SetValue("ProgId", "JNLPFile"); // Dosya türünü doğrudan JNLPFile olarak ayarla
                            Log("HKCU UserChoice ProgId 'JNLPFile' olarak ayarlandı.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log("UserChoice anahtarı ayarlanırken hata: " + ex.Message);
                }

                // HKEY_CURRENT_USER'daki çakışan Software\Classes\.jnlp anahtarını silme (varsa)
                try
                {
                    using (RegistryKey? currentUserClasses = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true))
                    {
                        if (currentUserClasses != null)
                        {
                           // HKEY_CLASSES_ROOT is a merged view in which per-user Software\Classes
                           // entries take precedence over machine-wide ones, so the per-user .jnlp
                           // key is removed before the association is written.
                           currentUserClasses.DeleteSubKeyTree(".jnlp", false); // .jnlp anahtarı ve tüm içeriğini sil
                           Log("HKCU Software\\Classes\\.jnlp anahtarı silindi.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log("HKCU Classes anahtarı silinirken hata: " + ex.Message);
                }


                // HKEY_CLASSES_ROOT anahtarlarını yeniden oluştur/ayarla (genel ilişkilendirme için)
                string progId = "JNLPFile";

                // With no per-user key left, writes through HKEY_CLASSES_ROOT go to the
                // machine-wide classes, which normally needs administrator rights. These writes
                // have no try of their own, so a denial jumps to the UnauthorizedAccessException
                // handler below, and the earlier per-user changes stay in place.
                using (RegistryKey? jnlpExtKey = Registry.ClassesRoot.CreateSubKey(".jnlp", true))
                {
                    jnlpExtKey.SetValue("", progId);
                    Log($"Registry: HKEY_CLASSES_ROOT\\.jnlp -> (Default) = '{progId}' ayarlandı.");
                }

                // Example: with C:\Java\bin\javaws.exe the command becomes
                // "C:\Java\bin\javaws.exe" "%1", and the shell replaces %1 with the path of the
                // .jnlp file.
                string commandLine = $"\"{javaWsFullPath}\" \"%1\"";

                using (RegistryKey? commandKey = Registry.ClassesRoot.CreateSubKey($"{progId}\\shell\\open\\command", true))
                {
                    commandKey.SetValue("", commandLine);
                    Log($"Registry: HKEY_CLASSES_ROOT\\{progId}\\shell\\open\\command -> (Default) = '{commandLine}' ayarlandı.");
                }

                using (RegistryKey? iconKey = Registry.ClassesRoot.CreateSubKey($"{progId}\\DefaultIcon", true))
                {
                    iconKey.SetValue("", $"\"{javaWsFullPath}\",0");
                    Log($"Registry: HKEY_CLASSES_ROOT\\{progId}\\DefaultIcon -> (Default) = '\"{javaWsFullPath}\",0' ayarlandı.");
                }

                using (RegistryKey? progIdKey = Registry.ClassesRoot.CreateSubKey(progId, true))
                {
                    progIdKey.SetValue("FriendlyTypeName", "Java Web Start Başlatıcısı");
                    Log($"Registry: HKEY_CLASSES_ROOT\\{progId} -> FriendlyTypeName = 'Java Web Start Başlatıcısı' ayarlandı.");
                }

                // Shell'e dosya ilişkilendirme değişikliğini bildir
                try
                {
                    // Tells the shell that file associations changed so Explorer reloads them and
                    // uses the new handler.
                    Shell32.SHChangeNotify(0x08000000 /* SHCNE_ASSOCCHANGED */, 0x0000 /* SHCNF_IDLIST */, IntPtr.Zero, IntPtr.Zero);
                    Log("Shell'e dosya ilişkilendirme değişikliği bildirildi.");
                }
                catch (Exception ex)
                {
                    Log("Shell bildirim hatası: " + ex.Message);
                }

                Log(".jnlp dosya ilişkilendirmesi yönetici izniyle başarıyla düzeltildi.");
            }
            catch (UnauthorizedAccessException ex)
            {
                Log("Yönetici izni hatası: .jnlp düzeltme işlemi sırasında yetki reddedildi. Hata: " + ex.Message);
            }
            catch (Exception ex)
            {
                Log("Yönetici izniyle .jnlp düzeltme işlemi sırasında genel hata: " + ex.Message);
            }
        }

        /// <summary>
        /// P/Invoke declaration used by PerformJnlpFix to announce the association change.
        /// </summary>
        private static class Shell32
        {
            [DllImport("shell32.dll")]
            public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);
        }
    }
}

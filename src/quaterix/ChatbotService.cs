/*
 * Sends the signed-in user's email, computer id, machine snapshot and consent to a support web
 * service, relays chat messages to it, and turns each reply or failure into text the chat can
 * show. One instance holds a single HttpClient, a SystemInfoService and the email and computer id
 * that go into every request. The constructor refuses an empty email and then starts a status post
 * without waiting for it. SendMessageToWebService rebuilds the snapshot for each message, posts
 * JSON and unpacks the reply, sending error bodies through CleanErrorMessage and
 * CleanRawErrorMessage. When the request itself fails, GetDemoResponse picks offline setup steps
 * by keyword, and every request, reply and failure is appended to chatbot_debug.log under local
 * application data.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace quaterix
{
    /// <summary>
    /// Callers release the shared HttpClient by calling Dispose once they no longer need the
    /// instance.
    /// </summary>
    public class ChatbotService
    {
        /// <summary>
        /// One client serves all three endpoints for the instance's lifetime; no timeout is set on
        /// it, so HttpClient's default applies.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Queried anew for every status and message request, and again by the offline replies, so
        /// each reflects the machine's state at that moment.
        /// </summary>
        private readonly SystemInfoService _systemInfoService;
        private readonly string _userEmail;
        private readonly string _computerId;
        /// <summary>
        /// Every endpoint is this base plus a suffix of /status, /consent or /message, so changing
        /// AppConfig.BaseUrl moves all three together.
        /// </summary>
        private readonly string _baseUrl = $"{AppConfig.BaseUrl}/?/webservice/chatbot/post";

        public ChatbotService(string userEmail)
        {
            _httpClient = new HttpClient();
            _systemInfoService = new SystemInfoService();
            _userEmail = userEmail;
            // Read once here and reused unchanged in every payload this instance sends.
            _computerId = Program.GetComputerId(); // Use Program's method
            
            // Email kontrolü
            if (string.IsNullOrEmpty(_userEmail))
            {
                // The warning is written before the throw, so an empty email leaves a trace in the
                // log even if the caller swallows the exception.
                System.IO.File.AppendAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GlobalQuateRix", "chatbot_debug.log"), 
                    $"{DateTime.Now}: UYARI: ChatbotService email boş olarak başlatıldı!\n");
                // Throwing here stops construction before the status post starts, so no request is
                // sent without an email.
                throw new ArgumentException("Email bilgisi boş olamaz", nameof(userEmail));
            }
            
            // After this line the constructor starts SendStatusToWebServiceAsync and discards its
            // task, so construction returns before the post finishes; that method catches its own
            // errors.
            System.IO.File.AppendAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GlobalQuateRix", "chatbot_debug.log"), 
                $"{DateTime.Now}: ChatbotService başlatıldı - Email: {_userEmail}\n");
            
            // Status gönder
            _ = SendStatusToWebServiceAsync();
        }

        // Web service'e status ve sistem bilgisi gönder
        private async Task SendStatusToWebServiceAsync()
        {
            // Every failure in this method, whether network or serialization, ends as one log
            // line; nothing is returned or rethrown because the caller does not await the task.
            try
            {
                var url = $"{_baseUrl}/status";
                // The snapshot is taken when the post runs, which is right after construction, so
                // the status shows the machine's state at connect time.
                var systemInfo = new
                {
                    osInfo = _systemInfoService.GetOsInfo(),
                    architecture = _systemInfoService.GetArchitecture(),
                    javaStatus = _systemInfoService.CheckJavaStatus(),
                    akisStatus = _systemInfoService.CheckAkisStatus(),
                    jnlpStatus = _systemInfoService.CheckJnlpStatus(),
                    detailedInfo = _systemInfoService.GetDetailedSystemInfo()
                };
                
                // Json.NET takes field names straight from the anonymous type's members, so
                // renaming a member here changes the field the service receives.
                var statusData = new
                {
                    email = _userEmail,
                    computerId = _computerId,
                    action = "client_connected",
                    systemInfo = systemInfo,
                    timestamp = DateTime.Now,
                    clientVersion = "1.0.0"
                };

                // The full JSON, including email and computer id, is logged before sending, so a
                // status that never arrives can still be checked in the log.
                string jsonContent = JsonConvert.SerializeObject(statusData);
                var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                
                // STATUS İLE VERİ ALMA LOG
                System.IO.File.AppendAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GlobalQuateRix", "chatbot_debug.log"), 
                    $"{DateTime.Now}: STATUS gönderilen JSON: {jsonContent}\n");
                
                // The reply body is read and logged whatever the HTTP status; a non-success code
                // is not treated as an error here.
                var response = await _httpClient.PostAsync(url, content);
                var responseText = await response.Content.ReadAsStringAsync();
                
                // STATUS YANIT LOG
                System.IO.File.AppendAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GlobalQuateRix", "chatbot_debug.log"), 
                    $"{DateTime.Now}: STATUS yanıtı: {responseText}\n");
            }
            catch (Exception ex)
            {
                // Only logged; the user sees nothing, because no caller awaits this task.
                System.IO.File.AppendAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GlobalQuateRix", "chatbot_debug.log"), 
                    $"{DateTime.Now}: STATUS gönderim hatası: {ex.Message}\n");
            }
        }

        // Web service'e consent gönder
        public async Task<bool> SendConsentToWebServiceAsync(string consentAction = "accept")
        {
            // Returns true only when the HTTP status is a success and the JSON body's status field
            // equals success; every other outcome, thrown exceptions included, yields false.
            try
            {
                var url = $"{_baseUrl}/consent";
                // consentGiven follows the action: accept gives true, while any other value, such
                // as decline, gives false, and the raw action string is sent alongside it.
                var consentData = new
                {
                    email = _userEmail,
                    computerId = _computerId,
                    consentAction = consentAction,
                    consentGiven = consentAction == "accept",
                    consentDate = DateTime.Now,
                    serviceType = "ai_technical_assistant"
                };

                string jsonContent = JsonConvert.SerializeObject(consentData);
                var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                
                // CONSENT İLE VERİ ALMA LOG
                System.IO.File.AppendAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GlobalQuateRix", "chatbot_debug.log"), 
                    $"{DateTime.Now}: CONSENT gönderilen JSON: {jsonContent}\n");
                
                var response = await _httpClient.PostAsync(url, content);
                var responseText = await response.Content.ReadAsStringAsync();
                
                // CONSENT YANIT LOG
                System.IO.File.AppendAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GlobalQuateRix", "chatbot_debug.log"), 
                    $"{DateTime.Now}: CONSENT yanıtı: {responseText}\n");
                
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        // dynamic lets the code read status without a typed model:
                        // {"status":"success"} returns true, while {"status":"error"} or a body
                        // without status returns false.
                        dynamic result = JsonConvert.DeserializeObject(responseText);
                        return result?.status == "success";
                    }
                    catch (JsonException)
                    {
                        // Malformed JSON in an otherwise successful reply counts as unconfirmed
                        // consent rather than as an error.
                        return false;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                System.IO.File.AppendAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GlobalQuateRix", "chatbot_debug.log"), 
                    $"{DateTime.Now}: CONSENT gönderim hatası: {ex.Message}\n");
                return false;
            }
        }

        // Web service'ye mesaj gönder
        public async Task<string> SendMessageToWebService(string userMessage)
        {
            // Every outcome is returned as display text: service answers, service errors and
            // network failures all become a string the chat shows.
            try
            {
                var url = $"{_baseUrl}/message";
                // The snapshot is rebuilt for each message, so a fix the user makes between
                // messages is visible to the service on the next one.
                var systemInfo = new
                {
                    osInfo = _systemInfoService.GetOsInfo(),
                    architecture = _systemInfoService.GetArchitecture(),
                    javaStatus = _systemInfoService.CheckJavaStatus(),
                    akisStatus = _systemInfoService.CheckAkisStatus(),
                    jnlpStatus = _systemInfoService.CheckJnlpStatus(),
                    detailedInfo = _systemInfoService.GetDetailedSystemInfo()
                };
                
                // Same identity fields as the status post, plus the user's text; the service is
                // expected to match both by email and computer id.
                var messageData = new
                {
                    email = _userEmail,
                    computerId = _computerId,
                    message = userMessage,
                    systemInfo = systemInfo,
                    timestamp = DateTime.Now
                };

                string jsonContent = JsonConvert.SerializeObject(messageData);
                var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                
                // MESSAGE İLE VERİ ALMA LOG
                System.IO.File.AppendAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GlobalQuateRix", "chatbot_debug.log"), 
                    $"{DateTime.Now}: MESSAGE gönderilen JSON: {jsonContent}\n");
                
                var response = await _httpClient.PostAsync(url, content);
                var responseContent = await response.Content.ReadAsStringAsync();
                
                // MESSAGE YANIT LOG
                System.IO.File.AppendAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GlobalQuateRix", "chatbot_debug.log"), 
                    $"{DateTime.Now}: MESSAGE yanıtı: {responseContent}\n");
                
                // HTTP status kontrol et
                if (!response.IsSuccessStatusCode)
                {
                    // JSON yanıtını parse et ve temiz hata mesajı döndür
                    string cleanErrorMessage = CleanErrorMessage(responseContent);
                    // The error body goes through CleanErrorMessage, which prefers a JSON error or
                    // message field; a 429 carrying {"error":"limit reached"} shows as Web servis
                    // hatası: limit reached.
                    return $"Web servis hatası: {cleanErrorMessage}";
                }
                
                // Boş yanıt kontrolü
                if (string.IsNullOrWhiteSpace(responseContent))
                {
                    // A success status with an empty or whitespace body is answered here, before
                    // any parsing is tried.
                    return "Web servisten boş yanıt alındı.";
                }
                
                // JSON parsing with error handling
                try
                {
                    // Branch order matters: a success status with data.response wins, a success
                    // status without it falls back to a top-level message, and any other status
                    // tries error, then message.
                    dynamic result = JsonConvert.DeserializeObject(responseContent);
                    
                    // Backend'den gelen yanıt yapısı: {status: "success", data: {response: "...", remaining_messages: X, remaining_tokens: Y}}
                    if (result?.status == "success")
                    {
                        if (result.data != null && result.data.response != null)
                        {
                            // The answer is returned as the service sent it, with no cleaning.
                            string botResponse = result.data.response.ToString();
                            
                            // Kalan mesaj ve token sayısını logla
                            string remainingMessages = result.data.remaining_messages?.ToString() ?? "bilinmiyor";
                            // Missing counters are logged as bilinmiyor instead of failing, since
                            // they are only written to the log and never returned.
                            string remainingTokens = result.data.remaining_tokens?.ToString() ?? "bilinmiyor";
                            
                            System.IO.File.AppendAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GlobalQuateRix", "chatbot_debug.log"), 
                                $"{DateTime.Now}: Kalan mesaj: {remainingMessages}, Kalan token: {remainingTokens}\n");
                            
                            return botResponse;
                        }
                        else if (result?.message != null)
                        {
                            // Unlike the non-success branches below, this message is returned as
                            // is, without cleaning.
                            return result.message.ToString();
                        }
                    }
                    else if (result?.error != null)
                    {
                        // The error text goes back through CleanErrorMessage; a plain string such
                        // as Quota exceeded fails JSON parsing there and comes back from
                        // CleanRawErrorMessage unchanged apart from trimming.
                        return CleanErrorMessage(result.error.ToString());
                    }
                    else if (result?.message != null)
                    {
                        return CleanErrorMessage(result.message.ToString());
                    }
                    
                    // Reached when status is success but neither data.response nor message exists,
                    // or when the status is anything else and the body has neither error nor
                    // message.
                    return "Üzgünüm, bir cevap alamadım.";
                }
                catch (JsonException)
                {
                    // JSON parse hatası varsa, ham yanıtı temizle ve göster
                    string cleanResponse = CleanRawErrorMessage(responseContent);
                    // A non-JSON success body, such as an HTML page, is stripped of tags and
                    // mapped by CleanRawErrorMessage before it is shown with this prefix.
                    return $"Yanıt formatı beklenmedik: {cleanResponse}";
                }
            }
            catch (HttpRequestException httpEx)
            {
                // Transport failures are logged and then answered from GetDemoResponse, so the
                // user still gets setup steps while the service is down.
                System.IO.File.AppendAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GlobalQuateRix", "chatbot_debug.log"), 
                    $"{DateTime.Now}: HTTP hatası: {httpEx.Message}\n");
                
                // HTTP ile ilgili hatalar için daha rahatlatıcı mesaj
                string serviceMessage = "Teknik destek servisi geçici olarak kullanılamıyor. ";
                
                // The hint is chosen by a substring match on the exception text, tested in this
                // order, and at most one is added; a message containing actively refused adds the
                // maintenance hint.
                if (httpEx.Message.Contains("timeout") || httpEx.Message.Contains("Timeout"))
                {
                    serviceMessage += "Bağlantı zaman aşımına uğradı. ";
                }
                else if (httpEx.Message.Contains("NameResolutionFailure") || httpEx.Message.Contains("hostname"))
                {
                    serviceMessage += "İnternet bağlantınızı kontrol edin. ";
                }
                else if (httpEx.Message.Contains("refused") || httpEx.Message.Contains("reddedildi"))
                {
                    serviceMessage += "Servis bakımda olabilir. ";
                }
                
                // The final text reads: unavailable notice, optional hint, demo intro, a blank
                // line, then the keyword-based guide.
                serviceMessage += "Demo modunda yardımcı olmaya çalışayım:\n\n";
                
                // Fallback olarak demo cevabı ver
                return serviceMessage + GetDemoResponse(userMessage);
            }
            catch (Exception)
            {
                // Genel hatalar için daha rahatlatıcı mesaj
                return "Bağlantı problemi yaşanıyor. Lütfen internet bağlantınızı kontrol edip tekrar deneyin. Sorun devam ederse demo modunda çalışabilirsiniz: " + GetDemoResponse(userMessage);
            }
        }

        // Demo mod yanıtları (web service erişilemediğinde)
        private string GetDemoResponse(string userMessage)
        {
            // The message is lowercased with the invariant culture, so a capital I becomes i on a
            // Turkish machine too, then matched in order: java, then the driver keywords, then
            // jnlp. The first hit wins, so java jnlp gets the Java guide.
            string message = userMessage.ToLowerInvariant();
            string osInfo = _systemInfoService.GetOsInfo();
            string architecture = _systemInfoService.GetArchitecture();
            // The version label is used only by the driver guide below.
            string windowsVersion = GetWindowsVersionName(osInfo);
            
            // Java kurulum kılavuzu
            if (message.Contains("java"))
            {
                // Architecture is compared with the exact string 64-bit; any other value from
                // GetArchitecture gets the 32-bit wording.
                if (architecture == "64-bit")
                {
                    return $"Java kurulumu için şu adımları izleyebilirsiniz:\n\n" +
                           $"✅ SİSTEM BİLGİLERİNİZ: {osInfo}\n\n" +
                           $"1. https://www.java.com/tr/download/ adresine gidin\n" +
                           $"2. 'Ücretsiz Java İndirin' butonuna tıklayın\n" +
                           $"3. ⚠️ DİKKAT: Sisteminiz 64-bit olduğu için mutlaka 'Windows Çevrimdışı (64-bit)' sürümünü indirin\n" +
                           $"4. İndirilen .exe dosyasını yönetici olarak çalıştırın\n" +
                           $"5. Kurulum tamamlandıktan sonra bilgisayarınızı yeniden başlatın\n\n" +
                           $"Java kurulumunu kontrol etmek için 'Araçlar > GİB İmza Aracı Kontrolü' menüsünü kullanabilirsiniz.";
                }
                else
                {
                    return $"Java kurulumu için şu adımları izleyebilirsiniz:\n\n" +
                           $"✅ SİSTEM BİLGİLERİNİZ: {osInfo}\n\n" +
                           $"1. https://www.java.com/tr/download/ adresine gidin\n" +
                           $"2. 'Ücretsiz Java İndirin' butonuna tıklayın\n" +
                           $"3. ⚠️ DİKKAT: Sisteminiz 32-bit olduğu için mutlaka 'Windows Çevrimdışı' sürümünü indirin\n" +
                           $"4. İndirilen .exe dosyasını yönetici olarak çalıştırın\n" +
                           $"5. Kurulum tamamlandıktan sonra bilgisayarınızı yeniden başlatın\n\n" +
                           $"Java kurulumunu kontrol etmek için 'Araçlar > GİB İmza Aracı Kontrolü' menüsünü kullanabilirsiniz.";
                }
            }
            
            // AKİS kurulum kılavuzu
            if (message.Contains("akis") || message.Contains("akİs"))
            {
                // The OS version and architecture fields are filled from the detected values, so
                // the user sees which choices on the download page match their machine.
                return $"AKİS kurulumu için şu adımları izleyebilirsiniz:\n\n" +
                       $"✅ SİSTEM BİLGİLERİNİZ: {osInfo}\n\n" +
                       $"1. Önce mevcut AKİS kurulumunu kaldırın (Kontrol Paneli > Programlar)\n" +
                       $"2. https://kamusm.bilgem.tubitak.gov.tr/islemler/surucu_yukleme_servisi/ adresine gidin\n" +
                       $"3. ⚠️ SİSTEMİNİZE GÖRE SEÇİMLER:\n" +
                       $"   • İşletim Sistemi: Windows ✅\n" +
                       $"   • İşletim Sistemi Versiyonu: {windowsVersion} ✅\n" +
                       $"   • İşletim Sistemi Tipi: {architecture} ✅\n" +
                       $"4. Kart okuyucunuzu seçin:\n" +
                       $"   • Gemalto IDBRIDGE K30 USB (USB bellek benzeri cihazlar için)\n" +
                       $"   • MILKO, Omnikey USB, ACS-ACR 38T USB (farklı kart okuyucu tipleri için)\n" +
                       $"   • ATR 19 USB, Gemplus USB (diğer modeller için)\n" +
                       $"5. 'Sürücüleri Göster' butonuna tıklayın\n" +
                       $"6. AKİS Akıllı Kart Sürücüsü'nü indirin\n" +
                       $"7. İndirilen dosyayı yönetici olarak çalıştırın\n" +
                       $"8. Kurulum tamamlandıktan sonra bilgisayarınızı yeniden başlatın\n\n" +
                       $"AKİS kurulumunu kontrol etmek için 'Araçlar > GİB İmza Aracı Kontrolü' menüsünü kullanabilirsiniz.";
            }
            
            // JNLP dosya ilişkilendirme
            if (message.Contains("jnlp"))
            {
                // Java status is read only for this guide, because the association points at
                // javaws.exe inside the Java install. GetJavaPathInstruction supplies step 4,
                // which fits between the literal steps 3 and 5.
                string javaStatus = _systemInfoService.CheckJavaStatus();
                return $".jnlp dosya ilişkilendirmesi için şu adımları izleyebilirsiniz:\n\n" +
                       $"✅ SİSTEM BİLGİLERİNİZ: {osInfo}\n" +
                       $"☑️ JAVA DURUMU: {javaStatus}\n\n" +
                       $"1. Herhangi bir .jnlp dosyasına sağ tıklayın\n" +
                       $"2. 'Birlikte aç' > 'Başka bir uygulama seç' tıklayın\n" +
                       $"3. 'Bu PC'de başka bir uygulama ara' seçeneğini seçin\n" +
                       GetJavaPathInstruction(architecture) +
                       $"5. 'javaws.exe' dosyasını seçin\n" +
                       $"6. 'Bu dosya türü için her zaman bu uygulamayı kullan' seçeneğini işaretleyin\n\n" +
                       $"İlişkilendirmeyi kontrol etmek için 'Araçlar > GİB İmza Aracı Kontrolü' menüsünü kullanabilirsiniz.";
            }
            
            // Varsayılan yanıt
            string javaStatusShort = _systemInfoService.CheckJavaStatus();
            // With no keyword matched, the reply summarizes Java and driver status and lists the
            // three topics the keywords above cover, so a follow-up naming one of them gets its
            // guide.
            string akisStatusShort = _systemInfoService.CheckAkisStatus();
            
            return $"Merhaba! Sisteminizi analiz ettim:\n\n" +
                   $"🖥️ SİSTEM: {osInfo}\n" +
                   $"☕ JAVA: {javaStatusShort}\n" +
                   $"🔐 AKİS: {akisStatusShort}\n\n" +
                   $"Size şu konularda yardımcı olabilirim:\n" +
                   $"• Java kurulumu\n" +
                   $"• AKİS programı kurulumu\n" +
                   $"• .jnlp dosya ilişkilendirmesi\n\n" +
                   $"Hangi konuda yardıma ihtiyacınız var? Sisteminize özel adımlar vereceğim.\n\n" +
                   $"Ayrıca 'Araçlar > GİB İmza Aracı Kontrolü' menüsünden sisteminizin durumunu kontrol edebilirsiniz.";
        }
        
        /// <summary>
        /// Maps the OS description to the version label the driver guide prints.
        /// </summary>
        private string GetWindowsVersionName(string osInfo)
        {
            if (osInfo.Contains("Windows 11")) return "Windows 11";
            if (osInfo.Contains("Windows 10")) return "Windows 10";
            // Windows 8.1 is tested before Windows 8 because any text containing 8.1 also contains
            // Windows 8; swapping the two would label 8.1 systems as 8.
            if (osInfo.Contains("Windows 8.1")) return "Windows 8.1";
            if (osInfo.Contains("Windows 8")) return "Windows 8";
            if (osInfo.Contains("Windows 7")) return "Windows 7";
            // Text that matches none of the checks falls back to Windows 10.
            return "Windows 10";
        }
        
        /// <summary>
        /// Returns step 4 of the file-association guide, ending in a newline. The 64-bit case
        /// points at Program Files and every other architecture at Program Files (x86).
        /// </summary>
        private string GetJavaPathInstruction(string architecture)
        {
            if (architecture == "64-bit")
            {
                return $"4. Java kurulum klasörüne gidin:\n" +
                       $"   • Önce C:\\Program Files\\Java\\ klasörünü kontrol edin\n" +
                       $"   • Ardından en güncel jre klasörü > bin klasörüne gidin\n" +
                       $"   • Örnek: C:\\Program Files\\Java\\jre1.8.0_XXX\\bin\\\n";
            }
            else
            {
                return $"4. Java kurulum klasörüne gidin:\n" +
                       $"   • C:\\Program Files (x86)\\Java\\ klasörünü kontrol edin\n" +
                       $"   • Ardından en güncel jre klasörü > bin klasörüne gidin\n" +
                       $"   • Örnek: C:\\Program Files (x86)\\Java\\jre1.8.0_XXX\\bin\\\n";
            }
        }

        // Hata mesajlarını temizleyen metod
        private string CleanErrorMessage(string errorResponse)
        {
            // Null or empty input gets a generic message and is never parsed.
            if (string.IsNullOrEmpty(errorResponse))
                return "Bilinmeyen bir hata oluştu.";

            // Fields are tried in the order error, message, data.error, data.message, so
            // {"data":{"message":"x"}} returns x. The bare catch also covers binder errors, as
            // when the body is a bare number.
            try
            {
                // JSON formatında hata yanıtını parse et
                dynamic errorData = JsonConvert.DeserializeObject(errorResponse);
                
                if (errorData?.error != null)
                {
                    // JSON içindeki error mesajını al
                    return errorData.error.ToString();
                }
                else if (errorData?.message != null)
                {
                    return errorData.message.ToString();
                }
                else if (errorData?.data?.error != null)
                {
                    return errorData.data.error.ToString();
                }
                else if (errorData?.data?.message != null)
                {
                    return errorData.data.message.ToString();
                }
            }
            catch
            {
                // JSON parse hatası varsa raw string ile devam et
                return CleanRawErrorMessage(errorResponse);
            }

            // Valid JSON holding none of the four fields is treated as raw text, so the whole
            // string goes through tag stripping and the keyword checks.
            return CleanRawErrorMessage(errorResponse);
        }

        // Ham hata mesajlarını temizleyen metod
        private string CleanRawErrorMessage(string rawMessage)
        {
            // Null or empty input gets the same generic message as in CleanErrorMessage.
            if (string.IsNullOrEmpty(rawMessage))
                return "Bilinmeyen bir hata oluştu.";

            // HTML taglerini kaldır
            string cleanMessage = System.Text.RegularExpressions.Regex.Replace(rawMessage, @"<.*?>", "");
            
            // HTTP status kodlarını ve özel hata mesajlarını işle
            if (cleanMessage.Contains("500") || cleanMessage.Contains("Internal Server Error"))
            {
                // Checks run on the tag-stripped text in order, and the first match replaces the
                // whole message. <h1>500 Internal Server Error</h1> becomes 500 Internal Server
                // Error and maps to this notice; any text containing 500 lands here.
                return "Sunucuda geçici bir sorun oluştu. Lütfen birkaç dakika sonra tekrar deneyin.";
            }
            
            if (cleanMessage.Contains("404") || cleanMessage.Contains("Not Found"))
            {
                return "Servis geçici olarak kullanılamıyor. Lütfen daha sonra tekrar deneyin.";
            }
            
            // Contains is case-sensitive, so only the lowercase word timeout or the Turkish phrase
            // match here.
            if (cleanMessage.Contains("timeout") || cleanMessage.Contains("zaman aşımı"))
            {
                return "Bağlantı zaman aşımına uğradı. İnternet bağlantınızı kontrol edip tekrar deneyin.";
            }
            
            if (cleanMessage.Contains("unauthorized") || cleanMessage.Contains("401"))
            {
                return "Kimlik doğrulama hatası. Lütfen uygulamayı yeniden başlatın.";
            }
            
            // Çok uzun hata mesajlarını kısalt
            if (cleanMessage.Length > 200)
            {
                // A 250-character message keeps its first 200 characters plus three dots, 203 in
                // all before trimming; the cut can fall mid-word.
                cleanMessage = cleanMessage.Substring(0, 200) + "...";
            }
            
            // Trimming comes after truncation, so leading whitespace counts toward the
            // 200-character limit.
            return cleanMessage.Trim();
        }

        /// <summary>
        /// After this call the client is disposed, so later requests fail and end in each method's
        /// catch.
        /// </summary>
        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}

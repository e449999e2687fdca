/*
 * Shows a login dialog that sends the entered email and password, plus a machine identifier from
 * Program.GetComputerId, as query parameters in a GET request to a member web service. A JSON
 * reply with status "success" that also has expireTime and keyCode causes the email, password and
 * expiry to be AES-encrypted into a file under the local application data folder, and the dialog
 * closes with DialogResult.OK. Any other outcome shows the returned text in a message box. Each
 * raw server reply and each caught network or parse error is appended to a log file in the same
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using quaterix;

public class LoginForm : Form
{
    private TextBox emailTextBox;
    private TextBox passwordTextBox;
    private Label emailLabel;
    private Label passwordLabel;
    private Button loginButton;
    private Button cancelButton;
    private Button forgotPasswordButton;
    public string Email { get; private set; }
    public string Password { get; private set; }

    /// <summary>
    /// Static field initializers run before any instance is built, so localAppDataFolder is already
    /// set when these instance paths are combined.
    /// </summary>
    private string encryptedFilePath = Path.Combine(localAppDataFolder, "encrypted_credentials.txt");
    private string apiUrl = AppConfig.BaseUrl + "/?/webservice/member/get/checkLastOrderByEmailAndPassword";
    private string logFilePath = Path.Combine(localAppDataFolder, "login_log.txt");

    private static string localAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GlobalQuateRix");
    private static string roamingAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GlobalQuateRix");

    private string encryptionKey = "your-encryption-key";
    private string iv = "your-iv-vector";

    public LoginForm()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        this.emailTextBox = new System.Windows.Forms.TextBox();
        this.passwordTextBox = new System.Windows.Forms.TextBox();
        this.emailLabel = new System.Windows.Forms.Label();
        this.passwordLabel = new System.Windows.Forms.Label();
        this.loginButton = new System.Windows.Forms.Button();
        this.cancelButton = new System.Windows.Forms.Button();
        this.forgotPasswordButton = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // emailLabel
        // 
        this.emailLabel.AutoSize = true;
        this.emailLabel.Location = new System.Drawing.Point(12, 15);
        this.emailLabel.Name = "emailLabel";
        this.emailLabel.Text = "E-posta";
        // 
        // emailTextBox
        // 
        this.emailTextBox.Location = new System.Drawing.Point(70, 12);
        this.emailTextBox.Name = "emailTextBox";
        this.emailTextBox.Size = new System.Drawing.Size(202, 20);
        this.emailTextBox.TabIndex = 0;
        // 
        // passwordLabel
        // 
        this.passwordLabel.AutoSize = true;
        this.passwordLabel.Location = new System.Drawing.Point(12, 41);
        this.passwordLabel.Name = "passwordLabel";
        this.passwordLabel.Text = "Şifre";
        // 
        // passwordTextBox
        // 
        this.passwordTextBox.Location = new System.Drawing.Point(70, 38);
        this.passwordTextBox.Name = "passwordTextBox";
        this.passwordTextBox.Size = new System.Drawing.Size(202, 20);
        this.passwordTextBox.TabIndex = 1;
        this.passwordTextBox.UseSystemPasswordChar = true;
        // 
        // loginButton
        // 
        this.loginButton.Location = new System.Drawing.Point(116, 64);
        this.loginButton.Name = "loginButton";
        this.loginButton.Size = new System.Drawing.Size(75, 23);
        this.loginButton.TabIndex = 2;
        this.loginButton.Text = "Giriş";
        this.loginButton.UseVisualStyleBackColor = true;
        this.loginButton.Click += new System.EventHandler(this.LoginButton_Click);
        // 
        // cancelButton
        // 
        this.cancelButton.Location = new System.Drawing.Point(197, 64);
        this.cancelButton.Name = "cancelButton";
        this.cancelButton.Size = new System.Drawing.Size(75, 23);
        this.cancelButton.TabIndex = 3;
        this.cancelButton.Text = "İptal";
        this.cancelButton.UseVisualStyleBackColor = true;
        this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
        // 
        // forgotPasswordButton
        // 
        this.forgotPasswordButton.Location = new System.Drawing.Point(12, 93);
        this.forgotPasswordButton.Name = "forgotPasswordButton";
        this.forgotPasswordButton.Size = new System.Drawing.Size(260, 23);
        this.forgotPasswordButton.TabIndex = 4;
        this.forgotPasswordButton.Text = "Şifremi Unuttum";
        this.forgotPasswordButton.UseVisualStyleBackColor = true;
        this.forgotPasswordButton.Click += new System.EventHandler(this.ForgotPasswordButton_Click);
        // 
        // LoginForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(284, 131);
        this.Controls.Add(this.forgotPasswordButton);
        this.Controls.Add(this.cancelButton);
        this.Controls.Add(this.loginButton);
        this.Controls.Add(this.passwordTextBox);
        this.Controls.Add(this.emailTextBox);
        this.Controls.Add(this.passwordLabel);
        this.Controls.Add(this.emailLabel);
        this.Name = "LoginForm";
        this.Text = "Giriş";

        // Set icon
        try
        {
            this.Icon = quaterix.Properties.Resources.favicon;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Icon yüklenirken hata: " + ex.Message);
        }
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    /// <summary>
    /// The inputs are copied into the public properties before the await, so the caller can read
    /// the submitted values even after a failed attempt. Success is detected by exact equality with
    /// the string ValidateCredentials returns on success, so the two literals must stay identical.
    /// </summary>
    private async void LoginButton_Click(object sender, EventArgs e)
    {
        Email = emailTextBox.Text;
        Password = passwordTextBox.Text;

        string response = await ValidateCredentials(Email, Password);
        if (response == "Giriş başarılı.")
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        else
        {
            MessageBox.Show(response, "Sunucu Yanıtı", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    /// <summary>
    /// Returns a message for the user rather than a flag. A null email or password is sent as an
    /// empty parameter. The computerId value is appended without escaping.
    /// </summary>
    private async Task<string> ValidateCredentials(string email, string password)
    {
        using (HttpClient client = new HttpClient())
        {
            string computerId = Program.GetComputerId();
            string url = $"{apiUrl}&email={Uri.EscapeDataString(email ?? string.Empty)}&password={Uri.EscapeDataString(password ?? string.Empty)}&computerId={computerId}";
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                string jsonResponse = await response.Content.ReadAsStringAsync();
                // The raw body is logged before any check, so empty replies and error pages also
                // reach the log.
                LogResponse(jsonResponse);

                if (string.IsNullOrWhiteSpace(jsonResponse))
                {
                    LogResponse("Sunucudan boş yanıt alındı.");
                    return "Sunucudan boş yanıt alındı.";
                }

                // The status code is checked only after the empty-body test. A failing status with
                // an empty body therefore reports an empty reply. A failing status with a body
                // throws HttpRequestException, which the first catch turns into the no-connection
                // message.
                response.EnsureSuccessStatusCode();
                // Non-JSON text throws JsonException and a missing status or message throws
                // KeyNotFoundException. A null message makes Regex.Unescape throw
                // ArgumentNullException. The second catch maps all three to the invalid-JSON
                // message.
                var jsonElement = JsonDocument.Parse(jsonResponse).RootElement;
                string status = jsonElement.GetProperty("status").GetString();
                string message = jsonElement.GetProperty("message").GetString();

                // Unicode to UTF-8 conversion for Turkish characters
                message = Regex.Unescape(message);

                if (status == "success")
                {
                    // Both fields must be present. A success status without either one is reported
                    // as missing data, and nothing is written to disk.
                    if (jsonElement.TryGetProperty("expireTime", out var expireTimeProperty) && jsonElement.TryGetProperty("keyCode", out var keyCodeProperty))
                    {
                        string expireTime = expireTimeProperty.GetString();
                        string keyCode = keyCodeProperty.GetString();

                        SaveEncryptedCredentials(email, password, expireTime, keyCode);
                        return "Giriş başarılı.";
                    }
                    else
                    {
                        LogResponse("Sunucudan beklenen veriler alınamadı.");
                        return "Sunucudan beklenen veriler alınamadı.";
                    }
                }
                else
                {
                    return message;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                LogResponse($"{ex.GetType().Name}: {ex.Message}");
                return "İnternet bağlantısı yok. Lütfen bağlantınızı kontrol edin.";
            }
            catch (Exception ex) when (ex is JsonException || ex is KeyNotFoundException || ex is ArgumentNullException)
            {
                LogResponse($"{ex.GetType().Name}: {ex.Message}");
                return "Sunucudan geçersiz JSON yanıtı alındı.";
            }
        }
    }

    /// <summary>
    /// The values are joined as email|password|expireTime into one string, and the encrypted result
    /// overwrites any earlier file content.
    /// </summary>
    private void SaveEncryptedCredentials(string email, string password, string expireTime, string keyCode)
    {
        string credentials = $"{email}|{password}|{expireTime}";
        string encryptedCredentials = Encrypt(credentials, keyCode);
        File.WriteAllText(encryptedFilePath, encryptedCredentials);
    }

    private string Encrypt(string plainText, string keyCode)
    {
        using (Aes aesAlg = Aes.Create())
        {
            // Key and IV strings are padded with spaces or cut to 32 and 16 characters; for
            // example, a 10-character string gets 22 spaces. This yields 32- and 16-byte arrays
            // only when every character is single-byte in UTF-8.
            aesAlg.Key = Encoding.UTF8.GetBytes(encryptionKey.PadRight(32).Substring(0, 32));
            aesAlg.IV = Encoding.UTF8.GetBytes(iv.PadRight(16).Substring(0, 16));

            ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            using (var msEncrypt = new MemoryStream())
            {
                using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(plainText);
                    }
                }
                // The array is read only after the nested usings close, because disposing the
                // CryptoStream flushes the final padded block. Reading earlier would lose it.
                return Convert.ToBase64String(msEncrypt.ToArray());
            }
        }
    }

    /// <summary>
    /// The log is opened in append mode on each call, and each entry is stamped with local time in
    /// the current culture's format. An I/O failure here propagates to the caller.
    /// </summary>
    private void LogResponse(string message)
    {
        using (StreamWriter writer = new StreamWriter(logFilePath, true))
        {
            writer.WriteLine($"{DateTime.Now}: {message}");
        }
    }


    private void CancelButton_Click(object sender, EventArgs e)
    {
        this.DialogResult = DialogResult.Cancel;
        this.Close();
    }

    /// <summary>
    /// Opens the service base address through the shell, which normally starts the default browser.
    /// </summary>
    private void ForgotPasswordButton_Click(object sender, EventArgs e)
    {
        Process.Start(new ProcessStartInfo(AppConfig.BaseUrl) { UseShellExecute = true });
    }
}

/*
 * Tests for start-up and sign-in that drive Program.Main and LoginForm on the shared Ui thread.
 * The Windows watcher records each message box as "caption|text", and Reflect reaches the private
 * members. The Stub web service runs only where a test starts it; otherwise nothing listens on its
 * port. Program.Logout runs before and after every test so that stored files from one test do not
 * steer the next.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using quaterix;
using Xunit;

// Start-up and sign-in: Program.Main, LoginForm and the stored credentials.
public class ProgramTests : IDisposable
{
    /// <summary>
    /// These are the stored-account files that the tests look for after a sign-in, a logout or a
    /// refused start.
    /// </summary>
    static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GlobalQuateRix");
    static readonly string CredentialsFile = Path.Combine(DataFolder, "encrypted_credentials.txt");
    static readonly string ComputerIdFile = Path.Combine(DataFolder, "computer_id.txt");

    public ProgramTests()
    {
        Program.Logout();
    }

    public void Dispose()
    {
        Program.Logout();
        // Stop returns at once when no stub was started, so tests that keep the service down can
        // share this Dispose.
        Stub.Stop();
    }

    /// <summary>
    /// The credentials expire one day before now, which gives a stored account whose time has
    /// already passed.
    /// </summary>
    static void SaveExpiredCredentials() =>
        Reflect.Call(typeof(Program), "SaveCredentials", "kullanici@ornek.com", "sifre", DateTime.Now.AddDays(-1));

    /// <summary>
    /// Fields are set and the click performed on the UI thread, because the form belongs to it. The
    /// reply is then read from the watcher, where the caption "Sunucu Yanıtı" comes before the bar.
    /// </summary>
    static void SignIn(LoginForm login, Windows windows, string email, string password, string expectedMessage)
    {
        Ui.Do(() =>
        {
            Reflect.Get<TextBox>(login, "emailTextBox").Text = email;
            Reflect.Get<TextBox>(login, "passwordTextBox").Text = password;
            Reflect.Get<Button>(login, "loginButton").PerformClick();
        });
        Assert.Equal("Sunucu Yanıtı|" + expectedMessage, windows.NextMessage());
    }

    [Fact]
    public void FirstStartRegistersXmlAndShowsTheLicenceRefusal()
    {
        // The false argument makes a missing key no error. Removing the .xml association first
        // means the registry asserts at the end can only pass if Main wrote it again.
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\.xml", false);
        Stub.Start();
        using (var windows = new Windows())
        {
            var main = Ui.RunMain();
            // WaitFor hands out a visible LoginForm that the watcher has not seen before.
            var login = windows.WaitFor<LoginForm>();
            Assert.NotNull(login.Icon);
            Assert.Equal("E-posta", Reflect.Get<Label>(login, "emailLabel").Text);
            Assert.Equal("Şifre", Reflect.Get<Label>(login, "passwordLabel").Text);

            // The stub refuses every licence, so the refused sign-in must leave no credentials
            // file behind.
            SignIn(login, windows, "kullanici@ornek.com", "sifre", "kullanici@ornek.com için lisans doğrulanmadı: bu test sunucusu hiçbir lisansı onaylamaz.");
            Assert.False(File.Exists(CredentialsFile));
            SignIn(login, windows, "", "", "E-posta ve şifre boş bırakılamaz.");

            Ui.Do(() => Reflect.Get<Button>(login, "cancelButton").PerformClick());
            // Cancel ends Main, and its task has 10 seconds to finish.
            Assert.True(main.Wait(10000));
            Assert.False(File.Exists(CredentialsFile));
        }
        Assert.Equal("QuateRix", Registry.GetValue(@"HKEY_CURRENT_USER\Software\Classes\.xml", "", null));
        Assert.Equal($"\"{Application.ExecutablePath}\" \"%1\"", Registry.GetValue(@"HKEY_CURRENT_USER\Software\Classes\QuateRix\shell\open\command", "", null));
    }

    [Fact]
    public void FirstStartWithTheServiceDownAsksForAConnectionAndEnds()
    {
        // Stub is not started and there are no stored credentials, so Main needs a connection it
        // cannot get.
        using (var windows = new Windows())
        {
            var main = Ui.RunMain();
            Assert.StartsWith("Bağlantı Hatası|İlk giriş için internet bağlantısı gerekiyor.", windows.NextMessage());
            Assert.True(main.Wait(10000));
        }
    }

    [Fact]
    public void StoredExpiredAccountOnlineLogsOutBothFiles()
    {
        SaveExpiredCredentials();
        Stub.Start();
        using (var windows = new Windows())
        {
            var main = Ui.RunMain();
            Assert.StartsWith("Oturum Süresi Doldu|Oturum süreniz doldu", windows.NextMessage());
            Assert.True(main.Wait(10000));
        }
        Assert.False(File.Exists(CredentialsFile));
        Assert.False(File.Exists(ComputerIdFile));
    }

    [Fact]
    public void StoredUnreadableAccountOfflineEndsWithExpiredLicence()
    {
        // The text was not made by EncryptCredentials and no service is running, so Main ends with
        // the expired-licence message and deletes the file.
        File.WriteAllText(CredentialsFile, "okunamaz");
        using (var windows = new Windows())
        {
            var main = Ui.RunMain();
            Assert.StartsWith("Lisans Süresi Doldu|Lisans süresi dolmuş.", windows.NextMessage());
            Assert.True(main.Wait(10000));
        }
        Assert.False(File.Exists(CredentialsFile));
    }

    [Fact]
    public void StandInRefusesTheComputerId()
    {
        Stub.Start();
        var refused = (Task<bool>)Reflect.Call(typeof(Program), "ValidateComputerIdAsync", "kullanici@ornek.com", Program.GetComputerId());
        Assert.False(refused.Result);
    }

    [Fact]
    public void IsCredentialValidRefusesExpiredAndMalformedFiles()
    {
        SaveExpiredCredentials();
        Assert.False((bool)Reflect.Call(typeof(Program), "IsCredentialValid", CredentialsFile));
        // The text is properly encrypted, but its one bar splits it into only two fields, so the
        // validity check still fails.
        File.WriteAllText(CredentialsFile, (string)Reflect.Call(typeof(Program), "EncryptCredentials", "eksik|alan"));
        Assert.False((bool)Reflect.Call(typeof(Program), "IsCredentialValid", CredentialsFile));
    }

    [Theory]
    [InlineData("{\"status\":\"error\"}")]
    [InlineData("{\"status\":\"error\",\"message\":null}")]
    public void LoginAnswerWithoutItsMessageIsShownAsInvalid(string body)
    {
        // This one-shot listener takes the stub's port and answers the single request with a body
        // whose message is missing or null.
        using (var server = new HttpListener())
        {
            server.Prefixes.Add($"http://localhost:{Stub.Port}/");
            server.Start();
            server.GetContextAsync().ContinueWith(request =>
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                request.Result.Response.OutputStream.Write(data, 0, data.Length);
                request.Result.Response.Close();
            });
            // Post runs the call on the UI thread. A failed assert faults the task, and
            // answer.Wait then throws it here.
            var answer = Ui.Post(async () => Assert.Equal("Sunucudan geçersiz JSON yanıtı alındı.",
                await (Task<string>)Reflect.Call(new LoginForm(), "ValidateCredentials", "kullanici@ornek.com", "sifre")));
            Assert.True(answer.Wait(10000));
        }
    }

    [Fact]
    public void LoginWithTheServiceDownSaysThereIsNoConnection()
    {
        // Nothing listens on the service port, so the request itself fails.
        var answer = Ui.Post(async () => Assert.Equal("İnternet bağlantısı yok. Lütfen bağlantınızı kontrol edin.",
            await (Task<string>)Reflect.Call(new LoginForm(), "ValidateCredentials", "kullanici@ornek.com", "sifre")));
        Assert.True(answer.Wait(10000));
    }
}

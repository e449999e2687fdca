/*
 * Writes the registry values and the javaws.exe file that the e-signature checks read, then runs
 * GibCheckerForm's buttons and SystemInfoService's checks against them. Clean runs before and
 * after every test and removes the JRE key, the AKIS uninstall entry, both .jnlp association
 * trees, the user choice and the Java folder, so each test starts from a bare registry. The tests
 * cover failing checks with help offered, passing checks after Program's /fixjnlp, PerformJnlpFix
 * with and without Java, and CheckJnlpStatus on three bad commands. They also cover the OS
 * fallback without WMI and the error text when Java lookup throws.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using quaterix;
using Xunit;

// The GİB e-signature checks: SystemInfoService, GibCheckerForm and /fixjnlp, on Mono's registry.
public class GibCheckerTests : IDisposable
{
    /// <summary>
    /// InstallJavaAndAkis writes CurrentVersion 1.8 and 1.8\JavaHome here. The checks then report
    /// JavaHome\bin\javaws.exe.
    /// </summary>
    const string JreKey = @"SOFTWARE\JavaSoft\Java Runtime Environment";
    /// <summary>
    /// The key name does not matter to CheckAkisStatus, which scans the DisplayName of every
    /// uninstall entry.
    /// </summary>
    const string AkisKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\AKIS";
    static readonly string JavaHome = Path.Combine(Path.GetTempPath(), "quaterix-tests-jre");
    static readonly string JavaWs = Path.Combine(JavaHome, "bin", "javaws.exe");
    static readonly string DataFolder = Path.GetDirectoryName(Program.logFilePath);
    /// <summary>
    /// GibCheckerForm appends one line per check here, in the form "&lt;label&gt; durumu:
    /// &lt;status&gt;".
    /// </summary>
    static readonly string CheckerLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvleVikXMLViewer", "log.txt");
    GibCheckerForm _form;

    public GibCheckerTests()
    {
        // The folder must exist, or the last test would have no folder to move.
        Directory.CreateDirectory(DataFolder);
        Clean();
    }

    public void Dispose()
    {
        Ui.Do(() => _form?.Dispose());
        Clean();
    }

    static void Clean()
    {
        // Passing false means a missing key throws nothing, so Clean works on a bare registry too.
        Registry.LocalMachine.DeleteSubKeyTree(JreKey, false);
        Registry.LocalMachine.DeleteSubKeyTree(AkisKey, false);
        Registry.ClassesRoot.DeleteSubKeyTree(".jnlp", false);
        Registry.ClassesRoot.DeleteSubKeyTree("JNLPFile", false);
        Registry.ClassesRoot.DeleteSubKeyTree("BaskaDosya", false);
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.jnlp", false);
        if (Directory.Exists(JavaHome)) Directory.Delete(JavaHome, true);
    }

    static void InstallJavaAndAkis()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(JavaWs));
        // An empty file is enough, because CheckJnlpStatus only checks that the path exists.
        File.WriteAllText(JavaWs, "");
        using (var jre = Registry.LocalMachine.CreateSubKey(JreKey))
        {
            jre.SetValue("CurrentVersion", "1.8");
            jre.CreateSubKey("1.8").SetValue("JavaHome", JavaHome);
        }
        using (var akis = Registry.LocalMachine.CreateSubKey(AkisKey))
        {
            akis.SetValue("DisplayName", "AKİS Kart İzleme Aracı");
            akis.SetValue("DisplayVersion", "1.4.6");
        }
    }

    /// <summary>
    /// Shown without a dialog, so the test can click buttons without blocking.
    /// </summary>
    GibCheckerForm Open() => _form = Ui.Do(() =>
    {
        var form = new GibCheckerForm();
        form.Show();
        return form;
    });

    void Click(string button) => Ui.Do(() => Reflect.Get<Button>(_form, button).PerformClick());

    Label Status(string label) => Ui.Do(() => Reflect.Get<Label>(_form, label));

    [Fact]
    public void ChecksFailOnABareRegistryAndOfferHelp()
    {
        Open();
        using (var windows = new Windows())
        {
            Click("checkJavaButton");
            Click("checkAkisButton");
            Click("checkJnlpButton");
            foreach (var (label, text) in new[] { ("statusJavaLabel", "Java Yüklü Değil"), ("statusAkisLabel", "AKİS Yüklü Değil"), ("statusJnlpLabel", "İlişkilendirme Yok") })
            {
                Assert.Equal(text, Status(label).Text);
                // Every failed check is red and is logged both to the file and to the form's log
                // box.
                Assert.Equal(Color.Red, Status(label).ForeColor);
                Assert.Contains($"{label} durumu: {text}", File.ReadAllText(CheckerLog));
            }
            // The fix button is enabled once the jnlp check finds no association.
            Assert.True(Ui.Do(() => Reflect.Get<Button>(_form, "fixJnlpButton").Enabled));
            Assert.Contains("statusJnlpLabel durumu: İlişkilendirme Yok", Ui.Do(() => Reflect.Get<RichTextBox>(_form, "logBox").Text));

            Click("fixJnlpButton");
            // Help cannot be opened here, so a message box with the caption "Hata" appears.
            Assert.StartsWith("Hata|Yardım açılamadı: ", windows.NextMessage());
        }
    }

    [Fact]
    public void ChecksPassWithJavaAkisAndTheFixedAssociation()
    {
        InstallJavaAndAkis();
        // Main with /fixjnlp writes the association before the form opens, so "check all" finds
        // all three checks passing.
        Reflect.Call(typeof(Program), "Main", new object[] { new[] { "/fixjnlp" } });
        Open();
        Click("checkAllButton");
        Assert.Equal("Yüklü: " + JavaWs, Status("statusJavaLabel").Text);
        Assert.Equal("Yüklü: AKİS Kart İzleme Aracı 1.4.6", Status("statusAkisLabel").Text);
        Assert.Equal("Doğru İlişkilendirme: " + JavaWs, Status("statusJnlpLabel").Text);
        foreach (var label in new[] { "statusJavaLabel", "statusAkisLabel", "statusJnlpLabel" })
        {
            Assert.Equal(Color.Green, Status(label).ForeColor);
        }
        // With a correct association the fix button stays disabled.
        Assert.False(Ui.Do(() => Reflect.Get<Button>(_form, "fixJnlpButton").Enabled));
        Assert.Contains("Tüm sistem kontrolü tamamlandı.", Ui.Do(() => Reflect.Get<RichTextBox>(_form, "logBox").Text));
    }

    [Fact]
    public void FixJnlpWritesTheAssociationOnlyWhenJavaIsFound()
    {
        // Without Java, PerformJnlpFix writes no .jnlp key and logs why.
        Reflect.Call(typeof(Program), "PerformJnlpFix");
        Assert.Null(Registry.ClassesRoot.OpenSubKey(".jnlp"));
        Assert.Contains("javaws.exe yolu bulunamadığı için .jnlp düzeltme işlemi yapılamadı.", File.ReadAllText(Program.logFilePath));

        InstallJavaAndAkis();
        Reflect.Call(typeof(Program), "PerformJnlpFix");
        // With Java present, the fix writes the JNLPFile ProgId, a command of the quoted launcher
        // path followed by "%1", and the same ProgId as the user choice.
        Assert.Equal("JNLPFile", Registry.GetValue(@"HKEY_CLASSES_ROOT\.jnlp", "", null));
        Assert.Equal($"\"{JavaWs}\" \"%1\"", Registry.GetValue(@"HKEY_CLASSES_ROOT\JNLPFile\shell\open\command", "", null));
        Assert.Equal("JNLPFile", Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.jnlp\UserChoice", "ProgId", null));
    }

    [Fact]
    public void JnlpCheckNamesAWrongMissingOrUnreadableCommand()
    {
        // .jnlp points to BaskaDosya, and each row rewrites that ProgId's open command. An
        // unquoted non-launcher is wrong and shows the whole command. A quoted launcher that does
        // not exist is reported as not found. An opening quote with no closing one makes Substring
        // throw, which the catch turns into "Hata: ".
        Registry.SetValue(@"HKEY_CLASSES_ROOT\.jnlp", "", "BaskaDosya");
        foreach (var (command, status) in new[]
        {
            ("notepad.exe \"%1\"", "Yanlış İlişkilendirme: notepad.exe \"%1\""),
            ("\"/yok/bin/javaws.exe\" \"%1\"", "javaws.exe bulunamadı: /yok/bin/javaws.exe"),
            ("\"/yok/bin/javaws.exe", "Hata: "),
        })
        {
            Registry.SetValue(@"HKEY_CLASSES_ROOT\BaskaDosya\shell\open\command", "", command);
            Assert.StartsWith(status, new SystemInfoService().CheckJnlpStatus());
        }
    }

    [Fact]
    public void JavaCheckReportsAnErrorAndOsInfoFallsBackWithoutWmi()
    {
        var service = new SystemInfoService();
        // The WMI query fails here, so GetOsInfo returns Environment.OSVersion.VersionString.
        Assert.Equal(Environment.OSVersion.VersionString, service.GetOsInfo());
        Assert.Equal(Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit", service.GetArchitecture());

        Directory.Move(DataFolder, DataFolder + ".test"); // Program's log can't be written
        try
        {
            // CheckJavaStatus turns the exception from Program's lookup into "Hata: " plus its
            // message.
            Assert.StartsWith("Hata: ", service.CheckJavaStatus());
        }
        finally
        {
            // The folder is restored in finally, so later tests still find Program's data folder.
            Directory.Move(DataFolder + ".test", DataFolder);
        }
    }
}

/*
 * Opens the main window, with and without a start-up file, and checks what its web view, log box
 * and status bar show. The constructor starts Stub, deletes the Resources folder and clears
 * XmlProcessor's private xsltCache, so no stylesheet is saved or cached when a test starts.
 * Dispose disposes the window, stops Stub and removes the temp folder. The tests cover downloading
 * the stylesheet once and reusing it, the raw view, the file a second start hands over, the menu
 * items, signing out, and XmlProcessor refusing stylesheets outside Resources or that cannot be
 * downloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using quaterix;
using Xunit;

// The main window: viewing XML files, the file a second start hands over, the menu.
public class Form1Tests : IDisposable
{
    const string Email = "kullanici@ornek.com";
    /// <summary>
    /// XmlProcessor saves downloaded stylesheets here, under the test's base directory; the first
    /// test expects yevmiye.xslt to appear.
    /// </summary>
    static readonly string ResourcesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
    static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "yevmiye.xml");
    static readonly string TempFolder = Path.Combine(Path.GetTempPath(), "quaterix-tests");
    Form1 _form;

    public Form1Tests()
    {
        Stub.Start();
        if (Directory.Exists(ResourcesFolder)) Directory.Delete(ResourcesFolder, true);
        Reflect.Get<Dictionary<string, string>>(typeof(XmlProcessor), "xsltCache").Clear();
        Directory.CreateDirectory(TempFolder);
    }

    public void Dispose()
    {
        Ui.Do(() => _form?.Dispose());
        Stub.Stop();
        Directory.Delete(TempFolder, true);
    }

    Form1 Open(params string[] args) => _form = Ui.ShowMainWindow(Email, args);

    /// <summary>
    /// The web view's Text is the HTML last passed to NavigateToString.
    /// </summary>
    string Shown => Ui.Do(() => Reflect.Get<WebView2>(_form, "webView").Text);

    string Log => Ui.Do(() => Reflect.Get<TextBox>(_form, "logTextBox").Text);

    static string WriteXml(string name, string content)
    {
        string path = Path.Combine(TempFolder, name);
        File.WriteAllText(path, content);
        return path;
    }

    /// <summary>
    /// Counts occurrences by how much the text shrinks: "abab" with "ab" gives (4 - 0) / 2 = 2, so
    /// "2x ab". Returning a string puts the phrase into the assertion message when it fails.
    /// </summary>
    static string Count(string text, string part) => (text.Length - text.Replace(part, "").Length) / part.Length + "x " + part;

    [Fact]
    public void DownloadsTheStylesheetOnceThenUsesTheSavedCopy()
    {
        Open(Sample);
        // Load opens args[0] asynchronously, so the test waits until the table appears.
        Ui.Until(() => Shown.Contains("<table"));
        Assert.Contains("<td>600 Yurt İçi Satışlar</td>", Shown);
        Assert.True(File.Exists(Path.Combine(ResourcesFolder, "yevmiye.xslt")));
        Assert.Contains("XSLT dosyası indirildi ve kaydedildi", Log);
        Assert.Equal("Kullanıcı: " + Email, Ui.Do(() => Reflect.Get<ToolStripStatusLabel>(_form, "emailStatusLabel").Text));

        // With Stub stopped, the second open can only succeed from the saved copy. Across both
        // opens the log holds one download line and two found lines.
        Stub.Stop();
        Ui.Do(() => _form.OpenFile(Sample)).Wait();
        Assert.Contains("<td>600 Yurt İçi Satışlar</td>", Shown);
        Assert.Equal("1x XSLT dosyası web adresinden indiriliyor", Count(Log, "XSLT dosyası web adresinden indiriliyor"));
        Assert.Equal("2x XSLT dosyası bulundu", Count(Log, "XSLT dosyası bulundu"));
    }

    [Fact]
    public void ShowsAFileWithoutStylesheetRawAndReportsOneThatCannotBeRead()
    {
        // A file with no stylesheet is shown escaped inside <pre>. The source's "&amp;" is escaped
        // again, becoming "&amp;amp;".
        Open(WriteXml("ham.xml", "<kayit>a &amp; b</kayit>"));
        Ui.Until(() => Shown.StartsWith("<pre"));
        Assert.Contains("&lt;kayit&gt;a &amp;amp; b&lt;/kayit&gt;", Shown);

        // OpenFile catches the read failure for a missing file and logs it instead of throwing.
        Ui.Do(() => _form.OpenFile(Path.Combine(TempFolder, "yok.xml"))).Wait();
        Assert.Contains("Dosya açılamadı: " + Path.Combine(TempFolder, "yok.xml"), Log);
    }

    [Fact]
    public void OpensTheFileASecondStartHandsOver()
    {
        Open();
        // Writing the transfer file acts like a second start. The watcher opens the named file and
        // then deletes the transfer file.
        File.WriteAllText(Program.transferFilePath, Sample);
        Ui.Until(() => Shown.Contains("<table"));
        Assert.False(File.Exists(Program.transferFilePath));
    }

    [Fact]
    public void ToolsMenuOpensTheGibCheckerAndTheChat()
    {
        ConsentManager.SaveConsent(Email);
        Open();
        using (var windows = new Windows())
        {
            // The checker opens through ShowDialog, so the click's task finishes only after the
            // dialog is closed.
            var checker = Ui.Post(() => { Reflect.Get<ToolStripMenuItem>(_form, "gibCheckerMenuItem").PerformClick(); return Task.CompletedTask; });
            Ui.Do(() => windows.WaitFor<GibCheckerForm>().Close());
            Assert.True(checker.Wait(10000));

            // A consent is saved, so the chat opens without a dialog and the click returns at
            // once.
            Ui.Do(() => Reflect.Get<ToolStripMenuItem>(_form, "chatbotMenuItem").PerformClick());
            Ui.Do(() => windows.WaitFor<ChatbotForm>().Close());
        }
        ConsentManager.ClearAllConsents();
    }

    [Fact]
    public void SignOutRemovesTheStoredAccountAndCloses()
    {
        // Stores credentials through Program's private SaveCredentials, with an expiry of
        // yesterday. Signing out must delete encrypted_credentials.txt beside the log file and
        // dispose the window.
        Reflect.Call(typeof(Program), "SaveCredentials", Email, "sifre", DateTime.Now.AddDays(-1));
        Open();
        Ui.Do(() => Reflect.Get<ToolStripMenuItem>(_form, "logoutMenuItem").PerformClick());
        Assert.True(Ui.Do(() => _form.IsDisposed));
        Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(Program.logFilePath), "encrypted_credentials.txt")));
    }

    [Fact]
    public void XmlProcessorShowsRawWhenTheStylesheetIsOutsideResourcesOrMissing()
    {
        var log = Path.Combine(TempFolder, "log.txt");
        // One href points outside Resources; the other names a stylesheet that cannot be
        // downloaded. Both end in the raw <pre> view with their own log line.
        foreach (var (href, logged) in new[] { ("../x.xslt", "Resources klasörünün dışını gösteriyor"), ("yok.xslt", "XSLT dosyası indirilemedi") })
        {
            string xml = $"<?xml-stylesheet type=\"text/xsl\" href=\"{href}\"?><kayit/>";
            var logBox = Ui.Do(() => new TextBox());
            Assert.StartsWith("<pre", Ui.Do(() => XmlProcessor.TransformXmlToHtml(xml, "x.xml", logBox, log)).Result);
            Assert.Contains(logged, Ui.Do(() => logBox.Text));
        }
        // Neither case may leave a file in Resources.
        Assert.False(Directory.Exists(ResourcesFolder) && Directory.GetFiles(ResourcesFolder).Length > 0);
    }
}

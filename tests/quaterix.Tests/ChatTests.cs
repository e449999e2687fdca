/*
 * Drives the support chat through the main window's menu, the way a user reaches it. Before and
 * after each test, stored consents are cleared, and Stub is started with a quota of 2 and later
 * stopped. Closing any open chat windows and disposing the main window also happen at the end, so
 * nothing carries into the next test. The tests cover the consent dialog (accept, refuse, close),
 * replies up to the quota, the guide shown when the service is gone, and revoking consent by
 * unticking it. ChatbotService's private CleanErrorMessage and GetDemoResponse are called by
 * reflection, and ConsentManager's email matching is checked directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using quaterix;
using Xunit;

// The support chat and its consent: ChatbotForm, ChatbotService, ConsentForm and ConsentManager,
// opened from the main window's menu as the program does.
public class ChatTests : IDisposable
{
    const string Email = "kullanici@ornek.com";
    /// <summary>
    /// Lives beside Program's log file; the untick test reads it to see the decline that was
    /// posted.
    /// </summary>
    static readonly string DebugLog = Path.Combine(Path.GetDirectoryName(Program.logFilePath), "chatbot_debug.log");
    /// <summary>
    /// Gives the tests the dialogs and message boxes that clicks open, through WaitFor and
    /// NextMessage.
    /// </summary>
    readonly Windows _windows = new Windows();
    /// <summary>
    /// Created on the first OpenChat and reused, so a test that opens the chat twice stays in one
    /// main window.
    /// </summary>
    Form1 _main;

    public ChatTests()
    {
        // With no consent stored, OpenChat stops at the consent dialog unless a test saves one
        // first.
        ConsentManager.ClearAllConsents();
        // A quota of 2 means the third message in the quota test gets the quota error instead of a
        // reply.
        Stub.Start(quota: 2);
    }

    public void Dispose()
    {
        Ui.Do(() =>
        {
            // ToArray takes a copy first, because closing a form removes it from
            // Application.OpenForms during the loop.
            foreach (var chat in Application.OpenForms.OfType<ChatbotForm>().ToArray()) chat.Close();
            _main?.Dispose();
        });
        _windows.Dispose();
        ConsentManager.ClearAllConsents();
        Stub.Stop();
    }

    /// <summary>Clicks the chat item; with no consent stored it waits in the consent dialog.</summary>
    Task OpenChat()
    {
        // The main window is shown only on the first call.
        _main = _main ?? Ui.ShowMainWindow(Email);
        // The click returns only after the consent dialog closes, so callers keep this task and
        // wait on it after answering the dialog.
        return Ui.Post(() =>
        {
            Reflect.Get<ToolStripMenuItem>(_main, "chatbotMenuItem").PerformClick();
            return Task.CompletedTask;
        });
    }

    /// <summary>
    /// Single throws when no control, or more than one, has text starting with the prefix, so a
    /// test finds exactly one match.
    /// </summary>
    static T Find<T>(Control parent, string text) where T : Control => Ui.Do(() => Ui.All(parent).OfType<T>().Single(c => c.Text.StartsWith(text)));

    /// <summary>
    /// Each chat bubble is a Label inside chatFlowLayoutPanel, taken in panel order.
    /// </summary>
    static string[] Bubbles(ChatbotForm chat) => Ui.Do(() => Ui.All(Reflect.Get<FlowLayoutPanel>(chat, "chatFlowLayoutPanel")).OfType<Label>().Select(l => l.Text).ToArray());

    /// <summary>
    /// Sends and waits for the reply. A request that fails at once (the service down) may be
    /// answered within the click, so the bubbles are followed as the panel adds them.
    /// </summary>
    static string Send(ChatbotForm chat, string message)
    {
        int before = Bubbles(chat).Length;
        var panel = Reflect.Get<FlowLayoutPanel>(chat, "chatFlowLayoutPanel");
        var added = new List<object>();
        // Records the Tag of each control added to the panel, so the thinking bubble shows up even
        // if it is removed before the test looks.
        ControlEventHandler follow = (sender, e) => added.Add(e.Control.Tag);
        Ui.Do(() =>
        {
            panel.ControlAdded += follow;
            Reflect.Get<TextBox>(chat, "messageInputTextBox").Text = message;
            Reflect.Get<Button>(chat, "sendButton").PerformClick();
        });
        // The send button becomes enabled again once the exchange has finished.
        Ui.Until(() => Reflect.Get<Button>(chat, "sendButton").Enabled);
        Ui.Do(() => panel.ControlAdded -= follow);
        // the user's bubble, the thinking bubble while the service answers, then the reply
        Assert.Equal(new object[] { null, "thinking_container", null }, added);
        var bubbles = Bubbles(chat);
        Assert.Equal(new[] { "Siz: " + message }, bubbles.Skip(before).Take(1));
        // The panel gains only the user bubble and the reply, so the thinking bubble has been
        // taken out by now.
        Assert.Equal(before + 2, bubbles.Length);
        return bubbles.Last();
    }

    [Fact]
    public void AcceptingConsentStoresItAndOpensTheChat()
    {
        // This task stays unfinished while the consent dialog is open.
        var opening = OpenChat();
        var consent = _windows.WaitFor<ConsentForm>();
        var accept = Find<Button>(consent, "Kabul Ediyorum");
        // read from the top: the title, the text, the tick box, then the buttons
        int[] tops = Ui.Do(() => new Control[] { Find<Label>(consent, "Yapay Zeka"), Ui.All(consent).OfType<RichTextBox>().Single(), Find<CheckBox>(consent, "Yukarıdaki metni okudum").Parent, accept.Parent }.Select(c => c.Top).ToArray());
        Assert.Equal(tops.OrderBy(top => top), tops);
        // Accept stays disabled until the read box is ticked.
        Assert.False(Ui.Do(() => accept.Enabled));
        Ui.Do(() => Find<CheckBox>(consent, "Yukarıdaki metni okudum").Checked = true);
        Assert.True(Ui.Do(() => accept.Enabled));
        Ui.Do(() => accept.PerformClick());

        var chat = _windows.WaitFor<ChatbotForm>();
        // The menu click returns only once the consent dialog has been accepted.
        Assert.True(opening.Wait(10000));
        // The three bubbles are the consent notice, the greeting, and the answer to the consent
        // the chat posts.
        Ui.Until(() => Bubbles(chat).Length == 3);
        Assert.Equal(new[]
        {
            "Sistem: Kişisel verilerinizin işlenmesi için verdiğiniz onay kaydedildi. Artık yapay zeka destekli teknik destek hizmetini kullanabilirsiniz.",
            "Velnolix Asistan: Merhaba! Ben teknik destek asistanınızım. Java kurulumu, AKİS programı sorunları, .jnlp dosya ilişkilendirmesi gibi konularda size yardımcı olabilirim. Sorunuz nedir?",
            "Sistem: Açık rıza onayınız başarıyla kaydedildi.",
        }, Bubbles(chat));
        Assert.True(ConsentManager.HasValidConsent(Email));
    }

    [Fact]
    public void RefusingOrClosingTheConsentOpensNoChat()
    {
        // Covers two ways to refuse: the Reddet button and closing the window. Both go through the
        // same main window.
        foreach (Action<ConsentForm> refuse in new Action<ConsentForm>[] { form => Find<Button>(form, "Reddet").PerformClick(), form => form.Close() })
        {
            var opening = OpenChat();
            var consent = _windows.WaitFor<ConsentForm>();
            Ui.Do(() => refuse(consent));
            Assert.True(opening.Wait(10000)); // nothing thrown
            Assert.Empty(Ui.Do(() => Application.OpenForms.OfType<ChatbotForm>().ToArray()));
            Assert.False(ConsentManager.HasValidConsent(Email));
        }
    }

    [Fact]
    public void MessagesGetRepliesUntilTheQuotaAndDemoGuidesWithoutTheService()
    {
        ConsentManager.SaveConsent(Email);
        // A consent is already saved, so no dialog appears and the click returns on its own.
        Assert.True(OpenChat().Wait(10000));
        var chat = _windows.WaitFor<ChatbotForm>();
        // the stored consent is posted as the chat opens; its answer adds a bubble of its own
        Ui.Until(() => Bubbles(chat).Contains("Sistem: Açık rıza onayınız başarıyla kaydedildi."));

        Assert.StartsWith("Velnolix Asistan: Sorunuzu aldım: \"java kurulu mu\"", Send(chat, "java kurulu mu"));
        string reply = Send(chat, "kart okunmuyor");
        // Expected values come from a fresh SystemInfoService, so the test does not depend on what
        // this machine has installed.
        var system = new SystemInfoService();
        Assert.Contains("Java: " + system.CheckJavaStatus(), reply);
        Assert.Contains("AKİS: " + system.CheckAkisStatus(), reply);
        Assert.Contains(".jnlp: " + system.CheckJnlpStatus(), reply);

        int before = Bubbles(chat).Length;
        // Send is not used here because a blank message sends nothing and nothing would come back
        // to wait for; the bubble count must stay the same.
        Ui.Do(() => { Reflect.Get<TextBox>(chat, "messageInputTextBox").Text = "   "; Reflect.Get<Button>(chat, "sendButton").PerformClick(); });
        Assert.Equal(before, Bubbles(chat).Length);

        // This is the third message against the quota of 2 set in the constructor.
        Assert.Equal("Velnolix Asistan: Web servis hatası: Mesaj kotanız doldu (2 mesaj).", Send(chat, "üçüncü soru"));

        Stub.Stop();
        // With the service stopped, the reply falls back to the guide picked by the jnlp keyword.
        reply = Send(chat, "jnlp açılmıyor");
        Assert.StartsWith("Velnolix Asistan: Teknik destek servisi geçici olarak kullanılamıyor. ", reply);
        Assert.Contains(".jnlp dosya ilişkilendirmesi için şu adımları izleyebilirsiniz", reply);
    }

    [Fact]
    public void UntickingTheConsentRevokesItAndClosesTheChat()
    {
        ConsentManager.SaveConsent(Email);
        Assert.True(OpenChat().Wait(10000));
        var chat = _windows.WaitFor<ChatbotForm>();
        // Unticking opens a message box that blocks, so the task is kept and waited on only after
        // NextMessage has read the box.
        var untick = Ui.Post(() => { Reflect.Get<CheckBox>(chat, "consentCheckBox").Checked = false; return Task.CompletedTask; });

        // The expected text has the caption before '|' and the message after it.
        Assert.StartsWith("Onay Geri Çekildi|Kişisel verilerinizin işlenmesi için verdiğiniz onayı geri çektiniz.", _windows.NextMessage());
        Assert.True(untick.Wait(10000));
        Assert.True(Ui.Do(() => chat.IsDisposed));
        // The consent record stays but is no longer active.
        Assert.False(ConsentManager.GetConsentData(Email).IsActive);
        Assert.Contains("\"consentAction\":\"decline\"", File.ReadAllText(DebugLog));

        // Once consent is revoked, opening the chat asks for consent again.
        var reopening = OpenChat();
        Ui.Do(() => _windows.WaitFor<ConsentForm>().Close());
        Assert.True(reopening.Wait(10000));
    }

    [Theory]
    [InlineData("{\"message\":\"m\",\"error\":\"e\"}", "e")]
    [InlineData("{\"message\":\"m\"}", "m")]
    [InlineData("{\"data\":{\"message\":\"dm\",\"error\":\"de\"}}", "de")]
    [InlineData("{\"data\":{\"message\":\"dm\"}}", "dm")]
    [InlineData("<h1>500 Internal Server Error</h1>", "Sunucuda geçici bir sorun oluştu. Lütfen birkaç dakika sonra tekrar deneyin.")]
    [InlineData("404 Not Found", "Servis geçici olarak kullanılamıyor. Lütfen daha sonra tekrar deneyin.")]
    [InlineData("read timeout", "Bağlantı zaman aşımına uğradı. İnternet bağlantınızı kontrol edip tekrar deneyin.")]
    [InlineData("{\"code\":401}", "Kimlik doğrulama hatası. Lütfen uygulamayı yeniden başlatın.")]
    [InlineData("  Quota exceeded  ", "Quota exceeded")]
    public void CleanErrorMessagePrefersFieldsInOrderThenMapsRawText(string body, string shown)
    {
        // An error field beats a message field, and top-level fields come before data. Text that
        // has neither is matched by content: HTML with 500 maps to a server hint, 404 to
        // unavailable, timeout to a connection hint, and the 401 JSON to an authentication hint.
        // Anything else is only trimmed.
        Assert.Equal(shown, Reflect.Call(new ChatbotService(Email), "CleanErrorMessage", body));
    }

    [Fact]
    public void CleanErrorMessageCutsLongRawText()
    {
        // Raw text is cut after 200 characters and gets "..." appended: 250 x's become 200 x's
        // plus "...".
        Assert.Equal(new string('x', 200) + "...", Reflect.Call(new ChatbotService(Email), "CleanErrorMessage", new string('x', 250)));
    }

    [Theory]
    [InlineData("JAVA ve jnlp", "Java kurulumu için")]
    [InlineData("akis jnlp", "AKİS kurulumu için")]
    [InlineData("jnlp", ".jnlp dosya ilişkilendirmesi için")]
    [InlineData("merhaba", "Merhaba! Sisteminizi analiz ettim")]
    public void DemoGuideFollowsTheFirstKeywordInOrder(string message, string guide)
    {
        // Java is checked before AKİS and AKİS before jnlp, ignoring case. So "JAVA ve jnlp" gives
        // the Java guide, and a message with no keyword gets the general greeting.
        Assert.StartsWith(guide, (string)Reflect.Call(new ChatbotService(Email), "GetDemoResponse", message));
    }

    [Fact]
    public void ConsentMatchesTheEmailIgnoringCaseAndOnlyItsOwnerRevokes()
    {
        // The email is saved in mixed case and found with different casing.
        ConsentManager.SaveConsent("Kullanici@Ornek.com");
        Assert.True(ConsentManager.HasValidConsent("kullanici@ornek.COM"));
        // Revoking another email leaves this consent in place.
        ConsentManager.RevokeConsent("baska@ornek.com");
        Assert.True(ConsentManager.HasValidConsent(Email));
        ConsentManager.RevokeConsent(Email);
        Assert.False(ConsentManager.HasValidConsent(Email));
    }
}

/*
 * The main window: shows an e-ledger XML file as HTML through XmlProcessor, writes the steps to a
 * log box, takes the file that a second start hands over in Program's transfer file, and opens
 * the GİB checker, the chat assistant and sign-out from its menu.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;

namespace quaterix
{
    /// <summary>
    /// Both the start-up argument and the file a second start hands over reach OpenFile. OpenFile
    /// is the one path that reads, transforms and shows a ledger file.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Program.BringRunningInstanceToFront finds the running window by this title.
        /// </summary>
        internal const string WindowTitle = "Velnolix E-Defter Okuyucu";

        /// <summary>
        /// Kept only to give ChatbotForm the signed-in user.
        /// </summary>
        private readonly string _userEmail;
        private readonly FileSystemWatcher _transferWatcher;

        public Form1(string email, string password, DateTime expireTime, string[] args, string unused)
        {
            InitializeComponent();
            _userEmail = email;
            emailStatusLabel.Text = "Kullanıcı: " + email;
            expireStatusLabel.Text = "Lisans bitiş tarihi: " + expireTime.ToShortDateString();

            // İkinci başlatmanın gönderdiği dosya yolunu bekle
            string transferFolder = Path.GetDirectoryName(Program.transferFilePath);
            // FileSystemWatcher's constructor throws if the watched folder does not exist, so the
            // folder is created first.
            Directory.CreateDirectory(transferFolder);
            _transferWatcher = new FileSystemWatcher(transferFolder, Path.GetFileName(Program.transferFilePath));
            // Events are marshalled onto the window's thread, so the handler can touch controls
            // and call OpenFile directly.
            _transferWatcher.SynchronizingObject = this;
            // A second start may create the file or overwrite it, and one write can raise several
            // events. The empty check and the delete in the handler mean each request is opened
            // once.
            _transferWatcher.Created += TransferWatcher_Changed;
            _transferWatcher.Changed += TransferWatcher_Changed;

            this.Load += async (sender, e) =>
            {
                // Events are turned on only when the window loads, so none is marshalled before
                // the window exists.
                _transferWatcher.EnableRaisingEvents = true;
                if (args.Length > 0)
                {
                    await OpenFile(args[0]);
                }
            };
        }

        /// <summary>
        /// The whole file is read and XmlProcessor turns it into HTML, logging to the log box and
        /// Program.logFilePath. Any failure, such as a missing file, is logged with the path and is
        /// not rethrown, so callers never see an exception.
        /// </summary>
        internal async Task OpenFile(string filePath)
        {
            try
            {
                string xmlContent = File.ReadAllText(filePath);
                string html = await XmlProcessor.TransformXmlToHtml(xmlContent, filePath, logTextBox, Program.logFilePath);
                // CoreWebView2 is null until this has completed, so it must run before
                // NavigateToString.
                await webView.EnsureCoreWebView2Async();
                webView.CoreWebView2.NavigateToString(html);
            }
            catch (Exception ex)
            {
                Logger.Log("Dosya açılamadı: " + filePath + " - " + ex.Message, logTextBox, Program.logFilePath);
            }
        }

        /// <summary>
        /// This is an async void event handler, so nothing may escape it. OpenFile catches its own
        /// errors, and read failures return early.
        /// </summary>
        private async void TransferWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            string filePath;
            try
            {
                filePath = File.ReadAllText(Program.transferFilePath).Trim();
                if (filePath.Length == 0)
                {
                    return; // Yazma henüz bitmedi, sonraki olayı bekle
                }
                // Deleting consumes the request, so a later event for the same write finds no
                // file. FileNotFoundException is an IOException, so that case returns quietly.
                File.Delete(Program.transferFilePath);
            }
            catch (IOException)
            {
                return; // Dosya silinmiş ya da hâlâ yazılıyor
            }
            // The window is brought forward before the file loads.
            Activate();
            await OpenFile(filePath);
        }

        private void gibCheckerMenuItem_Click(object sender, EventArgs e)
        {
            // The modal checker is disposed as soon as ShowDialog returns.
            using (GibCheckerForm gibCheckerForm = new GibCheckerForm())
            {
                gibCheckerForm.ShowDialog(this);
            }
        }

        private void chatbotMenuItem_Click(object sender, EventArgs e)
        {
            // The constructor may show the consent dialog and close the form when consent is
            // refused, so the form is shown only if it survived.
            ChatbotForm chatbotForm = new ChatbotForm(_userEmail);
            // Onay verilmezse form kendini kurucusunda kapatır
            if (!chatbotForm.IsDisposed)
            {
                chatbotForm.Show(this);
            }
        }

        private void logoutMenuItem_Click(object sender, EventArgs e)
        {
            // Program.Logout removes the stored account; Close then ends this window.
            Program.Logout();
            Close();
        }

        /// <summary>
        /// The watcher is disposed with the window, so no transfer event arrives afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _transferWatcher?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.menuStrip = new MenuStrip();
            this.toolsMenuItem = new ToolStripMenuItem();
            this.gibCheckerMenuItem = new ToolStripMenuItem();
            this.chatbotMenuItem = new ToolStripMenuItem();
            this.logoutMenuItem = new ToolStripMenuItem();
            this.webView = new WebView2();
            this.logTextBox = new TextBox();
            this.statusStrip = new StatusStrip();
            this.emailStatusLabel = new ToolStripStatusLabel();
            this.expireStatusLabel = new ToolStripStatusLabel();
            this.menuStrip.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new ToolStripItem[] { this.toolsMenuItem, this.logoutMenuItem });
            this.menuStrip.Name = "menuStrip";
            // 
            // toolsMenuItem
            // 
            this.toolsMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.gibCheckerMenuItem, this.chatbotMenuItem });
            this.toolsMenuItem.Name = "toolsMenuItem";
            this.toolsMenuItem.Text = "Araçlar";
            // 
            // gibCheckerMenuItem
            // 
            this.gibCheckerMenuItem.Name = "gibCheckerMenuItem";
            this.gibCheckerMenuItem.Text = "GİB İmza Aracı Kontrolü";
            this.gibCheckerMenuItem.Click += new System.EventHandler(this.gibCheckerMenuItem_Click);
            // 
            // chatbotMenuItem
            // 
            this.chatbotMenuItem.Name = "chatbotMenuItem";
            this.chatbotMenuItem.Text = "Teknik Destek Asistanı";
            this.chatbotMenuItem.Click += new System.EventHandler(this.chatbotMenuItem_Click);
            // 
            // logoutMenuItem
            // 
            this.logoutMenuItem.Name = "logoutMenuItem";
            this.logoutMenuItem.Text = "Çıkış Yap";
            this.logoutMenuItem.Click += new System.EventHandler(this.logoutMenuItem_Click);
            // 
            // webView
            // 
            this.webView.Dock = DockStyle.Fill;
            this.webView.Name = "webView";
            // 
            // logTextBox
            // 
            this.logTextBox.Dock = DockStyle.Bottom;
            this.logTextBox.Multiline = true;
            this.logTextBox.Name = "logTextBox";
            this.logTextBox.ReadOnly = true;
            this.logTextBox.ScrollBars = ScrollBars.Vertical;
            this.logTextBox.Size = new System.Drawing.Size(884, 120);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new ToolStripItem[] { this.emailStatusLabel, this.expireStatusLabel });
            this.statusStrip.Name = "statusStrip";
            // 
            // emailStatusLabel
            // 
            this.emailStatusLabel.Name = "emailStatusLabel";
            // 
            // expireStatusLabel
            // 
            this.expireStatusLabel.Name = "expireStatusLabel";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(884, 661);
            this.Controls.Add(this.webView);
            this.Controls.Add(this.logTextBox);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = WindowTitle;
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private MenuStrip menuStrip;
        private ToolStripMenuItem toolsMenuItem;
        private ToolStripMenuItem gibCheckerMenuItem;
        private ToolStripMenuItem chatbotMenuItem;
        private ToolStripMenuItem logoutMenuItem;
        private WebView2 webView;
        private TextBox logTextBox;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel emailStatusLabel;
        private ToolStripStatusLabel expireStatusLabel;
    }
}

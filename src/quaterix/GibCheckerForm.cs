/*
 * Runs three environment checks for e-signature readiness and shows each result on this form. Each
 * check button asks SystemInfoService for a status string, turns that string into pass or fail by
 * searching it for failure words, and colours the matching label green or red. Every step is
 * written through Logger to both the on-form log box and a shared log file. The "check all" button
 * runs the three handlers in turn. The help button, enabled only after a failed .jnlp check, opens
 * a video in the default browser.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace quaterix
{
    public class GibCheckerForm : Form
    {
        private SystemInfoService _systemInfoService;
        /// <summary>
        /// Static, so every form instance appends to the same file under the user's local
        /// application data folder.
        /// </summary>
        private static readonly string logFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EvleVikXMLViewer",
            "log.txt");

        /// <summary>
        /// Order matters here: InitializeComponent creates the buttons and logBox, so wiring
        /// handlers or calling Log before it would hit null controls.
        /// </summary>
        public GibCheckerForm()
        {
            InitializeComponent();
            InitializeEventHandlers();
            _systemInfoService = new SystemInfoService();
            Log("GİB E-İmza Ortam Kontrol Aracı açıldı.");
        }

        private void InitializeEventHandlers()
        {
            checkJavaButton.Click += new System.EventHandler(this.checkJavaButton_Click);
            checkAkisButton.Click += new System.EventHandler(this.checkAkisButton_Click);
            checkJnlpButton.Click += new System.EventHandler(this.checkJnlpButton_Click);
            checkAllButton.Click += new System.EventHandler(this.checkAllButton_Click);
            fixJnlpButton.Click += new System.EventHandler(this.fixJnlpButton_Click);
        }

        private void Log(string message)
        {
            Logger.Log(message, logBox, logFilePath);
        }

        /// <summary>
        /// Every caller passes the same service string as both messages, so the label text is
        /// always that string; only the colour and log line depend on success. The log line uses
        /// label.Name, for example "statusJavaLabel durumu: ...".
        /// </summary>
        private void UpdateStatusLabel(Label label, bool success, string successMessage, string failMessage)
        {
            if (success)
            {
                label.Text = successMessage;
                label.ForeColor = Color.Green;
                Log($"{label.Name} durumu: {successMessage}");
            }
            else
            {
                label.Text = failMessage;
                label.ForeColor = Color.Red;
                Log($"{label.Name} durumu: {failMessage}");
            }
        }

        private void checkJavaButton_Click(object sender, EventArgs e)
        {
            Log("Java kontrolü başlatıldı...");
            string status = _systemInfoService.CheckJavaStatus();
            // Pass or fail is decided only by substring matching on the service text. A status
            // containing either marker, anywhere in the text, counts as a failure; any other text,
            // including an empty string, counts as success.
            bool success = !status.Contains("Yüklü Değil") && !status.Contains("Hata");
            UpdateStatusLabel(statusJavaLabel, success, status, status);
        }

        private void checkAkisButton_Click(object sender, EventArgs e)
        {
            Log("AKİS kontrolü başlatıldı...");
            string status = _systemInfoService.CheckAkisStatus();
            bool success = !status.Contains("Yüklü Değil") && !status.Contains("Hata");
            UpdateStatusLabel(statusAkisLabel, success, status, status);
        }

        private void checkJnlpButton_Click(object sender, EventArgs e)
        {
            Log(".jnlp dosya ilişkilendirme kontrolü başlatıldı...");
            string status = _systemInfoService.CheckJnlpStatus();
            // This check has four failure markers, a wider set than the other two checks use;
            // changing the service's wording can silently flip the result.
            bool success = !status.Contains("Yanlış") && !status.Contains("Hata") && !status.Contains("bulunamadı") && !status.Contains("İlişkilendirme Yok");
            UpdateStatusLabel(statusJnlpLabel, success, status, status);
            // The help button starts disabled in the designer, so it becomes usable only after a
            // .jnlp check has run and failed, and a later passing check disables it again.
            fixJnlpButton.Enabled = !success; // Sadece hata varsa veya yanlışsa yardım butonu aktif olsun
        }

        /// <summary>
        /// Runs the three handlers one after another on the UI thread, so the form does not respond
        /// until all three finish. Because the .jnlp check runs last, the help button reflects this
        /// run.
        /// </summary>
        private void checkAllButton_Click(object sender, EventArgs e)
        {
            Log("Tüm sistem kontrolü başlatıldı...");
            checkJavaButton_Click(sender, e);
            checkAkisButton_Click(sender, e);
            checkJnlpButton_Click(sender, e);
            Log("Tüm sistem kontrolü tamamlandı.");
        }

        private void fixJnlpButton_Click(object sender, EventArgs e)
        {
            Log(".jnlp yardım butonu tıklandı.");
            try
            {
                string targetUrl = "https://youtu.be/Q7DYwP3l_9E";
                Log($"Yardım URL'si açılıyor: {targetUrl}");
                // UseShellExecute must be true on .NET 6 for a URL to open in the default browser,
                // because its default there is false.
                Process.Start(new ProcessStartInfo(targetUrl) { UseShellExecute = true });
                MessageBox.Show("JNLP dosya ilişkilendirmesini nasıl düzelteceğinizi gösteren yardım videosu varsayılan tarayıcınızda açılacaktır.",
                    "Yardım", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Any failure to launch is reported both in the log and in a dialog, and the form
                // keeps running.
                string message = $"Yardım açılamadı: {ex.Message}";
                Log(message);
                MessageBox.Show(message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #region Designer generated code
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components may be null when no designer components were added, hence the check.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.titleLabel = new Label();
            this.javaGroupBox = new GroupBox();
            this.checkJavaButton = new Button();
            this.statusJavaLabel = new Label();
            this.javaStatusLabelPrompt = new Label();
            this.akisGroupBox = new GroupBox();
            this.checkAkisButton = new Button();
            this.statusAkisLabel = new Label();
            this.akisStatusLabelPrompt = new Label();
            this.jnlpGroupBox = new GroupBox();
            this.fixJnlpButton = new Button();
            this.checkJnlpButton = new Button();
            this.statusJnlpLabel = new Label();
            this.jnlpStatusLabelPrompt = new Label();
            this.checkAllButton = new Button();
            this.logBox = new RichTextBox();
            this.javaGroupBox.SuspendLayout();
            this.akisGroupBox.SuspendLayout();
            this.jnlpGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.AutoSize = true;
            this.titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.titleLabel.Location = new System.Drawing.Point(12, 9);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(300, 20);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "GİB E-İmza Ortam Kontrol Aracı";
            // 
            // javaGroupBox
            // 
            this.javaGroupBox.Controls.Add(this.checkJavaButton);
            this.javaGroupBox.Controls.Add(this.statusJavaLabel);
            this.javaGroupBox.Controls.Add(this.javaStatusLabelPrompt);
            this.javaGroupBox.Location = new System.Drawing.Point(16, 40);
            this.javaGroupBox.Name = "javaGroupBox";
            this.javaGroupBox.Size = new System.Drawing.Size(450, 70);
            this.javaGroupBox.TabIndex = 1;
            this.javaGroupBox.TabStop = false;
            this.javaGroupBox.Text = "Java Kontrolü";
            // 
            // checkJavaButton
            // 
            this.checkJavaButton.Location = new System.Drawing.Point(300, 25);
            this.checkJavaButton.Name = "checkJavaButton";
            this.checkJavaButton.Size = new System.Drawing.Size(120, 23);
            this.checkJavaButton.TabIndex = 2;
            this.checkJavaButton.Text = "Kontrol Et";
            this.checkJavaButton.UseVisualStyleBackColor = true;
            // 
            // statusJavaLabel
            // 
            this.statusJavaLabel.AutoSize = true;
            this.statusJavaLabel.Location = new System.Drawing.Point(150, 30);
            this.statusJavaLabel.Name = "statusJavaLabel";
            this.statusJavaLabel.Size = new System.Drawing.Size(56, 13);
            this.statusJavaLabel.TabIndex = 1;
            this.statusJavaLabel.Text = "Bilinmiyor";
            // 
            // javaStatusLabelPrompt
            // 
            this.javaStatusLabelPrompt.AutoSize = true;
            this.javaStatusLabelPrompt.Location = new System.Drawing.Point(10, 30);
            this.javaStatusLabelPrompt.Name = "javaStatusLabelPrompt";
            this.javaStatusLabelPrompt.Size = new System.Drawing.Size(73, 13);
            this.javaStatusLabelPrompt.TabIndex = 0;
            this.javaStatusLabelPrompt.Text = "Java Durumu:";
            // 
            // akisGroupBox
            // 
            this.akisGroupBox.Controls.Add(this.checkAkisButton);
            this.akisGroupBox.Controls.Add(this.statusAkisLabel);
            this.akisGroupBox.Controls.Add(this.akisStatusLabelPrompt);
            this.akisGroupBox.Location = new System.Drawing.Point(16, 120);
            this.akisGroupBox.Name = "akisGroupBox";
            this.akisGroupBox.Size = new System.Drawing.Size(450, 70);
            this.akisGroupBox.TabIndex = 2;
            this.akisGroupBox.TabStop = false;
            this.akisGroupBox.Text = "AKİS Kart Okuyucu Kontrolü";
            // 
            // checkAkisButton
            // 
            this.checkAkisButton.Location = new System.Drawing.Point(300, 25);
            this.checkAkisButton.Name = "checkAkisButton";
            this.checkAkisButton.Size = new System.Drawing.Size(120, 23);
            this.checkAkisButton.TabIndex = 2;
            this.checkAkisButton.Text = "Kontrol Et";
            this.checkAkisButton.UseVisualStyleBackColor = true;
            // 
            // statusAkisLabel
            // 
            this.statusAkisLabel.AutoSize = true;
            this.statusAkisLabel.Location = new System.Drawing.Point(150, 30);
            this.statusAkisLabel.Name = "statusAkisLabel";
            this.statusAkisLabel.Size = new System.Drawing.Size(56, 13);
            this.statusAkisLabel.TabIndex = 1;
            this.statusAkisLabel.Text = "Bilinmiyor";
            // 
            // akisStatusLabelPrompt
            // 
            this.akisStatusLabelPrompt.AutoSize = true;
            this.akisStatusLabelPrompt.Location = new System.Drawing.Point(10, 30);
            this.akisStatusLabelPrompt.Name = "akisStatusLabelPrompt";
            this.akisStatusLabelPrompt.Size = new System.Drawing.Size(106, 13);
            this.akisStatusLabelPrompt.TabIndex = 0;
            this.akisStatusLabelPrompt.Text = "AKİS Sürücü Durumu:";
            // 
            // jnlpGroupBox
            // 
            this.jnlpGroupBox.Controls.Add(this.fixJnlpButton);
            this.jnlpGroupBox.Controls.Add(this.checkJnlpButton);
            this.jnlpGroupBox.Controls.Add(this.statusJnlpLabel);
            this.jnlpGroupBox.Controls.Add(this.jnlpStatusLabelPrompt);
            this.jnlpGroupBox.Location = new System.Drawing.Point(16, 200);
            this.jnlpGroupBox.Name = "jnlpGroupBox";
            this.jnlpGroupBox.Size = new System.Drawing.Size(450, 70);
            this.jnlpGroupBox.TabIndex = 3;
            this.jnlpGroupBox.TabStop = false;
            this.jnlpGroupBox.Text = ".jnlp Dosya İlişkilendirmesi";
            // 
            // fixJnlpButton
            // 
            this.fixJnlpButton.Enabled = false;
            this.fixJnlpButton.Location = new System.Drawing.Point(360, 25);
            this.fixJnlpButton.Name = "fixJnlpButton";
            this.fixJnlpButton.Size = new System.Drawing.Size(75, 23);
            this.fixJnlpButton.TabIndex = 3;
            this.fixJnlpButton.Text = "Yardım";
            this.fixJnlpButton.UseVisualStyleBackColor = true;
            // 
            // checkJnlpButton
            // 
            this.checkJnlpButton.Location = new System.Drawing.Point(230, 25);
            this.checkJnlpButton.Name = "checkJnlpButton";
            this.checkJnlpButton.Size = new System.Drawing.Size(120, 23);
            this.checkJnlpButton.TabIndex = 2;
            this.checkJnlpButton.Text = "Kontrol Et";
            this.checkJnlpButton.UseVisualStyleBackColor = true;
            // 
            // statusJnlpLabel
            // 
            this.statusJnlpLabel.AutoSize = true;
            this.statusJnlpLabel.Location = new System.Drawing.Point(150, 30);
            this.statusJnlpLabel.Name = "statusJnlpLabel";
            this.statusJnlpLabel.Size = new System.Drawing.Size(56, 13);
            this.statusJnlpLabel.TabIndex = 1;
            this.statusJnlpLabel.Text = "Bilinmiyor";
            // 
            // jnlpStatusLabelPrompt
            // 
            this.jnlpStatusLabelPrompt.AutoSize = true;
            this.jnlpStatusLabelPrompt.Location = new System.Drawing.Point(10, 30);
            this.jnlpStatusLabelPrompt.Name = "jnlpStatusLabelPrompt";
            this.jnlpStatusLabelPrompt.Size = new System.Drawing.Size(90, 13);
            this.jnlpStatusLabelPrompt.TabIndex = 0;
            this.jnlpStatusLabelPrompt.Text = ".jnlp Dosya Ayarı:";
            // 
            // checkAllButton
            // 
            this.checkAllButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.checkAllButton.Location = new System.Drawing.Point(16, 280);
            this.checkAllButton.Name = "checkAllButton";
            this.checkAllButton.Size = new System.Drawing.Size(450, 30);
            this.checkAllButton.TabIndex = 4;
            this.checkAllButton.Text = "Tüm Sistemi Kontrol Et";
            this.checkAllButton.UseVisualStyleBackColor = true;
            // 
            // logBox
            // 
            this.logBox.Location = new System.Drawing.Point(16, 320);
            this.logBox.Name = "logBox";
            this.logBox.ReadOnly = true;
            this.logBox.Size = new System.Drawing.Size(450, 150);
            this.logBox.TabIndex = 5;
            this.logBox.Text = "";
            // 
            // GibCheckerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 481);
            this.Controls.Add(this.logBox);
            this.Controls.Add(this.checkAllButton);
            this.Controls.Add(this.jnlpGroupBox);
            this.Controls.Add(this.akisGroupBox);
            this.Controls.Add(this.javaGroupBox);
            this.Controls.Add(this.titleLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GibCheckerForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GİB E-İmza Ortam Kontrolü";
            this.javaGroupBox.ResumeLayout(false);
            this.javaGroupBox.PerformLayout();
            this.akisGroupBox.ResumeLayout(false);
            this.akisGroupBox.PerformLayout();
            this.jnlpGroupBox.ResumeLayout(false);
            this.jnlpGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Label titleLabel;
        private GroupBox javaGroupBox;
        private Label javaStatusLabelPrompt;
        private Label statusJavaLabel;
        private Button checkJavaButton;
        private GroupBox akisGroupBox;
        private Label akisStatusLabelPrompt;
        private Label statusAkisLabel;
        private Button checkAkisButton;
        private GroupBox jnlpGroupBox;
        private Label jnlpStatusLabelPrompt;
        private Label statusJnlpLabel;
        private Button checkJnlpButton;
        private Button fixJnlpButton;
        private Button checkAllButton;
        private RichTextBox logBox;
        #endregion
    }
}

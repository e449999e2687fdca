/*
 * Runs a chat window where each typed message becomes a right-aligned bubble, is sent through
 * ChatbotService, and is answered by a left-aligned bubble. While the reply is pending, a
 * temporary thinking bubble animates its dots every half second. The constructor reads stored
 * consent through ConsentManager and then either opens the modal ConsentForm or reports the
 * existing consent to the service; afterwards the consent checkbox drives revoking or renewing
 * consent. Messages exist only as controls in chatFlowLayoutPanel; the timer tick depends on the
 * thinking bubble being that panel's last control during a request, and RemoveLastMessage finds
 * it by its tag. Closing the form stops the timer and disposes the service.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace quaterix
{
    public class ChatbotForm : Form
    {
        /// <summary>
        /// Created once per form from the email. It stays null when the constructor returns early
        /// on a missing email, so OnFormClosed reaches it with a null-conditional call.
        /// </summary>
        private ChatbotService _chatbotService;
        private string _userEmail;

        // Thinking animation için gerekli değişkenler
        private System.Windows.Forms.Timer _thinkingTimer;
        /// <summary>
        /// Base text of the thinking label; each tick rebuilds the label as this text plus zero to
        /// three dots.
        /// </summary>
        private string _thinkingMessage = "Velnolix Asistan düşünüyor";
        /// <summary>
        /// Cycles 0, 1, 2, 3, 0 and is not reset between requests, so a new bubble's first tick
        /// continues from wherever the last request left the count.
        /// </summary>
        private int _thinkingDots = 0;
        private System.ComponentModel.IContainer components;
        private FlowLayoutPanel chatFlowLayoutPanel;
        private TextBox messageInputTextBox;
        private Button sendButton;
        /// <summary>
        /// Mirrors the stored consent. Its CheckedChanged handler revokes consent when unchecked
        /// and reopens the consent dialog when checked.
        /// </summary>
        private CheckBox consentCheckBox;

        public ChatbotForm(string userEmail)
        {
            // Must run first, because the later steps read and wire consentCheckBox and
            // messageInputTextBox.
            InitializeComponent();
            this.Text = "Velnolix Teknik Destek Asistanı";

            _userEmail = userEmail;
            
            // Email kontrolü
            if (string.IsNullOrEmpty(_userEmail))
            {
                MessageBox.Show("Email bilgisi eksik. Chat asistanı başlatılamıyor.", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Closing from inside the constructor and returning leaves _thinkingTimer and
                // _chatbotService unassigned and skips all event wiring below.
                this.Close();
                return;
            }

            // Thinking animation timer'ını başlat
            _thinkingTimer = new System.Windows.Forms.Timer();
            // One dot is added per tick, so the four states (no dots up to three) take two seconds
            // per cycle.
            _thinkingTimer.Interval = 500; // 500ms
            _thinkingTimer.Tick += ThinkingTimer_Tick;

            // ChatbotService'i oluştur
            _chatbotService = new ChatbotService(_userEmail);

            // Form yükleme event'ini ekle
            this.Load += ChatbotForm_Load;

            // Consent kontrol et
            bool hasConsent = ConsentManager.HasValidConsent(_userEmail);
            // The stored value is applied before the handler is attached on the next line, so
            // loading it cannot trigger a revoke or reopen the dialog. The designer starts the box
            // checked, so a false value here really changes it.
            consentCheckBox.Checked = hasConsent;
            consentCheckBox.CheckedChanged += ConsentCheckBox_CheckedChanged;

            // Eğer consent yoksa ekranda modal aç
            if (!hasConsent)
            {
                // Opens modally before the form is shown. A refusal there sets the box unchecked
                // and closes this form.
                ShowConsentForm();
            }
            else
            {
                // Consent varsa WebService'e bildir
                SendConsentAsync("accept"); // Fire and forget
            }
            
            // Enter tuşu ile mesaj gönderme
            this.messageInputTextBox.KeyDown += MessageInputTextBox_KeyDown;
        }

        /// <summary>
        /// Load fires only after construction, so the greeting lands below any consent message
        /// ShowConsentForm appended in the constructor.
        /// </summary>
        private void ChatbotForm_Load(object sender, EventArgs e)
        {
            // Form yüklendiğinde karşılama mesajını göster
            AppendMessage("Velnolix Asistan: Merhaba! Ben teknik destek asistanınızım. Java kurulumu, AKİS programı sorunları, .jnlp dosya ilişkilendirmesi gibi konularda size yardımcı olabilirim. Sorunuz nedir?", false);
            messageInputTextBox.Focus();
        }
        /// <summary>
        /// Enter is honoured only while sendButton is enabled. A pending reply therefore blocks
        /// keyboard sends as well as clicks.
        /// </summary>
        private void MessageInputTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter tuşu ile mesaj gönder
            if (e.KeyCode == Keys.Enter && sendButton.Enabled)
            {
                sendButton_Click(this, EventArgs.Empty);
                e.SuppressKeyPress = true; // Enter tuşunun ding sesini engelle
            }
        }
        
        /// <summary>
        /// Düşünme animasyonu için timer tick olayı
        /// </summary>
        private void ThinkingTimer_Tick(object sender, EventArgs e)
        {
            // Noktaların sayısını güncelle (0-3 arasında)
            _thinkingDots = (_thinkingDots + 1) % 4;
            // For example, starting from 0, three ticks give "." then ".." then "...", and the
            // fourth tick returns to no dots.
            string dots = new string('.', _thinkingDots);
            
            // Son mesajdaki düşünme metnini bul ve güncelle
            if (chatFlowLayoutPanel.Controls.Count > 0)
            {
                // The label is updated only while the thinking container is the panel's last
                // control; otherwise the tick changes nothing.
                Control lastControl = chatFlowLayoutPanel.Controls[chatFlowLayoutPanel.Controls.Count - 1];
                if (lastControl.Tag as string == "thinking_container")
                {
                    // The bubble is found by its tag rather than by position inside the container.
                    Panel thinkingPanel = lastControl.Controls.OfType<Panel>()
                        .FirstOrDefault(p => p.Tag as string == "thinking_panel");
                    
                    if (thinkingPanel != null)
                    {
                        Label thinkingLabel = thinkingPanel.Controls.OfType<Label>().FirstOrDefault();
                        if (thinkingLabel != null)
                        {
                            thinkingLabel.Text = _thinkingMessage + dots;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sequence: show the user bubble, lock the button, add the thinking bubble and start the
        /// timer, await the service, then replace the thinking bubble with the reply or an error
        /// text.
        /// </summary>
        private async void sendButton_Click(object sender, EventArgs e)
        {
            // Trimming means whitespace-only input is ignored, and the text box keeps that text.
            string messageText = messageInputTextBox.Text.Trim();
            
            // Boş mesaj kontrolü
            if (string.IsNullOrEmpty(messageText))
            {
                return;
            }

            // Kullanıcı mesajını ekranda göster
            AppendMessage("Siz: " + messageText, true);
            messageInputTextBox.Clear();

            // Gönderme butonu deaktif
            sendButton.Enabled = false;
            // Disabling here also stops MessageInputTextBox_KeyDown from starting a second
            // request.
            sendButton.Text = "Bekliyor...";

            // "Düşünüyor" mesajını göster
            AppendThinkingMessage();
            // Started after the bubble is added, so the first tick, 500 ms later, already finds
            // the bubble.
            _thinkingTimer.Start();

            try
            {
                // WebService'e gönder
                string response = await _chatbotService.SendMessageToWebService(messageText);
                
                // Düşünme animasyonunu durdur ve düşünme mesajını kaldır
                _thinkingTimer.Stop();
                // Removes the thinking container appended above, even when the answer to a consent
                // post has landed after it.
                RemoveLastMessage();
                
                // Gerçek yanıtı göster
                AppendMessage("Velnolix Asistan: " + response, false);
            }
            catch (Exception ex)
            {
                // Hata durumunda düşünme animasyonunu kaldır
                _thinkingTimer.Stop();
                RemoveLastMessage();
                
                // The exception's own message is appended to the apology shown in the chat.
                AppendMessage("Velnolix Asistan: Özür dilerim, şu anda bir teknik sorun yaşıyorum. Lütfen daha sonra tekrar deneyin. Hata: " + ex.Message, false);
            }
            finally
            {
                // Gönder butonunu tekrar etkinleştir
                sendButton.Enabled = true;
                sendButton.Text = "Gönder";
                // The finally block runs after both the reply and the error path, so the button is
                // always re-enabled and relabelled.
                messageInputTextBox.Focus();
            }
        }

        /// <summary>
        /// "Düşünme" mesajını chat alanına ekler
        /// </summary>
        private void AppendThinkingMessage()
        {
            // Modern düşünme baloncuğu tasarımı
            Panel thinkingContainer = new Panel
            {
                Width = chatFlowLayoutPanel.ClientSize.Width - 40,
                Height = 1, // Geçici yükseklik
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Margin = new Padding(10, 8, 10, 8),
                Tag = "thinking_container"
            };

            // The tag is what ThinkingTimer_Tick searches for inside the container.
            Panel thinkingBubble = new Panel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(12, 8, 12, 8),
                MinimumSize = new Size(30, 30),
                BackColor = Color.Cyan,
                Tag = "thinking_panel"
            };

            // Starts with no dots; the timer adds them on later ticks.
            Label thinkingLabel = new Label
            {
                Text = _thinkingMessage,
                Font = new Font("Segoe UI", 9.5F, FontStyle.Italic),
                ForeColor = Color.Gray,
                AutoSize = true,
                Dock = DockStyle.Fill
            };

            thinkingBubble.Controls.Add(thinkingLabel);
            thinkingContainer.Controls.Add(thinkingBubble);

            // Mesaj konumunu düzenle
            thinkingBubble.Location = new Point(5, 5);

            // Köşeleri yuvarlatılmış panel bölgesi
            thinkingBubble.Paint += (sender, e) =>
            {
                // Runs on every paint and clips the bubble to a rounded rectangle. cornerRadius is
                // passed as the arc's bounding width and height, so each corner is a quarter
                // circle 15 pixels across.
                Panel panel = sender as Panel;
                using (GraphicsPath path = new GraphicsPath())
                {
                    int cornerRadius = 15;

                    // Üst sol köşe
                    path.AddArc(0, 0, cornerRadius, cornerRadius, 180, 90);
                    // Üst sağ köşe
                    path.AddArc(panel.Width - cornerRadius, 0, cornerRadius, cornerRadius, 270, 90);
                    // Alt sağ köşe
                    path.AddArc(panel.Width - cornerRadius, panel.Height - cornerRadius,
                                cornerRadius, cornerRadius, 0, 90);
                    // Alt sol köşe
                    path.AddArc(0, panel.Height - cornerRadius, cornerRadius, cornerRadius, 90, 90);

                    path.CloseFigure();
                    // Assigning a new Region on each paint keeps the clipping in step with the
                    // bubble's current size.
                    panel.Region = new Region(path);
                }
            };

            // Ana paneli FlowLayoutPanel'e ekle
            chatFlowLayoutPanel.Controls.Add(thinkingContainer);

            // Kaydırma ve güncelleme
            thinkingContainer.PerformLayout();
            // Forces auto-size layout so the bubble has its final size before the panel scrolls to
            // it.
            thinkingBubble.PerformLayout();

            chatFlowLayoutPanel.ScrollControlIntoView(thinkingContainer);
        }

        /// <summary>
        /// The bubble is at most 75% of the panel's client width. For a 376-pixel client width,
        /// that is 282 pixels for the bubble and 258 for the text. The 24 and 16 used below equal
        /// the bubble's horizontal padding (12+12) and vertical padding (8+8).
        /// </summary>
        private void AppendMessage(string message, bool isUser)
        {
            // Mesaj için modern bir tasarım (baloncuk şeklinde)
            Panel messageContainer = new Panel
            {
                Width = chatFlowLayoutPanel.ClientSize.Width - 20,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Margin = new Padding(10, 8, 10, 8)
            };

            // Mesaj içeriği paneli
            Panel messageBubble = new Panel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(12, 8, 12, 8),
                MaximumSize = new Size((int)(chatFlowLayoutPanel.ClientSize.Width * 0.75), 0),
                BackColor = isUser ? Color.FromArgb(0, 120, 215) : Color.FromArgb(241, 241, 241)
            };

            // Köşeleri yuvarlatılmış panel bölgesi
            messageBubble.Paint += (sender, e) =>
            {
                // Same rounded clipping as the thinking bubble, but the right and bottom arcs are
                // shifted one pixel inward.
                Panel panel = sender as Panel;
                using (GraphicsPath path = new GraphicsPath())
                {
                    int cornerRadius = 15;

                    // Üst sol köşe
                    path.AddArc(0, 0, cornerRadius, cornerRadius, 180, 90);
                    // Üst sağ köşe
                    path.AddArc(panel.Width - cornerRadius - 1, 0, cornerRadius, cornerRadius, 270, 90);
                    // Alt sağ köşe
                    path.AddArc(panel.Width - cornerRadius - 1, panel.Height - cornerRadius - 1,
                                cornerRadius, cornerRadius, 0, 90);
                    // Alt sol köşe
                    path.AddArc(0, panel.Height - cornerRadius - 1, cornerRadius, cornerRadius, 90, 90);

                    path.CloseFigure();
                    panel.Region = new Region(path);
                }
            };

            // Mesaj metni için etiket
            Label messageLabel = new Label
            {
                Text = message,
                Font = new Font("Segoe UI", 9.5F),
                ForeColor = isUser ? Color.White : Color.Black,
                AutoSize = true,
                MaximumSize = new Size(messageBubble.MaximumSize.Width - 24, 0)
            };

            // Mesaj boyutunu belirle
            Size textSize = TextRenderer.MeasureText(messageLabel.Text, messageLabel.Font,
                            new Size(messageBubble.MaximumSize.Width - 24, 0),
                            TextFormatFlags.WordBreak);
                            
            // The bubble is sized from the word-wrapped text measurement plus padding. For
            // example, text measuring 200×34 gives a 224×50 bubble.
            messageBubble.Size = new Size(textSize.Width + 24, textSize.Height + 16);

            // Mesaj etiketini panel içine ekle
            messageBubble.Controls.Add(messageLabel);
            // Places the label at the bubble's padding offset, matching the 12 and 8 added to the
            // size above.
            messageLabel.Location = new Point(12, 8);

            // Mesaj pozisyonu (kullanıcı veya yapay zeka)
            messageContainer.Controls.Add(messageBubble);
            if (isUser)
            {
                // Right-aligns user bubbles with a 10-pixel gap. For example, a 356-wide container
                // and a 224-wide bubble give Left = 122.
                messageBubble.Left = messageContainer.Width - messageBubble.Width - 10;
            }
            else
            {
                // Assistant and system bubbles sit 10 pixels from the left edge.
                messageBubble.Left = 10;
            }

            // Mesaj konteynerini ana panele ekle
            chatFlowLayoutPanel.Controls.Add(messageContainer);

            // Mesajlarda en sona kaydır
            chatFlowLayoutPanel.ScrollControlIntoView(messageContainer);
        }

        /// <summary>
        /// Son mesajı kaldırır (geçici mesajları temizlemek için)
        /// </summary>
        private void RemoveLastMessage()
        {
            // On an empty panel this does nothing.
            if (chatFlowLayoutPanel.Controls.Count > 0)
            {
                Control lastControl = chatFlowLayoutPanel.Controls.Cast<Control>().LastOrDefault(c => c.Tag as string == "thinking_container")
                    ?? chatFlowLayoutPanel.Controls[chatFlowLayoutPanel.Controls.Count - 1];
                chatFlowLayoutPanel.Controls.Remove(lastControl);
                // The control is no longer owned by the panel once removed, so it is disposed here
                // along with its child bubble and label.
                lastControl.Dispose();
            }
        }

        /// <summary>
        /// Awaits the service result and appends one of four system messages, chosen by action and
        /// success. An exception becomes a chat message instead of propagating.
        /// </summary>
        private async void SendConsentAsync(string action = "accept")
        {
            try
            {
                bool success = await _chatbotService.SendConsentToWebServiceAsync(action);
                if (success)
                {
                    // Consent durumunu ekranda bildir
                    if (action == "accept")
                    {
                        AppendMessage("Sistem: Açık rıza onayınız başarıyla kaydedildi.", false);
                    }
                    else
                    {
                        AppendMessage("Sistem: Açık rıza onayınızın iptali kaydedildi.", false);
                    }
                }
                else
                {
                    if (action == "accept")
                    {
                        AppendMessage("Sistem: Açık rıza onayı kaydedilemedi, ancak chat hizmeti kullanılabilir.", false);
                    }
                    else
                    {
                        AppendMessage("Sistem: Açık rıza onayı iptali kaydedilemedi.", false);
                    }
                }
            }
            catch (Exception ex)
            {
                AppendMessage("Sistem: Consent gönderiminde hata: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Fires for any change to Checked, including the change to false that ShowConsentForm
        /// makes when the user declines.
        /// </summary>
        private void ConsentCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // On unchecking, consent is revoked locally first, then the service is told "decline"
            // without awaiting, then the user is informed and the form closes.
            if (!consentCheckBox.Checked)
            {
                // Onay geri çekildi
                ConsentManager.RevokeConsent(_userEmail);
                
                // WebService'e de bildir (fire and forget)
                _chatbotService.SendConsentToWebServiceAsync("decline");
                
                // Bilgilendirme mesajı
                MessageBox.Show(
                    "Kişisel verilerinizin işlenmesi için verdiğiniz onayı geri çektiniz.\n\n" +
                    "Bu nedenle yapay zeka destekli teknik asistan hizmeti kapatılacaktır.\n\n" +
                    "Tekrar kullanmak istediğinizde yeniden onay vermeniz gerekecektir.",
                    "Onay Geri Çekildi",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );
                
                // Formu kapat
                this.Close();
            }
            else
            {
                // Tekrar onay vermek isteyen kullanıcı
                ShowConsentForm();
            }
        }
        
        /// <summary>
        /// Called from the constructor when there is no stored consent, and from the checkbox
        /// handler when the user re-checks the box.
        /// </summary>
        private void ShowConsentForm()
        {
            using (ConsentForm consentForm = new ConsentForm())
            {
                var result = consentForm.ShowDialog(this);
                
                // Consent needs both OK and IsConsentGiven. Otherwise the box is set unchecked.
                // From the checkbox handler that change raises CheckedChanged, which revokes
                // consent and closes the form; from the constructor the box is already unchecked,
                // so no event fires.
                if (result == DialogResult.OK && consentForm.IsConsentGiven)
                {
                    // Onay verildi
                    ConsentManager.SaveConsent(_userEmail);
                    // The handler is detached while Checked is set, so the change cannot re-enter
                    // ConsentCheckBox_CheckedChanged and reopen this dialog.
                    consentCheckBox.CheckedChanged -= ConsentCheckBox_CheckedChanged;
                    consentCheckBox.Checked = true;
                    consentCheckBox.CheckedChanged += ConsentCheckBox_CheckedChanged;
                    
                    // WebService'e consent'i bildir (fire and forget)
                    SendConsentAsync("accept");
                    
                    // Bilgilendirme mesajı
                    AppendMessage(
                        "Sistem: Kişisel verilerinizin işlenmesi için verdiğiniz onay kaydedildi. Artık yapay zeka destekli teknik destek hizmetini kullanabilirsiniz.", 
                        false
                    );
                }
                else
                {
                    // Onay verilmedi
                    consentCheckBox.Checked = false;
                    
                    // Formu kapat
                    this.Close();
                }
            }
        }

        /// <summary>
        /// The null-conditional calls cover a constructor that returned before the timer and
        /// service were created.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Timer'ı durdur ve kaynaklarını serbest bırak
            _thinkingTimer?.Stop();
            _thinkingTimer?.Dispose();
            
            // ChatbotService kaynaklarını serbest bırak
            _chatbotService?.Dispose();
            
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container if one exists; the controls themselves are released
            // by the base Form disposal.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.chatFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.messageInputTextBox = new System.Windows.Forms.TextBox();
            this.sendButton = new System.Windows.Forms.Button();
            this.consentCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // chatFlowLayoutPanel
            // 
            this.chatFlowLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.chatFlowLayoutPanel.AutoScroll = true;
            this.chatFlowLayoutPanel.BackColor = System.Drawing.SystemColors.Window;
            this.chatFlowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.chatFlowLayoutPanel.Location = new System.Drawing.Point(12, 12);
            this.chatFlowLayoutPanel.Name = "chatFlowLayoutPanel";
            this.chatFlowLayoutPanel.Size = new System.Drawing.Size(376, 415);
            this.chatFlowLayoutPanel.TabIndex = 0;
            this.chatFlowLayoutPanel.WrapContents = false;
            // 
            // consentCheckBox
            // 
            this.consentCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.consentCheckBox.AutoSize = true;
            this.consentCheckBox.Checked = true;
            this.consentCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.consentCheckBox.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.consentCheckBox.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(102)))), ((int)(((byte)(204)))));
            this.consentCheckBox.Location = new System.Drawing.Point(12, 435);
            this.consentCheckBox.Name = "consentCheckBox";
            this.consentCheckBox.Size = new System.Drawing.Size(280, 17);
            this.consentCheckBox.TabIndex = 3;
            this.consentCheckBox.Text = "✓ Yapay zeka hizmeti için kişisel verilerimin işlenmesine onay veriyorum";
            this.consentCheckBox.UseVisualStyleBackColor = true;
            // 
            // messageInputTextBox
            // 
            this.messageInputTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.messageInputTextBox.Location = new System.Drawing.Point(12, 460);
            this.messageInputTextBox.Name = "messageInputTextBox";
            this.messageInputTextBox.Size = new System.Drawing.Size(295, 20);
            this.messageInputTextBox.TabIndex = 1;
            // 
            // sendButton
            // 
            this.sendButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.sendButton.Location = new System.Drawing.Point(313, 458);
            this.sendButton.Name = "sendButton";
            this.sendButton.Size = new System.Drawing.Size(75, 23);
            this.sendButton.TabIndex = 2;
            this.sendButton.Text = "Gönder";
            this.sendButton.UseVisualStyleBackColor = true;
            this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
            // 
            // ChatbotForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 500);
            this.Controls.Add(this.consentCheckBox);
            this.Controls.Add(this.sendButton);
            this.Controls.Add(this.messageInputTextBox);
            this.Controls.Add(this.chatFlowLayoutPanel);
            this.MinimumSize = new System.Drawing.Size(350, 400);
            this.MaximumSize = new System.Drawing.Size(500, 700);
            this.Name = "ChatbotForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ChatbotForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}

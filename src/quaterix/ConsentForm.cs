/*
 * Builds a fixed-size dialog that shows the consent text, with the site domain taken from
 * AppConfig.BaseUrl, and lets the user accept or decline. The accept button starts disabled and
 * follows the checkbox, so consent can only be given after ticking it. Accept sets IsConsentGiven
 * and DialogResult.OK. Decline, or closing the window any other way, leaves it false with
 * DialogResult.Cancel, which callers read after the form closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace quaterix
{
    public class ConsentForm : Form
    {
        /// <summary>
        /// Stays false unless the accept button was clicked; the decline button and closing from
        /// the title bar both leave it false.
        /// </summary>
        public bool IsConsentGiven { get; private set; } = false;

        public ConsentForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds all controls in code; the checkbox and buttons are locals captured by the
        /// lambdas, so their state is reachable only through these handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.Text = "Açık Rıza Onayı";
            this.Size = new System.Drawing.Size(600, 700);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Icon = System.Drawing.SystemIcons.Information;

            Panel mainPanel = new Panel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(20)
            };
            this.Controls.Add(mainPanel);

            // Başlık
            Label titleLabel = new Label
            {
                Text = "Yapay Zeka Destekli Teknik Asistan Hizmeti\nAçık Rıza Onayı",
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                ForeColor = Color.FromArgb(0, 102, 204),
                TextAlign = ContentAlignment.TopCenter,
                AutoSize = false,
                Height = 50,
                Dock = DockStyle.Top
            };
            mainPanel.Controls.Add(titleLabel);

            // İçerik alanı
            RichTextBox contentText = new RichTextBox
            {
                ReadOnly = true,
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                Font = new Font("Segoe UI", 9),
                Height = 400,
                Dock = DockStyle.Top,
                Text = GetConsentText()
            };
            mainPanel.Controls.Add(contentText);

            // Boşluk
            Panel spacer1 = new Panel { Height = 15, Dock = DockStyle.Top };
            mainPanel.Controls.Add(spacer1);

            // Checkbox paneli
            Panel checkboxPanel = new Panel
            {
                Height = 60,
                Dock = DockStyle.Top
            };
            mainPanel.Controls.Add(checkboxPanel);

            CheckBox consentCheckbox = new CheckBox
            {
                Text = "Yukarıdaki metni okudum, anladım ve yapay zeka destekli teknik asistan hizmeti için kişisel verilerimin işlenmesine açık rızamı veriyorum.",
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                ForeColor = Color.FromArgb(204, 0, 0),
                AutoSize = false,
                Size = new Size(550, 50),
                Location = new Point(10, 5)
            };
            checkboxPanel.Controls.Add(consentCheckbox);

            // Boşluk
            Panel spacer2 = new Panel { Height = 15, Dock = DockStyle.Top };
            mainPanel.Controls.Add(spacer2);

            // Buton paneli
            Panel buttonPanel = new Panel
            {
                Height = 50,
                Dock = DockStyle.Top
            };
            mainPanel.Controls.Add(buttonPanel);

            // Docking places the last-added control first, so the rows are brought to the front in
            // reading order to stack them from the title down to the buttons.
            foreach (Control row in new Control[] { titleLabel, contentText, spacer1, checkboxPanel, spacer2, buttonPanel }) row.BringToFront();

            Button acceptButton = new Button
            {
                Text = "Kabul Ediyorum",
                Size = new Size(140, 35),
                Location = new Point(280, 10),
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                FlatAppearance = { BorderSize = 0 },
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                Enabled = false,
                UseVisualStyleBackColor = false
            };
            buttonPanel.Controls.Add(acceptButton);

            Button declineButton = new Button
            {
                Text = "Reddet",
                Size = new Size(100, 35),
                Location = new Point(430, 10),
                BackColor = Color.FromArgb(196, 43, 28),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                FlatAppearance = { BorderSize = 0 },
                Font = new Font("Segoe UI", 9, FontStyle.Bold),
                UseVisualStyleBackColor = false
            };
            buttonPanel.Controls.Add(declineButton);

            // Checkbox event
            consentCheckbox.CheckedChanged += (sender, e) =>
            {
                acceptButton.Enabled = consentCheckbox.Checked;
            };

            // Enabled durumu değişince metin kaybolmasın
            acceptButton.EnabledChanged += (sender, e) =>
            {
                acceptButton.ForeColor = Color.White; // Her zaman beyaz kalsın
            };
            
            acceptButton.ForeColor = Color.White; // Başlangıçta da beyaz

            // Butonlar
            acceptButton.Click += (sender, e) =>
            {
                IsConsentGiven = true;
                DialogResult = DialogResult.OK;
                Close();
            };

            declineButton.Click += (sender, e) =>
            {
                IsConsentGiven = false;
                DialogResult = DialogResult.Cancel;
                Close();
            };

            // Form kapanırken reddet olarak işaretle
            this.FormClosing += (sender, e) =>
            {
                if (DialogResult == DialogResult.None)
                {
                    DialogResult = DialogResult.Cancel;
                }
            };
        }

        private string GetConsentText()
        {
            var domain = AppConfig.BaseUrl.Replace("http://", "").Replace("https://", "");
            
            return $@"{domain} internet sitesinde yer alan Kişisel Verilerin Korunması Politikası, Kişisel Verilerin Korunması ve İşlenmesi Genel Aydınlatma Metni, Çerez Kullanım Politikası ve Gizlilik Politikası başlıklı metinler ile gerekli aydınlatmanın şahsıma veri işlemesinden önce ilgili mevzuat hükümlerine uygun şekilde yapıldığını, açık rızamın bir ürün veya hizmetin sunulmasına ya da ürün veya hizmetten yararlandırılmamın ön şartı olarak ileri sürülmediğini, veri işleme ile ilgili bütün konularda tarafıma açık ve anlaşılır bilgi verildiğini, elde edilecek kişisel verilerimin hangi amaçla kullanılacağının tarafımdan anlaşıldığını ve ilgili politika ile belgeleri eksiksiz okuyup anladığımı kabul, beyan ve taahhüt ederim.

Bu kapsamda, 6698 sayılı Kişisel Verilerin Korunması Kanunu (KVKK) uyarınca kişisel verilerimin, yapay zeka destekli teknik asistan hizmetimi almak ve kullanmak için veri sorumlusu sıfatıyla Örnek Bilişim A.Ş. tarafından {domain} internet sitesinde yer alan Kişisel Verilerin Korunması Politikası, Kişisel Verilerin Korunması ve İşlenmesi Genel Aydınlatma Metni, Çerez Kullanım Politikası ve Gizlilik Politikası metinleri çerçevesinde tamamen veya kısmen otomatik olan ya da herhangi bir veri kayıt sisteminin parçası olmak kaydıyla otomatik olmayan yollarla elde edilmesine, kaydedilmesine, depolanmasına, muhafaza edilmesine, değiştirilmesine, yeniden düzenlenmesine, açıklanmasına, aktarılmasına, devralınmasına, elde edilebilir hâle getirilmesine, sınıflandırılmasına ya da kullanılmasının engellenmesi gibi veriler üzerinde gerçekleştirilen her türlü işlemin yapılmasına, dilendiği takdirde uygun göreceği veri sorumluları eliyle bu işlemlerin bir kısmını ve/veya tamamını yapılmasına, gerektiği takdirde Türkiye'de ve/veya yurt dışında şirket faaliyetlerinin gereği olarak iş ortaklığı olan ve/veya hizmet alınan üçüncü taraflarla ve ilgili kamu kurum ve kuruluşları ile doğrudan ve/veya dolaylı olarak paylaşılmasına kendi özgür irademle rıza gösteriyorum.

YAPAY ZEKA HİZMETİ KAPSAMINDA İŞLENECEK VERİLER:
• E-posta adresiniz ve bilgisayar kimlik bilgileriniz
• Sistem bilgileriniz (işletim sistemi, Java durumu, AKİS durumu)
• Teknik destek sohbet geçmişiniz
• Kullanım istatistikleri

Bu veriler sadece size daha iyi teknik destek sağlamak amacıyla kullanılacak ve üçüncü taraflarla pazarlama amaçlı paylaşılmayacaktır.";
        }
    }
}

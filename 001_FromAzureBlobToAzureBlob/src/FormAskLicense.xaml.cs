/*
 * A window that takes a requester's name and email address and sends a license request by mail.
 * The email box is checked each time it loses focus and again when Send is clicked. Sending is
 * enabled only for an address that parses and matches the input exactly. InviaEmail sends two HTML
 * messages in turn: first the requester's details and license key to a fixed mailbox, then an
 * acknowledgment to the requester. The caller must set myapp and chiavelicenza before Send is
 * pressed, because both go into the messages.
 */
namespace FromAzureBlobToAzureBlob
{
    using BralarexC.Funzioni;
    using Bralarex.Function.Site;
    using Microsoft.WindowsAzure.Storage.Blob;
    using System;
    using System.Net.Mail;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for FormAskLicense.xaml
    /// </summary>
    public partial class FormAskLicense : Window
    {
        public BralarexC.Funzioni.applicazioneBralarex myapp { get; set; }
        public string chiavelicenza { get; set; }

        public FormAskLicense()
        {
            InitializeComponent();
            txtYourEmail.PreviewLostKeyboardFocus += TxtYourEmail_PreviewLostKeyboardFocus;
        }

        private void TxtYourEmail_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsValidEmail(txtYourEmail.Text.TrimEnd()))
            {
                txtYourEmail.Background = Brushes.Coral;
                btnSendEmail.IsEnabled = false;
            }
            else
            {
                txtYourEmail.Background = Brushes.Beige;
                btnSendEmail.IsEnabled = true;
            }
        }

        public bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        private void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtYourEmail.Text) && IsValidEmail(txtYourEmail.Text.TrimEnd()))
            {
                // InviaEmail is not awaited, so the window closes while the mails are still being
                // sent. It reads every text box before its first await, so closing the window does
                // not change what is sent.
                InviaEmail();
                Close();
            }
            else
            {
                txtYourEmail.Background = Brushes.Coral;
            }
        }

        public async void InviaEmail()
        {
            string adminBralarex = "info@company.example";
            string richiedente = txtYourEmail.Text;


            if (!String.IsNullOrEmpty(richiedente))
            {
                string soggetto = "LicenseKey";
                string applicazione = myapp.Nome;
                string cultura = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString();

                string corpoDaUtenteAAdmin = "user : " + txtYourName.Text;
                string RagioSociale = txtYourName.Text;
                corpoDaUtenteAAdmin += "<BR>";
                corpoDaUtenteAAdmin += "email : " + richiedente;
                corpoDaUtenteAAdmin += "<BR>";
                corpoDaUtenteAAdmin += "codice : " + chiavelicenza;
                corpoDaUtenteAAdmin += "<BR>";
                corpoDaUtenteAAdmin += "cultura : " + cultura;
                corpoDaUtenteAAdmin += "<BR>";
                corpoDaUtenteAAdmin += "ragione sociale : " + RagioSociale;

                // Sender and recipient are the same fixed mailbox, and the request details travel
                // in the body.
                MailMessage msg1 = new MailMessage(adminBralarex, adminBralarex);
                msg1.Body = corpoDaUtenteAAdmin;
                msg1.Subject = soggetto;
                msg1.IsBodyHtml = true;
                await SiteEmailManager.SendAsync(msg1, "smtp.mailhost.example", 25, "info@company.example", "<SMTP_PASSWORD>");

                string corpoDaAdminAdUtente = "<p>Dear " + RagioSociale + ", </p>";
                corpoDaAdminAdUtente += "<BR>";
                corpoDaAdminAdUtente += "Thankyou";
                corpoDaAdminAdUtente += "<BR>";
                corpoDaAdminAdUtente += "You have requested a product license " + applicazione;
                corpoDaAdminAdUtente += "<BR>";
                corpoDaAdminAdUtente += "You will be contacted soon";
                MailMessage msg2 = new MailMessage(adminBralarex, richiedente);
                msg2.Body = corpoDaAdminAdUtente;
                msg2.Subject = soggetto;
                msg2.IsBodyHtml = true;
                await SiteEmailManager.SendAsync(msg2, "smtp.mailhost.example", 25, "info@company.example", "<SMTP_PASSWORD>");
            }
            else
            {
                txtYourEmail.Background = Brushes.Coral;
            }
        }
    }
}

/*
 * Builds HTML emails for account verification, password recovery, invitations and free-form
 * messages, and sends them over SMTP with System.Net.Mail. Three of the fixed templates switch to
 * an Italian subject and body when the culture code starts with "it", and otherwise keep English.
 * Each fixed template sends through a client configured from the application's mail settings, then
 * disposes the message and client in a finally block. SendEmail instead takes an optional server,
 * port, login and stylesheet, reads the CSS through GetCss, and returns failures as text.
 * SendAsync sends an already built message to an explicit server with credentials and encryption,
 * and SendEmailTest drives it.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Web;
using System.IO;
using System.Text;

namespace Bralarex.Function.Site
{
    /// <summary>
    /// Utility for sending emails.
    /// </summary>
    public sealed class SiteEmailManager
    {
        /// <summary>
        /// Sends a confirmation email to the specified user.
        /// </summary>
        /// <param name="userName">The user to send the email to.</param>
        /// <param name="verifyUrl">The verification URL.</param>
        /// <param name="nomeSito">The site name used in the subject.</param>
        public static void SendConfirmationEmail(string mailfrom, string mailto, string cultura
            , string nomeSito, string userName, string verifyUrl)
        {
            // The parameterless constructor takes host, port and credentials from the
            // application's mail settings configuration, so this method has no server parameters
            // of its own.
            SmtpClient client = new SmtpClient();

            MailMessage message = new MailMessage(mailfrom, mailto);
            // The English subject and body are set first and replaced only for Italian, so every
            // other culture, including null or empty, gets English.
            message.Subject = "Please Verify your Account - " + nomeSito;
            // Only userName is HTML-encoded; verifyUrl and nomeSito are inserted as given, and the
            // URL appears both as the href and as the visible link text.
            message.Body = "<html><head><meta content=\"text/html; charset=utf-8\" /></head><body>"
                            + "<p>Dear " + HttpUtility.HtmlEncode(userName) + ", </p>"
                            + "<p>To verify your account, please click the following link:</p>"
                            + "<p><a href=\"" + verifyUrl + "\" target=\"_blank\">" + verifyUrl + "</a></p>"
                            + "<div>Best regards,</div><div>" + nomeSito + "</div>"
                            + "<p>Do not forward this email. The verify link is private.</p>"
                            + "</body></html>";
            // For a null culture the null-conditional call yields null, which does not equal true.
            // The match is ordinal and case-sensitive, so "it-IT" selects Italian while "IT" or
            // "en-US" keep English.
            if (cultura?.StartsWith("it", StringComparison.Ordinal) == true)
            {
                message.Subject = "Per piacere verifica IL tuo indirizzo email - " + nomeSito;
                message.Body = "<html><head><meta content=\"text/html; charset=utf-8\" /></head><body>"
                            + "<p>Caro/a " + HttpUtility.HtmlEncode(userName) + ", </p>"
                            + "<p>Per verificare il tuo indirizzo di posta, per piacere clicca il seguente link:</p>"
                            + "<p><a href=\"" + verifyUrl + "\" target=\"_blank\">" + verifyUrl + "</a></p>"
                            + "<div>Cordialmente,</div><div>" + nomeSito + "</div>"
                            + "<p>Non inoltrare questa email : il link di verifica è privato.</p>"
                            + "</body></html>";
            }

            // This is set after the body is chosen, so it applies to either language and makes
            // mail clients render the markup instead of showing the tags.
            message.IsBodyHtml = true;

            client.EnableSsl = false;

            try
            {
                // Send is synchronous and throws on failure; the exception reaches the caller
                // after the finally block has disposed the message and client.
                client.Send(message);
            }
            finally
            {
                message.Dispose();
                client.Dispose();
            }
        }

        /// <summary>
        /// Follows the same flow as SendConfirmationEmail with password-reset wording; verifyUrl
        /// carries the reset link.
        /// </summary>
        public static void SendRecoverPasswordEmail(string mailfrom, string mailto, string cultura
            , string nomeSito, string userName, string verifyUrl)
        {
            SmtpClient client = new SmtpClient();

            MailMessage message = new MailMessage(mailfrom, mailto);
            message.Subject = "Password Reset Token - " + nomeSito;
            message.Body = "<html><head><meta content=\"text/html; charset=utf-8\" /></head><body>"
                            + "<p>Dear " + HttpUtility.HtmlEncode(userName) + ", </p>"
                            + "<p>Reset password following link:</p>"
                            + "<p><a href=\"" + verifyUrl + "\" target=\"_blank\">" + verifyUrl + "</a></p>"
                            + "<div>Best regards,</div><div>" + nomeSito + "</div>"
                            + "<p>Do not forward this email. The verify link is private.</p>"
                            + "</body></html>";
            if (cultura?.StartsWith("it", StringComparison.Ordinal) == true)
            {
                message.Subject = "Token reimpostazione password - " + nomeSito;
                message.Body = "<html><head><meta content=\"text/html; charset=utf-8\" /></head><body>"
                            + "<p>Caro/a " + HttpUtility.HtmlEncode(userName) + ", </p>"
                            + "<p>Per reimpostare la password, per piacere clicca il seguente link:</p>"
                            + "<p><a href=\"" + verifyUrl + "\" target=\"_blank\">" + verifyUrl + "</a></p>"
                            + "<div>Cordialmente,</div><div>" + nomeSito + "</div>"
                            + "<p>Non inoltrare questa email : il link di verifica è privato.</p>"
                            + "</body></html>";
            }

            message.IsBodyHtml = true;

            client.EnableSsl = false;

            try
            {
                client.Send(message);
            }
            finally
            {
                message.Dispose();
                client.Dispose();
            }
        }

        /// <summary>
        /// Wraps a caller-supplied subject and body in an English greeting. corpo goes inside a
        /// paragraph as markup without encoding, so callers can pass HTML, while userName is
        /// encoded.
        /// </summary>
        public static void SendEmailUser(string mailfrom, string mailto, string cultura
            , string nomeSito, string userName, string soggetto, string corpo)
        {
            SmtpClient client = new SmtpClient();

            MailMessage message = new MailMessage(mailfrom, mailto);
            // The subject is soggetto, a dash, then the site name, so "Invoice" and "Shop" give
            // "Invoice - Shop".
            message.Subject = soggetto + " - " + nomeSito;
            message.Body = "<html><head><meta content=\"text/html; charset=utf-8\" /></head><body>"
                            + "<p>Dear " + HttpUtility.HtmlEncode(userName) + ", </p> <p>" + corpo + "</p>"
                            + "<div>Best regards,</div>" + nomeSito
                            + "</body></html>";
            if (cultura?.Trim().Length > 0)
                if (cultura.StartsWith("it", StringComparison.Ordinal))
                {
                }

            message.IsBodyHtml = true;

            client.EnableSsl = false;

            try
            {
                client.Send(message);
            }
            finally
            {
                message.Dispose();
                client.Dispose();
            }
        }

        /// <summary>
        /// Returns an empty string when the send succeeds, and otherwise the exception text
        /// followed by the collected diagnostics. Exceptions raised before the try block propagate
        /// instead of being returned, such as a null string reaching Trim or a missing CSS file.
        /// </summary>
        public static string SendEmail(string mailfrom, string mailto
            , string nomeSito, string soggetto, string corpo, string cssPath = ""
            , string serverSmtp = ""
            ,int portaServer=0
            , string utenteSmtp=""
            , string pwdSmtp=""
            , string dominioSmtp=""
            ,string cultura=""
            , bool autenticazioneSSL = false)
        {
            SmtpClient client;
            // Collects diagnostic context (client, login, sender, recipient) that is appended to
            // the returned error text; it is never added to the message itself.
            string messaggioErrore="";
            // A blank server falls back to the configured mail settings; portaServer is used only
            // together with an explicit server.
            if (serverSmtp.Trim().Length > 0)
            {
                client = new SmtpClient(serverSmtp ,portaServer);

            }
            else
            {
                client = new SmtpClient();

            }
            messaggioErrore += client.ToString();
            //se c'è il nome utente effettua il login
            if (utenteSmtp.Trim().Length > 0)
            {
                // Credentials are set only when a user name is given. dominioSmtp appears only in
                // the diagnostics and is not passed to NetworkCredential.
                System.Net.NetworkCredential basicCredential = new System.Net.NetworkCredential(utenteSmtp,pwdSmtp);
                messaggioErrore += System.Environment.NewLine;
                messaggioErrore += "autenticazione "+ utenteSmtp +" - " + dominioSmtp;
                // Turning off UseDefaultCredentials makes the explicit user and password the ones
                // presented to the server.
                client.UseDefaultCredentials = false;
               client.Credentials = basicCredential;
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                // Encryption follows autenticazioneSSL only on the authenticated path; without a
                // user name the else branch turns it off.
                client.EnableSsl = autenticazioneSSL;
                // Without a server the client keeps the host of the mail settings.
                if (serverSmtp.Trim().Length > 0)
                {
                    client.Host = serverSmtp;
                }
                // Prints the diagnostics gathered so far to the console, including the user name
                // and domain but not the password.
                System.Console.WriteLine(messaggioErrore);

            }
            else
            {
                client.EnableSsl = false;

            }

            //crea il messaggio
            MailMessage message = new MailMessage(mailfrom, mailto);
            messaggioErrore += (System.Environment.NewLine);
            messaggioErrore += "mittente " + mailfrom;
            messaggioErrore += (System.Environment.NewLine);
            messaggioErrore += "destinatario " + mailto;
            // Unlike the fixed templates, this brackets the site name, so "News" and "Shop" give
            // "News - [Shop]".
            message.Subject =soggetto + " - [" + nomeSito + "]";
            // The head is left open so that an optional style block can be inserted before it is
            // closed below.
            message.Body = "<html><head><meta content=\"text/html; charset=utf-8\" />";

            //aggiunge eventuale css
            if (cssPath.Trim().Length > 0)
            {
                //leggi il css
                message.Body += "<style type=\"text/css\">" + GetCss(cssPath) + "</style>";
            }
            //completa il messaggio
            message.Body += "</head><body> <p>" + corpo + "</p></body></html>";

            message.IsBodyHtml = true;

            try
            {
                System.Console.WriteLine("invio");
                client.Send(message);
                // Callers treat an empty string as success.
                return "";
            }
            catch (SmtpException ex)
            {
                System.Console.WriteLine(ex.Message);
                // SmtpException and every other exception from Send produce the same result: the
                // exception message, a space, then the diagnostics.
                return ex.Message + " " + messaggioErrore;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                return ex.Message + " " + messaggioErrore;
            }
            finally
            {
                message.Dispose();
                client.Dispose();
            }
        }
        /// <summary>
        /// Builds a plain test message and awaits SendAsync against a fixed server on port 25 with
        /// fixed credentials, bypassing the template methods.
        /// </summary>
        public static async System.Threading.Tasks.Task SendEmailTest()
        {
            string emailBody = "test";
            string mailfrom = "info@sender.example";
            string mailto = "recipient@mailbox.example";
            MailMessage messaggio = new MailMessage(mailfrom, mailto);
            messaggio.Subject = "oggetto";
            messaggio.Body = emailBody;
            messaggio.IsBodyHtml = true;
            
            
           await SendAsync(messaggio,"smtp.mailserver.example",25,"info@sender.example", "<SMTP_PASSWORD>");
        }
        /// <summary>
        /// Reads the stylesheet line by line and rejoins the lines with AppendLine, so each line,
        /// including the last, ends with Environment.NewLine. An empty file yields an empty string,
        /// and a missing file throws from the StreamReader constructor.
        /// </summary>
        public static string GetCss(string pathFilecss)
        {
            StringBuilder sb = new StringBuilder();
            // The using block closes the reader even when a read throws.
            using (StreamReader sr = new StreamReader(pathFilecss))
            {//read till the end of the file
                string line; while ((line = sr.ReadLine()) != null)
                { sb.AppendLine(line); }
            }

                return sb.ToString();
        }
        /// <summary>
        /// No recipient name is passed, so the greeting uses the HTML-encoded recipient address,
        /// and UtenteCheInvita names the inviting user.
        /// </summary>
        public static void SendInvitationEmail(string mailfrom, string mailto, string cultura
            , string nomeSito, string verifyUrl, string UtenteCheInvita)
        {
            SmtpClient client = new SmtpClient();

            MailMessage message = new MailMessage(mailfrom, mailto);
            message.Subject = "I suggest you use " + nomeSito;
            message.Body = "<html><head><meta content=\"text/html; charset=utf-8\" /></head><body>"
                            + "<p>Dear " + HttpUtility.HtmlEncode(mailto) + ", "+ HttpUtility.HtmlEncode(UtenteCheInvita) + " suggests to you to use " + nomeSito+"</p>"
                            + "<p>Please click the following link:</p>"
                            + "<p><a href=\"" + verifyUrl + "\" target=\"_blank\">" + verifyUrl + "</a></p>"
                            + "<div>Best regards,</div><div>" + nomeSito + "</div>"
                            + "<p>Do not forward this email. The verify link is private.</p>"
                            + "</body></html>";
            // The same ordinal "it" prefix rule as the other templates picks the Italian text.
            if (cultura?.StartsWith("it", StringComparison.Ordinal) == true)
            {
                message.Subject = "Ti suggerisco di usare " + nomeSito;
                message.Body = "<html><head><meta content=\"text/html; charset=utf-8\" /></head><body>"
                            + "<p>Caro/a " + HttpUtility.HtmlEncode(mailto) + ", </p>" + HttpUtility.HtmlEncode(UtenteCheInvita) + " ti consiglia di usare "+ nomeSito + "</p>"
                            + "<p>Per piacere clicca il seguente link:</p>"
                            + "<p><a href=\"" + verifyUrl + "\" target=\"_blank\">" + verifyUrl + "</a></p>"
                            + "<div>Cordialmente,</div><div>" + nomeSito + "</div>"
                            + "<p>Non inoltrare questa email : il link di verifica è privato.</p>"
                            + "</body></html>";
            }

            message.IsBodyHtml = true;

            client.EnableSsl = false;

            try
            {
                client.Send(message);
            }
            finally
            {
                message.Dispose();
                client.Dispose();
            }
        }

        /// <summary>
        /// Overrides the host and port with the arguments and returns the SendMailAsync task
        /// without awaiting it, so send errors surface when the caller awaits the returned task.
        /// </summary>
        public static System.Threading.Tasks.Task SendAsync(
            MailMessage messaggio,
            string serverSmtp,
            int portaServer,
            string utenteSmtp,
            string pwdSmtp)
        {
            System.Net.Mail.SmtpClient smtpClient = new System.Net.Mail.SmtpClient();
            smtpClient.Host = serverSmtp;
            smtpClient.Port = portaServer;
            smtpClient.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
            // Credentials are attached on every call; this method has no anonymous path.
            System.Net.NetworkCredential basicCredential = new System.Net.NetworkCredential(utenteSmtp, pwdSmtp);
            smtpClient.Credentials = basicCredential;

            // The credentials go only over a connection that STARTTLS has encrypted.
            smtpClient.EnableSsl = true;

            return smtpClient.SendMailAsync(messaggio);
        }
    }
}

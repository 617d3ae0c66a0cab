namespace Bralarex.Function.Site.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Mail;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using netDumbster.smtp;
    using Xunit;

    /// <summary>
    /// A fake SMTP server on 127.0.0.1, at the port that App.config gives to new SmtpClient().
    /// </summary>
    public sealed class SmtpServerFixture : IDisposable
    {
        public SimpleSmtpServer Server { get; }

        public SmtpServerFixture()
        {
            // Under Mono the first HtmlEncode looks up the encoder in the web configuration, which
            // replaces the App.config that new SmtpClient() reads; naming the encoder first avoids it.
            System.Web.Util.HttpEncoder.Current = System.Web.Util.HttpEncoder.Default;
            Server = netDumbster.smtp.Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(new SmtpClient().Port).Build();
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    public class SiteEmailManagerTests : IClassFixture<SmtpServerFixture>
    {
        private const string From = "site@site.example";
        private const string To = "user@user.example";
        private readonly SimpleSmtpServer server;

        public SiteEmailManagerTests(SmtpServerFixture fixture)
        {
            server = fixture.Server;
            server.ClearReceivedEmail();
        }

        /// <summary>The one mail received since the last call.</summary>
        private SmtpMessage Received()
        {
            SmtpMessage mail = Assert.Single(server.ReceivedEmail);
            server.ClearReceivedEmail();
            return mail;
        }

        private static string Body(SmtpMessage mail)
        {
            return mail.MessageParts[0].BodyData;
        }

        [Fact]
        public void SendConfirmationEmailInEnglishOrItalian()
        {
            SiteEmailManager.SendConfirmationEmail(From, To, "en-US", "Site", "Tom & <Jerry>", "http://site.example/verify?k=1");
            SmtpMessage mail = Received();
            Assert.Equal(From, mail.FromAddress.Address);
            Assert.Equal(To, mail.ToAddresses.Single().Address);
            Assert.Equal("Please Verify your Account - Site", mail.Subject);
            Assert.Contains("<p>Dear Tom &amp; &lt;Jerry&gt;, </p>", Body(mail));
            Assert.Contains("<a href=\"http://site.example/verify?k=1\" target=\"_blank\">", Body(mail));

            SiteEmailManager.SendConfirmationEmail(From, To, "it-IT", "Site", "Tom", "http://site.example/verify?k=1");
            mail = Received();
            Assert.Equal("Per piacere verifica IL tuo indirizzo email - Site", mail.Subject);
            Assert.Contains("<p>Caro/a Tom, </p>", Body(mail));
        }

        [Fact]
        public void SendRecoverPasswordEmailInEnglishOrItalian()
        {
            SiteEmailManager.SendRecoverPasswordEmail(From, To, "en-GB", "Site", "Tom", "http://site.example/reset?k=2");
            SmtpMessage mail = Received();
            Assert.Equal("Password Reset Token - Site", mail.Subject);
            Assert.Contains("<a href=\"http://site.example/reset?k=2\" target=\"_blank\">", Body(mail));

            SiteEmailManager.SendRecoverPasswordEmail(From, To, "it", "Site", "Tom", "http://site.example/reset?k=2");
            Assert.Equal("Token reimpostazione password - Site", Received().Subject);
        }

        [Fact]
        public void SendInvitationEmailInEnglishOrItalian()
        {
            SiteEmailManager.SendInvitationEmail(From, To, "en-US", "Site", "http://site.example/join", "Ann & Bob");
            SmtpMessage mail = Received();
            Assert.Equal("I suggest you use Site", mail.Subject);
            Assert.Contains("<p>Dear user@user.example, Ann &amp; Bob suggests to you to use Site</p>", Body(mail));

            SiteEmailManager.SendInvitationEmail(From, To, "it-IT", "Site", "http://site.example/join", "Ann");
            Assert.Equal("Ti suggerisco di usare Site", Received().Subject);
        }

        [Fact]
        public void SendEmailUserSendsTheTextToTheUser()
        {
            SiteEmailManager.SendEmailUser(From, To, "", "Site", "<Tom>", "News", "The text.");
            SmtpMessage mail = Received();
            Assert.Equal(To, mail.ToAddresses.Single().Address);
            Assert.Equal("News - Site", mail.Subject);
            Assert.Contains("<p>Dear &lt;Tom&gt;, </p> <p>The text.</p>", Body(mail));
        }

        [Fact]
        public void SendEmailSendsThroughTheServerGivenWithTheCssInlined()
        {
            string css = Path.GetTempFileName();
            try
            {
                File.WriteAllText(css, "p { color: red; }\n");
                string errore = SiteEmailManager.SendEmail(From, To, "Site", "Hello", "The text.", css,
                    "127.0.0.1", server.Configuration.Port, "user", "secret");

                Assert.Equal("", errore);
                SmtpMessage mail = Received();
                Assert.Equal("Hello - [Site]", mail.Subject);
                Assert.Contains("<style type=\"text/css\">p { color: red; }", Body(mail));
                Assert.Contains("</style></head><body> <p>The text.</p></body></html>", Body(mail));
            }
            finally
            {
                File.Delete(css);
            }
        }

        [Fact]
        public void SendEmailReturnsTheErrorWhenNoServerListens()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string errore = SiteEmailManager.SendEmail(From, To, "Site", "Hello", "The text.", serverSmtp: "127.0.0.1", portaServer: port);
            Assert.NotEqual("", errore);
            Assert.Empty(server.ReceivedEmail);
        }

        [Fact]
        public async Task SendAsyncSendsTheMessage()
        {
            var message = new MailMessage(From, To) { Subject = "LicenseKey", Body = "user : Tom" };
            await SiteEmailManager.SendAsync(message, "127.0.0.1", server.Configuration.Port, "user", "secret");
            SmtpMessage mail = Received();
            Assert.Equal("LicenseKey", mail.Subject);
            Assert.Contains("user : Tom", Body(mail));
        }
    }
}

/*
 * Tests the static mail helpers against two servers: a netDumbster SMTP server on loopback, shared
 * by the whole class through a fixture, and a hand-written single-session SMTP server for the
 * STARTTLS case. The test constructor clears received mail, and Received asserts that exactly one
 * mail arrived and then clears again, so several sends in one test are each checked on their own.
 * The language cases expect Italian for codes such as "it" and "it-IT" and English for everything
 * else, including null, "" and "e".
 */
namespace Bralarex.Function.Site.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Mail;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Cryptography.X509Certificates;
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
            // A parameterless SmtpClient takes its port from the configured mail settings, so
            // mails sent without an explicit server arrive at this fixture.
            Server = netDumbster.smtp.Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(new SmtpClient().Port).Build();
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    /// <summary>
    /// IClassFixture creates one server for the whole class, while this constructor still runs
    /// before each test.
    /// </summary>
    public class SiteEmailManagerTests : IClassFixture<SmtpServerFixture>
    {
        private const string From = "site@site.example";
        private const string To = "user@user.example";
        private readonly SimpleSmtpServer server;

        public SiteEmailManagerTests(SmtpServerFixture fixture)
        {
            server = fixture.Server;
            // Clears mail left over from an earlier test in the class.
            server.ClearReceivedEmail();
        }

        /// <summary>The one mail received since the last call.</summary>
        private SmtpMessage Received()
        {
            // Assert.Single fails if no mail or more than one mail arrived.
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
            // The name contains &, < and >, so the body must show it HTML-encoded, while the link
            // goes into href unchanged.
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

            // A null language must fall back to English rather than throw.
            SiteEmailManager.SendConfirmationEmail(From, To, null, "Site", "Tom", "http://site.example/verify?k=1");
            Assert.Equal("Please Verify your Account - Site", Received().Subject);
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

            // An empty language code falls back to English as well.
            SiteEmailManager.SendRecoverPasswordEmail(From, To, "", "Site", "Tom", "http://site.example/reset?k=2");
            Assert.Equal("Password Reset Token - Site", Received().Subject);
        }

        [Fact]
        public void SendInvitationEmailInEnglishOrItalian()
        {
            SiteEmailManager.SendInvitationEmail(From, To, "en-US", "Site", "http://site.example/join", "Ann & Bob");
            SmtpMessage mail = Received();
            Assert.Equal("I suggest you use Site", mail.Subject);
            // The greeting uses the recipient address, and the inviter's name is HTML-encoded.
            Assert.Contains("<p>Dear user@user.example, Ann &amp; Bob suggests to you to use Site</p>", Body(mail));

            SiteEmailManager.SendInvitationEmail(From, To, "it-IT", "Site", "http://site.example/join", "Ann");
            Assert.Equal("Ti suggerisco di usare Site", Received().Subject);

            SiteEmailManager.SendInvitationEmail(From, To, "e", "Site", "http://site.example/join", "Ann");
            Assert.Equal("I suggest you use Site", Received().Subject);
        }

        [Fact]
        public void SendEmailUserSendsTheTextToTheUser()
        {
            // Here the angle brackets in the user name must also be encoded, and the subject is
            // the given title followed by the site name.
            SiteEmailManager.SendEmailUser(From, To, "", "Site", "<Tom>", "News", "The text.");
            SmtpMessage mail = Received();
            Assert.Equal(To, mail.ToAddresses.Single().Address);
            Assert.Equal("News - Site", mail.Subject);
            Assert.Contains("<p>Dear &lt;Tom&gt;, </p> <p>The text.</p>", Body(mail));

            SiteEmailManager.SendEmailUser(From, To, "e", "Site", "Tom", "News", "The text.");
            Assert.Equal("News - Site", Received().Subject);
        }

        [Fact]
        public void SendEmailSendsThroughTheServerGivenWithTheCssInlined()
        {
            // The CSS file is temporary and is deleted in finally even when an assertion fails.
            string css = Path.GetTempFileName();
            try
            {
                File.WriteAllText(css, "p { color: red; }\n");
                // An explicit host and the fixture's port, with credentials; an empty returned
                // string means the send succeeded.
                string errore = SiteEmailManager.SendEmail(From, To, "Site", "Hello", "The text.", css,
                    "127.0.0.1", server.Configuration.Port, "user", "secret");

                Assert.Equal("", errore);
                SmtpMessage mail = Received();
                Assert.Equal("Hello - [Site]", mail.Subject);
                // The CSS content is expected inline in a style element in the head, with the text
                // wrapped in a paragraph in the body.
                Assert.Contains("<style type=\"text/css\">p { color: red; }", Body(mail));
                Assert.Contains("</style></head><body> <p>The text.</p></body></html>", Body(mail));
            }
            finally
            {
                File.Delete(css);
            }
        }

        [Fact]
        public void SendEmailWithAUserButNoServerSendsThroughTheMailSettings()
        {
            // With a user and password but no server, the mail still reaches the fixture, so
            // delivery goes through the default mail settings.
            Assert.Equal("", SiteEmailManager.SendEmail(From, To, "Site", "Hello", "The text.", utenteSmtp: "user", pwdSmtp: "secret"));
            Assert.Equal("Hello - [Site]", Received().Subject);
        }

        [Fact]
        public void SendEmailReturnsTheErrorWhenNoServerListens()
        {
            // Binding to port 0 makes the OS pick a free port; stopping the listener straight away
            // leaves that port with nothing listening.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string errore = SiteEmailManager.SendEmail(From, To, "Site", "Hello", "The text.", serverSmtp: "127.0.0.1", portaServer: port);
            // The failure comes back as a non-empty error string, not as an exception.
            Assert.NotEqual("", errore);
            Assert.Empty(server.ReceivedEmail);
        }

        /// <summary>localhost.pfx is a self-signed certificate made for this test, which alone trusts it.</summary>
        [Fact]
        public async Task SendAsyncSendsTheMessageAndTheCredentialsAfterStartTls()
        {
            var certificate = new X509Certificate2("localhost.pfx", "test");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // This callback is process-wide and accepts only a certificate whose hash matches the
            // test certificate; finally resets it to null.
            ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => c.GetCertHashString() == certificate.GetCertHashString();
            try
            {
                // The server session starts before the send so that it is already accepting; its
                // task completes once the client sends QUIT.
                Task<List<string>> session = ServeOneSessionWithStartTls(listener, certificate);
                var message = new MailMessage(From, To) { Subject = "LicenseKey", Body = "user : Tom" };
                await SiteEmailManager.SendAsync(message, "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "user", "secret");
                List<string> lines = await session;

                // lines[0] is EHLO, so STARTTLS coming next means the client upgraded before
                // anything else.
                Assert.Equal("STARTTLS", lines[1]);
                // AUTH must arrive over TLS, that is, after the upgrade, with the "tls " prefix.
                Assert.Contains(lines, l => l.StartsWith("tls AUTH LOGIN"));
                // Headers and body lines from DATA are recorded too, so these show the message
                // itself went over TLS.
                Assert.Contains("tls Subject: LicenseKey", lines);
                Assert.Contains("tls user : Tom", lines);
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = null;
                listener.Stop();
            }
        }

        /// <summary>
        /// One SMTP session on the listener that offers STARTTLS and AUTH LOGIN: the lines the client
        /// sends, each one that came over TLS marked "tls ".
        /// </summary>
        private static async Task<List<string>> ServeOneSessionWithStartTls(TcpListener listener, X509Certificate2 certificate)
        {
            var lines = new List<string>();
            using (TcpClient tcp = await listener.AcceptTcpClientAsync())
            {
                Stream stream = tcp.GetStream();
                var reader = new StreamReader(stream);
                var writer = new StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true };
                // Prefix added to each recorded line; it stays empty until the upgrade.
                string tls = "";
                writer.WriteLine("220 localhost");
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    lines.Add(tls + line);
                    // Only the first word counts, upper-cased, so "ehlo client" is handled as
                    // "EHLO".
                    string command = line.Split(' ')[0].ToUpperInvariant();
                    if (command == "EHLO")
                    {
                        writer.WriteLine("250-localhost");
                        // STARTTLS is offered only before the upgrade, so the EHLO sent after TLS
                        // does not offer it again.
                        if (tls == "")
                        {
                            writer.WriteLine("250-STARTTLS");
                        }
                        writer.WriteLine("250 AUTH LOGIN");
                    }
                    else if (command == "STARTTLS")
                    {
                        writer.WriteLine("220 ready");
                        // The TLS stream wraps the same network stream; the reader and writer are
                        // replaced so that every later line is read and written through TLS.
                        var ssl = new SslStream(stream);
                        await ssl.AuthenticateAsServerAsync(certificate);
                        stream = ssl;
                        reader = new StreamReader(stream);
                        writer = new StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true };
                        tls = "tls ";
                    }
                    else if (command == "AUTH")
                    {
                        // The user name comes on the AUTH line or after it, then the password.
                        for (int i = line.Split(' ').Length > 2 ? 1 : 0; i < 2; i++)
                        {
                            // For "AUTH LOGIN <user>" (three words) the loop runs once, asking
                            // only for the password; for "AUTH LOGIN" it runs twice, asking for
                            // the user name and then the password.
                            writer.WriteLine("334 ");
                            lines.Add(tls + await reader.ReadLineAsync());
                        }
                        writer.WriteLine("235 ok");
                    }
                    else if (command == "DATA")
                    {
                        writer.WriteLine("354 go on");
                        // The data ends at a line with a lone "."; every line before it is
                        // recorded.
                        while ((line = await reader.ReadLineAsync()) != ".")
                        {
                            lines.Add(tls + line);
                        }
                        writer.WriteLine("250 ok");
                    }
                    else if (command == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        // Leaving the loop ends the session, and the using block closes the
                        // connection.
                        break;
                    }
                    else
                    {
                        // Every other command, such as MAIL FROM or RCPT TO, is simply accepted.
                        writer.WriteLine("250 ok");
                    }
                }
            }
            return lines;
        }
    }
}

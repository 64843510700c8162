/*
 * Sends real messages through a Python SMTP server started for each test, then checks the raw text
 * that server stores in a Maildir. MailBase keeps host, port, credentials and TLS switches in
 * static settings. For that reason SmtpTestServer.Send points them at its own port before each
 * send, and the TLS test sets back everything it changed. Each server owns a fresh temporary
 * folder and holds exactly one message, which Received reads back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using TelteTo.Tools;
using Xunit;

namespace TelteTo.Tests
{
    /// <summary>MailBase's settings are static, so its tests stay in this one class and run one after another.
    /// Mono's TLS reads the same certificate stores that CryptTests fills, so both share one collection.</summary>
    [Collection("Mono-Zertifikate")]
    public class MailBaseTests
    {
        private static MailBase Mail(string subject)
        {
            // The To list mixes semicolon and comma and ends in a comma; the first test expects
            // exactly two addresses from it, so the empty trailing entry yields no recipient.
            var mail = new MailBase("absender@example.org", "a@example.org; b@example.org,", subject, "Hallo Welt");
            mail.Add_CC("c@example.org");
            mail.Add_BCC("geheim@example.org");
            return mail;
        }

        [Fact]
        public void MessageWithRecipientsCopiesAndAttachmentsArrives()
        {
            using (var server = new SmtpTestServer(false))
            {
                var mail = Mail("Testmail");
                string file = Path.Combine(server.Dir, "anhang.txt");
                File.WriteAllText(file, "Inhalt der Datei");
                mail.AddAttachment(file);
                mail.AddAttachment(new MemoryStream(Encoding.ASCII.GetBytes("Inhalt des Streams")), "strom.txt");
                mail.AddReplyTo(new MailAddress("antwort@example.org"));
                mail.Priority = MailPriority.High;
                mail.BodyIsHtml = true;
                server.Send(mail);

                string text = server.Received();
                Assert.Contains("Subject: Testmail", text);
                Assert.Contains("Hallo Welt", text);
                // The envelope line must name all four recipients, the blind copy included, while
                // no Bcc header may appear in the stored text.
                Assert.Contains("X-RcptTo: a@example.org, b@example.org, c@example.org, geheim@example.org", text);
                Assert.Contains("To: a@example.org, b@example.org", text);
                Assert.Contains("Cc: c@example.org", text);
                Assert.DoesNotContain("Bcc:", text);
                Assert.Contains("Reply-To: antwort@example.org", text);
                Assert.Contains("X-Priority: 1", text);
                Assert.Contains("text/html", text);
                // Attachments arrive base64 encoded, so the file and stream contents are looked
                // for in that form.
                Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("Inhalt der Datei")), text);
                Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("Inhalt des Streams")), text);
            }
        }

        [Fact]
        public void SendWithoutHostThrows()
        {
            MailBase.SetSmtpHost(null);
            // Assert.Throws matches the exact type, so a plain Exception is expected, not a
            // subclass of it.
            Assert.Throws<Exception>(() => Mail("ohne Host").Send());
        }

        [Fact]
        public void StartTlsWithSelfSignedCertificateIsLetThroughWhenIgnored()
        {
            using (var server = new SmtpTestServer(true))
            {
                MailBase.SetSmtpAuthentication("test", "geheim");
                MailBase.UseSSL = true;
                MailBase.IgnoreCertificateValidation = true;
                try
                {
                    server.Send(Mail("Verschluesselt"));
                }
                finally
                {
                    // These resets run even when sending fails, because the settings are static
                    // and would otherwise reach the other tests of this class; the process-wide
                    // certificate callback is cleared as well.
                    MailBase.SetCredential(null);
                    MailBase.UseSSL = false;
                    MailBase.IgnoreCertificateValidation = false;
                    ServicePointManager.ServerCertificateValidationCallback = null;
                }
                Assert.Contains("Subject: Verschluesselt", server.Received());
            }
        }
    }

    /// <summary>tests/smtp_server.py on a free loopback port, with a Maildir in a folder of its own.</summary>
    public sealed class SmtpTestServer : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "telteto-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;
        private readonly int port;

        public SmtpTestServer(bool tls)
        {
            Directory.CreateDirectory(Dir);
            // Binding port 0 lets the system pick an unused port; the listener is stopped again so
            // the Python server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string args = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "smtp_server.py") + " " + port + " " + Path.Combine(Dir, "mail");
            if (tls)
            {
                // A self-signed certificate and key for localhost are made in Dir and then passed
                // to the server as two extra arguments.
                Tool.Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost -keyout key.pem -out cert.pem", Dir);
                args += " " + Path.Combine(Dir, "cert.pem") + " " + Path.Combine(Dir, "key.pem");
            }
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3", args)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            });
            // Reading the ready line blocks until the server reports it is listening, so no send
            // can start before that.
            Assert.Equal("ready", process.StandardOutput.ReadLine());
        }

        public void Send(MailBase mail)
        {
            MailBase.SetSmtpHost("127.0.0.1");
            MailBase.SmtpPort = port;
            mail.Send();
        }

        /// <summary>The one message that arrived, as the server stored it.</summary>
        public string Received() => File.ReadAllText(Directory.GetFiles(Path.Combine(Dir, "mail", "new")).Single());

        public void Dispose()
        {
            process.StandardInput.Close();
            // Closing standard input is the stop signal; a server that has not ended within ten
            // seconds is killed before its folder is deleted.
            if (!process.WaitForExit(10000)) process.Kill();
            Directory.Delete(Dir, true);
        }
    }
}

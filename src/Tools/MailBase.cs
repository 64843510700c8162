/*
 * Builds one mail message per instance from sender, recipient list, subject and body, and lets
 * callers add recipients, attachments and reply-to addresses and set format and priority. Send
 * then hands the message to an SmtpClient. Host, port, SSL, TLS 1.2, certificate handling,
 * delivery method and credentials are static and shared by every instance, so they must be set
 * before any Send, SetSmtpHost above all. Only the timeout is per instance. Send throws when no
 * host has been set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace TelteTo.Tools
{
    /// <summary>
    /// Schnittstelle um Mails einfach versenden zu können.
    /// </summary>
    public class MailBase
    {
        // ReSharper disable InconsistentNaming
        protected MailMessage m_Msg;

        /// <summary>
        /// Shared by all instances; while null, Send leaves the client's credential settings
        /// untouched.
        /// </summary>
        private static NetworkCredential nCredential = null;

        private static string smtpHost = null;

        private static int smtpPort = 25;

        private static bool useSSL = false;

        private static bool useTLS12 = false;

        private static bool ignoreCertificateValidation = false;

        private static bool deliveryMethodNetwork = false;

        /// <summary>
        /// Milliseconds, as SmtpClient.Timeout expects, so the default is 100 seconds.
        /// </summary>
        private int smtpTimeout = 100000;

        public MailBase(string from, string to, string subject, string text)
        {
            if (string.IsNullOrEmpty(to))
                throw new Exception("No recipients are provided!");
            List<string> lstAdditionalTo = null;
            var first = to;
            // Recipients may be separated by ';' or ','; commas become semicolons before
            // splitting. Entries are not trimmed; empty entries, such as one after a trailing
            // separator, are dropped.
            if (to.Contains(";") || to.Contains(","))
            {
                to = to.Replace(",", ";");
                lstAdditionalTo = new List<string>(to.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                first = lstAdditionalTo[0];
                lstAdditionalTo.RemoveAt(0);
            }
            // MailMessage parses both addresses here, so a malformed sender or first recipient
            // throws from the constructor.
            m_Msg = new MailMessage(from, first, subject, text);
            if (lstAdditionalTo != null && lstAdditionalTo.Count > 0)
            {
                Add_TO(lstAdditionalTo.ToArray());
            }
        }


        public void Send()
        {
            if (string.IsNullOrEmpty(smtpHost))
                throw new Exception("Kein SMTP Host angegeben!");

            var smtp = new SmtpClient();

            // The callback and protocol set here are process-wide ServicePointManager settings:
            // they affect every connection in the process and stay in place after the flags are
            // switched off.
            if (ignoreCertificateValidation)
                ServicePointManager.ServerCertificateValidationCallback = CheckCertificate;

            // Assignment replaces the allowed protocol set with TLS 1.2 alone.
            if (useTLS12)
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // When false, the client keeps its own default delivery method.
            if (deliveryMethodNetwork)
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;

            smtp.EnableSsl = useSSL;
            smtp.Port = smtpPort;
            smtp.Timeout = smtpTimeout;

            // bei eigenem Mail-Server:
            smtp.Host = smtpHost;
            if (nCredential != null)
            {
                Log.Debug("Using credentials, User: " + nCredential.UserName);
                smtp.UseDefaultCredentials = false;
                smtp.Credentials = nCredential;
            }

            Log.Debug($"smtp.Host: {smtp.Host}, smtp.Port: {smtp.Port}, smtp.EnableSsl: {smtp.EnableSsl}");
            // Blocks until the server accepts the message or the timeout passes; failures
            // propagate as exceptions.
            smtp.Send(m_Msg);
        }


        /// <summary>
        ///     Checks the server certificate and logs any validation errors
        /// </summary>
        private bool CheckCertificate(object sender, X509Certificate certificate, X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // Installed only with IgnoreCertificateValidation: policy errors are logged with the
            // subject, and the certificate is accepted all the same.
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            Log.Info(
                $"CheckCertificate, validation errors; Cert: {certificate?.Subject};  sslPolicyErrors: {sslPolicyErrors}");

            return true;
        }

        /// <summary>
        /// Each entry is added to the To collection; an invalid address throws and leaves earlier
        /// entries added.
        /// </summary>
        public void Add_TO(params string[] to)
        {
            foreach (var s in to)
            {
                m_Msg.To.Add(s);
            }
        }

        public void Add_CC(params string[] cc)
        {
            foreach (var s in cc)
                m_Msg.CC.Add(s);
        }

        public void Add_BCC(params string[] bcc)
        {
            foreach (var s in bcc)
                m_Msg.Bcc.Add(s);
        }

        public void AddAttachment(string file)
        {
            var att = new Attachment(file);
            AddAttachments(att);
        }

        /// <summary>
        /// The stream must stay readable until Send, when the message content is written out.
        /// </summary>
        public void AddAttachment(Stream stream, string name)
        {
            var att = new Attachment(stream, name);
            AddAttachments(att);
        }


        public void AddAttachments(params Attachment[] atts)
        {
            foreach (var att in atts)
                m_Msg.Attachments.Add(att);
        }


        public bool BodyIsHtml
        {
            get { return m_Msg.IsBodyHtml; }
            set { m_Msg.IsBodyHtml = value; }
        }

        public MailPriority Priority
        {
            get { return m_Msg.Priority; }
            set { m_Msg.Priority = value; }
        }

        public MailAddressCollection ReplyToList
        {
            get { return m_Msg.ReplyToList; }
        }

        public void AddReplyTo(MailAddress ma)
        {
            m_Msg.ReplyToList.Add(ma);
        }


        /// <summary>
        /// This and the following static settings are read at every Send, so changing them affects
        /// all instances, including ones already built.
        /// </summary>
        public static bool UseSSL
        {
            get { return useSSL; }
            set { useSSL = value; }
        }

        public static bool UseTLS12
        {
            get { return useTLS12; }
            set { useTLS12 = value; }
        }

        public static bool IgnoreCertificateValidation
        {
            get { return ignoreCertificateValidation; }
            set { ignoreCertificateValidation = value; }
        }

        public static bool DeliveryMethodNetwork
        {
            get { return deliveryMethodNetwork; }
            set { deliveryMethodNetwork = value; }
        }

        public int SmtpTimeout
        {
            get { return smtpTimeout; }
            set { smtpTimeout = value; }
        }

        public static int SmtpPort
        {
            get { return smtpPort; }
            set { smtpPort = value; }
        }


        /// <summary>
        /// Must be called before the first Send; a null or empty host makes Send throw.
        /// </summary>
        public static void SetSmtpHost(string host)
        {
            smtpHost = host;
        }

        public static void SetSmtpAuthentication(string user, string pw)
        {
            NetworkCredential nc = new NetworkCredential(user, pw);
            SetCredential(nc);
        }

        /// <summary>
        /// Passing null removes the credential, so later sends leave the client's credentials
        /// unset.
        /// </summary>
        public static void SetCredential(NetworkCredential cred)
        {
            nCredential = cred;
        }
    }
}

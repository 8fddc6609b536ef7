// Stand-in for the mail provider's SMTP server (plain stand-in): SmtpServer 11.1.0 on 127.0.0.1 at a free port,
// with STARTTLS on a self-signed certificate it makes (a test trusts exactly Certificate through
// ServicePointManager.ServerCertificateValidationCallback), any login accepted, and every message received kept in
// memory (from, to, subject, plain body text, login name).
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Mail;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace Servers
{
    /// <summary>One message as the SMTP stand-in received it.</summary>
    public sealed class ReceivedMail
    {
        public string From { get; internal set; }

        public IReadOnlyList<string> To { get; internal set; }

        public string Subject { get; internal set; }

        /// <summary>The text body (transfer encoding and charset decoded; the first text part of a multipart).</summary>
        public string Body { get; internal set; }

        /// <summary>The name the client logged in with (null without a login).</summary>
        public string User { get; internal set; }
    }

    public sealed class SmtpStandIn : IDisposable
    {
        private readonly List<ReceivedMail> messages = new List<ReceivedMail>();
        private readonly CancellationTokenSource stop = new CancellationTokenSource();

        private SmtpStandIn()
        {
            // The certificate is self-signed and valid from one day back to one year ahead. A real
            // provider's certificate chains to a public authority, so a client that checks
            // certificates in the usual way refuses this one unless it trusts it explicitly.
            Certificate = MakeCertificate();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            ISmtpServerOptions options = new SmtpServerOptionsBuilder()
                .ServerName("localhost")
                .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, Port)).IsSecure(false).AllowUnsecureAuthentication(false).Certificate(Certificate))
                .Build();
            var services = new SmtpServer.ComponentModel.ServiceProvider();
            services.Add(new Store(this));
            // Every user name and password is accepted here, unlike a real mail provider's SMTP
            // server, which refuses a login with wrong credentials. The name given is still
            // recorded as User on each message.
            services.Add(new DelegatingUserAuthenticator((user, password) => true));
            new SmtpServer.SmtpServer(options, services).StartAsync(stop.Token);
        }

        public static SmtpStandIn Start() => new SmtpStandIn();

        public int Port { get; }

        /// <summary>"127.0.0.1:port".</summary>
        public string Address => "127.0.0.1:" + Port;

        /// <summary>The self-signed certificate offered on STARTTLS.</summary>
        public X509Certificate2 Certificate { get; }

        /// <summary>Every message received, oldest first.</summary>
        public IReadOnlyList<ReceivedMail> Messages
        {
            get { lock (messages) return messages.ToArray(); }
        }

        public void Dispose() => stop.Cancel();

        private static X509Certificate2 MakeCertificate()
        {
            using RSA key = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
        }

        private sealed class Store : MessageStore
        {
            private readonly SmtpStandIn owner;

            public Store(SmtpStandIn owner) { this.owner = owner; }

            public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                (string subject, string body) = Mime.Read(Encoding.Latin1.GetString(buffer.ToArray()));
                var mail = new ReceivedMail
                {
                    From = transaction.From?.AsAddress(),
                    To = transaction.To.Select(t => t.AsAddress()).ToList(),
                    Subject = subject,
                    Body = body,
                    User = context.Authentication?.User
                };
                lock (owner.messages) owner.messages.Add(mail);
                // A message is only added to this in-memory list and answered with OK. Unlike a
                // real provider's server, it is never relayed or delivered to its recipients.
                return Task.FromResult(SmtpResponse.Ok);
            }
        }

        /// <summary>Just enough MIME for what System.Net.Mail sends: headers, encoded words, base64 and
        /// quoted-printable bodies, charsets, multipart (first text/plain part).</summary>
        private static class Mime
        {
            internal static (string subject, string body) Read(string raw)
            {
                (Dictionary<string, string> headers, string body) = Split(raw);
                return (Words(headers.GetValueOrDefault("subject", "")), Body(headers, body));
            }

            private static (Dictionary<string, string>, string) Split(string raw)
            {
                int end = raw.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                string head = end < 0 ? raw : raw.Substring(0, end);
                string body = end < 0 ? "" : raw.Substring(end + 4);
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string line in Regex.Replace(head, "\r\n[ \t]+", " ").Split("\r\n"))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0) headers.TryAdd(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                }
                return (headers, body);
            }

            private static string Param(string header, string name)
            {
                Match m = Regex.Match(header ?? "", name + "\\s*=\\s*\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
                return m.Success ? m.Groups[1].Value.Trim() : null;
            }

            private static string Body(Dictionary<string, string> headers, string body)
            {
                string type = headers.GetValueOrDefault("content-type", "text/plain");
                if (type.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
                {
                    string boundary = "--" + Param(type, "boundary");
                    var parts = body.Split(boundary).Skip(1).TakeWhile(p => !p.StartsWith("--")).Select(p => Split(p.TrimStart('\r', '\n'))).ToList();
                    var part = parts.FirstOrDefault(p => p.Item1.GetValueOrDefault("content-type", "text/plain").StartsWith("text/plain", StringComparison.OrdinalIgnoreCase));
                    if (part.Item1 == null) part = parts.FirstOrDefault();
                    return part.Item1 == null ? "" : Body(part.Item1, part.Item2);
                }
                string transfer = headers.GetValueOrDefault("content-transfer-encoding", "7bit").ToLowerInvariant();
                byte[] bytes = transfer == "base64" ? Convert.FromBase64String(Regex.Replace(body, "\\s", ""))
                    : transfer == "quoted-printable" ? QuotedPrintable(body, false)
                    : Encoding.Latin1.GetBytes(body);
                return Charset(Param(type, "charset")).GetString(bytes).TrimEnd('\r', '\n');
            }

            private static Encoding Charset(string name)
            {
                try
                {
                    return name == null || name.Equals("us-ascii", StringComparison.OrdinalIgnoreCase) ? Encoding.UTF8 : Encoding.GetEncoding(name);
                }
                catch (ArgumentException)
                {
                    return Encoding.UTF8;
                }
            }

            private static byte[] QuotedPrintable(string text, bool underscoreIsSpace)
            {
                var bytes = new List<byte>();
                text = text.Replace("=\r\n", "");
                for (int i = 0; i < text.Length; i++)
                {
                    if (text[i] == '=' && i + 2 < text.Length && Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2]))
                    {
                        bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
                        i += 2;
                    }
                    else
                    {
                        bytes.Add(underscoreIsSpace && text[i] == '_' ? (byte)' ' : (byte)text[i]);
                    }
                }
                return bytes.ToArray();
            }

            private static string Words(string header)
            {
                header = Regex.Replace(header, @"(\?=)\s+(=\?)", "$1$2");
                return Regex.Replace(header, @"=\?([^?]+)\?([BbQq])\?([^?]*)\?=", m =>
                {
                    byte[] bytes = char.ToUpperInvariant(m.Groups[2].Value[0]) == 'B' ? Convert.FromBase64String(m.Groups[3].Value) : QuotedPrintable(m.Groups[3].Value, true);
                    return Charset(m.Groups[1].Value).GetString(bytes);
                });
            }
        }
    }
}

// Stands in for the mail server the app's log e-mail goes to (Custom/EmailCustom): the SMTP that
// System.Net.Mail.SmtpClient speaks (EHLO, STARTTLS, AUTH LOGIN, MAIL, RCPT, DATA, QUIT). It makes
// a certificate for the host it listens on at start and writes its public part to CertificateFile,
// for the client to trust; it takes a login only over TLS and mail only after a login, and stores
// each message (sender, recipients, subject, decoded body) as a text file in its folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace ZalnoTec.Hub
{
    public sealed class MailServer : IDisposable
    {
        readonly string host;
        readonly TcpListener listener;
        readonly X509Certificate2 certificate;
        int count;

        /// <summary>Listens on host:port (port 0: a free one); the messages go to folder.</summary>
        public MailServer(string host, int port, string folder)
        {
            this.host = host;
            Folder = Directory.CreateDirectory(folder).FullName;
            certificate = MakeCertificate(host);
            CertificateFile = Path.Combine(Folder, "certificate.pem");
            File.WriteAllText(CertificateFile, certificate.ExportCertificatePem());
            listener = new TcpListener(Dns.GetHostAddresses(host)[0], port);
            listener.Start();
            Task.Run(Accept);
        }

        public string Folder { get; }

        /// <summary>The certificate (PEM, without its key) the client must trust, e.g. through SSL_CERT_FILE.</summary>
        public string CertificateFile { get; }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Dispose() => listener.Stop();

        static X509Certificate2 MakeCertificate(string host)
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            if (IPAddress.TryParse(host, out var address))
                names.AddIpAddress(address);
            else
                names.AddDnsName(host);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddYears(1));
        }

        async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { return; }
                _ = Task.Run(async () =>
                {
                    try { await Serve(client.GetStream()); }
                    catch (Exception e) { Console.WriteLine("Mail: " + e.Message); }
                    finally { client.Dispose(); }
                });
            }
        }

        async Task Serve(Stream stream)
        {
            var reader = new StreamReader(stream, Encoding.UTF8);
            bool secure = false, loggedIn = false;
            string sender = null;
            var recipients = new List<string>();
            async Task Reply(string text)
            {
                var bytes = Encoding.UTF8.GetBytes(text + "\r\n");
                await stream.WriteAsync(bytes);
                await stream.FlushAsync();
            }

            await Reply("220 " + host + " ESMTP");
            string line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                switch (words.FirstOrDefault()?.ToUpperInvariant())
                {
                    case "EHLO":
                        await Reply("250-" + host + "\r\n" + (secure ? "250 AUTH LOGIN" : "250 STARTTLS"));
                        break;
                    case "STARTTLS":
                        await Reply("220 Ready to start TLS");
                        var tls = new SslStream(stream);
                        await tls.AuthenticateAsServerAsync(certificate);
                        stream = tls;
                        reader = new StreamReader(stream, Encoding.UTF8);
                        secure = true;
                        break;
                    case "AUTH" when !secure:
                        await Reply("530 Must issue a STARTTLS command first");
                        break;
                    case "AUTH" when words.Length > 1 && words[1].ToUpperInvariant() == "LOGIN":
                        if (words.Length < 3)
                        {
                            await Reply("334 " + Convert.ToBase64String(Encoding.ASCII.GetBytes("Username:")));
                            await reader.ReadLineAsync();
                        }
                        await Reply("334 " + Convert.ToBase64String(Encoding.ASCII.GetBytes("Password:")));
                        // The username and password lines are read and dropped, so any login
                        // succeeds, unlike a real SMTP server, which checks them and answers 535
                        // when they are wrong.
                        await reader.ReadLineAsync();
                        loggedIn = true;
                        await Reply("235 Authentication successful");
                        break;
                    case "MAIL" when !loggedIn:
                        await Reply("530 Authentication required");
                        break;
                    case "MAIL":
                        sender = Address(line);
                        recipients.Clear();
                        await Reply("250 OK");
                        break;
                    case "RCPT" when sender != null:
                        recipients.Add(Address(line));
                        await Reply("250 OK");
                        break;
                    case "DATA" when recipients.Count > 0:
                        await Reply("354 End data with <CR><LF>.<CR><LF>");
                        var data = new StringBuilder();
                        // If the connection closes before the lone dot, the partial message is
                        // still stored, whereas a real server discards a transaction cut short.
                        while ((line = await reader.ReadLineAsync()) != null && line != ".")
                            data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        Store(sender, recipients, data.ToString());
                        sender = null;
                        await Reply("250 OK");
                        break;
                    case "RSET":
                        sender = null;
                        await Reply("250 OK");
                        break;
                    case "NOOP":
                        await Reply("250 OK");
                        break;
                    case "QUIT":
                        await Reply("221 Bye");
                        return;
                    default:
                        await Reply("503 Bad command or sequence");
                        break;
                }
            }
        }

        static string Address(string line) => Regex.Match(line, "<([^>]*)>").Groups[1].Value;

        void Store(string sender, List<string> recipients, string data)
        {
            var (headers, body) = Split(data);
            var text = new StringBuilder();
            text.Append("From: ").Append(sender).Append('\n');
            text.Append("To: ").Append(string.Join(", ", recipients)).Append('\n');
            text.Append("Subject: ").Append(DecodeWords(Header(headers, "Subject"))).Append("\n\n");
            Body(headers, body, text);
            string file = Path.Combine(Folder, $"message-{Interlocked.Increment(ref count):D4}.txt");
            File.WriteAllText(file, text.ToString());
            Console.WriteLine("Mail: message from " + sender + " to " + recipients.Count + " recipients stored in " + file);
        }

        /// <summary>The MIME part's headers (unfolded) and its body.</summary>
        static (string, string) Split(string part)
        {
            int end = part.IndexOf("\r\n\r\n");
            string headers = end < 0 ? part : part.Substring(0, end);
            return (Regex.Replace(headers, @"\r\n[ \t]+", " "), end < 0 ? "" : part.Substring(end + 4));
        }

        static string Header(string headers, string name) =>
            Regex.Match(headers, "^" + name + @":\s*(.*)$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups[1].Value.Trim();

        static string Parameter(string header, string name) =>
            Regex.Match(header, name + @"=""?([^"";]*)", RegexOptions.IgnoreCase).Groups[1].Value;

        /// <summary>Appends the decoded text of the part, or of each part of a multipart one.</summary>
        static void Body(string headers, string body, StringBuilder text)
        {
            string type = Header(headers, "Content-Type");
            if (type.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
            {
                string boundary = "--" + Parameter(type, "boundary");
                foreach (var part in body.Split(boundary).Skip(1).TakeWhile(p => !p.StartsWith("--")))
                {
                    var (partHeaders, partBody) = Split(part.TrimStart('\r', '\n'));
                    Body(partHeaders, partBody, text);
                }
                return;
            }
            string charset = Parameter(type, "charset");
            var encoding = charset == "" ? Encoding.UTF8 : Encoding.GetEncoding(charset);
            string transfer = Header(headers, "Content-Transfer-Encoding").ToLowerInvariant();
            string decoded = transfer == "base64" ? encoding.GetString(Convert.FromBase64String(body))
                : transfer == "quoted-printable" ? encoding.GetString(QuotedPrintable(body.Replace("=\r\n", ""), false))
                : body;
            if (text.Length > 0 && text[text.Length - 1] != '\n')
                text.Append('\n');
            text.Append(decoded).Append('\n');
        }

        /// <summary>Decodes RFC 2047 words (=?charset?B|Q?text?=), as in a subject.</summary>
        static string DecodeWords(string value) =>
            Regex.Replace(Regex.Replace(value, @"\?=\s+=\?", "?==?"), @"=\?([^?]+)\?([BbQq])\?([^?]*)\?=", m =>
                Encoding.GetEncoding(m.Groups[1].Value).GetString(char.ToUpperInvariant(m.Groups[2].Value[0]) == 'B'
                    ? Convert.FromBase64String(m.Groups[3].Value) : QuotedPrintable(m.Groups[3].Value, true)));

        static byte[] QuotedPrintable(string text, bool underscoreIsSpace)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '=' && i + 2 < text.Length && Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2]))
                {
                    bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                    bytes.AddRange(Encoding.UTF8.GetBytes(underscoreIsSpace && text[i] == '_' ? " " : text[i].ToString()));
            }
            return bytes.ToArray();
        }
    }
}

/*
 * Sends one email over SMTP from a fixed sender account, using TLS to port 587 of a fixed host
 * unless the ZALNOTEC_SMTP variable gives another host and port. The main recipient, any extra To
 * addresses and one optional attachment all go into a single MailMessage. It returns true once
 * SmtpClient.Send returns, and false when an SmtpException is caught. Other exceptions reach the
 * caller, such as a FormatException from MailAddress for a malformed address.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using ZalnoTec.Class;

namespace ZalnoTec.Custom
{
    public static class EmailCustom
    {
        private const string rementente = "noreply@mailer.example";
        private const string senha = "YOUR_SMTP_PASSWORD";
        private const string host = "smtp-legacy.office365.com";
        private const int porta = 587;

        public static bool Send(string destinatario, string assunto, string body, bool IsBodyHtml = false, Attachment attachment = null, List<string> destinariosExtras = null)
        {
            try
            {
                var addressRemetente = new MailAddress(rementente, rementente);
                var addressDestinatario = new MailAddress(destinatario, destinatario);

                var smtp = new SmtpClient();
                smtp.Credentials = new NetworkCredential(addressRemetente.Address, senha);
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                // ZALNOTEC_SMTP=host:port points the mail at another server (a stand-in on this machine).
                var servidor = Environment.GetEnvironmentVariable("ZALNOTEC_SMTP")?.Split(':');
                // The variable must have the host:port form. For example, "localhost:2525" gives
                // host localhost and port 2525. Without a colon, or with a non-numeric port, the
                // index or int.Parse throws, and the SmtpException handler does not catch it.
                smtp.Host = servidor?[0] ?? host;
                smtp.Port = servidor != null ? int.Parse(servidor[1]) : porta;
                smtp.EnableSsl = true;
                smtp.UseDefaultCredentials = false;

                var mailMessage = new MailMessage(addressRemetente.Address, addressDestinatario.Address, assunto, body);
                mailMessage.IsBodyHtml = IsBodyHtml;

                if (!DratevikExtend.isEmptyOrNull(destinariosExtras))
                {
                    destinariosExtras.ForEach(email =>
                    {
                        mailMessage.To.Add(email);
                    });
                }

                if (attachment != null)
                    mailMessage.Attachments.Add(attachment);
                smtp.Send(mailMessage);

                return true;
            }
            catch (SmtpException e)
            {
                Console.WriteLine(e.Message);
            }

            return false;
        }
    }
}

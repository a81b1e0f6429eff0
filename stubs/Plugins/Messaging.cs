// Stands in for the Plugin.Messaging package (Xam.Plugins.Messaging, Android): sending an
// e-mail prints one line.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Messaging
{
    public class EmailMessage
    {
        public List<string> To { get; } = new List<string>();
        public string Subject { get; set; }
        public string Message { get; set; }
        public List<Java.IO.File> Attachments { get; } = new List<Java.IO.File>();
    }

    public class EmailMessageBuilder
    {
        readonly EmailMessage email = new EmailMessage();

        public EmailMessageBuilder To(string to)
        {
            email.To.Add(to);
            return this;
        }

        public EmailMessageBuilder Subject(string subject)
        {
            email.Subject = subject;
            return this;
        }

        public EmailMessageBuilder Body(string body)
        {
            email.Message = body;
            return this;
        }

        public EmailMessageBuilder WithAttachment(Java.IO.File file)
        {
            email.Attachments.Add(file);
            return this;
        }

        public EmailMessage Build()
        {
            return email;
        }
    }

    public class EmailTask
    {
        /// <summary>
        /// Always true in this stub; the real plugin reports whether the device can send e-mail.
        /// </summary>
        public bool CanSendEmail => true;

        public void SendEmail(EmailMessage email)
        {
            Console.WriteLine("E-mail to " + string.Join(", ", email.To) + ": " + email.Subject + " - " + email.Message
                + string.Concat(email.Attachments.Select(a => " [" + a.Path + "]")));
        }
    }

    public class CrossMessaging
    {
        public static CrossMessaging Current { get; } = new CrossMessaging();

        public EmailTask EmailMessenger { get; } = new EmailTask();
    }
}

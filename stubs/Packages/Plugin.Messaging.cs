// Stand-in for Plugin.Messaging (Xam.Plugins.Messaging): e-mail. A mail account is always set up; an e-mail
// sent is written to the outbox with its attachments.
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Messaging
{
    public interface IEmailMessage
    {
    }

    public class CrossMessaging
    {
        public static CrossMessaging Current { get; } = new CrossMessaging();

        public EmailTask EmailMessenger { get; } = new EmailTask();
    }

    public class EmailTask
    {
        public bool CanSendEmail => true;

        public void SendEmail(IEmailMessage email)
        {
            // Only messages made by EmailMessageBuilder pass this cast; any other IEmailMessage
            // fails with InvalidCastException, where the library reads the message through its
            // interface.
            var m = (EmailMessageBuilder.Message)email;
            var text = $"to: {string.Join(", ", m.To)}\nsubject: {m.Subject}\n"
                + string.Concat(m.Attachments.Select(a => $"attachment: {a.Path} ({a.Type})\n")) + "\n" + m.Body;
            StandIn.Outbox.Send("email", text, m.Attachments.Select(a => a.Path).ToArray());
        }
    }

    public class EmailMessageBuilder
    {
        internal class Message : IEmailMessage
        {
            public List<string> To = new List<string>();
            public string Subject = "", Body = "";
            public List<(string Path, string Type)> Attachments = new List<(string, string)>();
        }

        readonly Message message = new Message();

        public EmailMessageBuilder To(string to)
        {
            if (!string.IsNullOrWhiteSpace(to))
                message.To.Add(to);
            return this;
        }

        public EmailMessageBuilder Subject(string subject) { message.Subject = subject ?? ""; return this; }

        public EmailMessageBuilder Body(string body) { message.Body = body ?? ""; return this; }

        public EmailMessageBuilder WithAttachment(string filePath, string contentType)
        {
            message.Attachments.Add((filePath, contentType));
            return this;
        }

        public IEmailMessage Build() => message;
    }
}

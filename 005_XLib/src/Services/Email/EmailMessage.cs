using System.Collections.Generic;

namespace XLib.Services.Email
{
    /// <summary>
    /// An email for IEmail.ComposeAsync to open in the user's mail app.
    /// </summary>
    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public EmailBodyFormat BodyFormat { get; set; } = EmailBodyFormat.PlainText;
        public List<string> To { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    /// <summary>
    /// A file attached to an EmailMessage.
    /// </summary>
    public class EmailAttachment
    {
        public string FullPath { get; }

        public EmailAttachment(string fullPath)
        {
            FullPath = fullPath;
        }
    }

    /// <summary>
    /// The registered email service.
    /// </summary>
    public static class Email
    {
        public static IEmail Default => XServices.Get<IEmail>();
    }
}

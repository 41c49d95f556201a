using System.Threading.Tasks;

namespace XLib.Services.Email
{
    /// <summary>
    /// Explicit values pin the numeric form, so renumbering changes any stored or converted format
    /// value.
    /// </summary>
    public enum EmailBodyFormat
    {
        PlainText = 0,
        Html = 1
    }

    /// <summary>
    /// Email interface
    /// </summary>
    public interface IEmail
    {
        /// <summary>
        /// Compose email
        /// </summary>
        /// <param name="message">Email message</param>
        Task ComposeAsync( EmailMessage message );
    }
}

/*
 * Defines the exception reporting that a QR code payload is longer than the standard allows for
 * the chosen error correction level and encoding mode. The message includes the byte limit.
 */
namespace XLib.Drawing.QRCoder.Exceptions
{
    public class DataTooLongException : System.Exception
    {
        public DataTooLongException(string eccLevel, string encodingMode, int maxSizeByte): 
            base($"The given payload exceeds the maximum size of the QR code standard. The maximum size allowed for the choosen paramters (ECC level={eccLevel}, EncodingMode={encodingMode}) is {maxSizeByte} byte.")
        {
        }

        /// <summary>
        /// This overload also puts the fixed version that was requested into the message.
        /// </summary>
        public DataTooLongException(string eccLevel, string encodingMode, int requestedVersion, int maxSizeByte) :
            base($"The given payload exceeds the maximum size of the QR code standard. The maximum size allowed for the choosen paramters (ECC level={eccLevel}, EncodingMode={encodingMode}, FixedVersion={requestedVersion}) is {maxSizeByte} byte.")
        {
        }
    }
}

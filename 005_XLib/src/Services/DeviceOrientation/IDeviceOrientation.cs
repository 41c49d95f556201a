using XLib.Views;

namespace XLib.Services.DeviceOrientation
{
    /// <summary>
    /// Device orientation interface
    /// </summary>
    public interface IDeviceOrientation
    {
        /// <summary>
        /// Get current device orientation
        /// </summary>
        XOrientation CurrentOrientation { get; }

        /// <summary>
        /// Change current device orientation
        /// </summary>
        /// <param name="value">Device orientation</param>
        void ChangeOrientation( XOrientation value );
    }
}

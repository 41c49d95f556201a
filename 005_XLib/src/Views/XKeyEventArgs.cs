using System;

namespace XLib.Views
{
    public class XKeyEventArgs : EventArgs
    {
        public XKeyEventArgs(XKeys key)
        {
            Key = key;
            // A new event never suppresses the key; a handler has to opt in.
            SuppressKey = false;
        }

        /// <summary>
        /// The key that was pressed.
        /// </summary>
        public XKeys Key { get; private set; }

        /// <summary>
        /// Normally false. By setting this to true, the caller can indicate that further processing of the key press should be suppressed by the native layer.
        /// </summary>
        public bool SuppressKey { get; set; }
    }
}

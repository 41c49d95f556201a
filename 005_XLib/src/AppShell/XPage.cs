using System;
using XLib.Views;

namespace XLib.AppShell
{
    /// <summary>
    /// Single-content page
    /// </summary>
    public class XPage : XContentView
    {
        /// <summary>
        /// Page title
        /// </summary>
        public virtual string? Title { get; set; } = default;

        /// <summary>
        /// Called when page (further appearing animation, if any) is appearing
        /// </summary>
        public virtual void OnAppearing()
        {
        }

        /// <summary>
        /// Called when page (further disappearing animation, if any) is disappearing
        /// </summary>
        public virtual void OnDisappearing()
        {
        }
    }
}

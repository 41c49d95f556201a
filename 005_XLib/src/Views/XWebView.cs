using System;
using System.Text;
using XLib.Native.Views;

namespace XLib.Views
{
   /// <summary>
   /// A view that shows HTML through a lazily created native web view and reports page events
   /// through HtmlEvent.
   /// </summary>
   public class XWebView : XView
   {
      public enum HtmlEventType
      {
         DocumentCompleted,
         LinkClick,
         Scroll,
      }

      /// <summary>
      /// Which fields are set depends on the constructor: scroll events carry ScrollY, link clicks
      /// carry the element fields.
      /// </summary>
      public class HtmlEventArgs : EventArgs
      {
         public HtmlEventType EventType;
         public string ElementId;
         public string ElementText;
         public string ElementHRef;     // <a href="(Url)>
         /// <summary>
         ///   An offset from the top of the document.
         ///   This should not be in screen coordinates because the UI engineer does
         ///   not decide on the kind of screen scaling being used - the user does via
         ///   the device's UI.
         /// </summary>
         public int ScrollY;
         public bool Handled;

         public HtmlEventArgs(HtmlEventType eventType)
         {
            EventType = eventType;
         }

         public HtmlEventArgs(HtmlEventType eventType, int scrollY)
         {
            EventType = eventType;
            ScrollY = scrollY;
         }

         public HtmlEventArgs(HtmlEventType eventType, string elementId, string elementText, string elementHRef)
         {
            EventType = eventType;
            ElementId = elementId;
            ElementText = elementText;
            ElementHRef = elementHRef;
         }
      }

      public static readonly string HRefSchemePrefix = "def:";
      INativeWebView _nativeWebView = null;

      /// <summary>
      ///   For debugging scrolling, the native WebView can raise a JsEventScroll event
      ///   any time it thinks it's been scrolled. But because the native webview receives scroll
      ///   position updates that are the result of calling ScrollTo, JsEventScroll can occur multiple
      ///   times after one call to ScrollTo.  For example, while scrolling to x=0, y=100, when the y=60
      ///   update is received JsEventScroll can be raised by both the ScrollTo call and the update.
      ///   There is no harm in the double-raising behavior because the repositioning of the
      ///   scroll position sent to XWebView will be consistent.<br/>
      ///
      ///   If you are debugging, however, you want to see that there was really only one
      ///   scroll.   In this scenario the native web view doesn't know that the scroll is
      ///   the result of a call to ScrollTo, and so it raises the generic JsEventScroll event.<br/>
      ///
      ///   This property turns on my call to the native ScrollTo method, and tells
      ///   it to suppress the raising of what appear to be unintentional JsEventScroll events.
      /// </summary>
      public bool RaiseNonUserScrollEvents;

      public event EventHandler<HtmlEventArgs> HtmlEvent;

      /// <summary>
      /// On Windows the prefix is null, so callers must handle a null prefix.
      /// </summary>
      static XWebView()
      {
         if (XPlatform.IsWindows)
            HRefSchemePrefix = null;
      }

      public XWebView(string name = "WebView") : base(name)
      {
         FillParent = true;
      }

      public override INativeView NativeView
      {
         get
         {
            // Created on first access, so any read of NativeView, including the scroll methods,
            // creates the native view.
            if (_nativeWebView == null)      // We construct it for you
               _nativeWebView = XPlatform.NativeViews.CreateWebView(this);

            return _nativeWebView;
         }
      }

      public bool IsNativeViewCreated => _nativeWebView != null;


      public void ScrollToElement(string id)
      {
         var nativeWebView = NativeView as INativeWebView;
         if (!XLog.AssertNotNull(nativeWebView, nameof(nativeWebView)))
            return;

         try
         {
            // id is captured and used when the posted action runs.
            PostToUIThread(() => nativeWebView.ScrollToElement(id));
         }
         catch (Exception e)
         {
            XLog.Error(e);
         }
      }

      public void ScrollToY(int scrollY)
      {
         var nativeWebView = NativeView as INativeWebView;
         if (!XLog.AssertNotNull(nativeWebView, nameof(nativeWebView)))
            return;

         try
         {
            PostToUIThread(() => nativeWebView.ScrollToY(scrollY));
         }
         catch (Exception e)
         {
            XLog.Error(e);
         }
      }

      public virtual void OnHtmlEvent(HtmlEventArgs e)
      {
         HtmlEvent?.Invoke(this, e);
      }

      /// <summary>
      /// Plain unless both '&lt;' and '&gt;' appear anywhere; "a &lt; b" is plain, "a &lt; b &gt;
      /// c" is treated as HTML. Null or empty is plain.
      /// </summary>
      public static bool IsPlainText(string text)
      {
         return String.IsNullOrEmpty(text) || !text.Contains('<') || !text.Contains('>');
      }

      /// <summary>
      /// text is inserted without encoding, so any markup in it stays markup; null appends nothing
      /// and gives an empty paragraph.
      /// </summary>
      public static string PlainTextToHtml(string text)
      {
         var sb = new StringBuilder();
         sb.Append("<html><head><meta name='viewport' content='width=device-width, initial-scale=1, user-scalable=yes'></head><body><p>");
         sb.Append(text);
         sb.Append("</p></body></html>");
         return sb.ToString();
      }
   }
}

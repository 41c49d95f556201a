/*
 * A web view whose native control is built by the platform factory on first NativeView access.
 * Source is read and written through GetString and Set under the key "Source". ShowTextMonospace
 * stores HTML-encoded text in Text inside a pre block.
 */
using System.Net;
using XLib.Native.Views;

namespace XLib.Views
{
   public class XWebView2 : XView
   {
      XLib.Native.Views.INativeWebView2 _nativeWebView2 = null;

      public XWebView2(string name = "WebView2") : base(name)
      {
         FillParent = true;
      }

      public override INativeView NativeView
      {
         get
         {
            if (_nativeWebView2 == null)      // We construct it for you
               _nativeWebView2 = XPlatform.NativeViews.CreateWebView2(this);
            return _nativeWebView2;
         }
      }

      public bool IsNativeViewCreated => _nativeWebView2 != null;

      public string Source
      {
         get => GetString("", "Source");
         set => Set(value, "Source");
      }

      public void Refresh()
      {
         // Does nothing until NativeView has created the control.
         _nativeWebView2?.Refresh();
      }

      public void ShowTextMonospace(string text)
      {
         Text = TextToHtmlMonospace(text);
      }

      /// <summary>
      /// Encoding stops markup from being interpreted. For example, a&lt;b becomes a&amp;lt;b, and
      /// null becomes an empty pre block.
      /// </summary>
      public static string TextToHtmlMonospace(string text)
      {
         var fullHtml = $"<html><head><meta name='viewport' content='width=device-width, initial-scale=1, user-scalable=yes'></head>" +
             "\n" +
             "<pre>" +
             "\n" +
             $"{WebUtility.HtmlEncode(text ?? string.Empty)}" +
             "\n" +
             "</pre></html>";
         return fullHtml;
      }
}
}

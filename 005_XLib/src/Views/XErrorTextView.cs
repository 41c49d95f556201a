/*
 * Shows an error message in a bordered box that is visible only while its Text is non-empty, with
 * a Details button beside it and, when the platform has a clipboard, a Copy button. Text can be
 * bound to a property of another object, so the box appears and disappears as that property
 * changes. Both buttons build one report from Text, the optional Exception, and app and platform
 * details; Copy adds framing lines.
 */
using System;
using System.Drawing;
using System.Text;

namespace XLib.Views
{
	public class XErrorTextView : XTableLayoutView
	{
		public XErrorTextView(XObject monitoredObject = null, string monitoredProperty = null)
		{
			Visible = false;
			BackColor = Color.White;
			BordersAll = 1;
			BorderColor = Color.Firebrick;
			Padding = new XLib.Drawing.XThickness(6, 6, 3, 6);
			SetCellView(0, 0, CreateErrorMessageView(), XContentAlignment.TopLeft);
			SetCellView(0, 1, CreateButtons(), XContentAlignment.TopRight);
			SetColumnWidths(-2, -1);

			// The converter maps null or an empty string to false and any other value to true.
			BindToSource(nameof(Visible), this, nameof(Text), t =>
			{
				return !string.IsNullOrEmpty(t != null ? t.ToString() : null);
			});

			// The binding needs both the object and the property name; if either is missing, the
			// caller sets Text.
			if (monitoredObject != null && monitoredProperty != null)
			{
				BindToSource(nameof(Text), monitoredObject, monitoredProperty);
			}
		}

		public Exception Exception
		{
			get { return Get<Exception>(); }
			set { Set(value); }
		}

		private XView CreateErrorMessageView()
		{
			XTextView errorView = new XTextView()
			{
				WidthFillParent = true,
				TextAlign = XContentAlignment.MiddleLeft,
				ForeColor = Color.Firebrick,
			};
			errorView.FontSize *= 0.8f;
			errorView.BindToSource(nameof(errorView.Text), this, nameof(Text));
			return errorView;
		}

		private XView CreateButtons()
		{
			XView ThinButton(string label, Action handler)
			{
				XCustomButton button = new XCustomButton(label, handler);
				button.FontSize *= 0.8F;
				button.Padding = new XLib.Drawing.XThickness(6, 3);
				button.Margins = new XLib.Drawing.XThickness(3, 3, 3, 9);
				button.WidthFillParent = true;
				return button;
			}

			XTableLayoutView detailsButtons = new XTableLayoutView();

			// "Details" button
			XView detailsButton = ThinButton("Details", ShowDetails);
			detailsButtons.SetCellView(0, 0, detailsButton);

			// "Copy" button
			if (XPlatform.Native.SupportsClipboard)
			{
				// Copy sits in the second row under Details and is never created without clipboard
				// support.
				XView copyButton = ThinButton("Copy", CopyDetails);
				detailsButtons.SetCellView(1, 0, copyButton);
			}
			return detailsButtons;
		}

		private void ShowDetails()
		{
			XMessageBox.ShowMessage(GetDetails(), "Error Details");
		}

		private void CopyDetails()
		{
			if (XPlatform.Native.SupportsClipboard)
			{
				XPlatform.Native.SetClipboardTextAsync(GetDetails(true));
				XPlatform.NotificationMessage("Details copied to Clipboard");
			}
		}

		private string GetDetails(bool formatAsMultiLine = false)
		{
			StringBuilder text = new StringBuilder();
			// Only the clipboard copy gets header and footer lines; the Details message box shows
			// the body alone.
			if (formatAsMultiLine)
				text.AppendLine("--- Error Details ---");
			// The exception's full ToString, including its stack trace, follows the message only
			// when Exception is set.
			text.AppendLine(Text);
			if (Exception != null)
			{
				text.AppendLine();
				text.AppendLine(Exception.ToString());
			}

			text.AppendLine();
			text.AppendLine(XPlatform.Application.AppLongName);
			text.AppendLine($"Version: {XPlatform.AppVersion}");
			text.AppendLine($"Language: {System.Globalization.CultureInfo.CurrentCulture.EnglishName}");
			text.AppendLine($"Time Zone: {TimeZoneInfo.Local.DisplayName}");
			if (XPlatform.Native.OSVersion != null)
				text.AppendLine($"OS Version: {XPlatform.Native.OSVersion}");
			text.AppendLine($"Private App Files: {XPlatform.FileSystem.PrivateAppStoragePath}");
			text.AppendLine($"Public App Files:  {XPlatform.FileSystem.PublicAppStoragePath}");

			if (formatAsMultiLine)
				text.AppendLine("---");

			return text.ToString();
		}
	}
}

/*
 * Builds an about screen with the app logo beside a stack of app details, a clickable
 * privacy-policy line, and an error-log button underneath, all inside a vertically scrolling
 * table. The button bar holds a What's New button and OK. Clicks on the What's New button and the
 * privacy line are routed through OnUIEvent, while the error-log button has its own handler that
 * shows recent logged errors in a message box.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Views.ControlViews;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.ToolViews
{
	public partial class XAboutView : XControlBaseView
	{
		public XAboutView(ViewModels.XControlsViewModel controlsViewModel)
			: base("AboutView", controlsViewModel)
		{
			SuspendLayout();

			// Text lines are indented on the left by twice the font size; for example, a font size
			// of 10 gives a 20-pixel indent.
			var textMargins = new XThickness((int) FontSize * 2, 0, 0, 0);
			var smallFontSize = FontSize * 0.8f;

			var logo = App.AppIcon;
			XLog.AssertEqual(logo.Width, 512, "logo.Width");
			XLog.AssertEqual(logo.Height, 512, "logo.Height");
			// The 512x512 icon is drawn at four times the font pixel size, so a 16-pixel font
			// gives a 64x64 logo.
			var logoSize = FontSizePixels * 4;
			var logoView = new XBitmapView
			               {
				               Image = logo,
				               OverrideImageSize = new Size(logoSize, logoSize)
			               };

			var tableAppInfo = new XLinearLayoutView();

			XTextView txtView = NewTextView(XPlatform.AppLongName, FontSize, textMargins);
			txtView.Font.Bold = true;
			tableAppInfo.Add(txtView);
			tableAppInfo.Add(NewTextView(string.Format("Version {0}", XPlatform.AppVersion), smallFontSize, textMargins));
			tableAppInfo.Add(NewTextView("Developed by Jane Roe", smallFontSize, textMargins));
			tableAppInfo.Add(NewTextView(XPlatform.AppCopyright, smallFontSize, textMargins));

			// A top margin of one font size separates the link from the lines above. It is kept in
			// a field so that OnUIEvent can recognise it by reference.
			_txtPrivacyPolicy = NewTextView("Privacy Policy", smallFontSize, new XThickness((int) FontSize * 2, (int) FontSize, 0, 0));
			_txtPrivacyPolicy.ForeColor = Color.Blue;
			tableAppInfo.Add(_txtPrivacyPolicy);

			// put the icon and the text at the top
			var mainTable = new XTableLayoutView();
			mainTable.DefaultCellAlignment = XTableCellAlignment.Top;
			mainTable.SetCellView(0, 0, logoView);
			mainTable.SetCellView(0, 1, tableAppInfo);
			mainTable.Margins = new XThickness((int) FontSize * 2);

			// error log button
			var btnErrorLog = new XCustomButton("Error Log");
			btnErrorLog.Margins = new XThickness(0, (int) FontSize * 5, 0, (int) FontSize);
			btnErrorLog.Click += BtnErrorLog_Click;

			var contentTable = new XTableLayoutView()
			                   {
				                   WidthFillParent = true,
				                   VerticalScrolling = true,
				                   DefaultCellAlignment = XTableCellAlignment.Center
			                   };
			contentTable.SetCellView(0, 0, mainTable);
			contentTable.SetCellView(1, 0, btnErrorLog);
			ContentView = contentTable;
			ResumeLayout();
		}

		#region XControlBaseView

		protected override void InitButtonBar()
		{
			ButtonBar.Clear();
			ButtonBar.AddSmallButton("WhatsNew", "What's New");
			ButtonBar.AddEmptyButtonSpace();
			AddOkButton();
		}

		#endregion

		XTextView NewTextView(string text, float fontSize, XThickness margins)
		{
			var txtView = new XTextView(text) {WordWrap = false, FontSize = fontSize, PaddingAll = 0};
			txtView.Margins = margins;
			return txtView;
		}

		void BtnErrorLog_Click(object sender, XViewUIEventArgs e)
		{
			var message = new XMessageBox();
			message.Caption = "Error Log";
			// A null or empty error log shows a placeholder instead of a blank box.
			if (string.IsNullOrEmpty(XLog.RecentErrors))
			{
				message.Text = "No errors!";
			}
			else
			{
				message.Text = XLog.RecentErrors;
			}

			message.Buttons = XMessageBoxButtons.None;
			message.Show();
		}

		protected override void OnUIEvent(XViewUIEventArgs e)
		{
			if (e.EventType == XViewUIEventType.Clicked)
			{
				// The button-bar button is matched by the name given in InitButtonBar.
				if (e.OriginatingView.Name == "WhatsNew")
				{
					RalleDexApp.ShowWhatsNew(true);
				}
				else if (e.OriginatingView == _txtPrivacyPolicy)
				{
					// A failure to open the page is logged and swallowed, so the click never
					// throws.
					try
					{
						XPlatform.Native.OpenWithDefaultApp("http://www.app-site.example/privacy-policy/");
					}
					catch (Exception ex)
					{
						XLog.Error(ex);
					}
				}
			}
			// The base class receives every event, including ones handled above.
			base.OnUIEvent(e);
		}
	}
}

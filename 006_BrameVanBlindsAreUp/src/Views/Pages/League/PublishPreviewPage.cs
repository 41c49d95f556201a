/*
 * Generates the publish file for the PublishSeasonData passed in PageParams and shows it in a web
 * view. Generation and display run in ShowPreview, which OnAppearing posts to the UI thread. On
 * Android the file is opened through a bundled pdfjs viewer page; on other non-Maui platforms the
 * web view loads the file path directly.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.PublishLeague.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages.League;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.League
{
	public class PublishPreviewPage : BaseNavPage
	{
		private readonly PublishLeagueModel _publishLeagueModel;
		private XWebView2 _webView;
		
		public PublishPreviewPage(XPageViewType pageType, XPagesViewModel viewModel)
			: base(pageType, viewModel)
		{
			Title = "Preview";

			_publishLeagueModel = viewModel.PublishLeaguePageModel.PublishLeagueModel;
			_webView = new XWebView2("WebView2");
			_webView.FillParent = true;

			var tableLayout = new XTableLayoutView();
			tableLayout.SetCellView(0, 0, _webView, XContentAlignment.Fill);
			tableLayout.FillParent = true;
			
			ContentView = tableLayout;
		}


		public override void OnAppearing()
		{
			base.OnAppearing();
			if (null != PageParams)
			{
				PageParams.TryGetValue("publishSeasonData", out PublishSeasonData publishSeasonData);
				// With no parameter the title is just Preview: followed by nothing, since
				// concatenating null adds an empty string.
				Title = "Preview: " + publishSeasonData?.DestinationFileName;
				ClearPreview();
				if (null != publishSeasonData)
				{
					XObject.PostToUIThread(async () =>
					{
						await ShowPreview(publishSeasonData);
					});
				}
			}
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();
			ClearPreview();
		}

		private void ClearPreview()
		{
		}

		private async Task ShowPreview(PublishSeasonData publishSeasonData)
		{
			try
			{
				string filePath = null;
				if (null != publishSeasonData)
				{
					filePath = await _publishLeagueModel.Generate(publishSeasonData, false);
					// A null path means generation failed; the message shows the PublishingError
					// left on the season data.
					if (null == filePath)
					{
						await XMessageBox.ShowMessageAsync($"Error generating the file:\n\n{publishSeasonData?.PublishingError}",
							"Error", XMessageBoxButtons.Ok);
						return;
					}
				}
				
				string html = null;
				// On Maui no source is built and html stays null.
				if (!XPlatform.IsMaui)
				{
					if (XPlatform.IsAndroid)
					{
						html = $"file:///android_asset/pdfjs/viewer.html";

						if (null != filePath)
						{
							// The path is URL-encoded so characters such as spaces or separators
							// survive as the file query value.
							html += $"?file={WebUtility.UrlEncode(filePath)}";
						}
					}
					else
					{
						html = filePath;
					}
				}
				
				// An unchanged source is reloaded with Refresh, because the regenerated file can
				// sit at the same path.
				if (_webView.Source == html)
				{
					_webView.Refresh();
				}
				else
				{
					_webView.Source = html;
				}
			}
			catch (Exception err)
			{
				XLog.Error(err);
				publishSeasonData.PublishingError = err.Message;
			}
		}
	}
}

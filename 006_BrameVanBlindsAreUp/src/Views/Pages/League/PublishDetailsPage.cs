/*
 * Shows and edits the publish settings for one PublishSeasonData handed to the page in PageParams.
 * The page stacks three sections in constructor order: the file type with a change button, the
 * destination file with Update, Open and Save As buttons and an error line, and a file-type label.
 * Buttons and texts bind to PublishDetailsPageModel properties, so the page model owns all state
 * and actions; the page only passes it the season data each time it appears.
 */
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.PublishLeague.Views;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages.League;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.League
{
	public class PublishDetailsPage : BaseNavPage
	{
		private readonly PublishDetailsPageModel _publishDetailsPageModel;
		private XLinearLayoutView _pageLayout;
		
		public PublishDetailsPage(XPageViewType pageType, XPagesViewModel viewModel)
			: base(pageType, viewModel)
		{
			_publishDetailsPageModel = viewModel.PublishLeaguePageModel.PublishDetailsPageModel;
			
			BindAndRunNow(_publishDetailsPageModel, "PageTitle", () =>
			{
				Title = _publishDetailsPageModel.PageTitle;
			});

			_pageLayout = new XLinearLayoutView();
			AddSectionFileType();
			AddSectionFileName();
			AddSectionFileContentOptions();

			ContentView = _pageLayout;
		}

		private void AddSectionFileType()
		{
			_pageLayout.Add(Theme2.Heading("File Type"));

			// Starts empty; the binding below supplies the friendly file-type name.
			var fileTypeText = Theme2.Text(null);
			fileTypeText.BindTextTo(_publishDetailsPageModel, nameof(_publishDetailsPageModel.FileTypeFriendlyName));
			var changeButton = PublishViewUtils.NewFileTypeButton(null, null, null,
					_publishDetailsPageModel.OnSelectFileType);

			var tableLayout = new XTableLayoutView();
			tableLayout.WidthFillParent = true;
			tableLayout.SetCellView(0, 0, fileTypeText, XContentAlignment.TopLeft);
			tableLayout.SetCellView(0, 1, changeButton, XContentAlignment.TopRight);
			tableLayout.SetColumnWidths(new[] { -2f, -1f });
			
			_pageLayout.Add(tableLayout);
		}

		private void AddSectionFileName()
		{
			_pageLayout.Add(Theme2.HeadingDivider("Destination File"));
			
			var fileInfoText = Theme2.Text(null);
			fileInfoText.TextAlign = XContentAlignment.MiddleLeft;
			fileInfoText.BindTextTo(_publishDetailsPageModel, nameof(_publishDetailsPageModel.FileInfoText));
			
			// Each button's enabled state binds to a page-model property named by string, so
			// renaming those properties will not be caught by the compiler.
			var updateFileButton = PublishViewUtils.NewUpdateButton(_publishDetailsPageModel, null, "EnableUpdateButton", _publishDetailsPageModel.OnUpdate);
			var openFileButton = PublishViewUtils.NewOpenButton(_publishDetailsPageModel, null, "EnableOpenButton", _publishDetailsPageModel.OnOpen);
			var saveFileButton = PublishViewUtils.NewSaveAsButton(_publishDetailsPageModel, null, "EnableSaveAsButton", _publishDetailsPageModel.OnPublish);

			var buttonsRow = new XTableLayoutView();
			buttonsRow.WidthFillParent = true;
			buttonsRow.Margins = new XThickness(6, 3);
			buttonsRow.SetCellView(0, 0, updateFileButton);
			buttonsRow.SetCellView(0, 1, openFileButton);
			buttonsRow.SetCellView(0, 2, saveFileButton, XContentAlignment.MiddleRight);
			buttonsRow.SetColumnWidths(new[] { -1f, -1f, -2f });

			var statusText = Theme2.CenterErrorText("");
			statusText.Margins = new XThickness(3, 9, 3, 3);
			statusText.BindTextTo(_publishDetailsPageModel, "PublishingError");
			// The error line is visible only while PublishingError is non-empty.
			statusText.BindVisibleTo(_publishDetailsPageModel, "PublishingError", XConverters.StringNotNullOrEmpty);

			var fileNameLayout = new XTableLayoutView();
			fileNameLayout.WidthFillParent = true;
			fileNameLayout.SetCellView(0, 0, fileInfoText, XContentAlignment.TopLeft);
			fileNameLayout.SetCellView(1, 0, buttonsRow, XContentAlignment.TopLeft);
			fileNameLayout.SetCellView(2, 0, statusText, XContentAlignment.Fill);
			
			_pageLayout.Add(fileNameLayout);
		}

		private void AddSectionFileContentOptions()
		{
			_pageLayout.Add(Theme2.HeadingDivider("TODO: File Content Options"));
			
			var options = Theme2.Text(null);
			// Example: a FileTypeFriendlyName of PDF becomes Options for file type 'PDF'.
			options.BindTextTo(_publishDetailsPageModel, nameof(_publishDetailsPageModel.FileTypeFriendlyName), 
				(ft) => $"Options for file type '{ft}'");

			_pageLayout.Add(options);
		}

		protected override void InitButtonBarButtons()
		{
			// Reaches the same page model through ControlsViewModel rather than the
			// _publishDetailsPageModel field.
			var vm = ControlsViewModel.PublishLeaguePageModel.PublishDetailsPageModel;

			var deleteButton = ButtonBar.AddSmallDeleteButton("Delete", vm.OnDelete);
			// Only the left margin changes; the other sides keep the button's existing margins.
			deleteButton.Margins = deleteButton.Margins.WithLeftSetTo(6);
			deleteButton.BindEnabledTo(vm, "EnableDeleteButton");
			
			ButtonBar.AddEmptyNarrowSpace();

			var previewButton = ButtonBar.AddSmallImageButton("Preview", "outline_preview_black_48dp.png", vm.OnPreview);
			// Preview shares the Save As enable flag, so it is available exactly when Save As is.
			previewButton.BindEnabledTo(vm, "EnableSaveAsButton");
			previewButton.HeightFillParent = true;
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			if (null != PageParams)
			{
				// Show runs only when the parameters carry a PublishSeasonData under that key;
				// otherwise the page model is left as it was.
				if (PageParams.TryGetValue("publishSeasonData", out PublishSeasonData publishSeasonData))
				{
					_publishDetailsPageModel.Show(publishSeasonData);
				}
			}
		}
	}
}

/*
 * Drives the details page for one PublishSeasonData. Show subscribes to that data's
 * PropertyChanged and calls the handler with null arguments, which recomputes every output. Later
 * changes recompute only the outputs tied to the property that changed. The commands forward to
 * the shared commands in the base class using the shown data. A file type dialog is built on first
 * use and writes the chosen type back to the data, then saves it after a delay.
 */
using System;
using System.ComponentModel;
using BrameVan.BlindsAreUp.Features.League.Data;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.ViewModels.Pages.League;

public class PublishDetailsPageModel : PublishCommonPageModel
{
	#region Private Fields

	/// <summary>
	/// Created by the first OnSelectFileType and reused after that; _fileTypeOptionsGroup is
	/// created with it.
	/// </summary>
	private XLib.Views.XDialogBox _fileTypeDialog;
	private XLib.Views.XRadioButtonGroup _fileTypeOptionsGroup;

	#endregion

	#region Public Fields + Properties

	public PublishSeasonData PublishSeasonData { get; private set; }

	// -----
	// Output
	// -----

	public string PageTitle
	{
		get => GetString("");
		private set => Set(value);
	}

	public string FileTypeFriendlyName
	{
		get => GetString("");
		private set => Set(value);
	}

	public string FileInfoText
	{
		get => GetString("");
		private set => Set(value);
	}

	public bool EnableSaveAsButton
	{
		get => GetBool(false);
		private set => Set(value);
	}

	public bool EnableUpdateButton
	{
		get => GetBool(false);
		private set => Set(value);
	}

	public bool EnableOpenButton
	{
		get => GetBool(false);
		private set => Set(value);
	}

	public string PublishingError
	{
		get => GetString("");
		private set => Set(value);
	}

	public bool EnableDeleteButton
	{
		get => GetBool(false);
		private set => Set(value);
	}

	#endregion

	#region Constructor + Initialise

	public PublishDetailsPageModel(XPagesViewModel pagesViewModel) : base(pagesViewModel)
	{
		PageTitle = "Details";

		// Showing null sets every output to its empty state: title "Details", no file info, all
		// buttons disabled.
		Show(null);
	}

	#endregion

	#region Show

	public void Show(PublishSeasonData publishSeasonData)
	{
		PublishSeasonData = publishSeasonData;

		if (PublishSeasonData != null)
			PublishSeasonData.PropertyChanged += PublishSeasonData_PropertyChanged;

		// Null event arguments count as a change to every property, so all output branches run.
		PublishSeasonData_PropertyChanged(null, null);
	}

	#endregion

	#region Events

	private void PublishSeasonData_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		var publishSeasonData = PublishSeasonData;

		// Only non-default publish data can be deleted.
		EnableDeleteButton = publishSeasonData != null && !publishSeasonData.IsDefaultData;

		if (e == null || e.PropertyName == "PublishSeasonFileType")
			FileTypeFriendlyName = publishSeasonData?.GetFileTypeFriendlyName();

		// Property names are compared as literal strings, so they must match the names
		// PublishSeasonData raises.
		if (e == null || e.PropertyName == "DestinationFileName" || e.PropertyName == "DestinationFilePath" || e.PropertyName == "IsPublishing" || e.PropertyName == "LastPublished")
		{
			// Falls back to "Details" when there is no data or the file name is null.
			PageTitle = publishSeasonData?.DestinationFileName ?? "Details";

			var fileInfoText = publishSeasonData?.DestinationFileName;
			var enableButtons = false;
			if (publishSeasonData != null)
			{
				// Status order: publishing first, then not published (never published or no path),
				// else published; only the last enables Update and Open. Example: LastPublished
				// set but a whitespace path shows "Not yet published".
				if (publishSeasonData.IsPublishing)
					fileInfoText += "\nPublishing...";
				else if (publishSeasonData.LastPublished == DateTime.MinValue || string.IsNullOrWhiteSpace(publishSeasonData.DestinationFilePath))
					fileInfoText += "\nNot yet published";
				else
				{
					enableButtons = true;
					var storageFriendlyName = publishSeasonData.GetStorageFriendlyName();
					if (storageFriendlyName != null)
						fileInfoText += " - " + storageFriendlyName;
					// Adds the long date and short time of the last publish on a new line.
					fileInfoText += $"\n{publishSeasonData.LastPublished.ToLongDateString()} {publishSeasonData.LastPublished.ToShortTimeString()}";
				}
			}

			FileInfoText = fileInfoText;

			// Save As needs only data that is not being published, so it works before a first
			// publish.
			EnableSaveAsButton = publishSeasonData != null && !publishSeasonData.IsPublishing;
			EnableUpdateButton = enableButtons;
			EnableOpenButton   = enableButtons;
		}
		
		if (e == null || e.PropertyName == "PublishingError")
		{
			// A null or empty error clears the message; any other error is prefixed for display.
			if (string.IsNullOrEmpty(publishSeasonData?.PublishingError))
				PublishingError = null;
			else
				PublishingError = $"Failed to publish file:\n{publishSeasonData.PublishingError}";
		}
	}

	#endregion

	#region Commands

	/// <summary>
	/// These async void wrappers run the shared commands on the currently shown data.
	/// </summary>
	public async void OnPreview()
	{
		await OnPreview(PublishSeasonData);
	}

	public async void OnPublish()
	{
		await OnPublish(PublishSeasonData);
	}

	public async void OnUpdate()
	{
		await OnUpdate(PublishSeasonData);
	}

	public async void OnOpen()
	{
		await OnOpenPublishedFile(PublishSeasonData);
	}

	public async void OnDelete()
	{
		var deleted = await OnDelete(PublishSeasonData);
		// Only a confirmed delete clears the page and returns to the previous page.
		if (deleted)
		{
			Show(null);
			PagesViewModel.NavigateBack();
		}
	}

	public async void OnSelectFileType()
	{
		if (_fileTypeDialog == null)
			_fileTypeDialog = NewSelectFileTypeDialog();

		// Pre-selects the stored type before showing; OnFileTypeDialogSelectionChanged checks
		// IsShowing, so this pre-selection is not saved back as a choice.
		_fileTypeOptionsGroup.CheckedIndexEnum = PublishSeasonData.PublishSeasonFileType;

		await _fileTypeDialog.ShowAsync();
	}

	#endregion

	#region Helper Methods

	private XDialogBox NewSelectFileTypeDialog()
	{
		var layout = new XLinearLayoutView();

		void AddOption(PublishSeasonFileType option)
		{
			var button = new XRadioButtonView(PublishSeasonData.GetFileTypeFriendlyName(option))
			{
				PaddingAll = 10
			};

			layout.Add(button);

			// None is added but hidden, keeping the button order None, Pdf, WebPage that the group
			// maps through XEnumIntConverter.
			if (option == PublishSeasonFileType.None)
				button.Visible = false;
		}

		layout.VerticalScrolling = true;

		AddOption(PublishSeasonFileType.None);
		AddOption(PublishSeasonFileType.Pdf);
		AddOption(PublishSeasonFileType.WebPage);

		_fileTypeOptionsGroup = new XRadioButtonGroup(new XEnumIntConverter(typeof(PublishSeasonFileType)));
		_fileTypeOptionsGroup.AddRadioButtonsFrom(layout);
		_fileTypeOptionsGroup.Bind(nameof(XRadioButtonGroup.CheckedIndexEnum), OnFileTypeDialogSelectionChanged);

		var dialogBox = new XDialogBox
		{
			Caption    = "Select Publish File Type",
			DialogView = layout,
			Buttons    = XMessageBoxButtons.None
		};

		return dialogBox;
	}

	private void OnFileTypeDialogSelectionChanged()
	{
		var fileType = (PublishSeasonFileType)_fileTypeOptionsGroup.CheckedIndexEnum;
		// Selection changes count only while the dialog is showing, and then they are written to
		// the data and saved.
		if (_fileTypeDialog.IsShowing)
		{
			PublishSeasonData.PublishSeasonFileType = fileType;
			PublishSeasonData.SaveChangesDelayed();
		}
	}

	#endregion
}

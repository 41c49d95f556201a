/*
 * Holds the publish commands shared by the publish pages, each acting on one PublishSeasonData.
 * Navigation commands pass that data to the details or preview page under the key
 * "publishSeasonData". OnPublish picks a destination and then generates the file, and OnUpdate
 * regenerates to the stored destination. Both keep IsPublishing true while they run and put an
 * exception's message into PublishingError for pages watching those properties. OnDelete removes
 * the stored destination and the season's entry after the user confirms, keeps at least one entry,
 * and saves.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.League.Models;
using BrameVan.BlindsAreUp.Features.PublishLeague.Models;
using XLib;
using XLib.IO;
using XLib.Views;

namespace BrameVan.BlindsAreUp.ViewModels.Pages.League;

public abstract class PublishCommonPageModel : BasePageModel
{
	#region Private Fields

	protected readonly XPagesViewModel PagesViewModel;

	#endregion

	#region Public Fields + Properties

	public readonly PublishLeagueModel PublishLeagueModel;
	public readonly LeagueManager      LeagueManager;

	#endregion
	
	#region Constructor + Initialise

	public PublishCommonPageModel(XPagesViewModel pagesViewModel)
	{
		PagesViewModel       = pagesViewModel;
		PublishLeagueModel   = pagesViewModel.BlindsModel.PublishLeagueModel;
		LeagueManager        = PublishLeagueModel.LeagueManager;
	}

	#endregion

	#region Commands - Shared by PublishOverview and PublishDetails

	public Task OnNavigateToDetailsPage(PublishSeasonData publishSeasonData)
	{
		PagesViewModel.NavigateTo(XPageViewType.PublishDetails, new Dictionary<string, object>
		{
			{ "publishSeasonData", publishSeasonData }
		});

		return Task.CompletedTask;
	}

	public Task OnPreview(PublishSeasonData publishSeasonData)
	{
		PagesViewModel.NavigateTo(XPageViewType.PublishPreview, new Dictionary<string, object>
		{
			{ "publishSeasonData", publishSeasonData }
		});

		return Task.CompletedTask;
	}

	/// <summary>
	///    Note: In-page state handling. Enable: progress icon, hide filename; Disable: errors.
	/// </summary>
	public async Task OnPublish(PublishSeasonData publishSeasonData)
	{
		// The old error is cleared before starting; the finally block resets IsPublishing on every
		// exit, including a cancelled pick.
		publishSeasonData.PublishingError = null;
		publishSeasonData.IsPublishing    = true;

		try
		{
			// Uses the stored file name if it has non-whitespace text, otherwise the default name.
			var fileName         = !string.IsNullOrWhiteSpace(publishSeasonData.DestinationFileName) ? publishSeasonData.DestinationFileName : publishSeasonData.GetDefaultDestinationFileName();
			var suggestionSuffix = (string)null;

			XFileData fileData = null;
			if (publishSeasonData.PublishSeasonFileType == PublishSeasonFileType.Pdf)
			{
				fileData = await XLib.XPlatform.Native.PickPdfFileForSaving(fileName, suggestionSuffix);
			}
			else if (publishSeasonData.PublishSeasonFileType == PublishSeasonFileType.WebPage)
				fileData = await XLib.XPlatform.Native.PickHtmlFileForSaving(fileName, suggestionSuffix);
			else
			{
				// Other file types only show a message; fileData stays null, so the method returns
				// without publishing.
				await XMessageBox.ShowMessageAsync($"File type not yet supported: {publishSeasonData.PublishSeasonFileType}");
			}

			// A null result (picker cancelled or unsupported type) ends quietly with no error
			// recorded.
			if (fileData == null)
				return;

			// The destination is stored before generation, so it is kept even if Generate throws.
			publishSeasonData.DestinationFileName = fileData.FileName;
			publishSeasonData.DestinationFilePath = fileData.FilePath;

			// Together the two 500 ms delays add one second around generation while IsPublishing
			// is true.
			await Task.Delay(500);
			await PublishLeagueModel.Generate(publishSeasonData, true);
			await Task.Delay(500);
		}
		catch (Exception e)
		{
			XLog.Error(e);
			// The exception is logged and its message exposed for display; it is not rethrown.
			publishSeasonData.PublishingError = e.Message;
		}
		finally
		{
			publishSeasonData.IsPublishing = false;
		}
	}

	/// <summary>
	/// Regenerates to the already stored destination without showing a file picker.
	/// </summary>
	public async Task OnUpdate(PublishSeasonData publishSeasonData)
	{
		publishSeasonData.PublishingError = null;
		publishSeasonData.IsPublishing    = true;

		try
		{
			await Task.Delay(500);
			await PublishLeagueModel.Generate(publishSeasonData, true);
			await Task.Delay(500);
		}
		catch (Exception e)
		{
			XLog.Error(e);
			publishSeasonData.PublishingError = e.Message;
		}
		finally
		{
			publishSeasonData.IsPublishing = false;
		}
	}

	public Task OnOpenPublishedFile(PublishSeasonData publishSeasonData)
	{
		// LastPublished equal to DateTime.MinValue means the file was never published, so nothing
		// is opened.
		if (!XLib.XLog.Assert(publishSeasonData.LastPublished != DateTime.MinValue, $"File '{publishSeasonData.DestinationFileName}' not yet published.", "OnOpenPublishedFile"))
			return Task.CompletedTask;

		XPlatform.TryOpenWithDefaultApp(publishSeasonData.DestinationFilePath, null);

		return Task.CompletedTask;
	}

	/// <summary>
	///    Returns true/false (whether data was deleted).
	/// </summary>
	public async Task<bool> OnDelete(PublishSeasonData publishSeasonData)
	{
		if (!XLib.XLog.AssertNotNull(publishSeasonData, "publishSeasonData", "OnDelete"))
			return false;

		var answer = await XMessageBox.ShowMessageAsync(
			$"Remove the publish settings for '{publishSeasonData.DestinationFileName}'?\n\nThe published file will not be deleted.",
			$"Remove '{publishSeasonData.DestinationFileName}'?", XMessageBoxButtons.OkCancel);

		// Cancelling returns false with nothing changed.
		if (!answer)
			return false;

		try
		{
			using var pd = new XProgressDialogBox($"Remove '{publishSeasonData.DestinationFileName}'", "Removing...", true);

			// The stored destination is removed by PublishId before the entry leaves the season's
			// list.
			PublishDestinationStore.Delete(publishSeasonData.PublishId);

			var parentSeason = publishSeasonData.ParentSeason;
			parentSeason.PublishSeasonDataList.Remove(publishSeasonData);
			// An emptied list gets default publish data, so a season never ends with no entries.
			if (parentSeason.PublishSeasonDataList.Count == 0)
				parentSeason.AddDefaultPublishData();

			// The season is marked as needing a save before the league and seasons are saved.
			parentSeason.NeedSave = true;
			await parentSeason.ParentLeague.LeagueManager.SaveCurrentLeagueAndSeasonsAsync();

			await Task.Delay(1000);
		}
		catch (Exception e)
		{
			XLog.Error(e);
		}

		// Returns true whenever the user confirmed, including when the removal threw and was only
		// logged.
		return true;
	}

	#endregion
}

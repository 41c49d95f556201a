/*
 * Displays one season as a list item: its name, game count and latest and first game dates on the
 * left, with a "Current Season" badge above an edit button on the right. UpdateInfo fills the text
 * and the badge's visibility; it runs once at construction and again whenever the season's games
 * collection changes or its earliest or latest game date changes. Both Create methods must run
 * before those hooks and that first call, since they assign the text fields UpdateInfo writes to.
 */
using System;
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels.Pages.League;

namespace BrameVan.BlindsAreUp.Features.League.Views.Parts;

public class SeasonsItemView : XTableLayoutView
{
	#region Member Variables
	private readonly SeasonData _season;
	private readonly Action _editAction;
	
	private XTextView _txtSeasonName;
	private XTextView _txtGameCount;
	private XTextView _txtFirstGameDate;
	private XTextView _txtLastGameDate;
	private XTextView _txtCurrentSeason;
	#endregion

	public SeasonsItemView(SeasonData season, Action editAction)
	{
		_season = season;
		_editAction = editAction;
		this.Padding = this.Padding.WithBottomSetTo(9);
		
		SetCellView(0, 0, CreateDetailsView());
		SetCellView(0, 1, CreateIndicatorEditView());
		SetColumnWidths(-2, -1);

		_season.Games.CollectionChanged += (s, e) => { UpdateInfo(); };
		Bind(_season, nameof(SeasonData.EarliestGameDate), UpdateInfo);
		Bind(_season, nameof(SeasonData.LatestGameDate), UpdateInfo);
	
		UpdateInfo();
	}

	private XView CreateDetailsView()
	{
		_txtSeasonName = Theme2.ItemHeading(_season, nameof(SeasonData.SeasonName));
		_txtGameCount = Theme2.ItemSmallText("");
		_txtLastGameDate = Theme2.ItemSmallText("");
		_txtFirstGameDate = Theme2.ItemSmallText("");

		XTableLayoutView layout = new();
		int row = 0;
		layout.SetCellView(row, 0, _txtSeasonName);
		layout.SetColSpan(row, 0, 2);
		row++;
		layout.SetCellView(row, 0, Theme2.ItemSmallText("Games:"));
		layout.SetCellView(row, 1, _txtGameCount);
		row++;
		layout.SetCellView(row, 0, Theme2.ItemSmallText("Latest Game:"));
		layout.SetCellView(row, 1, _txtLastGameDate);
		row++;
		layout.SetCellView(row, 0, Theme2.ItemSmallText("First Game:"));
		layout.SetCellView(row, 1, _txtFirstGameDate);

		layout.SetColumnWidths(-1, -2);
		return layout;
	}

	private XView CreateIndicatorEditView()
	{
		_txtCurrentSeason = new("Current\nSeason");
		_txtCurrentSeason.FontSize *= 0.75f;
		_txtCurrentSeason.TextAlign = XContentAlignment.MiddleCenter;
		_txtCurrentSeason.Visible = false;
		_txtCurrentSeason.BackColor = Color.PaleGreen;
		_txtCurrentSeason.MarginsAll = 6;
		_txtCurrentSeason.Padding = new(6, 3);

		// A click on the badge runs the edit action only when one was supplied, but the edit
		// button is given the action either way.
		if (_editAction is not null)
		{
			_txtCurrentSeason.Click += (s, e) =>
			{
				_editAction();
			};
		}

		var btnEdit = Theme2.NewEditButton(_editAction);

		XTableLayoutView layout = new();
		layout.SetCellView(0, 0, _txtCurrentSeason);
		layout.SetCellView(1, 0, btnEdit, XContentAlignment.MiddleRight);

		layout.SetRowHeights(-1, -2);
		return layout;
	}

	/// <summary>
	/// With zero games the count reads "(no games)". A date equal to DateTime.MinValue counts as
	/// having no date and shows blank. The badge is visible only when this season equals the league
	/// manager's current season.
	/// </summary>
	public void UpdateInfo()
	{
		int gameCount = _season.Games.Count;
		_txtGameCount.Text = gameCount == 0 ? "(no games)" : gameCount.ToString("N0");

		var latestDate = _season.LatestGameDate;
		_txtLastGameDate.Text = latestDate == DateTime.MinValue ? "" : latestDate.ToLongDateString();

		var earliestDate = _season.EarliestGameDate;
		_txtFirstGameDate.Text = earliestDate == DateTime.MinValue ? "" : earliestDate.ToLongDateString();

		_txtCurrentSeason.Visible = _season == _season.ParentLeague.LeagueManager.CurrentSeason;
	}
}

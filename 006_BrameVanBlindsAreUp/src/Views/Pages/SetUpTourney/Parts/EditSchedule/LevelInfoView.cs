/*
 * Shows read-only facts about one level, or about the break after it: the elapsed start and end
 * times, the chips that can be coloured up, and the smallest chip still needed. The controls are
 * built once in the constructor. Show then recomputes both sections from the schedule and hides a
 * section whose schedule query fails or that gets no schedule. The showForBreak flag set at
 * construction changes both the timing query and the level used for chip info. FormatTime turns a
 * count of seconds into hh:mm or hh:mm:ss text.
 */
using System.Text;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.EditSchedule;

public class LevelInfoView : XLinearLayoutView
{
	readonly XBlindsModel _blindsModel = null!;
	readonly bool _showForBreak;

	XTextView _txtTimeHeading = null!;
	XTextView _txtTimeStartLabel = null!;
	XTextView _txtTimeStartValue = null!;
	XTextView _txtTimeEndLabel = null!;
	XTextView _txtTimeEndValue = null!;
	XTextView _txtPlusIndefiniteBreaks = null!;

	XTextView _txtChipsAvailableForColourUpLabel = null!;
	XTextView _txtChipsAvailableForColourUpValues = null!;
	XTextView _txtChipsSmallestChipRequiredLabel = null!;
	XTextView _txtChipsSmallestChipRequiredValue = null!;

	public LevelInfoView (XBlindsModel blindsModel, bool showForBreak)
	{
		_blindsModel = blindsModel;
		_showForBreak = showForBreak;
		Margins = new XThickness (9, 0, 0, 0);
		CreateLevelInfo ();
	}

	/// <summary>
	/// Layout is suspended while both sections update and resumed in finally, so an exception is
	/// logged and layout is not left suspended. If the timing update throws, the chip update is
	/// skipped.
	/// </summary>
	public void Show (XBlindSchedule? schedule, int level)
	{
		SuspendLayout ();
		try
		{
			UpdateLevelTimings (schedule, level);
			UpdateLevelChipInfo (schedule, level);
		}
		catch (Exception ex)
		{
			XLog.Error (ex);
		}
		finally
		{
			ResumeLayout ();
		}
	}

	void CreateLevelInfo ()
	{
		_txtTimeHeading = new XTextView ();

		_txtTimeStartLabel = Theme2.TextLine ("Start:");
		_txtTimeStartValue = Theme2.TextLine ();
		_txtTimeEndLabel = Theme2.TextLine ("End:");
		_txtTimeEndValue = Theme2.TextLine ();
		_txtPlusIndefiniteBreaks = Theme2.TextLine ();
		var table = new XTableLayoutView
		{
			Margins = new XThickness (18, 0, 0, 0),
		};
		table.SetCellView (0, 0, _txtTimeStartLabel);
		table.SetCellView (0, 1, _txtTimeStartValue);
		table.SetCellView (1, 0, _txtTimeEndLabel);
		table.SetCellView (1, 1, _txtTimeEndValue);

		_txtPlusIndefiniteBreaks = Theme2.TextLine ("Plus Indefinite Breaks");
		_txtPlusIndefiniteBreaks.Margins = new XThickness (27, 0, 0, 0);

		_txtChipsAvailableForColourUpLabel = new XTextView ("Chips available for colour-up:");
		_txtChipsAvailableForColourUpValues = Theme2.TextLine ();
		_txtChipsAvailableForColourUpValues.Margins = new XThickness (27, 0, 0, 0);
		_txtChipsSmallestChipRequiredLabel = new XTextView ("Smallest chip required:");
		_txtChipsSmallestChipRequiredValue = Theme2.TextLine ();
		_txtChipsSmallestChipRequiredValue.Margins = new XThickness (27, 0, 0, 0);

		Add (_txtTimeHeading);
		Add (table);
		Add (_txtPlusIndefiniteBreaks);
		Add (_txtChipsAvailableForColourUpLabel);
		Add (_txtChipsAvailableForColourUpValues);
		Add (_txtChipsSmallestChipRequiredLabel);
		Add (_txtChipsSmallestChipRequiredValue);
	}

	/// <summary>
	/// The schedule query returns the start and end offsets in seconds, using the model's
	/// LevelMinutes and UseLevelLengthsFromSchedule. If the query fails or there is no schedule,
	/// the heading, the start and end rows and the indefinite-breaks line are all hidden.
	/// </summary>
	void UpdateLevelTimings (XBlindSchedule? schedule, int level)
	{
		int startTimeSeconds = 0;
		int endTimeSeconds = 0;
		bool isPlusIndefiniteBreaks = false;

		bool ok = schedule != null && schedule.GetElapsedTimesForLevel (
			level, _showForBreak, _blindsModel.LevelMinutes,
			_blindsModel.UseLevelLengthsFromSchedule, out startTimeSeconds, out endTimeSeconds, out isPlusIndefiniteBreaks);
		_txtTimeHeading.Visible = ok;
		_txtTimeStartLabel.Visible = ok;
		_txtTimeStartValue.Visible = ok;
		_txtTimeEndLabel.Visible = ok;
		_txtTimeEndValue.Visible = ok;

		if (_showForBreak) _txtTimeHeading.Text = "Elapsed times for Break:";
		else _txtTimeHeading.Text = $"Elapsed times for Level {level}:";

		if (ok)
		{
			// Seconds are shown for both times if either one is not a whole minute, so the two
			// values keep the same format. For example, 900 and 1830 give 00:15:00 and 00:30:30.
			bool showSeconds = startTimeSeconds % 60 > 0 || endTimeSeconds % 60 > 0;
			bool isBreakLengthIndefinite =
				_showForBreak && schedule!.GetBlind (level).BreakLengthIsIndefinite;

			_txtTimeStartValue.Text = FormatTime (startTimeSeconds, showSeconds)!;

			// An indefinite break has no end time, so the end shows "Indefinite" and the
			// extra-breaks note is hidden.
			if (!isBreakLengthIndefinite)
			{
				_txtTimeEndValue.Text = FormatTime (endTimeSeconds, showSeconds)!;
				_txtPlusIndefiniteBreaks.Visible = isPlusIndefiniteBreaks;
			}
			else
			{
				_txtTimeEndValue.Text = "Indefinite";
				_txtPlusIndefiniteBreaks.Visible = false;
			}
		}
		else
		{
			_txtPlusIndefiniteBreaks.Visible = false;
		}
	}

	/// <summary>
	/// A break view looks up chips for level + 1, the level that follows the break.
	/// </summary>
	void UpdateLevelChipInfo (XBlindSchedule? schedule, int level)
	{
		int[]? chipValues = null;
		int firstUnavailableChipIndex = 0;

		bool ok = schedule != null && schedule.MinChipRequiredFromLevel (
			_showForBreak ? level + 1 : level, out chipValues, out firstUnavailableChipIndex);
		_txtChipsAvailableForColourUpLabel.Visible = ok;
		_txtChipsAvailableForColourUpValues.Visible = ok;
		_txtChipsSmallestChipRequiredLabel.Visible = ok;
		_txtChipsSmallestChipRequiredValue.Visible = ok;

		if (ok)
		{
			if (!XLog.AssertNotNull (chipValues, nameof (chipValues), "UpdateLevelChipInfo"))
				return;

			// The available list is every chip value before firstUnavailableChipIndex, joined with
			// ", " and formatted with N0. With values {5, 25, 100, 500} and index 2, it reads "5,
			// 25" and the smallest required chip is 100. An index of 0 gives "None".
			if (firstUnavailableChipIndex > 0 && firstUnavailableChipIndex < chipValues!.Length)
			{
				var sb = new StringBuilder ();
				for (int i = 0; i < firstUnavailableChipIndex; i++)
				{
					if (i > 0) sb.Append (", ");
					sb.Append (chipValues[i].ToString ("N0"));
				}

				_txtChipsAvailableForColourUpValues.Text = sb.ToString ();
			}
			else
				_txtChipsAvailableForColourUpValues.Text = "None";

			_txtChipsSmallestChipRequiredValue.Text = chipValues![firstUnavailableChipIndex].ToString ("N0");
		}
	}

	/// <summary>
	/// Hours are neither capped at 24 nor wrapped. For example, 3725 seconds gives h = 1, m = 2, s
	/// = 5, shown as 01:02 or 01:02:05, and 90000 seconds gives 25:00.
	/// </summary>
	public static string? FormatTime (int timeInSeconds, bool showSeconds)
	{
		int h = (int)Math.Floor (timeInSeconds / 3600.0);
		int m = (int)Math.Floor ((timeInSeconds - h * 3600.0) / 60.0);
		int s = timeInSeconds % 60;
		var sb = new StringBuilder (h.ToString ("00") + ":" + m.ToString ("00"));
		if (showSeconds) sb.Append (":" + s.ToString ("00"));
		return sb.ToString ();
	}
}

/*
 * Edits a single blind level of a schedule: its title, small and big blinds, ante, level length
 * and level message. It also shows read-only timing and chip information and an option to override
 * the schedule's level lengths. ShowBlind copies the blind's values into the controls while
 * _loading is set, and each control handler sends its change to XBlindsModel. When the model
 * raises BlindUpdatedEvent, the view calls ShowBlind again to read the stored values back, and
 * _loading keeps these two directions from feeding each other. This view's
 * OverrideScheduleLevelLength and the model's UseLevelLengthsFromSchedule are kept as opposite
 * values.
 */
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.EditSchedule;

public partial class XEditBlindView : XLinearLayoutView
{
	XBlindsModel _blindsModel = null!;
	XBlindSchedule? _schedule;
	XBlind? _blind;
	/// <summary>
	/// Raised while controls are built or filled from the blind, and while the title handlers write
	/// to the model. ShowBlind and every handler return early while it is set.
	/// </summary>
	bool _loading;

	// schedule
	XView _heading = null!;

	// level title
	XCheckboxView _chkLevelTitle = null!;
	XTextEditView _editLevelTitle = null!;

	// blinds
	XTextView _labelSmallBlind = null!;
	XNumericUpDownInt _numericSmallBlind = null!;
	XTextView _labelBigBlind = null!;
	XCheckboxView _chkBigBlindTwiceSmallBlind = null!;
	XNumericUpDownInt _numericBigBlind = null!;
	XCheckboxView _chkAnte = null!;
	XCheckboxView _chkBigBlindAnte = null!;
	XNumericUpDownInt _numericAnte = null!;
	XCheckboxView _chkSetLevelLength = null!;
	XNumericUpDownInt _numericLevelLength = null!;

	// Level messages
	EditMessageView _editLevelMessageView = null!;

	// level info
	XView? _dividerLevelInfo;
	LevelInfoView _levelInfoView = null!;

	/// <summary>
	/// Button supplied by the caller. This view changes its width and margins, places it in the
	/// override table and shows or hides it.
	/// </summary>
	XView _btnTimerOptions;

	public XEditBlindView (XBlindsModel blindsModel, XView btnTimerOptions) : base ("EditBlindView")
	{
		_blindsModel = blindsModel;
		_blindsModel.BlindUpdatedEvent += _blindsModel_BlindUpdatedEvent;
		_btnTimerOptions = btnTimerOptions;
		VerticalScrolling = true;
		CreateControls ();
		// The controls are created first because the override handler refreshes them. The first
		// binding sets OverrideScheduleLevelLength to the negation of the model's
		// UseLevelLengthsFromSchedule, and the second sends the override flag back to the model
		// and refreshes the dependent controls.
		BindAndRunNow (_blindsModel, "UseLevelLengthsFromSchedule",
			() => OverrideScheduleLevelLength = !_blindsModel.UseLevelLengthsFromSchedule);
		BindAndRunNow ("OverrideScheduleLevelLength", OnOverrideScheduleLevelLengthChanged);
	}

	void CreateControls ()
	{
		// Set for the whole build, so change events raised while controls get their initial values
		// do not reach the handlers, which dereference _blind, still null here.
		_loading = true;

		// Schedule
		_heading = Theme2.NewColumnHeading ("Blinds Level");
		Add (_heading);

		// Level titles
		_chkLevelTitle = Theme2.CheckboxHeading ("Level Title");
		_chkLevelTitle.CheckedChanged += _chkLevelTitle_CheckedChanged;
		_editLevelTitle = Theme2.EditBox ();
		_editLevelTitle.MaxTextLength = 60;
		_editLevelTitle.Margins = _editLevelTitle.Margins.WithBottomSetTo (12);
		_editLevelTitle.TextChanged += _editLevelTitle_TextChanged;
		_editLevelTitle.BindVisibleTo (_chkLevelTitle, "Checked");
		Add (_chkLevelTitle);
		Add (_editLevelTitle);

		// Blinds
		_labelSmallBlind = Theme2.HeadingDarkDivider ("Small Blind", 12);
		_labelSmallBlind.Margins = _labelSmallBlind.Margins.WithTopSetTo (0);
		Add (_labelSmallBlind);
		_numericSmallBlind = Theme2.NumericUpDownInt (XBlindLists.SmallBlindArray, 25);
		_numericSmallBlind.ValueChanged += _numericSmallBlind_ValueChanged;
		Add (_numericSmallBlind);

		_labelBigBlind = Theme2.HeadingDivider ("Big Blind");
		Add (_labelBigBlind);
		_chkBigBlindTwiceSmallBlind = Theme2.Checkbox ("2 x Small Blind", false);
		_chkBigBlindTwiceSmallBlind.CheckedChanged += _chkBigBlindTwiceSmallBlind_CheckedChanged;
		Add (_chkBigBlindTwiceSmallBlind);
		_numericBigBlind = Theme2.NumericUpDownInt (XBlindLists.BigBlindArray, 50);
		_numericBigBlind.ValueChanged += _numericBigBlind_ValueChanged;
		Add (_numericBigBlind);

		_chkAnte = Theme2.CheckboxHeadingDivider ("Ante");
		_chkAnte.CheckedChanged += _chkAnte_CheckedChanged;
		Add (_chkAnte);

		_chkBigBlindAnte = Theme2.Checkbox ("Big Blind Ante", false);
		_chkBigBlindAnte.Margins = _chkBigBlindAnte.Margins.WithTopSetTo (0);
		_chkBigBlindAnte.Margins = _chkBigBlindAnte.Margins.WithBottomSetTo (4);
		_chkBigBlindAnte.CheckedChanged += _chkBigBlindAnte_CheckedChanged;
		Add (_chkBigBlindAnte);

		_numericAnte = Theme2.NumericUpDownInt (XBlindLists.AnteArray, 5);
		_numericAnte.Margins = _numericAnte.Margins.WithTopSetTo (0);
		_numericAnte.Margins = _numericAnte.Margins.WithBottomSetTo (9);
		_numericAnte.MinValue = 0;
		_numericAnte.ValueChanged += _numericAnte_ValueChanged;
		Add (_numericAnte);

		// Level length
		_chkSetLevelLength = Theme2.CheckboxHeadingDarkDivider ("Set Level Length");
		_chkSetLevelLength.Margins = _chkSetLevelLength.Margins.WithTopSetTo (0);
		_chkSetLevelLength.CheckedChanged += _chkSetLevelLength_CheckedChanged;
		Add (_chkSetLevelLength);
		_numericLevelLength = Theme2.NumericUpDownInt (XBlindLists.LevelLengths, 15);
		_numericLevelLength.Margins = _numericLevelLength.Margins.WithBottomSetTo (9);
		_numericLevelLength.ValueChanged += _numericLevelLength_ValueChanged;
		Add (_numericLevelLength);
		// The override table sits directly after the level length controls, before the message and
		// info sections.
		AddOverrideLevelLengthLayout ();

		// Level Messages
		_editLevelMessageView = new EditMessageView (_blindsModel, false);
		Add (_editLevelMessageView);

		// Level info
		_dividerLevelInfo = Theme2.DarkDivider ();
		_dividerLevelInfo.Margins = _dividerLevelInfo.Margins.WithTopSetTo (0);
		_levelInfoView = new LevelInfoView (_blindsModel, false);
		Add (_dividerLevelInfo);
		Add (_levelInfoView);

		Add (Theme2.EndOfPageBorder (12));

		_loading = false;
	}

	public void ShowBlind (XBlindSchedule? schedule, XBlind? blind)
	{
		// A non-null blind without a schedule fails the assert and is dropped. A null blind is
		// accepted with or without a schedule.
		if (blind != null && !XLib.XLog.AssertArgumentNotNull (schedule, nameof (schedule), "ShowBlind")) return;
		// Returns while a fill or a title handler is in progress, so a BlindUpdatedEvent raised
		// during that step does not refill the controls partway through.
		if (_loading) return;
		SuspendLayout ();
		_schedule = schedule;
		_blind = blind;
		_loading = true;

		// The message view gets the blind even when it is null, so it clears itself. The other
		// controls are refreshed only for a non-null blind and otherwise keep their last values.
		_editLevelMessageView.Blind = _blind;

		if (_blind != null)
		{
			_heading.Text = "Blinds Level " + _blind.Level;

			// Level titles
			_chkLevelTitle.Checked = _blind.HasLevelTitle;
			_editLevelTitle.Text = _blind.LevelTitle;

			// Blinds
			_numericSmallBlind.Value = _blind.SmallBlind;
			_chkBigBlindTwiceSmallBlind.Checked = _blind.BigBlindIs2xSB;
			_numericBigBlind.Value = _blind.BigBlindAmount;
			// When the big blind follows 2 x small blind, the fixed big blind box is both disabled
			// and hidden. The ante box shows only for a plain ante, not for a big blind ante.
			_numericBigBlind.Enabled = !_blind.BigBlindIs2xSB;
			_numericBigBlind.Visible = !_blind.BigBlindIs2xSB;
			_chkAnte.Checked = _blind.HasAnte;
			_chkBigBlindAnte.Checked = _blind.IsBigBlindAnte;
			_chkBigBlindAnte.Visible = _blind.HasAnte;
			_numericAnte.Value = _blind.AnteAmount;
			_numericAnte.Visible = _blind.HasAnte && !_blind.IsBigBlindAnte;

			// Level length
			_chkSetLevelLength.Checked = _blind.HasLevelLength;
			_numericLevelLength.Visible = _blind.HasLevelLength;
			// The box is not written while _numericLevelLength_ValueChanged is sending its own
			// value to the model, so a refresh triggered by that update does not overwrite the
			// number being edited.
			if (!_loadingLevelLength) // with the loop of notifications a TextBox value will be returned
			{
				if (_blind.HasLevelLength)
					_numericLevelLength.Value = (int)_blind.LevelLength;
			}

			// These refreshes run after _schedule and _blind are set, because each of them reads
			// those fields.
			UpdateSetLevelLengthEnabled ();
			UpdateLevelInfo ();
			UpdateOverrideLevelLengthLayout ();
		}

		_loading = false;
		ResumeLayout ();
	}

	/// <summary>
	/// Level length editing stays enabled unless the override is on and HasNoLevelLengthsUpToLevel
	/// is false for this level. The null checks make this do nothing before the controls exist or
	/// when there is no blind.
	/// </summary>
	void UpdateSetLevelLengthEnabled ()
	{
		if (_schedule == null || _blind == null || _numericLevelLength == null || _chkOverrideLevelLength == null)
			return;

		bool enabled = !OverrideScheduleLevelLength
		               || _schedule.HasNoLevelLengthsUpToLevel (_blind.Level);
		_chkSetLevelLength.Enabled = enabled;
		_numericLevelLength.Enabled = enabled;
	}

	/// <summary>
	/// With no schedule or blind, the info view is hidden and cleared with Show(null, 0), which
	/// hides its rows. Otherwise it is filled before being made visible.
	/// </summary>
	void UpdateLevelInfo ()
	{
		if (!XLib.XLog.AssertNotNull (_levelInfoView, nameof (_levelInfoView), "UpdateLevelInfo")) return;
		if (_schedule == null || _blind == null)
		{
			_dividerLevelInfo!.Visible = false;
			_levelInfoView.Visible = false;
			_levelInfoView.Show (null, 0);
		}
		else
		{
			_dividerLevelInfo!.Visible = true;
			_levelInfoView.Show (_schedule, _blind.Level);
			_levelInfoView.Visible = true;
		}
	}

	void _numericSmallBlind_ValueChanged (object? sender, EventArgs e)
	{
		// No change?
		if (_loading) return;

		// Reflect to the model
		_blindsModel.UpdateBlind (_blind!.Level, _numericSmallBlind.Value, _blind.BigBlind, _blind.Ante);
	}

	/// <summary>
	/// Both branches keep the blind's small blind and ante; only the big blind argument changes
	/// between -1 and the big blind box's value.
	/// </summary>
	void _chkBigBlindTwiceSmallBlind_CheckedChanged (object? sender, EventArgs e)
	{
		// No change?
		if (_loading) return;

		if (_chkBigBlindTwiceSmallBlind.Checked)
		{
			// From fixed to 2*SB
			_blindsModel.UpdateBlind (_blind!.Level, _blind.SmallBlind, -1, _blind.Ante);
		}
		else
		{
			// From 2*SB to fixed
			_blindsModel.UpdateBlind (_blind!.Level, _blind.SmallBlind, _numericBigBlind.Value, _blind.Ante);
		}
	}

	void _numericBigBlind_ValueChanged (object? sender, EventArgs e)
	{
		// No change?
		if (_loading) return;

		// Reflect to the model
		_blindsModel.UpdateBlind (_blind!.Level, _blind.SmallBlind, _numericBigBlind.Value, _blind.Ante);
	}

	/// <summary>
	/// Turning the ante on sends the blind's DefaultAnte, not the number in the ante box.
	/// </summary>
	void _chkAnte_CheckedChanged (object? sender, EventArgs e)
	{
		// No change?
		if (_loading) return;

		if (_chkAnte.Checked)
		{
			// From off to on (+)
			_blindsModel.UpdateBlind (_blind!.Level, _blind.SmallBlind, _blind.BigBlind, _blind.DefaultAnte);
		}
		else
		{
			// From on(+) to off (Allow to reflect BBA as well)
			_blindsModel.UpdateBlind (_blind!.Level, _blind.SmallBlind, _blind.BigBlind, -1);
		}
	}

	void _numericAnte_ValueChanged (object? sender, EventArgs e)
	{
		// No change?
		if (_loading) return;

		// Reflect to the model
		_blindsModel.UpdateBlind (_blind!.Level, _blind.SmallBlind, _blind.BigBlind, _numericAnte.Value);
	}

	/// <summary>
	/// The numeric box's current value is sent even when the length is turned off. The override
	/// table is refreshed afterwards because HasNoLevelLengthsUpToLevel may now give a different
	/// answer.
	/// </summary>
	void _chkSetLevelLength_CheckedChanged (object? sender, EventArgs e)
	{
		// No change?
		if (_loading) return;

		// Reflect to the model
		_blindsModel.UpdateBlindLevelLength (_blind!.Level, _chkSetLevelLength.Checked, _numericLevelLength.Value);

		UpdateOverrideLevelLengthLayout ();
	}

	/// <summary>
	/// Set only while _numericLevelLength_ValueChanged sends its value to the model. ShowBlind
	/// reads it to skip writing the level length box.
	/// </summary>
	bool _loadingLevelLength;

	void _numericLevelLength_ValueChanged (object? sender, EventArgs e)
	{
		// No change?
		if (_loading) return;

		_loadingLevelLength = true;

		// Reflect to the model
		_blindsModel.UpdateBlindLevelLength (_blind!.Level, _chkSetLevelLength.Checked, _numericLevelLength.Value);

		_loadingLevelLength = false;
	}

	/// <summary>
	/// Uses the same save-and-restore pattern as the messages. Unchecking saves the title to
	/// TempLevelTitle and clears it in the model, and checking passes TempLevelTitle back. _loading
	/// is held so that clearing the edit box does not send a title back and a model event does not
	/// refill the view.
	/// </summary>
	void _chkLevelTitle_CheckedChanged (object? sender, EventArgs e)
	{
		// No change?
		if (_loading) return;
		if (!XLog.AssertNotNull (_blind, nameof (_blind), "_chkLevelTitle_CheckedChanged")) return;
		_loading = true;

		if (_chkLevelTitle.Checked)
		{
			_blindsModel.UpdateBlindLevelTitle (_blind!.Level, _blind.TempLevelTitle);
			_editLevelTitle.Text = _blind.LevelTitle;
		}
		else
		{
			_blind!.TempLevelTitle = _blind.LevelTitle;
			_blindsModel.UpdateBlindLevelTitle (_blind.Level, null);
			_editLevelTitle.Text = null;
		}

		_loading = false;
	}

	/// <summary>
	/// Any BlindUpdatedEvent raised during this update is ignored through _loading, so the edit box
	/// is not rewritten while it is being typed in.
	/// </summary>
	void _editLevelTitle_TextChanged (object? sender, EventArgs e)
	{
		// No change?
		if (_loading) return;

		_loading = true;

		// Reflect to the model
		_blindsModel.UpdateBlindLevelTitle (_blind!.Level, _editLevelTitle.Text);

		_loading = false;
	}

	/// <summary>
	/// The event arguments are not checked, so any blind update outside a _loading step refreshes
	/// the blind currently shown.
	/// </summary>
	void _blindsModel_BlindUpdatedEvent (object? sender, XBlindEventArgs e)
	{
		if (_loading) return;
		ShowBlind (_schedule, _blind);
	}

	#region Override Level Lengths

	XCheckboxView? _chkOverrideLevelLength;
	XTextView? _txtDefaultLevelLength;
	XTableLayoutView? _layoutOverrideLevelLength;

	/// <summary>
	/// Builds a four-row table: a divider, the override checkbox bound to
	/// OverrideScheduleLevelLength, the default level length text and the caller's timer options
	/// button.
	/// </summary>
	void AddOverrideLevelLengthLayout ()
	{
		// Child controls
		_chkOverrideLevelLength = Theme2.Checkbox ("Override all Level Lengths",
			(XObject)this, "OverrideScheduleLevelLength");
		_chkOverrideLevelLength.Margins = new XThickness (9, 3, 3, 3);
		_chkOverrideLevelLength.BoldFont = true;
		_txtDefaultLevelLength = new XTextView ();
		_txtDefaultLevelLength.Margins = new XThickness (9, 3, 3, 3);
		_btnTimerOptions.WidthFillParent = false;
		_btnTimerOptions.Margins = _btnTimerOptions.Margins.WithLeftSetTo (9);
		_btnTimerOptions.Margins = _btnTimerOptions.Margins.WithBottomSetTo (12);

		_layoutOverrideLevelLength = new XTableLayoutView
		{
			WidthFillParent = true,
		};
		_layoutOverrideLevelLength.SetCellView (0, 0, Theme2.Divider (0, 0));
		_layoutOverrideLevelLength.SetCellView (1, 0, _chkOverrideLevelLength);
		_layoutOverrideLevelLength.SetCellView (2, 0, _txtDefaultLevelLength);
		_layoutOverrideLevelLength.SetCellView (3, 0, _btnTimerOptions);
		_layoutOverrideLevelLength.SetCellAlignment (_txtDefaultLevelLength, XContentAlignment.MiddleLeft);
		_layoutOverrideLevelLength.SetCellAlignment (_btnTimerOptions, XContentAlignment.MiddleLeft);

		// Attach to parent
		Add (_layoutOverrideLevelLength);
	}

	/// <summary>
	/// The table is hidden with no schedule or blind. If HasNoLevelLengthsUpToLevel is true for
	/// this level, the override checkbox is hidden and the default length from the model's
	/// LevelMinutes is shown together with the timer options button. Otherwise the checkbox is
	/// shown, and the button appears only while the checkbox is checked.
	/// </summary>
	void UpdateOverrideLevelLengthLayout ()
	{
		if (_layoutOverrideLevelLength == null
		    || _txtDefaultLevelLength == null
		    || _chkOverrideLevelLength == null)
			return;

		if (_schedule == null || _blind == null)
		{
			_layoutOverrideLevelLength.Visible = false;
			return;
		}

		SuspendLayout ();

		_layoutOverrideLevelLength.Visible = true;

		if (_schedule.HasNoLevelLengthsUpToLevel (_blind.Level))
		{
			_chkOverrideLevelLength.Visible = false;
			_txtDefaultLevelLength.Text = "Default Level Length:" + "\n" +
				"    " + XLevelLength.FormatLength (_blindsModel!.LevelMinutes);
			_txtDefaultLevelLength.Visible = true;
			_btnTimerOptions.Visible = true;
		}
		else
		{
			_chkOverrideLevelLength.Visible = true;
			_txtDefaultLevelLength.Visible = false;
			if (_chkOverrideLevelLength.Checked)
				_btnTimerOptions.Visible = true;
			else
				_btnTimerOptions.Visible = false;
		}

		ResumeLayout ();
	}

	/// <summary>
	/// Writes the inverse of the override flag to the model, then refreshes enabling, the override
	/// table and the level info, whose elapsed times are computed using
	/// UseLevelLengthsFromSchedule.
	/// </summary>
	void OnOverrideScheduleLevelLengthChanged ()
	{
		// Update model -refresh
		if (_blindsModel != null)
		{
			_blindsModel.UseLevelLengthsFromSchedule = !OverrideScheduleLevelLength;
			UpdateSetLevelLengthEnabled ();
			UpdateOverrideLevelLengthLayout ();
			UpdateLevelInfo ();
		}
	}

	#endregion
}

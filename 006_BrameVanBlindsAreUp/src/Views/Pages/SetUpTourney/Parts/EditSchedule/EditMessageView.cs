/*
 * Edits one optional text message of a blind level: a checkbox turns the message on or off, and an
 * edit box holds its text and is tied to the checkbox's Checked state. The constructor's isBreak
 * flag decides whether the level message fields or the break message fields are used. Setting
 * Blind copies the model's values into the controls, and the checkbox and text events write
 * changes back through XBlindsModel. The shared _loading flag is raised while the view writes its
 * own controls, so the change events this causes are ignored instead of being sent back to the
 * model.
 */
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.EditSchedule;

public class EditMessageView : XLinearLayoutView
{
	readonly XBlindsModel _blindsModel = null!;

	/// <summary>
	/// True when the level message is edited and false for the break message; it is the negation of
	/// the constructor's isBreak argument.
	/// </summary>
	readonly bool _isLevelMessage;

	XBlind? _blind;
	bool _loading;
	XCheckboxView _chkMessage = null!;
	XTextEditView _editMessage = null!;

	public EditMessageView (XBlindsModel blindsModel, bool isBreak)
	{
		_blindsModel = blindsModel;
		_isLevelMessage = !isBreak;
		WidthFillParent = true;
		CreateView ();
	}

	void CreateView ()
	{
		_chkMessage = Theme2.CheckboxHeadingDarkDivider ("Message");
		_chkMessage.CheckedChanged += _chkMessage_CheckedChanged;

		_editMessage = Theme2.EditBox ();
		_editMessage.MaxTextLength = 100;
		_editMessage.Margins = _editMessage.Margins.WithBottomSetTo (12);
		_editMessage.TextChanged += _editMessage_TextChanged;
		_editMessage.BindVisibleTo (_chkMessage, "Checked");

		Add (_chkMessage);
		Add (_editMessage);
	}

	public XBlind? Blind
	{
		get => _blind;
		set
		{
			_blind = value;
			UpdateView ();
		}
	}

	/// <summary>
	/// With no blind, both controls are cleared and disabled. Otherwise the checkbox and text come
	/// from the Set/Message pair that matches _isLevelMessage.
	/// </summary>
	void UpdateView ()
	{
		if (_loading) return;
		_loading = true;

		bool enabled;
		if (_blind == null)
		{
			_chkMessage.Checked = false;
			_editMessage.Text = "";
			enabled = false;
		}
		else if (_isLevelMessage)
		{
			_chkMessage.Checked = _blind.SetLevelMessage;
			_editMessage.Text = _blind.LevelMessage;
			enabled = true;
		}
		else
		{
			_chkMessage.Checked = _blind.SetBreakMessage;
			_editMessage.Text = _blind.BreakMessage;
			enabled = true;
		}
		_chkMessage.Enabled = enabled;
		_editMessage.Enabled = enabled;

		_loading = false;
	}

	/// <summary>
	/// Unchecking saves the current text in the blind's temp field before clearing the message in
	/// the model. Checking again passes that saved text back. For example, "Colour up" is
	/// unchecked, so TempLevelMessage becomes "Colour up" and the message is cleared; checking
	/// again sends "Colour up" to the model.
	/// </summary>
	void _chkMessage_CheckedChanged (object? sender, EventArgs e)
	{
		if (_loading) return;
		if (!XLog.AssertNotNull (_blind, nameof (_blind), nameof (_chkMessage_CheckedChanged))) return;
		_loading = true;

		if (_isLevelMessage)
		{
			if (_chkMessage.Checked)
			{
				_blindsModel.UpdateBlindLevelMessage (_blind.Level, true, _blind.TempLevelMessage);
				_editMessage.Text = _blind.LevelMessage;
			}
			else
			{
				_blind.TempLevelMessage = _blind.LevelMessage;
				_blindsModel.UpdateBlindLevelMessage (_blind.Level, false, null);
				_editMessage.Text = null;
			}
		}
		else // isBreak
		{
			if (_chkMessage.Checked)
			{
				_blindsModel.UpdateBlindBreakMessage (_blind.Level, true, _blind.TempBreakMessage);
				_editMessage.Text = _blind.BreakMessage;
			}
			else
			{
				_blind.TempBreakMessage = _blind.BreakMessage;
				_blindsModel.UpdateBlindBreakMessage (_blind.Level, false, null);
				_editMessage.Text = null;
			}
		}

		_loading = false;
	}

	/// <summary>
	/// Each edit sends the whole text with the flag set to true, so typing in the box also keeps
	/// the message switched on.
	/// </summary>
	void _editMessage_TextChanged (object? sender, EventArgs e)
	{
		if (_loading) return;
		if (!XLog.AssertNotNull (_blind, nameof (_blind), nameof (_editMessage_TextChanged))) return;
		_loading = true;

		if (_isLevelMessage)
			_blindsModel.UpdateBlindLevelMessage (_blind.Level, true, _editMessage.Text);
		else
			_blindsModel.UpdateBlindBreakMessage (_blind.Level, true, _editMessage.Text);

		_loading = false;
	}
}

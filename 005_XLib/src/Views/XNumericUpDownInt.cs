/*
 * An integer spinner laid out as a four-column table. The first cell holds a nested layout with an
 * optional prefix label and a numeric text editor; after it come a minus button, an optional
 * increment label and a plus button. Every setting lives in the base class's named property store,
 * and Create ties each property name to a handler. Setting Value, the limits, the prefix, the
 * suffix or ReadOnly then re-clamps the value, rewrites the editor text and re-measures the
 * editor's minimum width. Typing flows the other way: each text change is parsed back, and text
 * that fails to parse or lies outside MinValue..MaxValue leaves Value unchanged and tints the
 * editor pink through EffectiveValueBackColor. The buttons step by Increment, or through ValueList
 * when one is set.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Drawing;
using XLib.Drawing;

namespace XLib.Views
{
	public class XNumericUpDownInt : XTableLayoutView
	{
		public event EventHandler<EventArgs> ValueChanged;

		public XNumericUpDownInt()
		{
			Create();
		}

		void Create()
		{
			// Four cells, filled in the order they are added below: value layout, minus button,
			// increment label, plus button.
			ColumnCount = 4;

			DefaultCellAlignment = XContentAlignment.MiddleLeft;
			
			_valueLayout = (XTableLayoutView)Add(new XTableLayoutView("ValueLayout"));
			_valueLayout.RowCount = 1;
			_valueLayout.ColumnCount = 2;
			_valueLayout.SetColumnWidths(-1, -2);
			_valueLayout.FillParent = true;

			// The value layout is the first cell added, so it sits in column 0; ResetValueText
			// uses this to attach or detach it.
			_colNumValue = 0;

			_txtValuePrefix = new XTextView("");
			_txtValuePrefix.Visible = false;
			_valueLayout.Add(_txtValuePrefix);
			_valueLayout.SetCellAlignment(_txtValuePrefix, XContentAlignment.MiddleCenter);

			_editValue = new XTextEditView(Name + "Value", "[Value]");
			_editValue.InputType = XTextEditInputType.Number;
			_editValue.SingleLine = true;
			_editValue.TextChanged += _txtValue_TextChanged;
			_valueLayout.Add(_editValue);
			_valueLayout.SetCellAlignment(_editValue, XContentAlignment.MiddleCenter);

			// Captured before ReadOnly can zero the borders, so OnReadOnlyChanged can put them
			// back.
			_defaultBorders = _editValue.Borders;

			_btnMinus = Add(NewButton(Name + "Minus", "-"));
			_btnMinus.Margins = new XThickness(0, 3, 3, 3);
			_btnMinus.Click += _btnMinus_Click;

			_txtIncrement = (XTextView)Add(new XTextView(Name + "Increment", "[Inc]"));
			// The increment label is the third cell added; UpdateIncrementTextView detaches or
			// re-attaches it at this column.
			_colNumIncrement = 2;

			_btnPlus = Add(NewButton(Name + "Plus", "+"));
			_btnPlus.Margins = new XThickness(0, 3);
			_btnPlus.Click += _btnPlus_Click;

			// These defaults are assigned before the Bind calls below, so none of the bound
			// handlers run for them; the explicit calls at the end of Create bring the child views
			// in line once.
			Value = 0;
			ShowValue = true;
			Increment = 1;
			ShowIncrement = false;
			MinValue = 0;
			MaxValue = 100;
			ValuePrefix = "";
			ValueSuffix = "";
			ReadOnly = false;
			ValueTextAlign = XContentAlignment.MiddleLeft;
			ValueTextWidthFillParent = true;
			ValueMinimumContentWidth = 0;
			// Both colours start as the control's BackColor; only the effective one is bound to
			// the three backgrounds below, so an error tint never overwrites ValueBackColor.
			ValueBackColor = EffectiveValueBackColor = BackColor;
			// The right margin is half the default font size, truncated; a size of 15 gives 7.
			ValueMargins = new XThickness(0, 0, (int)(DefaultFontSize / 2), 0);
			Padding = new XThickness(0, 0, 0, 0);

			_editValue.BindToSource("TextAlign", this, "ValueTextAlign");
			_editValue.BindToSource("WidthFillParent", this, "ValueTextWidthFillParent");
			_valueLayout.BindToSource("BackColor", this, "EffectiveValueBackColor");
			_txtValuePrefix.BindToSource("BackColor", this, "EffectiveValueBackColor");
			_editValue.BindToSource("BackColor", this, "EffectiveValueBackColor");
			_valueLayout.BindToSource("Margins", this, "ValueMargins");

			// ShowValue only needs the text rebuilt, and a new ValueBackColor must be re-checked
			// against the current error state instead of being shown directly.
			Bind("Value", OnValueChanged);
			Bind("ShowValue", ResetValueText);
			Bind("Increment", OnIncrementChanged);
			Bind("ShowIncrement", OnShowIncrementChanged);
			Bind("MinValue", OnMinValueChanged);
			Bind("MaxValue", OnMaxValueChanged);
			Bind("ValuePrefix", OnValuePrefixChanged);
			Bind("ValueSuffix", OnValueSuffixChanged);
			Bind("ReadOnly", OnReadOnlyChanged);
			Bind("ValueBackColor", UpdateErrorState);

			SetColumnWidth(0, -2);
			// Run by hand because the defaults above were set before the bindings existed.
			OnFontChanged();
			UpdateValueTextView();
			OnShowIncrementChanged();
			OnReadOnlyChanged();
		}

		/// <summary>
		/// Virtual so a subclass can supply another view; Create keeps the result as an XView and
		/// only sets its Margins and Click handler.
		/// </summary>
		protected virtual XView NewButton(string name, string text)
		{
			var btn = new XCustomButton(name, text);
			btn.FontSize *= 1.1f;
			btn.SquareButton = true;
			btn.Padding = new XThickness(6, 4, 6, 8);
			return btn;
		}

		/// <summary>
		/// Passes focus on to the editor, so typing goes straight into the value.
		/// </summary>
		public override void Focus()
		{
			base.Focus();
			_editValue.Focus();
		}

		/// <summary>
		/// The setter does not clamp; OnValueChanged brings an out-of-range value back into
		/// MinValue..MaxValue after it is stored.
		/// </summary>
		public int Value
		{
			get { return GetInt(0, "Value"); }
			set { Set(value, "Value"); }
		}
		public bool ShowValue
		{
			get { return GetBool(false, "ShowValue"); }
			set { Set(value, "ShowValue"); }
		}
		public int Increment
		{
			get { return GetInt(0, "Increment"); }
			set { Set(value, "Increment"); }
		}
		public bool ShowIncrement
		{
			get { return GetBool(false, "ShowIncrement"); }
			set { Set(value, "ShowIncrement"); }
		}
		public int MinValue
        {
			get { return GetInt(0, "MinValue"); }
			set { Set(value, "MinValue"); }
        }
		public int MaxValue
		{
			get { return GetInt(0, "MaxValue"); }
			set { Set(value, "MaxValue"); }
		}
		public string ValuePrefix
		{
			get { return GetString("", "ValuePrefix"); }
			set { Set(value, "ValuePrefix"); }
		}
		public string ValueSuffix
		{
			get { return GetString("", "ValueSuffix"); }
			set { Set(value, "ValueSuffix"); }
		}
		public bool ReadOnly
        {
			get { return GetBool(false, "ReadOnly"); }
			set { Set(value, "ReadOnly"); }
		}
		public XContentAlignment ValueTextAlign
		{
			get { return Get<XContentAlignment>(default(XContentAlignment), "ValueTextAlign"); }
			set { Set(value, "ValueTextAlign"); }
		}
		public bool ValueTextWidthFillParent
		{
			get { return GetBool(false, "ValueTextWidthFillParent"); }
			set { Set(value, "ValueTextWidthFillParent"); }
		}
        public int ValueMinimumContentWidth
		{
			get { return GetInt(0, "ValueMinimumContentWidth"); }
			set { Set(value, "ValueMinimumContentWidth"); }
		}
		public Color ValueBackColor
		{
			get { return Get<Color>(default(Color), "ValueBackColor"); }
			set { Set(value, "ValueBackColor"); }
		}
		public XThickness ValueMargins
        {
			get { return Get<XThickness>(default(XThickness), "ValueMargins"); }
			set { Set(value, "ValueMargins"); }
		}
		public XThickness ValuePadding
        {
			get { return _valueLayout.Padding; }
			set { _valueLayout.Padding = value; }
        }

		Color EffectiveValueBackColor 
		{ 
			get { return Get<Color>(default(Color), "EffectiveValueBackColor"); }
			set { Set(value, "EffectiveValueBackColor"); }
		}

		/// <summary>
		/// The button handlers treat the last entry as the largest and scan in index order, so
		/// entries are read as ascending steps. Null or empty falls back to plain Increment
		/// stepping, and setting the list refreshes nothing.
		/// </summary>
		public int[] ValueList 
		{ 
			get { return _valueList; }
			set { _valueList = value; }

		}

		public string MinusButtonName
		{
			get { return _btnMinus.Name; }
		}
		public string PlusButtonName
		{
			get { return _btnPlus.Name; }
		}

		/// <summary>
		/// Only valid text that differs from Value is written back. Because the text then parses to
		/// Value, UpdateValueTextView leaves the focused editor's text as typed.
		/// </summary>
		void _txtValue_TextChanged(object sender, EventArgs e)
		{
			var i = 0;
			var valid = CurrentTextToValue(ref i);
			if (valid)
			{
				if (Value != i)
				{
					Value = i;
				}
			}

			// Runs after any Value assignment, whose OnValueChanged clears the tint, so the
			// verdict on the typed text wins; "150" with MaxValue 100 stays pink and Value is
			// unchanged.
			SetErrorState(!valid);
		}

		/// <summary>
		/// Bound to ValueBackColor, so a new colour shows at once unless the current text is
		/// invalid.
		/// </summary>
		void UpdateErrorState()
        {
			var i = 0;
			var valid = CurrentTextToValue(ref i);
			SetErrorState(!valid);
		}

		void SetErrorState(bool error)
        {
			// Only the effective colour changes; it is bound to the value layout, prefix and
			// editor backgrounds.
			EffectiveValueBackColor = error ? Color.LightPink : ValueBackColor;
		}

		/// <summary>
		/// With ValueList {10, 20, 50} and Increment 5: 80 goes to max(50, 75) = 75, 50 goes to 20
		/// (the scan finds 50 &gt; 20), and 15 finds nothing larger so it falls back to the first
		/// entry, 10.
		/// </summary>
		void _btnMinus_Click(object sender, EventArgs e)
		{
			var value = Value;

			int newValue;

			if (_valueList != null && _valueList.Length > 0)
			{
				var valueMax = _valueList[^1];
				if (value > valueMax)
				{
					newValue = Math.Max(valueMax, value - Increment);
				}
				else
				{
					newValue = _valueList[0];

					// Stops before index 0, since the first entry is already the fallback.
					for (var i = _valueList.Length - 1; i > 0; i--)
					{
						if (value > _valueList[i])
						{
							newValue = _valueList[i];
							break;
						}
					}

					if (newValue < MinValue)
					{
						newValue = MinValue;
					}
				}
			}
			else
			{
				newValue = Math.Max(MinValue, value - Increment);
			}

			Value = newValue;
			// Focus lands in the editor while the soft keyboard is hidden, so a button press does
			// not pop up the keyboard.
			_editValue.Focus();
			XPlatform.Native.HideSoftKeyboard();
		}
		/// <summary>
		/// With ValueList {10, 20, 50}: 20 goes to 50, the first entry greater than it; at or above
		/// 50 it steps by Increment, capped at MaxValue. In-list results rely on OnValueChanged for
		/// clamping.
		/// </summary>
		void _btnPlus_Click(object sender, EventArgs e)
		{
			var value = Value;

			int newValue;

			if (_valueList != null && _valueList.Length > 0)
			{
				var valueMax = _valueList[^1];
				if (value >= valueMax)
				{
					newValue = Math.Min(MaxValue, value + Increment);
				}
				else
				{
					newValue = valueMax;

					for (var i = 0; i < _valueList.Length; i++)
					{
						if (value < _valueList[i])
						{
							newValue = _valueList[i];
							break;
						}
					}
				}
			}
			else
			{
				newValue = Math.Min(MaxValue, value + Increment);
			}

			Value = newValue;
			_editValue.Focus();
			XPlatform.Native.HideSoftKeyboard();
		}

		/// <summary>
		/// Each child is switched explicitly before the base handler runs.
		/// </summary>
		protected override void OnEnabledChanged()
		{
			_txtValuePrefix.Enabled = Enabled;
			_editValue.Enabled = Enabled;
			_btnMinus.Enabled = Enabled;
			_txtIncrement.Enabled = Enabled;
			_btnPlus.Enabled = Enabled;

			base.OnEnabledChanged();
		}

		protected override void OnFontChanged()
		{
			// Returns early while the children do not exist yet, which is the case if this runs
			// before Create assigns _editValue; Create calls it again once they do.
			if (_editValue == null)
			{
				return;
			}

			base.OnFontChanged();

			_txtValuePrefix.Font = Font;
			_editValue.Font = Font;
		}

		/// <summary>
		/// Renaming the control renames the prefix, editor and buttons with fixed suffixes, guarded
		/// for calls before Create has built them. ValueMinimumContentWidth is handled here instead
		/// of through Bind.
		/// </summary>
		protected override void OnPropertyChanged(string name)
		{
			if (name == "Name")
			{
				if (_editValue != null)
				{
					_txtValuePrefix.Name = Name + "Prefix";
					_editValue.Name = Name + "Value";
					_btnMinus.Name = Name + "Minus";
					_btnPlus.Name = Name + "Plus";
				}
			}
			else if (name == "ValueMinimumContentWidth")
            {
				UpdateValueMinimumContentWidth();
			}

			base.OnPropertyChanged(name);
		}

		/// <summary>
		/// Clamping assigns Value again, for example 150 becomes 100 with limits 0..100, which runs
		/// this handler for the in-range value. When MinValue exceeds MaxValue, no clamping happens
		/// at all.
		/// </summary>
		protected virtual void OnValueChanged()
		{
			var i = Value;
			if (i < MinValue || i > MaxValue)
			{
				if (MinValue <= MaxValue)
				{
					if (i < MinValue)
					{
						Value = MinValue;
					}
					else
					{
						Value = MaxValue;
					}
				}
			}

			UpdateValueTextView();
			ValueChanged?.Invoke(this, EventArgs.Empty);

			// A Value set from code or the buttons is in range and matches the rewritten text, so
			// the tint is cleared here.
			SetErrorState(false);
		}

		protected virtual void OnIncrementChanged()
		{
			UpdateIncrementTextView();
		}
		protected virtual void OnShowIncrementChanged()
		{
			UpdateIncrementTextView();
		}
		/// <summary>
		/// The widest displayable number may change, so the width is re-measured before Value is
		/// pulled up to the new minimum.
		/// </summary>
		protected virtual void OnMinValueChanged()
        {
			UpdateValueMinimumContentWidth();
			if (Value < MinValue)
			{
				Value = MinValue;
			}
		}
		protected virtual void OnMaxValueChanged()
		{
			UpdateValueMinimumContentWidth();
			if (Value > MaxValue)
			{
				Value = MaxValue;
			}
		}
		protected virtual void OnValuePrefixChanged()
		{
			UpdateValueTextView();
			UpdateIncrementTextView();
			UpdateValueMinimumContentWidth();
		}
		protected virtual void OnValueSuffixChanged()
		{
			UpdateValueTextView();
			UpdateIncrementTextView();
			UpdateValueMinimumContentWidth();
		}
		/// <summary>
		/// Read-only hides the borders and restores the saved ones otherwise. The text is
		/// re-rendered because read-only mode uses digit grouping.
		/// </summary>
		protected virtual void OnReadOnlyChanged()
		{
			_editValue.ReadOnly = ReadOnly;
			_editValue.Borders = ReadOnly ? new XThickness(0) : _defaultBorders;

			UpdateValueTextView();
		}

		/// <summary>
		/// Read-only text uses "N0" grouping (12345 becomes "12,345" in en-US), while editable text
		/// stays plain so it parses back under NumberStyles.Integer. The suffix is appended here;
		/// the prefix lives in its own label.
		/// </summary>
		public void ResetValueText()
		{
			SuspendLayout();

			SetCellView(0, _colNumValue, ShowValue ? _valueLayout : null);

			if (ReadOnly)
            {
				_editValue.Text = Value.ToString("N0") + ValueSuffix;
			}
			else
            {
				_editValue.Text = Value.ToString() + ValueSuffix;
			}

			ResumeLayout();
		}

		/// <summary>
		/// While the editor is focused and its text already parses to Value, the typed text is
		/// kept; "007" is not rewritten to "7" mid-edit. The prefix label is hidden when the prefix
		/// is empty.
		/// </summary>
		void UpdateValueTextView()
		{
			var doReset = true;

			if (_editValue.Focused)
			{
				var i = 0;
				var valid = CurrentTextToValue(ref i);
				if (valid && i == Value)
				{
					doReset = false;
				}
			}

			_txtValuePrefix.Text = ValuePrefix;
			_txtValuePrefix.Visible = !string.IsNullOrEmpty(ValuePrefix);

			if (doReset)
			{
				ResetValueText();
			}

		}

		/// <summary>
		/// With prefix "$", Increment 1000 and suffix "/h", the label reads "$1,000/h" under a
		/// culture that groups with commas.
		/// </summary>
		void UpdateIncrementTextView()
		{
			SuspendLayout();

			SetCellView(0, _colNumIncrement, ShowIncrement ? _txtIncrement : null);

			_txtIncrement.Text = ValuePrefix + Increment.ToString("N0") + ValueSuffix;

			ResumeLayout();
		}

		/// <summary>
		/// Strips one trailing suffix and parses with the current culture. Grouping separators are
		/// accepted only when read-only, matching ResetValueText. Out-of-range numbers and any
		/// exception count as invalid, and i is written only on success.
		/// </summary>
		bool CurrentTextToValue(ref int i)
        {
			var valid = true;

			try
			{
				var s = _editValue.Text;
				if (ValueSuffix.Length > 0 && s.EndsWith(ValueSuffix))
				{
					s = s.Substring(0, s.Length - ValueSuffix.Length);
				}

				var styles = ReadOnly ? NumberStyles.Integer | NumberStyles.AllowThousands : NumberStyles.Integer;
				if (!int.TryParse(s, styles, CultureInfo.CurrentCulture, out int v))
				{
					valid = false;
				}
				else if (v < MinValue || v > MaxValue)
				{
					valid = false;
				}
				else
				{
					i = v;
				}

			}
			catch
			{
				valid = false;
			}

			return valid;
		}

		/// <summary>
		/// The minimum width is the wider of MinValue and MaxValue in "N0" form, plus prefix,
		/// suffix and one extra "0", but never below ValueMinimumContentWidth. MaxTextLength leaves
		/// out the prefix because it is shown in its own label: with MaxValue 1000 and suffix "/h"
		/// it is 5 + 2 = 7. A relayout is requested only when one of these changes.
		/// </summary>
		void UpdateValueMinimumContentWidth()
        {
			try
			{
				var minStr = MinValue.ToString("N0");
				var maxStr = MaxValue.ToString("N0");

				var suffix = ValuePrefix + ValueSuffix + "0";

				var doSetLayout = false;

				var w1 = XPlatform.MeasureText(Font, minStr + suffix, UnconstrainedSize.Width, false).Width;
				var w2 = XPlatform.MeasureText(Font, maxStr + suffix, UnconstrainedSize.Width, false).Width;
				var maxWidth = Math.Max(w1, w2);

				maxWidth = Math.Max(maxWidth, ValueMinimumContentWidth);

				if (_editValue.MinimumContentWidth != maxWidth)
				{
					_editValue.MinimumContentWidth = maxWidth;
					doSetLayout = true;
				}

				var maxLen = Math.Max(minStr.Length, maxStr.Length) + ValueSuffix.Length;

				if (_editValue.MaxTextLength != maxLen)
				{
					_editValue.MaxTextLength = maxLen;
					doSetLayout = true;
				}

				if (doSetLayout)
				{
					RequiresLayout();
				}
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

        /// <summary>
        /// All three are switched together, and GoneWhenNotVisible is cleared on each before its
        /// visibility changes.
        /// </summary>
        public void ShowButtons(bool isVisible)
        {
			_btnMinus.GoneWhenNotVisible = false;
			_txtIncrement.GoneWhenNotVisible = false;
			_btnPlus.GoneWhenNotVisible = false;

			_btnMinus.Visible = isVisible;
			_txtIncrement.Visible = isVisible;
			_btnPlus.Visible = isVisible;
		}


		/// <summary>
		/// The nested cell holding prefix and editor; ShowValue attaches or detaches it as a whole.
		/// </summary>
		XTableLayoutView _valueLayout;
		XTextView _txtValuePrefix;
		XTextEditView _editValue;
		/// <summary>
		/// Typed as XView because NewButton is overridable.
		/// </summary>
		XView _btnMinus;
		XTextView _txtIncrement;
		XView _btnPlus;

		int _colNumValue;
		int _colNumIncrement;

		XThickness _defaultBorders;

		int[] _valueList;
	}
}

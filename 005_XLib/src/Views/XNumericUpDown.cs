/*
 * An abstract up/down control for long integers. It lays out one row of four cells: the value
 * area, a minus button, an optional increment label and a plus button. The value area holds an
 * optional prefix beside an editable text field. Every setting is a named property that falls back
 * to an overridable default, and OnPropertyChanged routes each change by name to a handler that
 * refreshes the child views. Typed text is parsed back into Value, or the field is tinted when the
 * text is unparsable or outside MinValue..MaxValue. The buttons step by Increment or through
 * ValueList, and every new Value passes through OnValueChanged, which clamps it, rewrites the text
 * and raises ValueChanged.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Drawing;
using XLib.Drawing;


namespace XLib.Views{
public abstract class XNumericUpDown : XTableLayoutView{
    public XNumericUpDown(){
        Create();
    }
    public XNumericUpDown(string name) : base(name){
        Create();
    }
    private void Create(){
        SuspendLayout();

        // Layout: |Prefix|Value   [–] Increment [+]
        ColumnCount = 4;
        DefaultCellAlignment = XContentAlignment.MiddleLeft;
        // Column 0 holds the value area, itself a two-column layout of prefix and edit field whose
        // second column takes the fill-parent width.
        _valueLayout = (XTableLayoutView)Add(new XTableLayoutView("ValueLayout"));
        _valueLayout.RowCount = 1;
        _valueLayout.ColumnCount = 2;
        _valueLayout.SetColumnWidths(new float[]{-1, -2});//fill parent
        _valueLayout.FillParent = true;
        _colNumValue = 0;
        {
            _txtValuePrefix = new XTextView("");
            _txtValuePrefix.Visible = false;//initial
            _valueLayout.Add(_txtValuePrefix);
            _valueLayout.SetCellAlignment(_txtValuePrefix, XContentAlignment.MiddleCenter);

            _editValue = new XTextEditView(Name+"Value", "[Value]");
            _editValue.InputType = XTextEditInputType.Number;
            _editValue.SingleLine = true;
            _editValue.TextChanged += _txtValue_TextChanged;
            _valueLayout.Add(_editValue);
            _valueLayout.SetCellAlignment(_editValue, XContentAlignment.MiddleCenter);
            // The field's own borders are saved so OnReadOnlyChanged can restore them after
            // clearing them for read-only display.
            _defaultBorders = _editValue.Borders;
        }
        _btnMinus = Add(NewButton(Name+"Minus", "-"));
        _btnMinus.Margins = new(0, 3, 3, 3);
        _btnMinus.Click += _btnMinus_Click;
        _txtIncrement = (XTextView)Add(new XTextView(Name+"Increment", "[Inc]"));
        // UpdateValueTextView and UpdateIncrementTextView use these two cell indices with
        // SetCellView to show or blank those cells, while the buttons stay in columns 1 and 3.
        _colNumIncrement = 2;
        _btnPlus = Add(NewButton(Name+"Plus", "+"));
        _btnPlus.Margins = new(0, 3, 3, 3);
        _btnPlus.Click += _btnPlus_Click;

        ValueTextAlign = XContentAlignment.MiddleLeft;
        ValueTextWidthFillParent = true;                           // Optionally always visible
        ValueBackColor = BackColor;
        ValueMargins = new(0, 0, (int)(DefaultFontSize/4), 0);
        ValuePadding = new((int)(DefaultFontSize/2), 0);
        Padding = new(0, 0, 0, 0);

        // No property change has fired yet, so these calls push the initial font, width mode,
        // text, increment visibility and read-only state into the children before layout resumes.
        OnFontChanged();
        OnWidthFillParentChanged();
        UpdateValueTextView();
        OnShowIncrementChanged();
        OnReadOnlyChanged();
        ResumeLayout();
    }
    /// <summary>
    /// This factory builds both step buttons, and a subclass may return any view, since afterwards
    /// only Name, Margins, Enabled and Click are used on them.
    /// </summary>
    protected virtual XView NewButton(string name, string text){
        return new XButtonView(name, text);
    }
    public override void Focus(){
        base.Focus();
        _editValue.Focus();
    }
    /// <summary>
    /// Each Default* getter is the fallback its matching property returns until a value is set, so
    /// a subclass changes the initial settings by overriding these getters.
    /// </summary>
    public virtual long DefaultValue{
        get{return 0;}
    }
    public long Value{
        get{return LongProperty("Value", DefaultValue);}
        set{SetProperty("Value", value);}
    }
    public virtual bool DefaultShowValue{
        get{return true;}
    }
    public bool ShowValue{
        get{return BoolProperty("ShowValue", DefaultShowValue);}
        set{SetProperty("ShowValue", value);}
    }
    public virtual long DefaultIncrement{
        get{return 1;}
    }
    public long Increment{
        get{return LongProperty("Increment", DefaultIncrement);}
        set{SetProperty("Increment", value);}
    }
    public virtual bool DefaultShowIncrement{
        get{return false;}
    }
    public bool ShowIncrement{
        get{return BoolProperty("ShowIncrement", DefaultShowIncrement);}
        set{SetProperty("ShowIncrement", value);}
    }
    public virtual long DefaultMinValue{
        get{return 0;}
    }
    public long MinValue{
        get{return LongProperty("MinValue", DefaultMinValue);}
        set{SetProperty("MinValue", value);}
    }
    public virtual long DefaultMaxValue{
        get{return 100;}
    }
    public long MaxValue{
        get{return LongProperty("MaxValue", DefaultMaxValue);}
        set{SetProperty("MaxValue", value);}
    }
    public virtual string DefaultValuePrefix{
        get{return "";}
    }
    public string ValuePrefix{
        get{return StringProperty("ValuePrefix", DefaultValuePrefix);}
        set{SetProperty("ValuePrefix", value);}
    }
    public virtual string DefaultValueSuffix{
        get{return "";}
    }
    public string ValueSuffix{
        get{return StringProperty("ValueSuffix", DefaultValueSuffix);}
        set{SetProperty("ValueSuffix", value);}
    }
    public virtual bool DefaultReadOnly{
        get{return false;}
    }
    public bool ReadOnly{
        get{return BoolProperty("ReadOnly", DefaultReadOnly);}
        set{SetProperty("ReadOnly", value);}
    }
    public XContentAlignment ValueTextAlign{
        get{return _editValue.TextAlign;}
        set{_editValue.TextAlign = value;}
    }
    public bool ValueTextWidthFillParent{
        get{return _editValue.FillParent;}
        set{_editValue.WidthFillParent = value;}
    }
    /// <summary>
    /// This reads and writes the edit field directly, and UpdateValueMinimumContentWidth both uses
    /// this value as a floor and writes its own measured width into it.
    /// </summary>
    public int ValueMinimumContentWidth{
        get{return _editValue.MinimumContentWidth;}
        set{_editValue.MinimumContentWidth = value;}
    }
    public Color ValueBackColor{
        get{return _valueLayout.BackColor;}
        set{_valueLayout.BackColor = _txtValuePrefix.BackColor = _editValue.BackColor = value;}
    }
    public XThickness ValueMargins{
        get{return _valueLayout.Margins;}
        set{_valueLayout.Margins = value;}
    }
    public XThickness ValuePadding{
        get{return _valueLayout.Padding;}
        set{_valueLayout.Padding = value;}
    }
    /// <summary>
    /// This optional stepping list replaces Increment for the buttons, and their searches treat it
    /// as sorted ascending.
    /// </summary>
    public long[]? ValueList{
        get{return _valueList;}
        set{_valueList = value;}
    }
    public event EventHandler<EventArgs>? ValueChanged;
    public string MinusButtonName{get{return _btnMinus.Name;}}
    public string PlusButtonName{get{return _btnPlus.Name;}}

    //=== PROTECTED ===

    protected override void OnEnabledChanged(){
        _editValue.Enabled = Enabled;
        _btnMinus.Enabled = Enabled;
        _txtIncrement.Enabled = Enabled;
        _btnPlus.Enabled = Enabled;
        base.OnEnabledChanged();
    }
    protected override void OnFontChanged(){
        // Returns early when called before Create has built the children.
        if(_editValue == null){return;}
        base.OnFontChanged();
        _txtValuePrefix.Font = Font;
        _editValue.Font = Font;
    }
    protected void OnWidthFillParentChanged(){
        SuspendLayout();
        // Column 0, the value area, takes the leftover width only while the control itself fills
        // its parent.
        SetColumnWidth(0, WidthFillParent ? -2 : -1);//fill parent
        ResumeLayout();
    }
    protected override void OnPropertyChanged(string prop){
        if(prop == "Name"){
            // Name can change before the children exist; once they do, their names are kept
            // derived from this control's name.
            if(_editValue != null){
                _txtValuePrefix.Name = Name+"Prefix";
                _editValue.Name = Name+"Value";
                _btnMinus.Name = Name+"Minus";
                _btnPlus.Name = Name+"Plus";
            }
        }else if(prop == "ValueMinimumContentWidth"){
            UpdateValueMinimumContentWidth();
        }else if(prop == "WidthFillParent"){
            OnWidthFillParentChanged();
        }else if(prop == "Value"){
            OnValueChanged();
        }else if(prop == "ShowValue"){
            // Passing null empties the cell, which removes the value area from view without
            // touching its state.
            SetCellView(0, _colNumValue, ShowValue ? _valueLayout : null);
        }else if(prop == "Increment"){
            OnIncrementChanged();
        }else if(prop == "ShowIncrement"){
            OnShowIncrementChanged();
        }else if(prop == "MinValue"){
            OnMinValueChanged();
        }else if(prop == "MaxValue"){
            OnMaxValueChanged();
        }else if(prop == "ValuePrefix"){
            OnValuePrefixChanged();
        }else if(prop == "ValueSuffix"){
            OnValueSuffixChanged();
        }else if(prop == "ReadOnly"){
            OnReadOnlyChanged();
        }
        base.OnPropertyChanged(prop);
    }
    protected virtual void OnValueChanged(){
        // Any overriding set value must be clamped within bounds
        long value = Value;//Value set can override, apply min/max clamping
        // With MinValue 0 and MaxValue 100, setting 150 assigns 100 here and returns, leaving the
        // refresh to the handling of 100. When MinValue exceeds MaxValue no clamping is possible,
        // so the out-of-range value is shown and reported unchanged.
        if(value < MinValue || value > MaxValue){
            if(MinValue <= MaxValue){
                if(value < MinValue){
                    Value = MinValue;
                }else{
                    Value = MaxValue;
                }
                SetErrorState(false);
                return; // Event already generated by internal set value above
            }
        }
        // Rewriting the text can raise TextChanged, which parses it back and, finding the same
        // value, does not set Value again.
        UpdateValueTextView();
        ValueChanged?.Invoke(this, EventArgs.Empty);
        SetErrorState(false);
    }
    protected virtual void OnIncrementChanged(){
        UpdateIncrementTextView();
    }
    protected virtual void OnShowIncrementChanged(){
        UpdateIncrementTextView();
    }
    protected virtual void OnMinValueChanged(){
        UpdateValueMinimumContentWidth();
    }
    protected virtual void OnMaxValueChanged(){
        UpdateValueMinimumContentWidth();
    }
    protected virtual void OnValuePrefixChanged(){
        UpdateValueTextView();
        UpdateIncrementTextView();//may be using the prefix
        UpdateValueMinimumContentWidth();
    }
    protected virtual void OnValueSuffixChanged(){
        UpdateValueTextView();
        UpdateIncrementTextView();//may be using the suffix
        UpdateValueMinimumContentWidth();
    }
    protected virtual void OnReadOnlyChanged(){
        // Read-only mode drops the borders and, through UpdateValueTextView, switches the text to
        // grouped N0 form. To match this, CurrentTextToValue accepts group separators only in this
        // mode.
        _editValue.ReadOnly = ReadOnly;
        _editValue.Borders = ReadOnly ? new(0) : _defaultBorders;
        UpdateValueTextView();
    }

    //=== INTERNAL ===

    private XTableLayoutView _valueLayout;
    private XTextView _txtValuePrefix;
    private XTextEditView _editValue;
    private XView _btnMinus;
    private XTextView _txtIncrement;
    private XView _btnPlus;
    private int _colNumValue;
    private int _colNumIncrement;
    private XThickness _defaultBorders;
    private long[]? _valueList;

    /// <summary>
    /// Only a valid, changed number is written to Value. Invalid text stays in the field with the
    /// error tint, and Value keeps its last accepted number.
    /// </summary>
    private void _txtValue_TextChanged(object? sender, EventArgs e){
        bool valid = CurrentTextToValue(out long value);
        if(valid){
            if(Value != value){
                Value = value;
            }
        }
        SetErrorState(!valid);
    }
    /// <summary>
    /// This tints the prefix and the edit field, not the whole value layout, and clearing it
    /// reverts to the control's BackColor rather than ValueBackColor.
    /// </summary>
    private void SetErrorState(bool error){
        if(error){
            _txtValuePrefix.BackColor = _editValue.BackColor = Color.LightPink;
        }else{
            _txtValuePrefix.BackColor = _editValue.BackColor = BackColor;
        }
    }
    private void _btnMinus_Click(object? sender, EventArgs e){
        long value = Value;
        long newValue;
        // A non-empty ValueList yields the largest entry below Value, or the first entry when none
        // is below. For {1, 5, 10}, Value 7 skips 10 and stops at 5, and Value 1 falls back to 1.
        // Otherwise Increment is subtracted but not below MinValue, so 3 - 5 with MinValue 0 gives
        // 0.
        if(_valueList != null && _valueList.Length > 0){
            newValue = _valueList[0];
            for(int i=_valueList.Length-1; i>0; i--){
                if(value > _valueList[i]){
                    newValue = _valueList[i];
                    break;
                }
            }
        }else{
            newValue = Math.Max(MinValue, value-Increment);
        }
        Value = newValue;
        // Focus moves to the edit field while the soft keyboard is hidden, so tapping a button
        // does not bring the keyboard up.
        _editValue.Focus();
        XPlatform.Native.HideSoftKeyboard();
    }
    private void _btnPlus_Click(object? sender, EventArgs e){
        long value = Value;
        long newValue;
        // A ValueList yields its first entry above Value, or its last entry when none is above.
        // For {1, 5, 10}, Value 7 gives 10 and Value 10 stays 10. Otherwise Increment is added and
        // capped at MaxValue, and OnValueChanged still clamps whatever either branch assigns.
        if(_valueList != null && _valueList.Length > 0){
            newValue = _valueList[_valueList.Length-1];
            for(int i=0; i<_valueList.Length; i++){
                if(value < _valueList[i]){
                    newValue = _valueList[i];
                    break;
                }
            }
        }else{
            newValue = Math.Min(MaxValue, Value+Increment);
        }
        Value = newValue;
        _editValue.Focus();
        XPlatform.Native.HideSoftKeyboard();
    }
    private void UpdateValueTextView(){
        // While the user is typing, text that already parses to Value is left alone, so entering
        // 007 for Value 7 is not rewritten to 7 mid-edit; in any other case the text is rewritten.
        bool updateValue = true;
        if(_editValue.Focused){
            long value = 0;
            bool sameValue = CurrentTextToValue(out value);
            if(sameValue && value == Value){
                updateValue = false;
            }
        }

        _txtValuePrefix.Text = ValuePrefix;
        _txtValuePrefix.Visible = !String.IsNullOrEmpty(ValuePrefix);
        if(updateValue){
            SuspendLayout();
            SetCellView(0, _colNumValue, ShowValue ? _valueLayout : null);
            // Read-only text uses group separators, such as 1,000 in an English culture, because
            // it is not edited. Editable text stays plain so it parses back under
            // NumberStyles.Integer.
            if(ReadOnly){
                _editValue.Text = Value.ToString("N0")+ValueSuffix;
            }else{
                _editValue.Text = Value.ToString()+ValueSuffix;
            }
            ResumeLayout();
        }
    }
    private void UpdateIncrementTextView(){
        SuspendLayout();
        SetCellView(0, _colNumIncrement, ShowIncrement ? _txtIncrement : null);
        _txtIncrement.Text = ValuePrefix + Increment.ToString("N0") + ValueSuffix;
        ResumeLayout();
    }
    private bool CurrentTextToValue(out long value){
        bool valid = true;
        value = 0;
        try{
            string text = _editValue.Text;

            // The suffix is part of the displayed text, so it is removed before parsing, and a
            // text lacking it is parsed whole.
            if(ValueSuffix.Length > 0 && text.EndsWith(ValueSuffix)){
                text = text.Substring(0, text.Length-ValueSuffix.Length);
            }

            var styles = ReadOnly ? NumberStyles.Integer | NumberStyles.AllowThousands : NumberStyles.Integer;
            // Parsing uses the current culture and also requires the result to be in range, so
            // with MaxValue 100 the text 150 counts as invalid even though it is a number.
            if(!long.TryParse(text, styles, CultureInfo.CurrentCulture, out value)){
                valid = false;
            }else{
                if(value < MinValue || value > MaxValue){
                    valid = false;
                }
            }
        }catch{
            // Any exception while reading or parsing counts as invalid text instead of
            // propagating.
            valid = false;
        }
        return valid;
    }
    private void UpdateValueMinimumContentWidth(){
        try{
            string strMin = MinValue.ToString("N0");
            string strMax = MaxValue.ToString("N0");
            // The field is sized for the wider of MinValue and MaxValue in N0 form, with the
            // prefix and suffix included in the measurement.
            string partSuffix = ValuePrefix+ValueSuffix+"0";//add one char margin, other controls seem to use 0 char
            bool changed = false;
            int widthMin = XPlatform.MeasureText(Font, strMin+partSuffix, UnconstrainedSize.Width, false).Width;
            int widthMax = XPlatform.MeasureText(Font, strMax+partSuffix, UnconstrainedSize.Width, false).Width;
            int width = Math.Max(widthMin, widthMax);
            // ValueMinimumContentWidth reads the edit field's current minimum, so this width can
            // grow but is never reduced here.
            width = Math.Max(width, ValueMinimumContentWidth);
            if(_editValue.MinimumContentWidth != width){
                _editValue.MinimumContentWidth = width;
                changed = true;
            }
            // Typing is limited to the longer formatted bound plus the suffix, and the prefix,
            // which lives in its own view, is not counted. With MinValue 0, MaxValue 1000 and
            // suffix " kg", the limit is 5 + 3 = 8 in a culture that writes 1,000.
            int maxLength = Math.Max(strMin.Length, strMax.Length)+ValueSuffix.Length;
            if(_editValue.MaxTextLength != maxLength){
                _editValue.MaxTextLength = maxLength;
                changed = true;
            }
            // A layout pass is requested only when the width or the length limit actually changed.
            if(changed){
                RequiresLayout();
            }
        }catch(Exception e){
            XLog.Error(e);
        }
    }
}

}

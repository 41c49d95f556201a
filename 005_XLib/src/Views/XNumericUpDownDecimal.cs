/*
 * An up/down control for XDecimal<T> values, where the parameter type T decides, among other
 * things, whether the value has decimal places. Settings are stored properties that Create first
 * fills with defaults, then wires up. Child views bind their alignment, width mode, back colour
 * and margins to these properties, and each setting's change handler is attached with Bind. Typed
 * text is parsed into Value or flags the field, and the buttons step by Increment or through
 * ValueList while carrying the fractional part along. OnValueChanged and the MinValue and MaxValue
 * handlers keep Value within range, and the children's background follows EffectiveValueBackColor,
 * which switches to a pink tint for invalid text.
 */
using System;
using System.Linq;
using System.Drawing;
using XLib.Drawing;


namespace XLib.Views{
/// <summary>
/// These fix T to DecimalParams1 and DecimalParams2, so the control can be used without naming a
/// type argument.
/// </summary>
public class XNumericUpDownDecimal1 : XNumericUpDownDecimal<DecimalParams1>{}
public class XNumericUpDownDecimal2 : XNumericUpDownDecimal<DecimalParams2>{}

public class XNumericUpDownDecimal<T> : XTableLayoutView where T : IDecimalParams, new(){
    public XNumericUpDownDecimal(){
        Create();
    }
    private void Create(){
        // Layout: |Prefix|Value   [–] Increment [+]
        ColumnCount = 4;
        DefaultCellAlignment = XContentAlignment.MiddleLeft;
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
            // When Places is zero only whole numbers are entered, so the input type is the plain
            // number one.
            _editValue.InputType = XDecimal<T>.Params.Places == 0 ?
                XTextEditInputType.Number : XTextEditInputType.NumberWithDecimals;
            _editValue.SingleLine = true;
            _editValue.TextChanged += _txtValue_TextChanged;
            // The text is rebuilt when the field loses focus, because edits made while it is
            // focused are not reformatted.
            Bind(_editValue, "Focused", OnTxtValueFocusedChanged);
            _valueLayout.Add(_editValue);
            _valueLayout.SetCellAlignment(_editValue, XContentAlignment.MiddleCenter);
            // The field's borders are saved so read-only mode can clear them and restore them
            // later.
            _defaultBorders = _editValue.Borders;
        }
        _btnMinus = Add(NewButton(Name+"Minus", "-"));
        _btnMinus.Margins = new(0, 3, 3, 3);
        _btnMinus.Click += _btnMinus_Click;
        _txtIncrement = (XTextView)Add(new XTextView(Name+"Increment", "[Inc]"));
        _colNumIncrement = 2;
        _btnPlus = Add(NewButton(Name+"Plus", "+"));
        _btnPlus.Margins = new(0, 3);
        _btnPlus.Click += _btnPlus_Click;

        //fill ViewDef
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
        ValueTextWidthFillParent = true;  // Optionally always visible
        ValueMinimumContentWidth = 0;     // This is actually derived from MinValue and MaxValue ranges
        // The children show EffectiveValueBackColor, which starts equal to ValueBackColor and
        // differs only while the error state is on.
        ValueBackColor = EffectiveValueBackColor = BackColor;
        ValueMargins = new(0, 0, (int)(DefaultFontSize/2), 0);
        Padding = new(0, 0, 0, 0);

        // Bindings
        _editValue.BindToSource("TextAlign", this, "ValueTextAlign");
        _editValue.BindToSource("WidthFillParent", this, "ValueTextWidthFillParent");
        _valueLayout.BindToSource("BackColor", this, "EffectiveValueBackColor");
        _txtValuePrefix.BindToSource("BackColor", this, "EffectiveValueBackColor");
        _editValue.BindToSource("BackColor", this, "EffectiveValueBackColor");
        _valueLayout.BindToSource("Margins", this, "ValueMargins");
        Bind("Value", OnValueChanged);
        // A ShowValue change needs the cell swapped and the text rewritten, and ResetValueText
        // does both.
        Bind("ShowValue", ResetValueText);
        Bind("Increment", OnIncrementChanged);
        Bind("ShowIncrement", OnShowIncrementChanged);
        Bind("MinValue", OnMinValueChanged);
        Bind("MaxValue", OnMaxValueChanged);
        Bind("ValuePrefix", OnValuePrefixChanged);
        Bind("ValueSuffix", OnValueSuffixChanged);
        Bind("ReadOnly", OnReadOnlyChanged);
        // A new ValueBackColor goes through the error check, so invalid text keeps its pink tint.
        Bind("ValueBackColor", UpdateErrorState);

        // Refresh
        SetColumnWidth(0, -2);//Fill parent
        OnFontChanged();
        UpdateValueTextView();
        OnShowIncrementChanged();
        OnReadOnlyChanged();
    }
    /// <summary>
    /// The buttons are square, with a font 10% larger than the default and extra bottom padding. A
    /// subclass may return any view, since afterwards only Name, Margins, Enabled, Visible,
    /// GoneWhenNotVisible and Click are used on it.
    /// </summary>
    protected virtual XView NewButton(string name, string text){
        var btn = new XCustomButton(name, text);
        btn.FontSize *= 1.1f;
        btn.SquareButton = true;
        btn.Padding = new(6, 4, 6, 8);
        return btn;
    }
    public override void Focus(){
        base.Focus();
        _editValue.Focus();
    }
    /// <summary>
    /// Get returns default until a value is set, but Create assigns every stored setting, so these
    /// fallbacks only matter for reads made during construction.
    /// </summary>
    public XDecimal<T> Value{
        get{return Get<XDecimal<T>>(default, "Value");}
        set{Set(value, "Value");}
    }
    public bool ShowValue{
        get{return GetBool(false, "ShowValue");}
        set{Set(value, "ShowValue");}
    }
    public XDecimal<T> Increment{
        get{return Get<XDecimal<T>>(default, "Increment");}
        set{Set(value, "Increment");}
    }
    public bool ShowIncrement{
        get{return GetBool(false, "ShowIncrement");}
        set{Set(value, "ShowIncrement");}
    }
    public XDecimal<T> MinValue{
        get{return Get<XDecimal<T>>(default, "MinValue");}
        set{Set(value, "MinValue");}
    }
    public XDecimal<T> MaxValue{
        get{return Get<XDecimal<T>>(default, "MaxValue");}
        set{Set(value, "MaxValue");}
    }
    public string ValuePrefix{
        get{return GetString("", "ValuePrefix");}
        set{Set(value, "ValuePrefix");}
    }
    public string ValueSuffix{
        get{return GetString("", "ValueSuffix");}
        set{Set(value, "ValueSuffix");}
    }
    public bool ReadOnly{
        get{return GetBool (false, "ReadOnly");}
        set{Set(value, "ReadOnly");}
    }
    public XContentAlignment ValueTextAlign{
        get{return Get<XContentAlignment> (default, "ValueTextAlign");}
        set{Set(value, "ValueTextAlign");}
    }
    public bool ValueTextWidthFillParent{
        get{return GetBool(false, "ValueTextWidthFillParent");}
        set{Set(value, "ValueTextWidthFillParent");}
    }
    public int ValueMinimumContentWidth{
        get{return GetInt(0, "ValueMinimumContentWidth");}
        set{Set(value, "ValueMinimumContentWidth");}
    }
    public Color ValueBackColor{
        get{return Get<Color>(default, "ValueBackColor");}
        set{Set(value, "ValueBackColor");}
    }
    public XThickness ValueMargins{
        get{return Get<XThickness>(default, "ValueMargins");}
        set{Set(value, "ValueMargins");}
    }
    public XThickness ValuePadding{
        get{return _valueLayout.Padding;}
        set{_valueLayout.Padding = value;}
    }
    /// <summary>
    /// The setter is private, and only Create and SetErrorState assign this colour.
    /// </summary>
    public Color EffectiveValueBackColor{
        get{return Get<Color>(default, "EffectiveValueBackColor");}
        private set{Set(value, "EffectiveValueBackColor");}
    }
    public XDecimal<T>[]? ValueList{
        get{return _valueList;}
        set{_valueList = value;}
    }
    public event EventHandler<EventArgs>? ValueChanged;
    public string MinusButtonName{get{return _btnMinus.Name;}}
    public string PlusButtonName{get{return _btnPlus.Name;}}

    /// <summary>
    /// This makes Value follow the given property of another object, which acts as its binding
    /// source.
    /// </summary>
    public void BindValueTo(XObject other, string otherProp){
        BindToSource("Value", other, otherProp);
    }

    //=== PROTECTED ===

    protected override void OnEnabledChanged(){
        _txtValuePrefix.Enabled = Enabled;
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
    protected override void OnPropertyChanged(string prop){
        if(prop == "Name"){
            if(_editValue != null){
                _txtValuePrefix.Name = Name+"Prefix";
                _editValue.Name = Name+"Value";
                _btnMinus.Name = Name+"Minus";
                _btnPlus.Name = Name+"Plus";
            }
        }else if(prop == "ValueMinimumContentWidth"){
            UpdateValueMinimumContentWidth();
        }
        base.OnPropertyChanged(prop);
    }
    protected virtual void OnValueChanged(){
        // Any overriding set value must be clamped within bounds
        XDecimal<T> value = Value;
        // Value is clamped into range when MinValue <= MaxValue, so 120.5 with MaxValue 100
        // becomes 100. There is no early return after the reassignment, so this call still
        // rewrites the text, raises ValueChanged and clears the error itself.
        if(value < MinValue || value > MaxValue){
            if(MinValue <= MaxValue){
                if(value < MinValue){
                    Value = MinValue;
                }else{
                    Value = MaxValue;
                }
            }
        }
        UpdateValueTextView();//extra, should be unnecessary because of internal set value above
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
        // Tightening a bound also pulls Value along: raising MinValue from 0 to 10 while Value is
        // 4 sets Value to 10, and lowering MaxValue does the same from above.
        if(Value < MinValue){
            Value = MinValue;
        }
    }
    protected virtual void OnMaxValueChanged(){
        UpdateValueMinimumContentWidth();
        if(Value > MaxValue){
            Value = MaxValue;
        }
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
        // Read-only mode drops the field borders, and leaving it restores the saved ones; the text
        // is refreshed either way.
        _editValue.ReadOnly = ReadOnly;
        _editValue.Borders = ReadOnly ? new(0) : _defaultBorders;
        UpdateValueTextView();
    }
    /// <summary>
    /// This rewrites the field from Value unconditionally, whereas UpdateValueTextView skips the
    /// rewrite while the user's text already matches Value.
    /// </summary>
    public void ResetValueText(){
        SuspendLayout();
        SetCellView(0, _colNumValue, ShowValue ? _valueLayout : null);
        _editValue.Text = Value.ToFormattedString()+ValueSuffix;
        ResumeLayout();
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
    private XDecimal<T>[]? _valueList;

    /// <summary>
    /// A valid, changed entry updates Value, whose handler clears the error. Invalid text leaves
    /// Value unchanged and turns the tint on.
    /// </summary>
    private void _txtValue_TextChanged(object? sender, EventArgs e){
        bool valid = CurrentTextToValue(out XDecimal<T> value);
        if(valid){
            if(Value != value){
                Value = value;
            }
        }
        SetErrorState(!valid);
    }
    private void OnTxtValueFocusedChanged(){
        if(!_editValue.Focused){
            UpdateValueTextView();
        }
    }
    /// <summary>
    /// The tint is recomputed from the current text, so a ValueBackColor change does not hide an
    /// existing error.
    /// </summary>
    private void UpdateErrorState(){
        bool valid = CurrentTextToValue(out XDecimal<T> _);
        SetErrorState(!valid);
    }
    /// <summary>
    /// The child backgrounds are bound to EffectiveValueBackColor, so this one assignment recolours
    /// the prefix, the field and the value layout.
    /// </summary>
    private void SetErrorState(bool error){
        EffectiveValueBackColor = error ? Color.LightPink : ValueBackColor;
    }
    private void _btnMinus_Click(object? sender, EventArgs e){
        XDecimal<T> value = Value;
        XDecimal<T> newValue;
        if(_valueList != null && _valueList.Length > 0){
            XDecimal<T> maxValue = _valueList[_valueList.Length-1];
            // Above the list's last entry, the value steps down by Increment but stops at that
            // entry. With list {1, 2, 5, 10}, Increment 1 and Value 12.5, the result is 11.5.
            if(value > maxValue){
                newValue = (XDecimal<T>)Math.Max((double)maxValue, (double)(value-Increment));
            }else{
                // Within the list, the integer part is stepped and the fraction is carried over.
                // Value 5.5 (Integer 5, Fraction 0.5) finds 2 as the largest entry below 5, and 2
                // + 0.5 = 2.5 is kept because it is below 5.5. Values of 1 or less are compared
                // whole.
                XDecimal<T> fraction = value.Fraction;
                if(value > 1 && fraction != 0){
                    value = value.Integer;
                }
                newValue = _valueList[0];
                for(int i=_valueList.Length-1; i>0; i--){
                    if(value > _valueList[i]){
                        newValue = _valueList[i];
                        break;
                    }
                }
                if(newValue >= 1 && fraction.HasFraction && newValue + fraction < Value){
                    newValue += fraction;
                }
                // A result from the list is clamped to MinValue here.
                if(newValue < MinValue){
                    newValue = MinValue;
                }
            }
        }else{
            // The arithmetic passes through double and back to XDecimal<T>, and without a list the
            // step is limited by MinValue.
            newValue = (XDecimal<T>)Math.Max((double)MinValue, (double)(value-Increment));
        }
        Value = newValue;
        // Focus moves to the edit field while the soft keyboard stays hidden.
        _editValue.Focus();
        XPlatform.Native.HideSoftKeyboard();
    }
    private void _btnPlus_Click(object? sender, EventArgs e){
        XDecimal<T> value = Value;
        XDecimal<T> newValue;
        if(_valueList != null && _valueList.Length > 0){
            XDecimal<T> maxValue = _valueList[_valueList.Length-1];
            // At or above the last entry, the value steps up by Increment, capped at MaxValue, so
            // Value 10 with Increment 1 gives 11 for the list {1, 2, 5, 10}.
            if(value >= maxValue){
                newValue = (XDecimal<T>)Math.Min((double)MaxValue, (double)(value+Increment));
            }else{
                XDecimal<T> fraction = value.Fraction;
                if(value > 1 && fraction != 0){
                    value = value.Integer;
                }
                // This picks the first entry above the integer part and re-adds the fraction when
                // the result exceeds 1, so Value 2.5 finds 5 above 2 and becomes 5.5. This branch
                // does not clamp; OnValueChanged limits the result to MaxValue.
                newValue = maxValue;
                for(int i=0; i<_valueList.Length; i++){
                    if(value < _valueList[i]){
                        newValue = _valueList[i];
                        break;
                    }
                }
                if(newValue > 1 && fraction.HasFraction){
                    newValue += fraction;
                }
            }
        }else{
            newValue = (XDecimal<T>)Math.Min((double)MaxValue, (double)(value+Increment));
        }
        Value = newValue;
        _editValue.Focus();
        XPlatform.Native.HideSoftKeyboard();
    }
    private void UpdateValueTextView(){
        bool updateValue = true;
        // While the user types, text that already parses to Value is left untouched so input is
        // not reformatted mid-edit, and the focus-loss handler reformats it afterwards.
        if(_editValue.Focused){
            XDecimal<T> current = 0;
            bool validCurrent = CurrentTextToValue(out current);
            if(validCurrent && current == Value){
                updateValue = false;
            }
        }

        _txtValuePrefix.Text = ValuePrefix;
        _txtValuePrefix.Visible = !String.IsNullOrEmpty(ValuePrefix);
        if(updateValue){
            ResetValueText();
        }
    }
    private void UpdateIncrementTextView(){
        SuspendLayout();
        SetCellView(0, _colNumIncrement, ShowIncrement ? _txtIncrement : null);
        _txtIncrement.Text = ValuePrefix + Increment.ToFormattedString() + ValueSuffix;
        ResumeLayout();
    }
    private bool CurrentTextToValue(out XDecimal<T> value){
        bool valid = true;
        value = default;
        try{
            string text = _editValue.Text;

            // The displayed suffix is stripped and the rest is parsed with XDecimal<T>.TryParse.
            // The result must lie within MinValue..MaxValue, and any exception also counts as
            // invalid.
            if(ValueSuffix.Length > 0 && text.EndsWith(ValueSuffix)){
                text = text.Substring(0, text.Length-ValueSuffix.Length);
            }

            if(!XDecimal<T>.TryParse(text, out value)){
                valid = false;
            }else{
                if(value < MinValue || value > MaxValue){
                    valid = false;
                }
            }
        }catch{
            valid = false;
        }
        return valid;
    }
    private void UpdateValueMinimumContentWidth(){
        try{
            // The field is sized from the ToFormattedString text of both bounds, plus the prefix,
            // the suffix and one 0, and is kept at least ValueMinimumContentWidth wide.
            string strMin = MinValue.ToFormattedString();
            string strMax = MaxValue.ToFormattedString();
            string partSuffix = ValuePrefix+ValueSuffix+"0";//add one char margin, other controls seem to use 0 char
            bool changed = false;
            int widthMin = XPlatform.MeasureText(Font, strMin+partSuffix, UnconstrainedSize.Width, false).Width;
            int widthMax = XPlatform.MeasureText(Font, strMax+partSuffix, UnconstrainedSize.Width, false).Width;
            int width = Math.Max(widthMin, widthMax);
            width = Math.Max(width, ValueMinimumContentWidth);
            if(_editValue.MinimumContentWidth != width){
                _editValue.MinimumContentWidth = width;
                changed = true;
            }
            // Typing is limited to the longer formatted bound plus the suffix, and the prefix,
            // which sits in its own view, is not counted.
            int maxLength = Math.Max(strMin.Length, strMax.Length)+ValueSuffix.Length;
            if(_editValue.MaxTextLength != maxLength){
                _editValue.MaxTextLength = maxLength;
                changed = true;
            }
            // Layout is redone only when the width or the length limit changed, and measuring
            // errors are logged and ignored.
            if(changed){
                RequiresLayout();
            }
        }catch(Exception e){
            XLog.Error(e);
        }
    }
    // Buttons are displayed by default, to hide all within an XNumericUpDown or descendent, call this post Create to hide.
    public void ShowButtons(bool show){
        // GoneWhenNotVisible is cleared on all three views before they are hidden, and showing
        // them again leaves it cleared.
        _btnMinus.GoneWhenNotVisible = false;
        _txtIncrement.GoneWhenNotVisible = false;
        _btnPlus.GoneWhenNotVisible = false;
        _btnMinus.Visible = show;
        _txtIncrement.Visible = show;
        _btnPlus.Visible = show;
    }
}

}

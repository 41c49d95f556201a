/*
 * Wraps an Android RadioButton for an XRadioButtonView and keeps their Checked states in step in
 * both directions. A change on the XView is written to the widget with _loading set, so the
 * widget's CheckedChange event does not write the same value back. A user toggle on the widget is
 * copied to the XView. The constructor creates the widget first, then pulls in text, font, colors
 * and the checked state.
 */
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Text.Method;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using XLib.Drawing;
using XLib.Native.Views;
using XLib.Views;
using XLib;
using View = Android.Views.View;
using Result = Android.App.Result;

namespace XLibAndroid.Native.Views
{
    public class AndroidRadioButtonView : AndroidBaseView, INativeRadioButtonView
    {
        public AndroidRadioButtonView(Context context, XRadioButtonView control)
            : base(context, control)
        {
            _radioButton = new RadioButton(context);
            _radioButton.Focusable = true;
            _radioButton.Checked = _xRadioButtonView.Checked;
            _radioButton.CheckedChange += _radioButton_CheckedChange;
            AddView(_radioButton);
            ContentControl = _radioButton;
            OnXViewTextChanged();
            OnXViewFontChanged();
            OnXViewBackColorChanged();
            OnXViewEffectiveForeColorChanged();
            OnXViewCheckedChanged();
        }

        protected XRadioButtonView _xRadioButtonView => (XRadioButtonView)XView;

        protected override void OnXViewFontChanged()
        {
            // This returns early while _radioButton is still null, that is, before the constructor
            // has created it.
            if (_radioButton == null)
                return;
            base.OnXViewFontChanged();
            int textSize = (int)XView.FontSize;
            // The right padding is set to the font size truncated to whole pixels. For example,
            // 14.7 gives 14.
            _radioButton.SetPadding(_radioButton.PaddingLeft, _radioButton.PaddingTop, textSize, _radioButton.PaddingBottom);
        }

        protected override void OnXViewPropertyChanged(string name)
        {
            // Checked is handled here and is not passed on to the base class.
            if (name == nameof(XRadioButtonView.Checked))
            {
                OnXViewCheckedChanged();
                return;
            }
            base.OnXViewPropertyChanged(name);
        }

        protected virtual void OnXViewCheckedChanged()
        {
            // The widget is written only when it differs. _loading blocks the echo from
            // CheckedChange during that write.
            if (_radioButton.Checked != _xRadioButtonView.Checked)
            {
                _loading = true;
                _radioButton.Checked = _xRadioButtonView.Checked;
                _loading = false;
            }
        }

        private void _radioButton_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (_loading)
                return;
            _xRadioButtonView.Checked = _radioButton.Checked;
        }

        RadioButton _radioButton;
        bool _loading;
    }
}

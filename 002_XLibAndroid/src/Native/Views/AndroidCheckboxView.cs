/*
 * Wraps an Android CheckBox for an XCheckboxView and keeps its checked state in sync in both
 * directions. Changes from the XView are pushed to the CheckBox under a _loading flag, so the
 * CheckBox's change event does not write the value straight back. Text and font changes also
 * recompute the horizontal padding around the box.
 */
using Android.Content;
using Android.Widget;
using XLib;

namespace XLibAndroid.Native.Views
{
    public class AndroidCheckboxView : AndroidBaseView, XLib.Native.Views.INativeCheckboxView, XLib.Native.Views.INativeView
    {
        private CheckBox _checkbox;

        private int _savePaddingLeft;

        private int _textSpacing;

        /// <summary>
        /// True only while OnXViewCheckedChanged sets the CheckBox, which breaks the
        /// XView-to-CheckBox-to-XView loop.
        /// </summary>
        private bool _loading;

        protected XLib.Views.XCheckboxView _xCheckboxView { get { return (XLib.Views.XCheckboxView)XView; } }

        public AndroidCheckboxView(Context context, XLib.Views.XCheckboxView xView)
            : base(context, xView)
        {
            _checkbox = new CheckBox(context);
            _checkbox.Focusable = true; 

            _checkbox.CheckedChange += _checkbox_CheckedChange;

            _savePaddingLeft = _checkbox.PaddingLeft;
            // Converts 10 dp to pixels, rounded. For example, density 2.0 gives 20.
            _textSpacing = (int)(10f * Resources.DisplayMetrics.Density + .5f);
            AddView(_checkbox);
            ContentControl = _checkbox;
            OnXViewTextChanged();
            OnXViewFontChanged();
            OnXViewBackColorChanged();
            OnXViewEffectiveForeColorChanged();
            OnXViewCheckedChanged();
        }

        protected override void OnXViewTextChanged()
        {
            base.OnXViewTextChanged();
            UpdateControlPadding();
        }

        protected override void OnXViewFontChanged()
        {
            base.OnXViewFontChanged();
            UpdateControlPadding();
        }

        protected override void OnXViewPropertyChanged(string propertyName)
        {
            // Checked is handled here; every other property goes to the base dispatcher.
            if (propertyName == nameof(XLib.Views.XCheckboxView.Checked))
            {
                OnXViewCheckedChanged();
            }
            else
            {
                base.OnXViewPropertyChanged(propertyName);
            }
        }

        protected virtual void OnXViewCheckedChanged()
        {
            _loading = true;
            _checkbox.Checked = _xCheckboxView.Checked;
            _loading = false;
        }

        private void _checkbox_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (_loading)
            {
                return;
            }
            
            // User toggles flow back to the XView, which then raises its own Checked change.
            _xCheckboxView.Checked = _checkbox.Checked;
        }

        /// <summary>
        /// Right padding is 2/3 of the spacing when there is text and 1/5 without it: with a
        /// spacing of 20 that is 13 or 4. Below API 17 with text, the left padding also gains half
        /// the spacing (10). The text test reads XView.Text, not the native text with its appended
        /// space.
        /// </summary>
        private void UpdateControlPadding()
        {
            bool containsText = !string.IsNullOrEmpty(_xCheckboxView.Text);
            int paddingLeft = _savePaddingLeft;
            int paddingRight;
            if (containsText)
            {
                paddingRight = _textSpacing * 2 / 3;
            }
            else
            {
                paddingRight = _textSpacing / 5;
            }
            if (global::XLibAndroid.Utils.ApiLessThan(XLib.Native.OSAndroid.AndroidVersion.Android_4_2_Api_17_JellyBean_MR1) && containsText)
            {
                paddingLeft += _textSpacing / 2;
            }
            _checkbox.SetPadding(paddingLeft, _checkbox.PaddingTop, paddingRight, _checkbox.PaddingBottom);
        }
    }
}

/*
 * Shows an XDatePickerView's selected date as a single line of text in long format with the
 * weekday. Tapping the text opens a DatePickerDialog seeded with that date. The chosen date is
 * written back to the XView, and the resulting SelectedDate change refreshes the text.
 */
using System;
using System.Drawing;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using XLib;
using XLib.Native;

namespace XLibAndroid.Native.Views
{
    public class AndroidDatePickerView : AndroidBaseView, XLib.Native.Views.INativeDatePickerView, XLib.Native.Views.INativeView
    {
        private TextView _textView;

        protected XLib.Views.XDatePickerView _xDatePickerView { get { return (XLib.Views.XDatePickerView)XView; } }

		public AndroidDatePickerView(Context context, XLib.Views.XDatePickerView xView)
			: base(context, xView)
		{
			_textView = new TextView(context);
			_textView.SetSingleLine(true);
            _textView.Clickable = true;
            _textView.Click += _textView_Click;

			AddView(_textView);
			base.ContentControl = _textView;

			// Padding, border and back colour are set on the XView itself, overriding whatever it
			// held before this view was created.
			xView.PaddingAll = 3;
			xView.BordersAll = 1;
			xView.BackColor = Color.White;
			UpdatePickerControlDate();
        }

        protected override void OnXViewPropertyChanged(string propertyName)
        {
            // The base dispatcher runs first, and then a SelectedDate change updates the shown
            // text.
            base.OnXViewPropertyChanged(propertyName);
            if (propertyName == nameof(XLib.Views.XDatePickerView.SelectedDate))
            {
                UpdatePickerControlDate();
            }
        }

        private void UpdatePickerControlDate()
		{
			// The time of day is dropped before formatting.
			DateTime date = _xDatePickerView.SelectedDate.Date;
			_textView.Text = global::XLib.XUtils.ToLongDateStringWithDayOfWeek(date, null);
		}

        private void _textView_Click(object sender, EventArgs e)
        {
			try
			{
				DateTime date = _xDatePickerView.SelectedDate;
				int year = date.Year;
				// The dialog expects a zero-based month, so March becomes 2.
				int month = date.Month - 1;
				int day = date.Day;
				new DatePickerDialog(base.Context, OnDateSet, year, month, day).Show();
			}
			catch (Exception ex)
			{
				global::XLib.XLog.Error(ex);
			}
		}

		private void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
		{
            // Only the date part is kept. A layout is requested because the new text can change
            // the view's preferred width.
            _xDatePickerView.SelectedDate = e.Date.Date;
            _xDatePickerView.RequiresLayout();
		}
    }
}

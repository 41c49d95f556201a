/*
 * Keeps a selected date for a view backed by a native date picker; XPlatform.NativeViews creates
 * that picker on the first NativeView read and caches it.
 */
using System;
using XLib.Native.Views;

namespace XLib.Views
{
	public class XDatePickerView : XView
	{
		/// <summary>
		/// The default date is today with the time of day cut to midnight.
		/// </summary>
		public XDatePickerView() : this(null, DateTime.Now.Date) { }

		public XDatePickerView(string name, DateTime date) : base(name)
		{
			SelectedDate = date;
			MarginsAll = 10;
		}

		public DateTime SelectedDate
		{
			get { return Get<DateTime>(); }
			set { Set(value); }
		}

		public override INativeView NativeView
		{
			get
			{
				if (_nativeDatePickerView == null)
				{
					_nativeDatePickerView = XPlatform.NativeViews.CreateDatePickerView(this);
				}
				return _nativeDatePickerView;
			}
		}
		protected INativeDatePickerView NativeDatePickerView { get { return (INativeDatePickerView)NativeView; } }

		private INativeDatePickerView _nativeDatePickerView;
	}
}

/*
 * Keeps a list of radio buttons and holds at most one of them checked, with CheckedIndex as the
 * public state. Setting CheckedIndex unchecks the others, checks the chosen button and raises
 * CheckedViewChanged. A user check comes back through each button's PropertyChanged as a new
 * CheckedIndex. An optional converter mirrors CheckedIndex into CheckedIndexEnum in both
 * directions, and _ignoreEnumChanges stops the two from feeding each other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace XLib.Views
{
	public class XRadioButtonGroup : XObject
	{
		public event EventHandler<EventArgs> CheckedViewChanged;

		public XRadioButtonGroup(XEnumIntConverter enumIntConverter = null)
		{
			_enumIntConverter = enumIntConverter;
		}

		public XRadioButtonView Add(XRadioButtonView view)
		{
			// A duplicate fails the assertion and is not added again; the view is returned either
			// way.
			if (!XLog.Assert(!_views.Contains(view), "Add", "Add"))
				return view;

			_views.Add(view);

			view.PropertyChanged += RadioButtonView_PropertyChanged;			

			return view;
		}

		public void AddRadioButtonsFrom(XView view)
		{
			foreach (var v in view.ChildViews)
			{
				if (v is XRadioButtonView)
					Add(v as XRadioButtonView);
			}
		}

		public void Remove(XRadioButtonView view)
		{
			if (!XLog.Assert(_views.Contains(view), "Remove", "Remove"))
				return;

			_views.Remove(view);

			view.PropertyChanged -= RadioButtonView_PropertyChanged;
		}

		public void RemoveRadioButtonsFrom(XView view)
		{
			foreach (var v in view.ChildViews)
			{
				if (v is XRadioButtonView)
					Remove(v as XRadioButtonView);
			}
		}

		public int Count => _views.Count;

		/// <summary>
		/// Defaults to 0 but checks nothing until it is actually set.
		/// </summary>
		public int CheckedIndex
        {
			get { return Get<int>(0, "CheckedIndex"); }
			set { Set(value, "CheckedIndex"); }
		}

		public Enum CheckedIndexEnum
        {
			get { return Get<Enum>(null, "CheckedIndexEnum"); }
			set { Set(value, "CheckedIndexEnum"); }
		}

		/// <summary>
		/// The getter returns the first checked button's index, or -1 when none is checked. The
		/// setter is driven from OnPropertyChanged whenever CheckedIndex is set.
		/// </summary>
		int CheckedIndexInternal
        {
			get
            {
				for (int i = 0; i < _views.Count; i++)
                {
					if (_views[i].BoolProperty("Checked", false))
						return i;
                }
				return -1;
            }
			set
            {
				// Silences RadioButtonView_PropertyChanged while this loop changes Checked, so
				// those changes are not read back as user clicks.
				_loading = true;

				for (int i = 0; i < _views.Count; i++)
                {
					if (i != value && _views[i].BoolProperty("Checked", false))
					{
						_views[i]["Checked"] = false;
					}					
				}

                // An out-of-range value such as -1 leaves every button unchecked.
                if (value >= 0 && value < _views.Count)
                {
					_views[value]["Checked"] = true;
				}

				_loading = false;

				NotifyCheckedViewChanged();
            }
        }

		public XRadioButtonView CheckedRadioButton
        {
			get
            {
				for (int i = 0; i < _views.Count; i++)
				{
					if (_views[i] != null && _views[i].BoolProperty("Checked", false))
						return _views[i];
				}
				return null;
			}
        }

		public int IndexOf(string text)
        {
			for (int i = 0; i < _views.Count; i++)
            {
				if (_views[i].Text == text)
                {
					return i;
                }
            }

			return -1;
        }

		public XRadioButtonView GetRadioButtonViewAt(int index)
        {
			if (index < 0 || index >= _views.Count)
            {
				return null;
            }

			return _views[index];
		}

		/// <summary>
		/// Only a button turning checked matters; its index goes through CheckedIndex, whose setter
		/// unchecks the previously checked one.
		/// </summary>
		void RadioButtonView_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_loading)
				return;

			if (e.PropertyName == "Checked")
            {
				var view = sender as XRadioButtonView;
				if (!XLog.AssertNotNull(view, "view", "RadioButtonView_PropertyChanged"))
					return;

				var isChecked = view.BoolProperty("Checked", false);
				if (!isChecked)
					return;

				var index = _views.IndexOf(view);
				CheckedIndex = index;
            }
		}

		protected void NotifyCheckedViewChanged()
		{
			CheckedViewChanged?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnPropertyChanged(string name)
        {
			if (name == "CheckedIndex")
            {
				CheckedIndexInternal = CheckedIndex;

                // Skipped while an enum-driven change is in progress, so setting CheckedIndexEnum
                // does not bounce back into itself.
                if (_enumIntConverter != null && !_ignoreEnumChanges)
                {
					_ignoreEnumChanges = true;

                    try
                    {
						CheckedIndexEnum = _enumIntConverter.ConvertToEnum(CheckedIndex);
					}
					catch (Exception ex)
                    {
						XLog.Error(ex);
                    }
					finally
                    {
						_ignoreEnumChanges = false;
					}
                }
			}
			else if (name == "CheckedIndexEnum")
			{
                // Without a converter, the assertion fails and the enum value is ignored.
                if (XLog.AssertNotNull(_enumIntConverter, "_enumIntConverter", "OnPropertyChanged") && !_ignoreEnumChanges)
                {
					_ignoreEnumChanges = true;

					try
					{
						CheckedIndex = _enumIntConverter.ConvertToInt(GetProperty("CheckedIndexEnum"));
					}
					catch (Exception ex)
					{
						XLog.Error(ex);
					}
					finally
					{
						_ignoreEnumChanges = false;
					}
				}
			}

			base.OnPropertyChanged(name);
        }

		private XEnumIntConverter _enumIntConverter;
		private bool _loading;
		private bool _ignoreEnumChanges;

		private List<XRadioButtonView> _views = new List<XRadioButtonView>();
	}
}

/*
 * Base for control screens: a one-column, three-row table holding an optional title, the content
 * view set by the subclass, and a button bar. Subclasses set Title and ContentView, override
 * InitButtonBar to fill the bar, and override OnButtonBarClicked or OnOkClicked to react.
 * OnUIEvent routes clicks on the OK button or on bar buttons to those methods, and OK navigates
 * back by default.
 */
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.ControlViews
{
    public abstract partial class XControlBaseView : XTableLayoutView
    {
        //********** Public Constructors **********

        public XControlBaseView(string name, XControlsViewModel controlsViewModel) : base(name)
        {
            _controlsViewModel = controlsViewModel;

            _buttonBar = new XCustomButtonBar();
            // InitButtonBar is virtual and called from this constructor, so an override runs
            // before the subclass's constructor body and can only rely on the bar and on state
            // that already exists.
            InitButtonBar();

            FillParent = true;
            DefaultCellAlignment = XTableCellAlignment.CenterVertically;

            // Set up the bottom-level view.
            RowCount = 3;
            ColumnCount = 1;

            // Title goes in first row.
            SetCellView(0, 0, null);
            SetRowHeight(0, -1);

            // ContentView (from child) goes in second row.
            SetCellView(1, 0, null);
            SetRowHeight(1, -2);

            // Button bar goes in third row.
            SetCellView(2, 0, _buttonBar);
            SetRowHeight(2, -1);

            Theme.ColorsChanged += OnThemeColorsChanged;
            OnThemeColorsChanged();
        }

        //********** Protected/Internal Overrides **********

        protected virtual void InitButtonBar()
        {
            _buttonBar.Clear();
            _buttonBar.AddEmptyButtonSpace();
            _buttonBar.AddEmptyButtonSpace();
            AddOkButton();
        }

        protected virtual void OnThemeColorsChanged()
        {
        }

        protected string Title
        {
            set
            {
                // A null or empty title removes the title cell. Otherwise one title view is
                // created on first use and reused with new text.
                if (string.IsNullOrEmpty(value))
                {
                    SetCellView(0, 0, null);
                    return;
                }
                if (_title == null)
                    _title = Theme.Title(value);
                _title.Text = value;
                SetCellView(0, 0, _title);
            }
        }

        protected XView ContentView
        {
            set
            {
                _contentView = value;
                SetCellView(1, 0, _contentView);
            }
        }

        protected XCustomButtonBar ButtonBar
        {
            get { return _buttonBar; }
        }

        //********** Protected Methods **********

        protected void AddOkButton()
        {
            // OnUIEvent recognises OK through _btnOK, so a bar built without this call has no OK
            // handling.
            _btnOK = _buttonBar.AddButton("OK");
        }

        protected XControlsViewModel ControlsViewModel { get { return _controlsViewModel; } }
        protected XBlindsModel BlindsModel { get { return _controlsViewModel.BlindsModel; } }

        protected override void OnUIEvent(XViewUIEventArgs e)
        {
            if (e.EventType == XViewUIEventType.Click)
            {
                if (e.OriginatingView == _btnOK)
                {
                    OnOkClicked();
                    return;
                }
                // Other clicked views whose name starts with "#Button" are passed to
                // OnButtonBarClicked, and all remaining events go to the base class.
                if (e.OriginatingView.Name.StartsWith("#Button"))
                {
                    OnButtonBarClicked(e.OriginatingView);
                    return;
                }
            }
            base.OnUIEvent(e);
        }

        protected virtual void OnOkClicked()
        {
            _controlsViewModel.NavigateBack();
        }

        protected virtual void OnButtonBarClicked(XView btn)
        {
        }
    }
}

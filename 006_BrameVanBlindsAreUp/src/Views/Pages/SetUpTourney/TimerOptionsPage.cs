/*
 * Page for the tourney's default level length and extra timer options, in two columns: a list of
 * lengths on the left and option checkboxes on the right. Both columns start as loading messages
 * and are built on first appearance, from a background thread that hands the work to the UI
 * thread. The override checkbox is bound to OverrideScheduleLevelLength, which is kept as the
 * inverse of BlindsModel.UseLevelLengthsFromSchedule. Changes flow both ways through
 * OnPropertyChanged and BlindsModel_PropertyChanged, with _loading stopping each side from echoing
 * the other. UpdateViewState syncs the list selection and visibilities and skips whichever part is
 * not built yet.
 */
using System;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using System.ComponentModel;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney
{
    public partial class TimerOptionsPage : XPageBaseView
    {
        XTableLayoutView _pageLayout;
        XListView _listView;
        XCheckboxView _chkOverrideScheduleLevelLength;
        XTextView _txtOverrideLevelLengthsInfo;
        XCheckboxView _chkPauseAfterEveryLevel;

        /// <summary>
        /// True during construction, while a list item is selected from code, and while the model's
        /// value is copied in.
        /// </summary>
        bool _loading = true;

        //===========================================================================
        public TimerOptionsPage(
            XPageViewType pageType, XPagesViewModel viewModel) :
            base(pageType, viewModel)
        {
            Title = "Timer Options";

            //--------------
            BlindsModel.PropertyChanged += BlindsModel_PropertyChanged;
            // Runs while _loading is still true, so OnPropertyChanged does not write this first
            // value back to the model.
            OverrideScheduleLevelLength = BlindsModel.UseLevelLengthsFromSchedule == false;

            //--------------
            _pageLayout = new XTableLayoutView();

            // Placeholders until OnFirstAppearanceBackgroundThread puts in the real views.
            _pageLayout.SetCellView(0, 0, Theme2.LoadingMessage());
            _pageLayout.SetCellView(0, 1, Theme2.LoadingMessage());

            _pageLayout.SetColumnWidths(4, 6);

            ContentView = _pageLayout;

            _loading = false;

            // At this point neither the list nor the options exist, so both parts of
            // UpdateViewState return early.
            UpdateViewState();
        }

        //===========================================================================
        public override void OnAppearing()
        {
            base.OnAppearing();
            // The first appearance is handled by the background path, which ends with its own
            // UpdateViewState.
            if (!IsFirstAppearance)
                UpdateViewState();
        }

        //===========================================================================
        protected override void OnFirstAppearanceBackgroundThread()
        {
            // The list is built before the options because UpdateOptionsView, which
            // CreateOptionsView calls, sets _listView.Visible. Both creations wait for the UI
            // thread, while the final refresh is only posted.
            XObject.RunOnUIThreadAndWait(() =>
            {
                CreateLevelLengthListView();
            });

            Pause();

            XObject.RunOnUIThreadAndWait(() =>
            {
                CreateOptionsView();
            });

            XObject.PostToUIThread(() =>
            {
                UpdateViewState();
            });
        }

        //===========================================================================
        private void UpdateViewState()
        {
            SelectLevelLength();
            UpdateOptionsView();
        }

        //===========================================================================
        void CreateLevelLengthListView()
        {
            _listView = new XListView();
            _listView.BackColor = Theme.ControlsBackColorDark;
            _listView.Padding = new XThickness(0, 1);
            _listView.Visible = false;
            // Starts hidden, because UpdateOptionsView decides whether the list is shown.
            _listView.ItemSelected += _listView_ItemSelected;

            // Three sub-minute entries come first, followed by every length in
            // XBlindLists.LevelLengths.
            AddLevelLengthAsSeconds(5);
            AddLevelLengthAsSeconds(10);
            AddLevelLengthAsSeconds(15);

            foreach (int length in XBlindLists.LevelLengths)
                AddLevelLength(length);

            _pageLayout.SetCellView(0, 0, _listView);
        }

        //===========================================================================
        private void AddLevelLengthAsSeconds(int seconds)
        {
            // Stored as fractional minutes, so 15 seconds becomes 0.25.
            float length = (float)(seconds / 60.0);
            AddLevelLength(length);
        }

        //===========================================================================
        private void AddLevelLength(float minutes)
        {
            XTextView t = new XTextView(ItemText(minutes));
            t.MarginsAll = 1;
            t.WidthFillParent = true;
            t.FontSize = DefaultFontSize * 1.33f;

            // Half the page's font size, truncated: for example, 15 gives 7.
            int padding = (int)(FontSize / 2);
            t.Padding = new XThickness(padding, padding, 0, padding);
            // The minutes value stored here is what SelectLevelLength compares against.
            t.SetProperty("LevelLength", minutes);

            _listView.Add(t);
        }

        //===========================================================================
        private string ItemText(float minutes)
        {
            return XLevelLength.FormatLength(minutes);
        }

        //===========================================================================
        private void SelectLevelLength()
        {
            // Skipped while _loading is set and before the list exists.
            if (_loading)
                return;

            if (_listView == null)
                return;

            SelectLevelLength(BlindsModel.LevelMinutes);
            _listView.ScrollSelectedItemIntoView();
        }

        //===========================================================================
        private void SelectLevelLength(float minutes)
        {
            // _loading stays raised while SelectItem runs, and finally clears it on every exit,
            // including the early return on a match.
            _loading = true;
            try
            {
                foreach (XView child in _listView.ChildViews)
                {
                    float length = child.FloatProperty("LevelLength", 0);
                    // A tolerance is used because fractional values such as 5/60 minutes might not
                    // compare exactly equal.
                    if (Math.Abs(minutes - length) < 0.001)
                    {
                        _listView.SelectItem(child);
                        return;
                    }
                }

                // A length that is in none of the entries leaves the selection unchanged.
                XLog.InternalError($"Level Length {minutes} not found in list.");
                return;
            }
            finally
            {
                _loading = false;
            }
        }

        //===========================================================================
        private bool OverrideScheduleLevelLength
        {
            // Held through the page's GetBool and Set helpers. OnPropertyChanged handles its
            // changes under this property's name.
            get { return GetBool(false); }
            set { Set(value); }
        }

        //===========================================================================
        private void CreateOptionsView()
        {
            XView Heading1 = Theme2.Heading("Override Level Length");
            _chkOverrideScheduleLevelLength = Theme2.Checkbox("Override all Level Lengths", false);
            _chkOverrideScheduleLevelLength.Margins = _chkOverrideScheduleLevelLength.Margins.WithLeftSetTo(9);
            // The checkbox follows this page property, not the model, so the inversion happens in
            // OnPropertyChanged.
            _chkOverrideScheduleLevelLength.BindToSource("Checked", this, nameof(OverrideScheduleLevelLength));

            _txtOverrideLevelLengthsInfo = Theme2.Text(null);

            XView Heading2 = Theme2.HeadingDivider("Additional Options");
            _chkPauseAfterEveryLevel = Theme2.Checkbox("Pause after every Level", false);
            // Copies the override checkbox's margins with the left set to 9, so the two checkboxes
            // line up.
            _chkPauseAfterEveryLevel.Margins = _chkOverrideScheduleLevelLength.Margins.WithLeftSetTo(9);
            // Bound directly to the model, so this option needs no handler on the page.
            _chkPauseAfterEveryLevel.BindToSource("Checked", BlindsModel, "PauseAfterEveryLevel");

            XLinearLayoutView optionsLayout = new XLinearLayoutView();
            optionsLayout.VerticalScrolling = true;
            optionsLayout.Borders = new XThickness(1, 0, 0, 0);
            optionsLayout.BorderColor = Theme.LightBorderColor;

            optionsLayout.Add(Heading1);
            optionsLayout.Add(_chkOverrideScheduleLevelLength);
            optionsLayout.Add(_txtOverrideLevelLengthsInfo);

            optionsLayout.Add(Heading2);
            optionsLayout.Add(_chkPauseAfterEveryLevel);

            optionsLayout.Add(Theme2.EndOfPageBorder(12));

            // Called before the layout is placed, which is now valid because the info text and the
            // list both exist.
            UpdateOptionsView();

            _pageLayout.SetCellView(0, 1, optionsLayout);
        }

        //===========================================================================
        private void UpdateOptionsView()
        {
            // Does nothing until CreateOptionsView has built the info text.
            if (_txtOverrideLevelLengthsInfo == null)
                return;

            bool overrideScheduleLevelLength = this.OverrideScheduleLevelLength;
            bool haveLevellLenthsInSchedule = BlindsModel.BlindSchedule.HasLevelLengths;
            // The list is shown when overriding, when the schedule has no level lengths, or when
            // its first level has none. For example, a schedule with lengths from level 1 and no
            // override hides the list.
            bool showLevelLength = overrideScheduleLevelLength ||
                (haveLevellLenthsInSchedule == false ||
                BlindsModel.BlindSchedule.HasFirstLevelLength == false);

            if (overrideScheduleLevelLength || !BlindsModel.BlindSchedule.HasFirstLevelLength)
            {
                // Shows the page's default length as applying from level 1 onwards.
                _txtOverrideLevelLengthsInfo.Text =
                    "    From Level 1)  " +
                    XLevelLength.FormatLength(BlindsModel.LevelMinutes);

                _txtOverrideLevelLengthsInfo.Visible = true;
            }
            else
            {
                _txtOverrideLevelLengthsInfo.Text = "";
                _txtOverrideLevelLengthsInfo.Visible = false;
            }

            // Overriding only means something when the schedule carries lengths of its own.
            _chkOverrideScheduleLevelLength.Visible = haveLevellLenthsInSchedule;
            _listView.Visible = showLevelLength;
        }

        //===========================================================================
        protected override void OnPropertyChanged(string name)
        {
            base.OnPropertyChanged(name);

            // Changes made while _loading is set come from the model, so they are not written back
            // to it.
            if (_loading)
                return;

            switch (name)
            {
                case nameof(OverrideScheduleLevelLength):
                    // Checked means override, so the model's use-schedule flag gets the opposite
                    // value.
                    BlindsModel.UseLevelLengthsFromSchedule = OverrideScheduleLevelLength == false;
                    UpdateOptionsView();
                    break;
            }
        }

        //===========================================================================
        private void BlindsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(BlindsModel.UseLevelLengthsFromSchedule):
                    // Raised so that setting the property does not push the same value back into
                    // the model through OnPropertyChanged.
                    _loading = true;
                    OverrideScheduleLevelLength = BlindsModel.UseLevelLengthsFromSchedule == false;
                    UpdateOptionsView();
                    _loading = false;
                    break;

                case nameof(BlindsModel.LevelMinutes):
                    // When the default length changes elsewhere, the matching list entry is
                    // reselected and the info text refreshed.
                    SelectLevelLength();
                    UpdateOptionsView();
                    break;
            }
        }
    }
}

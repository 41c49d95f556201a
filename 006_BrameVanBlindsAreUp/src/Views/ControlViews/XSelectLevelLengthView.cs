/*
 * Lets the user pick how long each blinds level lasts, writing the choice into the shared blinds
 * model and keeping the screen in step with that model. A two-column table holds a list of
 * selectable lengths in the first column and a column of options in the second. The options are a
 * checkbox for using the schedule's own lengths, schedule info text, a prompt for a single
 * first-level length, and override controls with an optional separate first-level length and a
 * custom length. Each list item stores its minutes under the "LevelLength" property, and selecting
 * an item writes that value to FirstLevelLength or LevelMinutes depending on the radio group.
 * Every model PropertyChanged comes back through SelectLevelLength and UpdateLengthsLayout, and
 * the _loading flag stops a selection made in code from being written back to the model.
 */
using System.ComponentModel;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.ControlViews
{
    public partial class XSelectLevelLengthView : XControlBaseView
    {
        public XSelectLevelLengthView(XControlsViewModel controlsViewModel) : base("SelectLevelLengthView", controlsViewModel)
        {
            SuspendLayout();

            this._controlsViewModel = controlsViewModel;
            _blindsModel = controlsViewModel.BlindsModel!;
            // Every model change handled in _blindsModel_PropertyChanged refreshes the list
            // selection and the option panels through this subscription.
            _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;

            _mainLayout = new XTableLayoutView("_mainLayout")
                          {
                              FillParent = true,
                              DefaultCellAlignment = XTableCellAlignment.Default,
                              ColumnCount = 2,
                              RowCount =  1
                          };
            _mainLayout.SetColumnWidth(0, 4);
            _mainLayout.SetColumnWidth(1, 6);

            _listView = new XListView("_listView")
                        {
                            BackColor = Theme.ControlsBackColorDark,
                            Padding = new XThickness(0, 1),
                        };
            _listView.ItemSelected += _listView_ItemSelected;

            // The list is filled before the option panels are built, so the custom item and the
            // standard lengths exist when SelectLevelLength runs at the end of the constructor.
            InitLevelLengthsListView();

            var leftLayout = new XLinearLayoutView("mainDetailsLayout")
                                 {
                                     VerticalScrolling   = true,
                                     PaddingAll          = 3,
                                     Borders             = new XThickness(1, 0, 0, 0),
                                     BorderColor         = Theme.LightBorderColor
                                 };

            _txtScheduleLevelLengthsInfo = new XTextView();
            _txtScheduleLevelLengthsInfo.FontSize *= 0.9f;

            _scheduleLevelLengthsInfoLayout = new XLinearLayoutView("_scheduleLevelLengthsInfoLayout");
            _scheduleLevelLengthsInfoLayout.Add(Theme.Divider());
            _scheduleLevelLengthsInfoLayout.Add(_txtScheduleLevelLengthsInfo);

            _txtScheduleBreaksInfo = new XTextView();
            _txtScheduleBreaksInfo.FontSize *= 0.9f;

            _scheduleBreaksInfoLayout = new XLinearLayoutView("_scheduleBreaksInfoLayout");
            _scheduleBreaksInfoLayout.Add(Theme.Divider());
            _scheduleBreaksInfoLayout.Add(_txtScheduleBreaksInfo);

            var txtSingleLevelLengthRequired = new XTextView {Text = "Select a Level Length to use from Level 1:"};
            _txtSingleLevelLengthSelected = new XTextView {Font = {Bold = true}};

            _singleLevelLengthRequiredLayout = new XLinearLayoutView("_singleLevelLengthRequiredLayout");
            _singleLevelLengthRequiredLayout.Add(Theme.Divider());
            _singleLevelLengthRequiredLayout.Add(txtSingleLevelLengthRequired);
            _singleLevelLengthRequiredLayout.Add(_txtSingleLevelLengthSelected);

            _overrideLengthsLayout = new XLinearLayoutView("_overrideLengthsLayout");
            _overrideLengthsLayout.Add(Theme.Divider());
            // This must come after the info text views, the single-length layout and
            // _overrideLengthsLayout are created, because AddLevelLengthOptions ends by calling
            // UpdateLengthsLayout, which writes to all of them.
            InitOverrideLengthsLayout();

            var chkUseLevelLengthsFromSchedule = Theme.Checkbox("Use Level Lengths from current Blinds Schedule",
                                                                _blindsModel, nameof(XBlindsModel.UseLevelLengthsFromSchedule),
                                                                Theme.LeftIndentHeadings);
            leftLayout.Add(chkUseLevelLengthsFromSchedule);
            leftLayout.Add(_scheduleLevelLengthsInfoLayout);
            leftLayout.Add(_scheduleBreaksInfoLayout);

            leftLayout.Add(_singleLevelLengthRequiredLayout);
            leftLayout.Add(_overrideLengthsLayout);
            leftLayout.Add(Theme.ScreenEndSpace());

            _mainLayout.SetCellView(0, 0, _listView);
            // The list goes in column 0 and the options column in column 1 of the single row.
            _mainLayout.SetCellView(0, 1, leftLayout);

            // UpdateLengthsLayout sets which panels are visible for the current model state before
            // the content is shown, and SelectLevelLength then highlights the list item matching
            // the model's current length.
            UpdateLengthsLayout();
            ContentView = _mainLayout;
            SelectLevelLength();

            ResumeLayout();
        }


        public override void Focus()
        {
            base.Focus();
            // Re-reads the model each time the view gains focus, then scrolls so the selected
            // length sits in the middle of the list.
            UpdateLengthsLayout();
            SelectLevelLength();
            _listView.ScrollSelectedToMiddle();
        }

        private void UpdateLengthsLayout()
        {
            SuspendLayout();

            // Chooses one of three modes from the model. If UseLevelLengthsFromSchedule is off, or
            // the schedule has no level lengths, lengths must be specified, so the list and the
            // override panel appear. If the schedule has lengths but no first-level length, only
            // the list and the single first-level prompt appear. If the schedule supplies both,
            // the list is hidden.
            bool requireSpecifyLength = false, requireSpecifyFirstLength = false;

            if (!_blindsModel.UseLevelLengthsFromSchedule)
            {
                requireSpecifyLength = true;
            }
            else if (!_blindsModel.BlindSchedule.HasLevelLengths)
            {
                requireSpecifyLength = true;
            }
            else if (!_blindsModel.BlindSchedule.HasFirstLevelLength)
            {
                requireSpecifyFirstLength = true;
            }

            _txtScheduleLevelLengthsInfo.Text = BlindsModel.BlindSchedule.GetLevelLengthsInfoString("The currently selected Blinds Schedule");
            _txtScheduleBreaksInfo.Text = BlindsModel.BlindSchedule.GetBreaksInfoString("The currently selected Blinds Schedule");

            if (requireSpecifyLength)
            {
                bool showSpecificLength;

                // With a separate first length on, both values are shown and the radio pair
                // decides which one a list click changes. For example, FirstLevelLength 10 and
                // LevelMinutes 20 give a heading built by FormatLengths(10, 20) and value labels
                // for 10 and 20.
                if (_blindsModel.DifferentFirstLevelLength)
                {
                    _txtFirstLevelLength.Text = XLevelLength.FormatLength(_blindsModel.FirstLevelLength);
                    _txtNextLevelLength.Text = XLevelLength.FormatLength(_blindsModel.LevelMinutes);

                    showSpecificLength = true;
                    _txtAllLevelLengths.Text = @"Level Lengths: " + XLevelLength.FormatLengths(_blindsModel.FirstLevelLength, _blindsModel.LevelMinutes);
                }
                else
                {
                    _txtAllLevelLengths.Text = @"Level Lengths: " + XLevelLength.FormatLength(_blindsModel.LevelMinutes);
                    showSpecificLength = false;
                }

                // One flag drives all six first/following controls, so with
                // DifferentFirstLevelLength off only the heading, the checkbox and the custom
                // length controls remain in the override panel.
                _optFirstLevel.Visible = 
                    _txtFirstLevelLength.Visible = 
                    _txtNumberOfLevels.Visible = 
                    _numericFirstLevelCount.Visible = 
                    _optNextLevels.Visible = 
                    _txtNextLevelLength.Visible = 
                    showSpecificLength;

            }
            else if (requireSpecifyFirstLength)
            {
                _txtSingleLevelLengthSelected.Text =  @"    From Level 1)  " + XLevelLength.FormatLength(_blindsModel.LevelMinutes);
            }

            // The list is hidden only when the schedule supplies both the level lengths and a
            // first-level length.
            _listView.Visible = requireSpecifyFirstLength || requireSpecifyLength;
            _scheduleLevelLengthsInfoLayout.Visible = _blindsModel.UseLevelLengthsFromSchedule;
            // Schedule breaks info is shown in every mode.
            _scheduleBreaksInfoLayout.Visible = true;
            _singleLevelLengthRequiredLayout.Visible = requireSpecifyFirstLength;

            _overrideLengthsLayout.Visible = requireSpecifyLength;

            ResumeLayout();
        }

        private void InitOverrideLengthsLayout()
        {
            AddLevelLengthOptions();
            AddCustomLevelLengthOption();
        }

        private void AddLevelLengthOptions()
        {
            // All Level Lengths

            _txtAllLevelLengths = Theme.Heading("Level Lengths");
            _txtAllLevelLengths.Font.Bold = true;
            _txtAllLevelLengths.Margins = new XThickness(0, 0, 0, 6);
            _overrideLengthsLayout.Add(_txtAllLevelLengths);

            _chkDifferentFirstLevelLength = Theme.Checkbox( "Different First Level Length" , _blindsModel, 
                                                            nameof(XBlindsModel.DifferentFirstLevelLength), Theme.LeftIndentHeadings);
            _chkDifferentFirstLevelLength.WidthFillParent = true;
            _overrideLengthsLayout.Add(_chkDifferentFirstLevelLength);

            // Radio buttons for First Level Length and Next Level Lengths

            var optMargins = new XThickness(Theme.LeftIndent *  3 / 2, 6, 0, 0);
            // Value controls are indented twice as far as the radio buttons above them. With
            // LeftIndent 20, that is 60 against 30.
            var valueMargins = new XThickness(Theme.LeftIndent *  3, 0, 6, 3);

            // Index 0 of the group is First Level Length and index 1 is Following Levels.
            // SelectingFirstLevelLength reads CheckedIndex to decide which model value the list
            // edits.
            _lengthOptionsGroup = new XRadioButtonGroup();
            _optFirstLevel = _lengthOptionsGroup.Add(new XRadioButtonView("First Level Length:"));
            _optFirstLevel.Font.Bold = true;
            _optFirstLevel.Margins = optMargins;
            _optNextLevels= _lengthOptionsGroup.Add(new XRadioButtonView("Following Levels:"));
            _optNextLevels.Font.Bold = true;
            _optNextLevels.Margins = optMargins;

            // The default is set before the handler is attached, so this initial choice does not
            // call SelectLevelLength.
            _lengthOptionsGroup.CheckedIndex = 0;
            _lengthOptionsGroup.CheckedViewChanged += _lengthOptionsGroup_CheckedViewChanged;

            _txtFirstLevelLength = Theme.Label("");
            _txtFirstLevelLength.Margins = valueMargins;
            _txtFirstLevelLength.Font.Bold = true;

            _txtNumberOfLevels = Theme.Label("For number of levels:");
            _txtNumberOfLevels.Margins = valueMargins;

            _txtNextLevelLength = Theme.Label("");
            _txtNextLevelLength.Font.Bold = true;
            _txtNextLevelLength.Margins = valueMargins;

            // Allows 1 to 100 levels, starts from the model's FirstLevelLengthCount and is bound
            // to that property.
            _numericFirstLevelCount = Theme.NumericUpDown(1, 100, _blindsModel.FirstLevelLengthCount,1);
            _numericFirstLevelCount.Margins = valueMargins;
            _numericFirstLevelCount.BindToSource("Value", _blindsModel, nameof(XBlindsModel.FirstLevelLengthCount));

            _overrideLengthsLayout.Add(_optFirstLevel);
            _overrideLengthsLayout.Add(_txtFirstLevelLength);
            _overrideLengthsLayout.Add(_txtNumberOfLevels);
            _overrideLengthsLayout.Add(_numericFirstLevelCount);
            _overrideLengthsLayout.Add(_optNextLevels);
            _overrideLengthsLayout.Add(_txtNextLevelLength);

            // Fills the new labels' text and sets their visibility straight away. The custom
            // length controls added afterwards are not touched by UpdateLengthsLayout.
            UpdateLengthsLayout();
        }
        private void AddCustomLevelLengthOption()
        {
            var margins = new XThickness(Theme.LeftIndent *  3 / 2, 0, 6, 0);

            _overrideLengthsLayout.Add(Theme.HeadingDivider("Custom Level Length"));
            var lengthUnitLabel = Theme.Label("Minutes:");
            lengthUnitLabel.Margins = margins;
            _overrideLengthsLayout.Add(lengthUnitLabel);

            // The range 1 to 120 matches the bounds checked in
            // NumericCustomLevelLength_ValueChanged, and the model's float length is cast to long
            // for the control.
            _numericCustomLevelLength = Theme.NumericUpDown(1, 120, (long)_blindsModel.CustomLevelLength, 1);
            _numericCustomLevelLength.ValueChanged += NumericCustomLevelLength_ValueChanged;
            _numericCustomLevelLength.Margins = margins;
            _overrideLengthsLayout.Add(_numericCustomLevelLength);
        }

        private void NumericCustomLevelLength_ValueChanged(object sender, System.EventArgs e)
        {
            int newValue = (int)_numericCustomLevelLength.Value;
            // Values outside 1 to 120 are ignored and nothing in the model changes.
            if (newValue < 1)
            {
                return;
            }
            if (newValue > 120)
            {
                return;
            }

            // CustomLevelLength is written first so its PropertyChanged handling updates the
            // custom list item's stored minutes. The following write of FirstLevelLength or
            // LevelMinutes then lets SelectLevelLength find and highlight that item. For example,
            // entering 7 stores 7 in the custom item, then sets LevelMinutes to 7 and selects it.
            _blindsModel.CustomLevelLength = newValue;
            if (SelectingFirstLevelLength)
            {
                _blindsModel.FirstLevelLength = newValue;
            }
            else
            {
                _blindsModel.LevelMinutes = newValue;
            }
        }

        private void _lengthOptionsGroup_CheckedViewChanged(object sender, System.EventArgs e)
        {
            // Switching between first and following levels re-highlights the list item for
            // whichever length the radio pair now targets.
            SelectLevelLength();
        }

        public override void SaveInstanceState( XLib.ISettings state, string objectPath)
        {
            base.SaveInstanceState(state, objectPath);
        }

        public override void RestoreInstanceState(XLib.ISettings state, string objectPath)
        {
            base.RestoreInstanceState(state, objectPath);
        }

        #region Level Length List

        private void InitLevelLengthsListView()
        {
            // The custom item goes first, then a 5-second entry, then every standard length from
            // XBlindLists.LevelLengths. SelectLevelLength takes the first match, so a custom
            // length equal to a standard one selects the custom item.
            _listView.ChildViews.Clear();

            // Add the custom length first so it will stay on top of the others
            float customLength = _blindsModel.CustomLevelLength;
            AddCustomLevelLength(customLength);

            AddLevelLengthAsSeconds(5);

            foreach (var length in XBlindLists.LevelLengths)
            {
                // The int cast drops any fraction of each standard length before it is listed.
                AddLevelLength((int)length);
            }
        }

        private void AddLevelLengthAsSeconds(int seconds)
        {
            // 5 seconds becomes 5 / 60, about 0.0833 minutes, which is why SelectLevelLength
            // compares with a tolerance instead of exact equality.
            float minutes = (float)seconds / 60.0f;
            AddLevelLength(minutes, false);
        }

        private void AddLevelLength(float minutes)
        {
            AddLevelLength(minutes, false);
        }

        private void AddCustomLevelLength(float minutes)
        {
            AddLevelLength(minutes, true);
        }

        private void AddLevelLength(float minutes, bool customLevel)
        {
            // Every item keeps its minutes in the "LevelLength" property, which SelectLevelLength
            // matches against and _listView_ItemSelected reads back. Only the custom item is
            // remembered, so UpdateCustomLevelLengthItem can rewrite it later.
            string itemText = ItemText(minutes, customLevel);
            var txtItem = new XTextView(itemText);
            txtItem.MarginsAll = 1;

            txtItem.WidthFillParent = true;
            txtItem.FontSize = DefaultFontSize * 1.33f;
            // Padding is based on this view's FontSize, not the enlarged item font: a FontSize of
            // 12 gives 6.
            int hPad = (int)(FontSize / 2);
            txtItem.Padding = new XThickness(hPad, hPad, 0, hPad);

            if (customLevel)
            {
                _customLevelLengthItem = txtItem;
            }

            txtItem.SetProperty("LevelLength", minutes);
            _listView.Add(txtItem);
        }

        private string ItemText(float minutes, bool customLevel)
        {
            string itemText = XLevelLength.FormatLength(minutes);
            if (customLevel)
            {
                // The custom item shows "Custom:" on its own line above the formatted length.
                itemText = @"Custom:" + "\n" + itemText;
            }
            return itemText;
        }

        private void UpdateCustomLevelLengthItem(float minutes)
        {
            // Does nothing until the list has been filled, since the custom item is only created
            // there.
            if (_customLevelLengthItem != null)
            {
                _customLevelLengthItem.Text = ItemText(minutes, true);
                _customLevelLengthItem.SetProperty("LevelLength", minutes);
            }
        }
        #endregion // Level Length List
        
        private bool SelectingFirstLevelLength
        {
            get
            {
                // True only when a separate first length is enabled and the first radio button is
                // checked. Otherwise list picks and custom values go to LevelMinutes.
                return _blindsModel.DifferentFirstLevelLength && (_lengthOptionsGroup.CheckedIndex == 0);
            }
        }

        private void SelectLevelLength()
        {
            // Skipped while a selection is already being applied, so nested calls do not restart
            // the search.
            if (_loading) { return; }

            var minutes = SelectingFirstLevelLength ? _blindsModel.FirstLevelLength : _blindsModel.LevelMinutes;
            SelectLevelLength(minutes);

            _listView.ScrollSelectedItemIntoView();
        }

        private void SelectLevelLength(float minutes)
        {
            // _loading stays true for the whole search, so the ItemSelected event raised by
            // SelectItem is ignored rather than written back to the model, and the finally block
            // clears it even on the early return. Matches use a tolerance of 0.001 minutes and
            // stop at the first hit. If nothing matches, an internal error is logged and the list
            // selection is left unchanged.
            _loading = true;
            try
            {
                foreach (XView listItem in _listView.ChildViews)
                {
                    float listMinutes = listItem.FloatProperty("LevelLength", 0f);
                    if ( System.Math.Abs(minutes - listMinutes) < 0.001)
                    {
                        _listView.SelectItem(listItem);
                        return;
                    }
                }

                XLog.InternalError("Level Length {0} not found in list.", minutes);
            }
            finally
            {
                _loading = false;
            }
        }

        private void _blindsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Length changes re-highlight the list and refresh the panel texts, and a custom
            // length change also rewrites the custom item and the numeric control. A change to
            // "#BlindSchedule" or UseLevelLengthsFromSchedule only re-runs the layout.
            if (e.PropertyName == nameof(XBlindsModel.UseLevelLengthsFromSchedule))
            {
                UpdateLengthsLayout();
            }
            else if ( (e.PropertyName == nameof(XBlindsModel.LevelMinutes)) )
            {
                SelectLevelLength();
                UpdateLengthsLayout();
            }
            else if ( (e.PropertyName == nameof(XBlindsModel.CustomLevelLength)) )
            {
                UpdateCustomLevelLengthItem(_blindsModel.CustomLevelLength);
                UpdateLengthsLayout();
                // Copies the model value back into the control, so a custom length set through the
                // model also shows there.
                _numericCustomLevelLength.Value = (long)_blindsModel.CustomLevelLength;
            }
            else if (e.PropertyName == nameof(XBlindsModel.DifferentFirstLevelLength) || 
                e.PropertyName == nameof(XBlindsModel.FirstLevelLength) )
            {
                SelectLevelLength();
                UpdateLengthsLayout();
            }
            else if (e.PropertyName == "#BlindSchedule")
            {
                UpdateLengthsLayout();
            }
        }

        private void _listView_ItemSelected(object sender, XViewUIEventArgs e)
        {
            // Reacts only to user selections, because _loading filters out selections made by
            // SelectLevelLength.
            if (_loading) { return; }
            if (!XLog.AssertNotNull(_blindsModel, nameof(_blindsModel))) { return; }
            if (e.View == null) { return; }

            float minutes = e.View.FloatProperty("LevelLength", 0f);
            // A value of 0 means the item had no "LevelLength" property, so it is ignored.
            if (minutes == 0) { return; }

            if (SelectingFirstLevelLength)
            {
                _blindsModel.FirstLevelLength = minutes;
            }
            else
            {
                _blindsModel.LevelMinutes = minutes;
            }
        }
    }
}

/*
 * Shows a one-column sidebar with up to four sections in a fixed order: prize information, time to
 * next break, chip colors and values, and the poker hand rankings. OnSideBarSettingsChanged
 * rebuilds the rows from the model's Show flags. Property and schedule events go either to that
 * method or to UpdateTimeToNextBreak, which rebuilds only when the visibility of the break section
 * changes and otherwise refreshes just its text. When the model allows it and a pages view model
 * was given, tapping a section opens the matching settings page and leaves full screen.
 */
using System.ComponentModel;

using XLib;
using XLib.Views;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Chips;


namespace BrameVan.BlindsAreUp.Views.BlindsDisplay
{
   public partial class XSideBarView : XTableLayoutView
   {

      /// <summary>
      /// The pages view model is optional; without it, taps are never handled here.
      /// </summary>
      public XSideBarView(XBlindsModel blindsModel, XPagesViewModel controlsViewModel=null) : base("#SideBarView") {
         _blindsModel = blindsModel;
         _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;

         _controlsViewModel = controlsViewModel;

         Padding = new XLib.Drawing.XThickness(6, 0);
         // The initial two rows are replaced at once by OnSideBarSettingsChanged, which resets the
         // table and places only the enabled sections.
         RowCount = 2;
         ColumnCount = 1;

         DefaultCellAlignment = XLib.XContentAlignment.MiddleCenter;

         _prizesView = new XPrizesView(_blindsModel) {
            FillParent = true
         };

         _txtTimeToNextBreak = NewTextView();
         _txtTimeToNextBreak.Padding = new XLib.Drawing.XThickness(0, 6);
         _txtTimeToNextBreak.FillParent = true;

         // The break countdown text follows the clock and any change to the blind list.
         _blindsModel.CurrentTimeTextChanged += UpdateTimeToNextBreak;
         _blindsModel.BlindAddedRemovedEvent += (s, e) => { UpdateTimeToNextBreak(); };
         _blindsModel.BlindUpdatedEvent += (s, e) => { UpdateTimeToNextBreak(); };

         _chipsDisplayView = new XChipsDisplayView() {
            FillParent = true,
         };
         _chipsDisplayView.BlindSchedule = _blindsModel.BlindSchedule;

         _txtHandRanks = NewTextView();
         _txtHandRanks.FillParent = true;

         // This must run after all four section views exist, because the rebuild places them and
         // sets their borders.
         OnSideBarSettingsChanged();

         Theme.ColorsChanged += OnThemeColorsChanged;
         OnThemeColorsChanged();
      }




      //===========================================================================
      private XAutoSizeTextView NewTextView() {
         var v = new XAutoSizeTextView();
         v.MaxFontSize = XLib.Drawing.XFont.DefaultFont.Size * 2;
         return v;
      }

      protected override void OnUIEvent(XViewUIEventArgs e) {
         // A tap is marked handled as soon as navigation is allowed, even if it landed outside all
         // four sections. Each section checks whether it contains the originating view, and the
         // first match wins. Every event is still passed to the base class.
         if(e.EventType == XViewUIEventType.Tap && _blindsModel.TapSidebarToViewSettings && _controlsViewModel!=null) {
            e.Handled = true;
            if(_prizesView.ViewHierachyContains(e.OriginatingView)) {
               _controlsViewModel.NavigateTo(XPageViewType.MoneyAndPrizes, true);
               _blindsModel.FullScreen = false;
            }
            else if(_chipsDisplayView.ViewHierachyContains(e.OriginatingView)) {
               _controlsViewModel.NavigateTo(XPageViewType.ChipSetEditor, true);
               _blindsModel.FullScreen = false;
            }
            else if(_txtHandRanks.ViewHierachyContains(e.OriginatingView)) {
               _controlsViewModel.NavigateTo(XPageViewType.DisplaySettings, true);
               _blindsModel.FullScreen = false;
            }
            else if(_txtTimeToNextBreak.ViewHierachyContains(e.OriginatingView)) {
               _controlsViewModel.NavigateTo(XPageViewType.BlindsSchedule, true);
               _blindsModel.FullScreen = false;
            }
         }

         base.OnUIEvent(e);
      }



      private void _blindsModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
         switch(e.PropertyName) {
         case nameof(XBlindsModel.ShowHandRankings):
         case nameof(XBlindsModel.ShowPrizes):
         case nameof(XBlindsModel.ShowPrizePool):
         case nameof(XBlindsModel.ShowChipColorValues):
         case nameof(XBlindsModel.ShowCallTheClockButton):
         case nameof(XBlindsModel.ShowGameStatus):
         case nameof(XBlindsModel.ShowTimeToNextBreak):
            OnSideBarSettingsChanged();
            break;

         // Schedule, level length, current level and break changes can change the countdown or
         // whether the schedule has breaks, so they go through UpdateTimeToNextBreak.
         case "#BlindSchedule":
         case nameof(XBlindsModel.LevelMinutes):
         case nameof(XBlindsModel.CurrentLevel):
         case nameof(XBlindsModel.IsOnBreak):
            UpdateTimeToNextBreak();
            break;
         }
      }

      #region sidebar settings

      void OnSideBarSettingsChanged() {
         XLog.AssertOnUIThread();

         SuspendLayout();

         // The table restarts empty, so sections that were turned off disappear and the remaining
         // ones close up.
         RowCount = 0;
         ColumnCount = 0;

         int row = 0;
         if(_blindsModel.ShowPrizeInfo) {
            SetCellView(row, 0, _prizesView);
            SetRowHeight(row, 1);
            ++row;

            // The prize view has room for multi-line status unless both the chip values and the
            // hand rankings are also shown.
            _prizesView.RoomForMultiLine = !_blindsModel.ShowChipColorValues || !_blindsModel.ShowHandRankings;
         }

         if(_blindsModel.ShowTimeToNextBreak && _blindsModel.BlindSchedule.HasBreaks) {
            // A top border is drawn only when a section sits above; with prizes hidden, this row
            // is row 0 and has no border. The same rule applies to the sections below.
            _txtTimeToNextBreak.Borders = new XLib.Drawing.XThickness(0, row > 0 ? 1 : 0, 0, 0);
            SetCellView(row, 0, _txtTimeToNextBreak);
            SetRowHeight(row, -1);
            ++row;

            // Records whether the break row was placed, so UpdateTimeToNextBreak can tell when
            // that changes.
            _showingTimeToNextBreak = true;

            UpdateTimeToNextBreakText();
         }
         else {
            _showingTimeToNextBreak = false;
         }


         if(_blindsModel.ShowChipColorValues) {
            _chipsDisplayView.Borders = new XLib.Drawing.XThickness(0, row > 0 ? 1 : 0, 0, 0);
            SetCellView(row, 0, _chipsDisplayView);
            // Chip values get 0.6 of the height weight that the prizes and the hand rankings each
            // get (1).
            SetRowHeight(row, .6f);
            ++row;
         }

         if(_blindsModel.ShowHandRankings) {
            _txtHandRanks.Borders = new XLib.Drawing.XThickness(0, row > 0 ? 1 : 0, 0, 0);
            _txtHandRanks.Text = "Royal Flush\nStraight Flush\nFour of a Kind\nFull House\nFlush\nStraight\nThree of a Kind\nTwo Pair\nPair\nHigh Card";
            SetCellView(row, 0, _txtHandRanks);
            SetRowHeight(row, 1);
            ++row;
         }

         ResumeLayout();
      }

      #endregion

      void OnThemeColorsChanged() {
         _txtTimeToNextBreak.BorderColor = Theme.MainBorderColor;
         _txtTimeToNextBreak.ForeColor = Theme.BlindsDisplayLabelColor;

         _chipsDisplayView.BorderColor = Theme.MainBorderColor;

         _txtHandRanks.BorderColor = Theme.MainBorderColor;
         _txtHandRanks.ForeColor = Theme.BlindsDisplayLabelColor;
      }


      void UpdateTimeToNextBreak() {
         // A full rebuild happens only when the break row needs to appear or disappear. For
         // example, adding the first break to the schedule while ShowTimeToNextBreak is on makes
         // HasBreaks true against a stored false. Otherwise only the text is refreshed.
         if((_blindsModel.ShowTimeToNextBreak && _blindsModel.BlindSchedule.HasBreaks) != _showingTimeToNextBreak)
            OnSideBarSettingsChanged();
         else {
            UpdateTimeToNextBreakText();
         }
      }

      void UpdateTimeToNextBreakText() {
         // The label and the countdown are on separate lines of one text view.
         _txtTimeToNextBreak.Text = "Time to Next Break\n" + _blindsModel.GetTimeToNextBreakString();
      }

   }
}

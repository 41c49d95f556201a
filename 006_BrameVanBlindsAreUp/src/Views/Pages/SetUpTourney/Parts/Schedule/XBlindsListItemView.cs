/*
 * A single row of a blinds schedule list, showing either a playing level (blinds and ante) or a
 * break, in three cells: level number, a middle content block and a level-length column. The
 * constructor builds both the level and the break middle layouts up front. OnBlindsItemTypeChanged
 * swaps the right one into the middle cell and sets the background. UpdateBlindValues fills the
 * texts from Blind and LevelLength, and it runs whenever either of them is assigned. The
 * constructor sets ItemType before Blind, so the layout is chosen before any values are written.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule
{
    public class XBlindsListItemView : XTableLayoutView
    {
        BlindsItemType _blindsItemType;

        XTextView _txtLevel;
        XTableLayoutView _layoutLevel;
        XAutoSizeTextView _txtLevelTitle, _txtBlinds, _txtLevelMessage;

        XTableLayoutView _layoutBreak;
        XAutoSizeTextView _txtBreaklTitle;
        XTextView _txtBreakType;
        XTextView _txtBreak;
        XAutoSizeTextView _txtBreakMessage;

        XTableLayoutView _layoutLevelLength;
        XTextView _txtLevelLength;
        XTextView _txtLabelMins;

        /// <summary>
        /// -1 means no length is known: while it stays -1, UpdateBlindValues hides the length
        /// column.
        /// </summary>
        float _levelLength = -1;

        //==========================================================================
        public XBlindsListItemView(
            XBlind blind,
            BlindsItemType itemType) : base(InternalName(itemType, blind.Level))
        {
            //--------------
            XAutoSizeTextView NewTitleMessageView()
            {
                return new XAutoSizeTextView()
                {
                    WidthFillParent = true,
                    TextAlign = XContentAlignment.MiddleCenter,
                    MaxFontSize = Font.Size * 0.8f,
                    ForeColor = Color.Black
                };
            }

            //--------------
            _txtLevel = new XTextView("#_txtLevel", "");
            _txtLevel.FillParent = true;
            _txtLevel.TextAlign = XContentAlignment.MiddleCenter;
            // Measured with the label's own font, so a two-digit number such as "12)" fits without
            // the column growing.
            _txtLevel.MinimumContentWidth = XPlatform.MeasureText(_txtLevel.Font, "00)", UnconstrainedSize.Width, false).Width;

            _layoutLevel = new XTableLayoutView();
            _layoutLevel.WidthFillParent = true;

            _txtLevelTitle = NewTitleMessageView();

            _txtBlinds = new XAutoSizeTextView("#_txtBlindsBreak", "");
            _txtBlinds.FillParent = true;
            _txtBlinds.TextAlign = XContentAlignment.MiddleCenter;
            _txtBlinds.MaxFontSize = Font.Size;
            _txtBlinds.ForeColor = Color.Black;

            _txtLevelMessage = NewTitleMessageView();

            _layoutLevel.Add(_txtLevelTitle);
            _layoutLevel.Add(_txtBlinds);
            _layoutLevel.Add(_txtLevelMessage);

            //--------------
            _layoutBreak = new XTableLayoutView();
            _layoutBreak.WidthFillParent = true;

            _txtBreaklTitle = NewTitleMessageView();

            _txtBreak = new XTextView(blind.BreakTextForEditor);
            _txtBreak.WidthFillParent = true;
            _txtBreak.TextAlign = XContentAlignment.MiddleCenter;
            _txtBreak.ForeColor = Color.Black;

            _txtBreakType = new XTextView("#_txtBreakType", "");
            _txtBreakType.WidthFillParent = true;
            _txtBreakType.TextAlign = XContentAlignment.MiddleCenter;
            _txtBreakType.FontSize = FontSize * 0.8f;
            _txtBreakType.OmitAscenderSpace = true;

            _txtBreakMessage = NewTitleMessageView();

            _layoutBreak.Add(_txtBreaklTitle);
            _layoutBreak.Add(_txtBreak);
            _layoutBreak.Add(_txtBreakType);
            _layoutBreak.Add(_txtBreakMessage);

            //--------------
            _txtLevelLength = new XTextView();
            _txtLevelLength.WidthFillParent = true;
            _txtLevelLength.OmitDescenderSpace = true;
            _txtLevelLength.TextAlign = XContentAlignment.MiddleCenter;
            _txtLevelLength.PaddingAll = 0;
            
            _txtLabelMins = new XTextView("mins");
            _txtLabelMins.FontSize *= 0.8f;
            _txtLabelMins.WidthFillParent = true;
            _txtLabelMins.OmitAscenderSpace = true;
            _txtLabelMins.TextAlign = XContentAlignment.MiddleCenter;
            _txtLabelMins.PaddingAll = 0;

            _layoutLevelLength = new XTableLayoutView();
            // The column is kept at least as wide as the "mins" label, so switching between "min",
            // "mins" and "secs" does not squeeze it below that width.
            _layoutLevelLength.MinimumContentWidth = XPlatform.MeasureText(_txtLabelMins.Font, "mins", UnconstrainedSize.Width, true).Width;
            _layoutLevelLength.Margins = new XThickness(3, 0, 0, 0);
            _layoutLevelLength.Padding = new XThickness(3, 0, 3, 0);
            _layoutLevelLength.Add(_txtLevelLength);
            _layoutLevelLength.Add(_txtLabelMins);
            _layoutLevelLength.Borders = new XThickness(1, 0, 0, 0);
            _layoutLevelLength.BorderColor = Theme.LightBorderColor;

            //--------------
            SetCellView(0, 0, _txtLevel);
            SetCellView(0, 1, _layoutBreak);
            SetCellView(0, 2, _layoutLevelLength);

            SetCellAlignment(0, 0, XContentAlignment.Fill);
            SetCellAlignment(0, 1, XContentAlignment.Fill);
            SetCellAlignment(0, 2, XContentAlignment.Fill);

            SetColumnWidths(-1f, -2f, -1f);

            //--------------
            ItemType = itemType;
            // Called directly because the ItemType setter returns early when the value equals the
            // field's current value, which would skip the first layout. Blind may not be assigned
            // yet here, which is why the break branch reads it with a null check.
            OnBlindsItemTypeChanged();
            // Assigning Blind runs UpdateBlindValues, so this must come after ItemType, which that
            // method branches on.
            Blind = blind;
        }
        /// <summary>
        /// Uses the same format as the name passed to the base constructor, so it rebuilds the
        /// view's name from its current state; for a Level item at level 3 it gives "#Level_3".
        /// </summary>
        public string InternalName() => InternalName(ItemType, Blind.Level);

        //==========================================================================
        public static string InternalName(BlindsItemType itemType, int level) => "#" + itemType.ToString() + "_" + level.ToString();

        //-------------------------------------------------------
        protected override void OnPropertyChanged(string name)
        {
            base.OnPropertyChanged(name);
        }

        //==========================================================================
        // Properties
        //==========================================================================
        public XBlind Blind
        {
            get { return GetProperty<XBlind>("Blind", null); }
            set
            {
                SetProperty("Blind", value);
                // Runs on every assignment, including one with the same blind, so re-assigning
                // refreshes the texts after the blind's data changed.
                UpdateBlindValues();
            }
        }

        //==========================================================================
        public BlindsItemType ItemType
        {
            get { return _blindsItemType; }
            set
            {
                // Skips the cell swap and layout pass when the type has not changed.
                if (_blindsItemType == value)
                    return;

                _blindsItemType = value;
                OnBlindsItemTypeChanged();
            }
        }

        //==========================================================================
        public string ItemTypeDisplayName
        {
            get
            {
                switch (_blindsItemType)
                {
                    case BlindsItemType.Level: return "Level";
                    case BlindsItemType.Break: return "Break";
                    // Any type other than Level or Break has no display name.
                    default: return "";
                }
            }
        }

        //==========================================================================
        public float LevelLength
        {
            get { return _levelLength; }
            set
            {
                // Exact float comparison: only a different value triggers a refresh.
                if (_levelLength == value)
                    return;

                _levelLength = value;
                UpdateBlindValues();
            }
        }

        //==========================================================================
        public void OnBlindsItemTypeChanged()
        {
            // Suspended so that the visibility changes and the cell swap are laid out together at
            // ResumeLayout.
            SuspendLayout();

            if (ItemType == BlindsItemType.Level)
            {
                _txtLevel.Visible = true;
                SetCellView(0, 1, _layoutLevel);
                _layoutLevelLength.Visible = true;
            }
            else if (ItemType == BlindsItemType.Break)
            {
                // The break branch leaves the level number and length column alone, because
                // UpdateBlindValues sets them per kind of break.
                _txtBreak.Text = Blind?.BreakTextForEditor;
                SetCellView(0, 1, _layoutBreak);
            }
            else
            {
                // Any other type empties the middle cell and hides both side columns.
                _txtLevel.Visible = false;
                SetCellView(0, 1, null);
                _layoutLevelLength.Visible = false;
            }

            UpdateItemBackColor();

            ResumeLayout();
        }

        //==========================================================================
        public void UpdateItemBackColor()
        {
            if (ItemType == BlindsItemType.Break)
                BackColor = Color.WhiteSmoke;
            else
                BackColor = Color.White;
        }

        //==========================================================================
        public void UpdateBlindValues()
        {
            XBlind blind = Blind;
            // Returns before SuspendLayout, so no suspend is left without its matching resume.
            if (blind == null)
                return;

            SuspendLayout();

            // For example, level 7 shows as "7)".
            _txtLevel.Text = blind.Level.ToString() + ")";

            if (ItemType == BlindsItemType.Level)
            {
                // Titles and messages are cut to 20 characters with an ellipsis. A null title
                // leaves the text null, and visibility follows HasLevelTitle rather than the text.
                _txtLevelTitle.Text = blind.LevelTitle?.TruncateWithEllipsis(20);
                _txtLevelTitle.Visible = blind.HasLevelTitle;

                // With an ante, the blinds text runs over two lines, ante below.
                if (blind.HasAnte)
                    _txtBlinds.Text = blind.FormattedSmallBigBlindsText + "\n" + blind.FormattedAnteText;
                else
                    _txtBlinds.Text = blind.FormattedSmallBigBlindsText;

                // The line count can change between one and two, so the auto-sized text is asked
                // to lay out again.
                _txtBlinds.RequiresLayout();

                _txtLevelMessage.Text = blind.LevelMessage?.TruncateWithEllipsis(20);

                // When a message is switched on but empty, "-" is shown so the line is still
                // visible.
                if(blind.SetLevelMessage && _txtLevelMessage.Text.Length == 0)
                    _txtLevelMessage.Text = "-";

                _txtLevelMessage.Visible = blind.SetLevelMessage;
            }
            else if (ItemType == BlindsItemType.Break && XLog.Assert(blind.HasBreak, "UpdateBlindValues", "UpdateBlindValues"))
            {
                // This branch is taken only for a break item and only when XLog.Assert returns
                // true for HasBreak. Otherwise the final else logs the mismatch and empties the
                // middle cell.
                _txtBreaklTitle.Text = blind.BreakTitle?.TruncateWithEllipsis(20);
                _txtBreaklTitle.Visible = blind.HasBreakTitle;

                _txtBreak.Text = Blind?.BreakTextForEditor;

                // The level number is hidden for every kind of break. Only an indefinite break
                // also collapses its space (GoneWhenNotVisible) and hides the length column. A
                // custom break shows a "Custom" label, and a fixed break shows no type label.
                if (blind.BreakLengthIsIndefinite)
                {
                    _txtLevel.Visible = false;
                    _txtLevel.GoneWhenNotVisible = true;
                    _txtBreakType.Text = "Indefinite";
                    _txtBreakType.Visible = true;

                    // The LevelLength block below runs afterwards and sets the final visibility of
                    // this column from LevelLength.
                    _layoutLevelLength.Visible = false;
                }
                else if (blind.BreakLengthIsCustom)
                {
                    _txtLevel.Visible = false;
                    _txtLevel.GoneWhenNotVisible = false;
                    _txtBreakType.Text = "Custom";
                    _txtBreakType.Visible = true;

                    _layoutLevelLength.Visible = true;
                }
                else
                {
                    _txtLevel.Visible = false;
                    _txtLevel.GoneWhenNotVisible = false;
                    _txtBreakType.Text = "";
                    _txtBreakType.Visible = false;

                    _layoutLevelLength.Visible = true;
                }

                _txtBreakMessage.Text = blind.BreakMessage?.TruncateWithEllipsis(20);

                if (blind.SetBreakMessage && _txtBreakMessage.Text.Length == 0)
                    _txtBreakMessage.Text = "-";

                _txtBreakMessage.Visible = blind.SetBreakMessage;
            }
            else
            {
                XLog.InternalError($"Unsupported: ItemType='{ItemType}' HasBreak={blind.HasBreak}");
                SetCellView(0, 1, null);
            }

            // This check comes after the type branches, so a length of -1 hides the column
            // whatever they set.
            if(LevelLength == -1)
            {
                _layoutLevelLength.Visible = false;
            }
            else
            {
                // Bold black marks a length set on this blind itself: a level with its own length,
                // or a custom break. Every other length is drawn in dim gray.
                bool bold =
                    (ItemType == BlindsItemType.Level && blind.HasLevelLength) ||
                    (ItemType == BlindsItemType.Break && blind.BreakLengthIsCustom);

                _layoutLevelLength.Visible = true;

                // Under one minute the value is shown in whole seconds, truncated: 0.5 gives "30"
                // and "secs".
                if(LevelLength < 1)
                {
                    _txtLevelLength.Text = ((int)(LevelLength * 60)).ToString();
                    _txtLabelMins.Text = "secs";
                }
                else
                {
                    _txtLevelLength.Text = LevelLength.ToString();
                    // For example, 1 gives "1" and "min", and 20 gives "20" and "mins".
                    _txtLabelMins.Text = LevelLength == 1 ? "min" : "mins";
                }

                _txtLevelLength.Font.Bold = bold;
                _txtLevelLength.ForeColor = bold ? Color.Black : Color.DimGray;

                _txtLabelMins.ForeColor = bold ? Color.Black : Color.DimGray;
            }

            ResumeLayout();
        }
    }
}

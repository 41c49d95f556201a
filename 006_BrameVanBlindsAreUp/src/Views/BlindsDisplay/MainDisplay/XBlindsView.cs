/*
 * Lays out one blind level as a single-column table of text rows: an optional title, the blinds,
 * an optional separate ante line and an optional bottom message. The Show methods only store the
 * blind, the break flag, the title and the message and then call Update, which rebuilds every row
 * from that stored state, so changing SingleLine or calling Update directly redraws with the last
 * values. Shadow, outline and bold settings reach only the blinds and ante text, while theme
 * colors go to all four rows.
 */
using System;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.MainDisplay
{
    public partial class XBlindsView : XTableLayoutView
    {
        /// <summary>
        /// Fixed at construction; its only effect is the message row's height.
        /// </summary>
        readonly bool _isSmallView;
        XTextView2 _txtTitle;
        XTextView2 _txtBlinds;
        XTextView2 _txtAnte;
        XTextView2 _txtMessage;

        bool _singleLine;
        XBlind _blind;
        bool _showAsBreak;
        string _title;
        string _bottomMessage;

        public XBlindsView(string id, bool isSmallView)
            : base(id)
        {
            _isSmallView = isSmallView;
            FillParent = true;

            _txtTitle = NewTitleTextView();
            _txtBlinds = NewBlindsTextView();
            _txtAnte = NewAnteTextView();
            _txtMessage = NewMessageTextView();

            // Keeps the ante font at three quarters of the blinds font size whenever the blinds
            // font changes, e.g. 40 gives 30.
            _txtBlinds.BindAndRunNow("Font", () => _txtAnte.Font = new XFont(_txtBlinds.Font, _txtBlinds.FontSize * .75f));

            // No blind has been stored yet, so this first pass shows an empty blinds row.
            Update();
        }

        public bool TextShadows
        {
            set
            {
                _txtBlinds.TextShadows = value;
                _txtAnte.TextShadows = value;
            }
        }

        public bool OutlineText
        {
            set
            {
                _txtBlinds.OutlineText = value;
                _txtAnte.OutlineText = value;
            }
        }

        public System.Drawing.Color OutlineColor
        {
            set
            {
                _txtBlinds.OutlineColor = value;
                _txtAnte.OutlineColor = value;
            }
        }

        public bool SingleLine
        {
            get => _singleLine;
            set
            {
                // Only a real change triggers a rebuild.
                if (_singleLine != value)
                {
                    _singleLine = value;
                    Update();
                }
            }
        }

        public void Show(XBlind blind)
        {
            Update(blind, false, null, null);
        }

        public void ShowAsBreak(XBlind blind, string title, string bottomMessage)
        {
            Update(blind, true, bottomMessage, title);
        }

        public void ShowWithMessage(XBlind blind, string bottomMessage)
        {
            Update(blind, false, bottomMessage, null);
        }

        public void ShowWithTitleAndMessage(XBlind blind, string title, string bottomMessage)
        {
            Update(blind, false, bottomMessage, title);
        }

        private void Update(XBlind blind, bool showAsBreak, string bottomMessage, string title)
        {
            _blind = blind;
            _showAsBreak = showAsBreak;
            _bottomMessage = bottomMessage;
            _title = title;

            Update();
        }

        protected override void OnFontChanged()
        {
            // The text view fields are null until this class's constructor assigns them, so calls
            // that arrive before then are skipped.
            if (_txtBlinds is not null)
            {
                _txtBlinds.BoldFont = BoldFont;
                _txtAnte.BoldFont = BoldFont;
            }
        }

        public void Update()
        {
            // Layout stays suspended for the whole rebuild and is resumed in finally, including
            // after the early return for a missing blind or after an exception.
            SuspendLayout();
            try
            {
                RowCount = 1;
                ColumnCount = 1;

                // With no blind, only an empty blinds cell is shown.
                if (_blind is null)
                {
                    _txtBlinds.Text = "";
                    SetCellView(0, 0, _txtBlinds);
                    SetRowHeight(0, 1);
                    return;
                }

                if (_showAsBreak)
                {
                    // A break shows the blind's break text, centered, and no separate ante row.
                    _txtBlinds.Text = _blind.BreakTextForTimer;
                    _txtBlinds.TextAlign = XContentAlignment.MiddleCenter;
                }
                else
                {
                    if (_singleLine)
                    {
                        // Single-line mode places the ante after the blinds, separated by a space.
                        if (_blind.HasAnte)
                            _txtBlinds.Text = _blind.FormattedSmallBigBlindsText + " " + _blind.FormattedAnteText;
                        else
                            _txtBlinds.Text = _blind.FormattedSmallBigBlindsText;
                        _txtBlinds.TextAlign = XContentAlignment.MiddleCenter;
                    }
                    else
                    {
                        _txtBlinds.Text = _blind.FormattedSmallBigBlindsText;
                        // In two-line mode with an ante, the blinds sit at the bottom of their row
                        // and the ante, top-aligned, at the top of its row, so the two lines meet
                        // in the middle.
                        _txtBlinds.TextAlign = _blind.HasAnte ? XContentAlignment.BottomCenter : XContentAlignment.MiddleCenter;
                    }
                }
                // Set in every mode, although the ante view is placed only in two-line mode.
                _txtAnte.Text = _blind.FormattedAnteText;

                // Row heights are 3 for the title, 7 for the blinds on one line or 4 plus 3 for
                // blinds and ante, and 4 or 2 for the message. Example: a break with a title and a
                // message on a full-size view gives rows of 3, 7 and 2.
                int rowIndex = 0;

                // Title
                if (!string.IsNullOrEmpty(_title))
                {
                    _txtTitle.Text = _title;
                    SetCellView(rowIndex, 0, _txtTitle);
                    SetRowHeight(rowIndex, 3);
                    rowIndex++;
                }

                // Blinds text (all on one line)
                if (_showAsBreak || !_blind.HasAnte || _singleLine)
                {
                    SetCellView(rowIndex, 0, _txtBlinds);
                    SetRowHeight(rowIndex, 7);
                    rowIndex++;
                }

                // Blinds text (two lines)
                else
                {
                    SetCellView(rowIndex, 0, _txtBlinds);
                    SetRowHeight(rowIndex, 4);
                    rowIndex++;

                    // Ante
                    SetCellView(rowIndex, 0, _txtAnte);
                    SetRowHeight(rowIndex, 3);
                    rowIndex++;
                }

                // Bottom message
                if (!string.IsNullOrEmpty(_bottomMessage))
                {
                    _txtMessage.Text = _bottomMessage;
                    SetCellView(rowIndex, 0, _txtMessage);
                    SetRowHeight(rowIndex, _isSmallView ? 4 : 2);
                    rowIndex++;

                    // Descent space below the blinds is dropped only when a message row follows.
                    _txtBlinds.OmitDescentSpace = true;
                }
                else
                {
                    _txtBlinds.OmitDescentSpace = false;
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
            finally
            {
                ResumeLayout();
            }
        }

        public void OnThemeColorsChanged()
        {
            // The message uses the label color; the other rows use the text color.
            _txtTitle.ForeColor = Theme.BlindsDisplayTextColor;
            _txtBlinds.ForeColor = Theme.BlindsDisplayTextColor;
            _txtAnte.ForeColor = Theme.BlindsDisplayTextColor;
            _txtMessage.ForeColor = Theme.BlindsDisplayLabelColor;
        }

        private XTextView2 NewTitleTextView()
        {
            return new XTextView2("")
            {
                AutoSize = true,
                PaddingPct = new XThickness(10, 0),
                OmitTopSpace = true,
                TextAlign = XContentAlignment.MiddleCenter
            };
        }

        private XTextView2 NewBlindsTextView()
        {
            return new XTextView2("")
            {
                AutoSize = true,
                BoldFont = true,
                PaddingPct = new XThickness(10, 5),
                OmitTopSpace = true
            };
        }

        private XTextView2 NewAnteTextView()
        {
            return new XTextView2("")
            {
                AutoSize = false,
                BoldFont = true,
                PaddingPct = new XThickness(10, 0),
                OmitTopSpace = true,
                TextAlign = XContentAlignment.TopCenter
            };
        }

        private XTextView2 NewMessageTextView()
        {
            return new XTextView2("")
            {
                AutoSize = true,
                BoldFont = false,
                PaddingPct = new XThickness(10, 0),
                OmitTopSpace = true,
                TextAlign = XContentAlignment.MiddleCenter
            };
        }
    }
}

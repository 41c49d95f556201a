using System;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;


namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.MainDisplay
{
    public partial class XBlindsView : XTableLayoutView
    {
        public XBlindsView(string name = nameof(XBlindsView)) : base(name)
        {
            FillParent = true;

            _txtBlinds = NewBlindsTextView();
            _txtAnte = NewAnteTextView();
            _txtMessage = NewMessageTextView();

            // Keeps the ante font at three quarters of the blinds font, e.g. 40 gives 30. The
            // final true argument presumably runs the handler once right away as well as on each
            // change.
            _txtBlinds.Bind("Font", () =>
            {
                _txtAnte.Font = new XFont(_txtBlinds.Font, _txtBlinds.FontSize * 0.75f);
            }, true);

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
            set
            {
                // Rebuilds only when the value actually changes.
                if (_singleLine != value)
                {
                    _singleLine = value;
                    Update();
                }
            }
        }

        public void Update(XBlind blind)
        {
            Update(blind, false, null);
        }

        public void Update(XBlind blind, bool showAsBreak)
        {
            Update(blind, showAsBreak, null);
        }

        public void Update(XBlind blind, string breakMessage)
        {
            Update(blind, false, breakMessage);
        }

        /// <summary>
        /// Stores the state and redraws. A null or empty bottomMessage adds no message row.
        /// showAsBreak replaces the blinds text with "BREAK" and keeps the ante row out.
        /// </summary>
        public void Update(XBlind blind, bool showAsBreak, string bottomMessage)
        {
            _blind = blind;
            _showAsBreak = showAsBreak;
            _bottomMessage = bottomMessage;
            Update();
        }

        protected override void OnFontChanged()
        {
            // The base constructor can trigger this callback before the text views exist, so the
            // null check keeps it from failing then.
            if (_txtBlinds != null)
            {
                _txtBlinds.BoldFont = BoldFont;
                _txtAnte.BoldFont = BoldFont;
            }
        }

        public void Update()
        {
            // Layout stays suspended while cells and row heights are rebuilt, and the finally
            // block resumes it even after an early return or a logged exception.
            SuspendLayout();
            try
            {
                // Resets to one row so that rows left over from an earlier layout are dropped
                // before rows are added again.
                RowCount = 1;
                ColumnCount = 1;

                // With no blind the panel shows a single empty row, and the ante and message rows
                // are skipped.
                if (_blind == null)
                {
                    _txtBlinds.Text = "";
                    SetCellView(0, 0, _txtBlinds);
                    SetRowHeight(0, 1.0f);
                    return;
                }

                if (_showAsBreak)
                {
                    _txtBlinds.Text = "BREAK";
                    _txtBlinds.TextAlign = XContentAlignment.MiddleCenter;
                }
                else if (_singleLine)
                {
                    if (_blind.HasAnte)
                        _txtBlinds.Text = $"{_blind.FormattedSmallBigBlindsText} {_blind.FormattedAnteText}";
                    else
                        _txtBlinds.Text = _blind.FormattedSmallBigBlindsText;
                    _txtBlinds.TextAlign = XContentAlignment.MiddleCenter;
                }
                else
                {
                    _txtBlinds.Text = _blind.FormattedSmallBigBlindsText;
                    // In two-line mode the blinds text sits at the bottom of its row so that it
                    // lines up against the ante text, which is top-aligned, in the row below.
                    _txtBlinds.TextAlign = _blind.HasAnte ? XContentAlignment.BottomCenter : XContentAlignment.MiddleCenter;
                }

                // The ante text is set even when its row is hidden, so a later switch to two-line
                // mode only needs a new layout.
                _txtAnte.Text = _blind.FormattedAnteText;

                int row = 0;
                // Row heights are relative weights. One blinds row gets 7. Split mode gets 4 + 3 =
                // 7 for the same total. A message adds 2, so with a message the blinds take 7 of 9
                // parts.
                if (_showAsBreak || !_blind.HasAnte || _singleLine)
                {
                    SetCellView(row, 0, _txtBlinds);
                    SetRowHeight(row, 7.0f);
                    row++;
                }
                else
                {
                    SetCellView(row, 0, _txtBlinds);
                    SetRowHeight(row, 4.0f);
                    row++;

                    SetCellView(row, 0, _txtAnte);
                    SetRowHeight(row, 3.0f);
                    row++;
                }

                if (!string.IsNullOrEmpty(_bottomMessage))
                {
                    _txtMessage.Text = _bottomMessage;
                    SetCellView(row, 0, _txtMessage);
                    SetRowHeight(row, 2.0f);
                    row++;
                }
            }
            catch (Exception x)
            {
                XLog.Error(x);
            }
            finally
            {
                ResumeLayout();
            }
        }

        public void OnThemeColorsChanged()
        {
            // The blinds and ante share the text colour, while the message uses the label colour.
            _txtBlinds.ForeColor = Theme.BlindsDisplayTextColor;
            _txtAnte.ForeColor = Theme.BlindsDisplayTextColor;
            _txtMessage.ForeColor = Theme.BlindsDisplayLabelColor;
        }

        private XTextView2 NewBlindsTextView()
        {
            var textView = new XTextView2("", false);
            textView.AutoSize = true;
            textView.BoldFont = true;
            textView.PaddingPctHorizontal = 20;
            textView.PaddingPctVertical = 10;
            textView.OmitTopSpace = true;
            return textView;
        }

        private XTextView2 NewAnteTextView()
        {
            var textView = new XTextView2("", false);
            textView.AutoSize = false;
            textView.BoldFont = true;
            textView.PaddingPctHorizontal = 20;
            textView.OmitTopSpace = true;
            textView.TextAlign = XContentAlignment.TopCenter;
            return textView;
        }

        private XTextView2 NewMessageTextView()
        {
            var textView = new XTextView2("", false);
            textView.AutoSize = true;
            textView.BoldFont = false;
            textView.PaddingPctHorizontal = 20;
            textView.OmitTopSpace = true;
            textView.TextAlign = XContentAlignment.MiddleCenter;
            return textView;
        }

        private void ScaleAnteFont()
        {
            _txtAnte.Font = new XFont(_txtBlinds.Font, _txtBlinds.FontSize * 0.75f);
        }
    }
}

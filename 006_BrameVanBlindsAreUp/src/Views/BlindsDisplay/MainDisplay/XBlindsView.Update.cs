/*
 * Builds a full-size table layout holding blinds, ante and message text views, and routes every
 * public Update overload into one that stores the blind, break flag and bottom message before
 * calling the parameterless Update.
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
        public XBlindsView(string name = nameof(XBlindsView)) : base(name)
        {
            FillParent = true;

            // All three views must exist before the binding below, whose handler reads _txtBlinds
            // and writes _txtAnte.
            _txtBlinds = NewBlindsTextView();
            _txtAnte = NewAnteTextView();
            _txtMessage = NewMessageTextView();

            // Keeps the ante font at three quarters of the blinds font, e.g. 40 gives 30.
            // BindAndRunNow runs the handler once right away as well as on each change.
            _txtBlinds.BindAndRunNow("Font", () =>
            {
                _txtAnte.Font = new XFont(_txtBlinds.Font, _txtBlinds.FontSize * 0.75f);
            });

            // Runs a first Update once the views and the font binding are in place.
            Update();
        }

        public void Update(XBlind blind)
        {
            Update(blind, false, null);
        }

        public void Update(XBlind blind, bool showAsBreak)
        {
            Update(blind, showAsBreak, null);
        }

        /// <summary>
        /// Break mode stays off here, so a message alone doesn't turn it on.
        /// </summary>
        public void Update(XBlind blind, string breakMessage)
        {
            Update(blind, false, breakMessage);
        }

        public void Update(XBlind blind, bool showAsBreak, string bottomMessage)
        {
            // Each call overwrites all three fields, so omitted arguments replace earlier values
            // with false or null.
            _blind = blind;
            _showAsBreak = showAsBreak;
            _bottomMessage = bottomMessage;
            Update();
        }

        private void ScaleAnteFont()
        {
            // Applies the same three-quarter ratio as the Font binding, on demand.
            _txtAnte.Font = new XFont(_txtBlinds.Font, _txtBlinds.FontSize * 0.75f);
        }
    }
}

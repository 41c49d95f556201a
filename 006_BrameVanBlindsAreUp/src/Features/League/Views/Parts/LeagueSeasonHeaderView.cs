/*
 * Shows the current league and season names, centred between an optional Select button on the left
 * and an optional Manage button on the right. Both names are bound to the LeagueManager, so they
 * follow its current league and season. Each button appears only while its action property is
 * non-null: a change to SelectClickedAction or ManageClickedAction puts the lazily created button
 * into column 0 or 2, or clears that cell. A click runs whatever action the property holds at that
 * moment.
 */
using System;

using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.League.Models;
using BrameVan.BlindsAreUp.Features.Players.Views;

using XLib;
using XLib.Drawing;
using XLib.Protocol;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.League.Views.Parts
{
    public class LeagueSeasonHeaderView : XTableLayoutView
    {
        private LeagueManager _leagueManager;

        public LeagueSeasonHeaderView(LeagueManager leagueManager)
        {
            _leagueManager = leagueManager;

            Init();

            // These bindings are registered after Init has built the middle cell; from then on,
            // assigning either action property adds or removes its button.
            Bind(PropertyName.Of(() => SelectClickedAction), this.OnSelectClickedActionChanged);
            Bind(PropertyName.Of(() => ManageClickedAction), this.OnManageClickedActionChanged);
        }


        /// <summary>
        /// Stored through Get/Set so that assigning a value raises the handler bound in the
        /// constructor.
        /// </summary>
        public Action SelectClickedAction { get => Get<Action>(); set => Set(value); }
        public Action ManageClickedAction { get => Get<Action>(); set => Set(value); }


        private void Init()
        {
            var leagueName = new XTextView();
            leagueName.BoldFont = true;
            leagueName.TextAlign = XContentAlignment.MiddleCenter;
            leagueName.BindToSource(PropertyName.Of(() => leagueName.Text), _leagueManager, PropertyName.Of(() => _leagueManager.CurrentLeagueName));

            var    seasonName = new XTextView();
            seasonName.Padding = new XThickness(6, 0, 6, 6);
            seasonName.TextAlign = XContentAlignment.MiddleCenter;
            seasonName.BindToSource(PropertyName.Of(() => seasonName.Text), _leagueManager, PropertyName.Of(() => _leagueManager.CurrentSeasonName));

            var columns = new XTableLayoutView();
            columns.SetCellView(0, 0, leagueName);
            columns.SetCellView(1, 0, seasonName);
            // The league name sits in the top row and the season name in the row below it.
            columns.SetRowHeights([-1, -2]);

            // The names go in the middle column; columns 0 and 2 are left for the Select and
            // Manage buttons.
            SetCellView(0, 1, columns);
            SetColumnWidths([-1, -2, -1]);
        }


        private void OnSelectClickedActionChanged()
        {
            SetHeaderButton(0, GetSelectButton(), SelectClickedAction);
        }


        private void OnManageClickedActionChanged()
        {
            SetHeaderButton(2, GetManageButton(), ManageClickedAction);
        }


        /// <summary>
        /// A button spans both header rows while it is shown; when the action is null, the cell is
        /// cleared and the span is set back to 1. SuspendLayout and ResumeLayout group these
        /// changes into one layout pass.
        /// </summary>
        private void SetHeaderButton(int columnIndex, XView button, Action action)
        {
            SuspendLayout();
            if (action == null)
            {
                SetCellView(0, columnIndex, null);
                SetRowSpan(0, columnIndex, 1);
            }
            else
            {
                SetCellView(0, columnIndex, button);
                SetRowSpan(0, columnIndex, 2);
            }
            SetCellAlignment(0, columnIndex, XContentAlignment.Center);
            ResumeLayout();
        }

        
        /// <summary>
        /// Each button is created once and reused, so swapping actions repeatedly never adds a
        /// second Click handler.
        /// </summary>
        XCustomButton2 _btnSelect = null;
        private XView GetSelectButton()
        {
            if (_btnSelect == null)
            {
                _btnSelect = NewHeaderButton("Select", XIconDrawMethods.DrawIconExpanded, XDirection4Way.Right);
                _btnSelect.Padding = new XThickness(0, 3, 6, 3);
                _btnSelect.ImagePadding = _btnSelect.ImagePadding.WithRightSetTo(0);
                _btnSelect.OmitDescentSpace = true;
                // Reads the property at click time, so a new action takes effect without rewiring;
                // ?. skips the call if the action is null.
                _btnSelect.Click += (s, e) => SelectClickedAction?.Invoke();
            }
            return _btnSelect;
        }


        XCustomButton2 _btnManage = null;
        private XView GetManageButton()
        {
            if (_btnManage == null)
            {
                _btnManage = NewHeaderButton("Manage", XIconDrawMethods.DrawIconCollapsed, XDirection4Way.Left);
                _btnManage.Padding = new XThickness(6, 6, 0, 6);
                _btnManage.SetImageTextSizeRatios(5, 10);
                _btnManage.Click += (s, e) => ManageClickedAction?.Invoke();
            }
            return _btnManage;
        }


        private XCustomButton2 NewHeaderButton(string title, XViewDrawMethod imageDrawMethod = null, XDirection4Way imagePosition = default)
        {
            var btn = new XCustomButton2(title);
            btn.GradientButton = false;
            btn.BorderCornerRadius = 6;
            // Min and max are set to the same value, which fixes the button text at 90% of this
            // view's font size.
            btn.MaxFontSize = btn.MinFontSize = FontSize * 0.9f;
            btn.Margins = new XThickness(3, 0);
            btn.OmitTopSpace = true;
            btn.ImageDrawMethod = imageDrawMethod;
            btn.ImagePosition = imagePosition;

            return btn;
        }
    }
}

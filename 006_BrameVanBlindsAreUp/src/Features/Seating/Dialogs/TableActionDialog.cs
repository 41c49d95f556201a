/*
 * Shows a dialog of action panels for a single table and returns the action the user clicks, or
 * TableAction.None if the dialog is closed with its Close button. The panels are built once in the
 * constructor and reused. ShowAsync stores the target table in _table, refreshes every panel from
 * it and from the seating model, then awaits the dialog. Clicking an enabled panel calls
 * OnSelectAction, which records the action and closes the dialog. The update methods read _table,
 * which is cleared again after the dialog closes.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.Seating.Dialogs
{
    public class TableActionDialog
    {
        #region VARIABLES
        // ----------------------------------------

        private readonly SeatingModel _seating;

        private readonly XDialogBoxWithCustomOkButton _dlg;

        private readonly XLinearLayoutView _actionPanels;

        /// <summary>
        /// Non-null only during ShowAsync; the panel update methods read it.
        /// </summary>
        private TableStatus _table;

        #endregion
        #region VIEW ELEMENTS
        // ----------------------------------------

        private XTextPanel _panelBreakTable;

        private XTextPanel _panelMakeFinalTable;

        private XTextPanel _panelTableBalancing;

        private XBitmap _bmpWarningIcon;

        private XTextPanel _panelActivateTable;

        private XTextPanel _panelDeactivateTable;

        private XTextPanel _panelAddTable;

        #endregion
        #region CONSTRUCTION / DESTRUCTION
        // ----------------------------------------

        public TableActionDialog(SeatingModel seating)
        {
            _seating = seating;

            // The single "Close" button serves as both accept and cancel, so closing never sets an
            // action; only a panel click does.
            _dlg = new XDialogBoxWithCustomOkButton()
            {
                Caption = "Table Actions",
                CustomButtons = new[] { "Close" },
                AcceptButtonIndex = 0,
                CancelButtonIndex = 0,
            };

            _actionPanels = new XLinearLayoutView()
            {
                VerticalScrolling = true,
                WidthFillParent = true,
            };
            // Panels appear in this order. Each panel is created before it is added, so only the
            // first one, table balancing, sees ChildViewCount 0 and gets the extra top margin.
            _actionPanels.Add(CreatePanel_TableBalancing());
            _actionPanels.Add(CreatePanel_BreakTable());
            _actionPanels.Add(CreatePanel_MakeFinalTable());
            _actionPanels.Add(CreatePanel_ActivateTable());
            _actionPanels.Add(CreatePanel_DeactivateTable());
            _actionPanels.Add(CreatePanel_AddTable());

            _dlg.DialogView = _actionPanels;
        }

        // ----------------------------------------
        #endregion
        #region PUBLIC INTERFACE
        // ----------------------------------------

        public TableAction SelectedAction { get; private set; }

        public async Task<TableAction> ShowAsync(TableStatus table)
        {
            _table = table;

            // Reset so that closing without a click returns None rather than the previous call's
            // choice.
            SelectedAction = TableAction.None;

            // Layout stays suspended across all updates, including the awaited suggestions query,
            // and is resumed once.
            _actionPanels.SuspendLayout();

            UpdatePanel_BreakTable();
            UpdatePanel_MakeFinalTable();

            await UpdatePanel_TableBalancing();

            UpdatePanel_ActivateTable();
            UpdatePanel_DeactivateTable();
            UpdatePanel_AddTable();

            _actionPanels.ResumeLayout();

            // ShowAsync's own result is not used; the outcome comes from SelectedAction, set by
            // OnSelectAction.
            await _dlg.ShowAsync();

            _table = null;

            return SelectedAction;
        }

        /// <summary>
        /// Set as the click action of every panel. It records the choice, then closes the dialog so
        /// the pending ShowAsync can return it.
        /// </summary>
        public void OnSelectAction(TableAction action)
        {
            SelectedAction = action;
            _dlg.Close(false);
        }

        // ----------------------------------------
        #endregion
        #region TEXT PANELS
        // ----------------------------------------

        private XTextPanel NewTextPanel(string title, string text, bool showRightArrow, Action clickAction)
        {
            var textPanel = new XTextPanel
            {
                Title = title,
                Text = text,
                ShowRightArrow = showRightArrow,
                ClickAction = clickAction,
                WidthFillParent = true,
                PaddingAll = 10,
                Margins = new XThickness(8, 0, 8, 8),
            };

            // Only the first panel gets a top margin of 8; later panels rely on the 8-unit bottom
            // margin of the one above.
            if (_actionPanels.ChildViewCount == 0)
            {
                textPanel.Margins = textPanel.Margins.WithTopSetTo(8);
            }

            return textPanel;
        }

        #endregion
        #region _panelBreakTable
        // ----------------------------------------
        private XTextPanel CreatePanel_BreakTable()
        {
            return _panelBreakTable = NewTextPanel("", "", true, () => OnSelectAction(TableAction.BreakTable));
        }

        private void UpdatePanel_BreakTable()
        {
            // With no table, every table-specific panel is hidden.
            if (_table == null)
            {
                _panelBreakTable.Visible = false;
                return;
            }

            _panelBreakTable.Visible = true;

            _panelBreakTable.Title = $"Break Table {_table.TableIndex}";

            // Breaking a table is only possible once seating is active.
            if (!_seating.SeatingActive)
            {
                _panelBreakTable.SubTitle = $"(Available after seating starts)";
                _panelBreakTable.Enabled = false;
            }
            else
            {
                _panelBreakTable.SubTitle = "";
                _panelBreakTable.Enabled = true;
            }
            // For an active table, the text also says the table will be deactivated.
            _panelBreakTable.Text = $"Move players from this table to random seats on other table(s)" + (_table.IsActive ? ", and deactivate this table." : ".");
        }
        // ----------------------------------------
        #endregion
        #region _panelMakeFinalTable
        // ----------------------------------------
        private XTextPanel CreatePanel_MakeFinalTable()
        {
            return _panelMakeFinalTable = NewTextPanel("", "Break all active tables and move all remaining players to this table.", true, () => OnSelectAction(TableAction.MakeFinalTable));
        }

        private void UpdatePanel_MakeFinalTable()
        {
            if (_table == null)
            {
                _panelMakeFinalTable.Visible = false;
                return;
            }

            _panelMakeFinalTable.Visible = true;

            _panelMakeFinalTable.Title = $"Final Table - Move Players to Table {_table.TableIndex}";

            // Unlike the other panels, this one is enabled as soon as any seated or unseated
            // players exist, not by SeatingActive.
            if (_seating.SeatedPlayers.Count == 0 && _seating.UnseatedPlayers.Count == 0)
            {
                _panelMakeFinalTable.SubTitle = $"(Available after seating starts)";
                _panelMakeFinalTable.Enabled = false;
            }
            else
            {
                _panelMakeFinalTable.SubTitle = "";
                _panelMakeFinalTable.Enabled = true;
            }
        }
        // ----------------------------------------
        #endregion
        #region _panelTableBalancing
        // ----------------------------------------

        private XTextPanel CreatePanel_TableBalancing()
        {
            return _panelTableBalancing = NewTextPanel("Table Balancing Suggestions", "", true, () => OnSelectAction(TableAction.TableBalancing));
        }

        private async Task UpdatePanel_TableBalancing()
        {
            // Suggestions are recomputed by the seating model each time the dialog opens.
            var suggestions = await _seating.GetTableBalancingSuggestions();
            var anySuggestions = suggestions.Count > 0;

            _panelTableBalancing.SuspendLayout();

            if (anySuggestions)
            {
                if (AppConfig.EnableSeatingWarnings)
                {
                    // The warning icon is loaded on first use and then reused. It is only set when
                    // seating warnings are enabled in the app config.
                    _bmpWarningIcon ??= XBitmap.FromResource(typeof(RalleDexApp).Assembly, "warning.png");
                    _panelTableBalancing.TitleIcon = _bmpWarningIcon;
                }

                var builder = new StringBuilder();
                // One "> Title" line is written per suggestion, and TrimEnd removes the final line
                // break. For example, two suggestions A and B give "> A" and "> B" on two lines.
                foreach (var suggestion in suggestions)
                {
                    builder.AppendLine($"> {suggestion.Title}");
                }
                _panelTableBalancing.SubTitle = builder.ToString().TrimEnd();
                _panelTableBalancing.Text = null;
                _panelTableBalancing.Enabled = true;
            }
            else
            {
                _panelTableBalancing.TitleIcon = null;
                // With no suggestions the panel is disabled. The subtitle tells apart "none right
                // now" from "seating not started", and the description is shown only in the latter
                // case.
                _panelTableBalancing.SubTitle = _seating.SeatingActive ? $"(No suggestions at this time.)" : $"(Available after seating starts)";
                _panelTableBalancing.Text = _seating.SeatingActive ? "" : $"Suggestions for moving players and breaking tables to maintain similar number of players at all tables.";
                _panelTableBalancing.Enabled = false;
            }

            _panelTableBalancing.ResumeLayout();
        }
        // ----------------------------------------
        #endregion
        #region PANEL: _panelActivateTable
        // ----------------------------------------

        private XTextPanel CreatePanel_ActivateTable()
        {
            return _panelActivateTable = NewTextPanel("", $"Include this table in random seat selections.", false, () => OnSelectAction(TableAction.ActivateTable));
        }

        private void UpdatePanel_ActivateTable()
        {
            // Shown only for an inactive table. The ?. keeps the title assignment from throwing
            // when _table is null; the panel is hidden then anyway.
            _panelActivateTable.Visible = _table != null && !_table.IsActive;
            _panelActivateTable.Title = $"Activate Table {_table?.TableIndex}";
        }
        // ----------------------------------------
        #endregion
        #region PANEL: _panelDeactivateTable
        // ----------------------------------------
        private XTextPanel CreatePanel_DeactivateTable()
        {
            return _panelDeactivateTable = NewTextPanel("", $"Exclude this table from random seat selections. You can continue to manually move players to and from this table, and can reactivate this table at any time.", false, () => OnSelectAction(TableAction.DeactivateTable));
        }

        private void UpdatePanel_DeactivateTable()
        {
            // The exact opposite of the activate panel, so at most one of the two is visible for a
            // given table.
            _panelDeactivateTable.Visible = (_table != null) && _table.IsActive;

            _panelDeactivateTable.Title = $"Deactivate Table {_table?.TableIndex}";
        }

        // ----------------------------------------
        #endregion
        #region PANEL: _panelAddTable
        // ----------------------------------------
        private XTextPanel CreatePanel_AddTable()
        {
            return _panelAddTable = NewTextPanel($"Add Table", $"Add another table to the tournament, up to a maximum of 25 tables.", false, () => OnSelectAction(TableAction.AddTable));
        }

        private void UpdatePanel_AddTable()
        {
            // The 25-table limit is checked first. With 25 or more tables, the maximum message
            // wins even if seating has not started. This panel does not depend on _table and is
            // never hidden.
            if (_seating.Tables.Count >= 25)
            {
                _panelAddTable.SubTitle = $"(Maximum number of tables reached)";
                _panelAddTable.Enabled = false;
            }
            else
            if (!_seating.SeatingActive)
            {
                _panelAddTable.SubTitle = $"(Available after seating starts)";
                _panelAddTable.Enabled = false;
            }
            else
            {
                _panelAddTable.SubTitle = "";
                _panelAddTable.Enabled = true;
            }
        }

        // ----------------------------------------
        #endregion
    }
}

/*
 * Shows one tournament player entry as a list row: a row-0 layout holding an optional selection
 * checkbox beside the player's name, and a row-1 strip of per-action counts. The stats strip is
 * built only once the status first reports counts for the latest entry. After that it is only
 * shown or hidden. The name text follows the entry's DisplayName and FinishPosition. The name
 * colour follows any entry property change, and the counts follow the status's PlayerStatusUpdated
 * event. Dispose detaches both event handlers and the bindings.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Views.TourneyPlayers {
    public partial class PlayerEntryListItem : XTableLayoutView, IDisposable {
        /// <summary>
        /// Row 0 nests its own two-column layout so the checkbox and name sit side by side above
        /// the stats row. The initial refresh runs only when counts exist, so an entry with none
        /// never builds the stats strip.
        /// </summary>
        public PlayerEntryListItem(PlayerEntry playerEntry, bool supportSelectionCheckbox) {
            PlayerEntry = playerEntry;
            PlayerStatus = playerEntry.PlayerStatus;
            Player = playerEntry.PlayerStatus.GetPlayer();
            Name = "#" + Player.DisplayName;
            SupportSelectionCheckbox = supportSelectionCheckbox;
            ShowSelectionCheckbox = false;
            IsChecked = false;
            var layout = new XTableLayoutView();
            layout.SetCellView(0, 0, CreateCheckboxLayout());
            layout.SetCellView(0, 1, CreatePlayerNameView());
            layout.SetColumnWidths(-1, -2);
            SetCellView(0, 0, layout);
            DefaultCellAlignment = XContentAlignment.Fill;
            PlayerStatus.PlayerStatusUpdated += OnPlayerStatusUpdated;
            if (PlayerStatus.HasAnyCounts) {
                OnPlayerStatusUpdated();
            }
        }

        /// <summary>
        /// Detaches from the shared PlayerStatus and PlayerEntry so their later events no longer
        /// reach this cleared view.
        /// </summary>
        public void Dispose() {
            PlayerStatus.PlayerStatusUpdated -= OnPlayerStatusUpdated;
            PlayerEntry.PropertyChanged -= PlayerEntry_PropertyChanged;
            this.UnbindAll();
            this.Clear();
        }

        public bool SupportSelectionCheckbox {
            get { return GetBool(false); }
            set { Set(value); }
        }

        /// <summary>
        /// Setter only: its value reaches the checkbox layout's Visible through a two-way binding.
        /// </summary>
        public bool ShowSelectionCheckbox {
            set { Set(value); }
        }

        public bool IsChecked {
            get { return GetBool(false); }
            set { Set(value); }
        }

        XView CreateCheckboxLayout() {
            var chkSelect = new XCheckboxView {
                PaddingAll = 0,
                MarginsAll = 0
            };
            chkSelect.BindToSource(nameof(XCheckboxView.Checked), this, nameof(IsChecked));

            var chkboxLayout = new XTableLayoutView {
                Padding = new XThickness(6, 12, 0, 9)
            };
            chkboxLayout.SetCellView(0, 0, chkSelect, XContentAlignment.MiddleCenter);
            this.Bind(this, nameof(ShowSelectionCheckbox), chkboxLayout, nameof(XView.Visible), XObjectBindingType.TwoWay);
            // When selection is not supported, the hidden checkbox column takes no space. When it
            // is supported, the hidden column keeps its room.
            this.Bind(nameof(SupportSelectionCheckbox), () => {
                chkboxLayout.GoneWhenNotVisible = !SupportSelectionCheckbox;
            }, true);
            // A click on the padding around the box toggles it by hand, while a click on the box
            // itself is left to the checkbox. The click stays unhandled either way, so it goes on
            // past this handler.
            chkboxLayout.Click += (s, e) => {
                if (e.OriginatingView == chkboxLayout) {
                    chkSelect.Checked = !chkSelect.Checked;
                }
                e.Handled = false;
            };
            return chkboxLayout;
        }

        XView CreatePlayerNameView() {
            _txtPlayerName = new XTextView {
                Padding = new XThickness(6, 12, 0, 12),
                TextAlign = XContentAlignment.MiddleLeft,
                WordWrap = false
            };
            // Text is rebuilt only for DisplayName and FinishPosition, while the colour is
            // refreshed on every property change through the handler added below.
            this.Bind(PlayerEntry, nameof(PlayerEntry.DisplayName), UpdatePlayerName, false);
            this.Bind(PlayerEntry, nameof(PlayerEntry.FinishPosition), UpdatePlayerName, false);
            PlayerEntry.PropertyChanged += PlayerEntry_PropertyChanged;
            UpdatePlayerName();
            UpdatePlayerNameColor();

            return _txtPlayerName;
        }

        void PlayerEntry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            UpdatePlayerNameColor();
        }

        /// <summary>
        /// A knocked-out entry gets its finish position as a prefix; for example, FinishPosition 5
        /// gives "5) " before the name.
        /// </summary>
        void UpdatePlayerName() {
            if (PlayerEntry.IsKnockedOut) {
                _txtPlayerName.Text = $"{PlayerEntry.FinishPosition}) {PlayerEntry.DisplayName}";
            } else {
                _txtPlayerName.Text = PlayerEntry.DisplayName;
            }
        }

        void UpdatePlayerNameColor() {
            // IsInTournament is tested first, so it decides the colour and bold if both flags are
            // set.
            if (PlayerEntry.IsInTournament) {
                _txtPlayerName.ForeColor = PlayerTrackingAction.ActionPlayer.ActionTextColor;
                _txtPlayerName.BoldFont = true;

            } else if (PlayerEntry.IsKnockedOut) {
                _txtPlayerName.ForeColor = PlayerTrackingAction.ActionKnockout.ActionTextColor;
                _txtPlayerName.BoldFont = false;

            } else {
                _txtPlayerName.ForeColor = Color.Black;
                _txtPlayerName.BoldFont = false;
            }
        }

        XView CreatePlayerStatsView() {
            _statsLayout = new XTableLayoutView {
                Padding = new XThickness(6, 0, 0, 0),
                WidthFillParent = true,
                Visible = false
            };
            // Columns are appended left to right in this order, since AddStatusColumn places each
            // one at the current ColumnCount.
            AddStatusColumn(PlayerTrackingAction.ActionPlayer, nameof(PlayerStatus.EntryCount), out _txtEntries);
            AddStatusColumn(PlayerTrackingAction.ActionEarlyBird, nameof(PlayerStatus.ReceivedEarlyBirdBonusChips), out _txtEarlyBirds);
            AddStatusColumn(PlayerTrackingAction.ActionBounty, nameof(PlayerStatus.BountyChipCount), out _txtBounties);
            AddStatusColumn(PlayerTrackingAction.ActionRebuy, nameof(PlayerStatus.RebuyCount), out _txtRebuys);
            AddStatusColumn(PlayerTrackingAction.ActionAddOn, nameof(PlayerStatus.AddOnCount), out _txtAddOns);
            AddStatusColumn(PlayerTrackingAction.ActionKnockout, nameof(PlayerStatus.KnockoutCount), out _txtKnockouts);
            // Applied after all six columns exist, so every column gets the same width value.
            _statsLayout.SetAllColumnWidths(1);
            return _statsLayout;
        }

        void OnPlayerStatusUpdated() {
            // Counts are shown only on the player's latest entry. Earlier entries hide a strip
            // they already built and skip the column updates.
            if (PlayerStatus.HasAnyCounts && PlayerEntry.IsLatestEntry) {
                if (_statsLayout == null) {
                    SetCellView(1, 0, CreatePlayerStatsView());
                }
            } else {
                if (_statsLayout != null) {
                    _statsLayout.Visible = false;
                }
                return;
            }

            // The strip is made visible only if at least one column ends up visible.
            bool hasAnyCounts = false;
            if (UpdateStatusCol(PlayerTrackingAction.ActionPlayer, nameof(PlayerStatus.EntryCount), _txtEntries)) {
                hasAnyCounts = true;
            }
            if (UpdateStatusCol(PlayerTrackingAction.ActionEarlyBird, nameof(PlayerStatus.ReceivedEarlyBirdBonusChips), _txtEarlyBirds)) {
                hasAnyCounts = true;
            }
            if (UpdateStatusCol(PlayerTrackingAction.ActionBounty, nameof(PlayerStatus.BountyChipCount), _txtBounties)) {
                hasAnyCounts = true;
            }
            if (UpdateStatusCol(PlayerTrackingAction.ActionRebuy, nameof(PlayerStatus.RebuyCount), _txtRebuys)) {
                hasAnyCounts = true;
            }
            if (UpdateStatusCol(PlayerTrackingAction.ActionAddOn, nameof(PlayerStatus.AddOnCount), _txtAddOns)) {
                hasAnyCounts = true;
            }
            if (UpdateStatusCol(PlayerTrackingAction.ActionKnockout, nameof(PlayerStatus.KnockoutCount), _txtKnockouts)) {
                hasAnyCounts = true;
            }
            _statsLayout.Visible = hasAnyCounts;
        }

        /// <summary>
        /// Returns whether the column is visible. A null value hides it. A bool only toggles
        /// visibility and keeps the fixed text set at creation. An int of 0 hides it. A nonzero int
        /// shows the first character of TilePluralTitle, a colon and the count with group
        /// separators; for example, a title starting with "K" and a count of 1234 gives "K:1,234"
        /// under a culture using commas. Any other type is logged and hidden.
        /// </summary>
        bool UpdateStatusCol(PlayerTrackingAction playerTrackingAction, string propertyName, XTextView txt) {
            var propertyValue = PlayerStatus.GetProperty(propertyName);
            if (propertyValue == null) {
                txt.Text = "";
                txt.Visible = false;

            } else if (propertyValue is bool) {
                txt.Visible = (bool)propertyValue;

            } else {

                if (propertyValue is int) {
                    int count = (int)propertyValue;
                    if (count == 0) {
                        txt.Text = "";
                        txt.Visible = false;
                    } else {
                        txt.Text = playerTrackingAction.TilePluralTitle[0]+":"+count.ToString("N0");
                        txt.Visible = true;
                    }

                } else {
                    XLog.InternalError($"Unsupported player tracking value type '{propertyValue.GetType().Name}'");
                    txt.Text = "";
                    txt.Visible = false;
                }
            }
            return txt.Visible;
        }

        /// <summary>
        /// Orders rows by Player. A view that is not a player row, or a row with no player, is
        /// compared as 1.
        /// </summary>
        public override int CompareTo(XView view) {
            if (!(view is PlayerEntryListItem item)) {
                return 1;
            }
            if (item.Player == null) {
                return 1;
            }
            return Player.CompareTo(item.Player);
        }

        /// <summary>
        /// Hidden columns keep their slot, because GoneWhenNotVisible is false, so the remaining
        /// counts stay in their own columns.
        /// </summary>
        void AddStatusColumn(PlayerTrackingAction playerTrackingAction, string propertyName, out XTextView txt) {
            txt = new XTextView {
                Padding = new XThickness(0, 0, 0, 0),
                WidthFillParent = true,
                TextAlign = XContentAlignment.MiddleLeft,
                ForeColor = playerTrackingAction.ActionTextColor,
                Visible = false,
                GoneWhenNotVisible = false,
                OmitAscenderSpace = true,
                WordWrap = false
            };
            // Count text is drawn at three quarters of the default font size.
            txt.FontSize = txt.FontSize * 0.75f;
            // The early-bird column shows a fixed "EB", because its value is a bool that only
            // toggles visibility.
            if (playerTrackingAction.PlayerTrackingType == PlayerTrackingType.EarlyBird) {
                txt.Text = "EB";
            }
            var colNum = _statsLayout.ColumnCount;
            _statsLayout.SetCellView(0, colNum, txt);
        }
    }
}

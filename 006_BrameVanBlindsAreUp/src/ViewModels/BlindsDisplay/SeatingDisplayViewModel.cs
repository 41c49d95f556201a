/*
 * Decides which seated players the seating display shows and whether it fills the screen, from the
 * seating and blinds models. The constructor copies display options one way from the models into
 * this object's own properties. It also routes model and seated-player changes into a debounced
 * refresh. UpdateDisplay picks one of four outcomes: nothing, all players full screen before the
 * start, only recently seated players, or all players. In Recent mode it arms a second timer for
 * the moment the recent list will next change. A flag set under a lock keeps two updates from
 * running together; a clashing call reschedules itself instead of waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.Models;
using XLib;

namespace BrameVan.BlindsAreUp.ViewModels.BlindsDisplay
{
	public class SeatingDisplayViewModel : XObject
	{
        #region Private fields

        /// <summary>
        /// Debounced refresh restarted by every change, so a burst of changes produces one
        /// UpdateDisplay.
        /// </summary>
        XDelayedTask _delayedUpdateDisplay;
        /// <summary>
        /// Timer for the next Recent-mode change; it is cancelled whenever a normal refresh is
        /// requested, and that refresh arms it again if still needed.
        /// </summary>
        XDelayedTask _delayedUpdateDisplayForShowRecent;

        /// <summary>
        /// True while UpdateDisplay runs; set under the lock, cleared in its finally block.
        /// </summary>
        volatile bool _inUpdateDisplaySeatsCollection = false;
        readonly object _lockUpdateDisplaySeatsCollection = new object();

        #endregion // Private fields

        #region Constructor

        public SeatingDisplayViewModel(XBlindsModel i_BlindsModel) : base()
        {
            this.BlindsModel = i_BlindsModel;
            this.IsShowingSeats = false;

            _delayedUpdateDisplay = new XDelayedTask(UpdateDisplay, 200);
            _delayedUpdateDisplayForShowRecent = new XDelayedTask(UpdateDisplay, 200);

            // Any add or remove of seated players rebuilds the display.
            Seating.SeatedPlayers.CollectionChanged += (s, e) =>
            {
                this.UpdateDisplayDelayed();
            };

            // Each pair copies a model property into the same-named property here, so the view
            // reads values owned by this object.
            BindOneWayToSource(nameof(FullScreen), i_BlindsModel, nameof(FullScreen));

            BindOneWayToSource(nameof(SeatDisplayFullScreenBeforeStartOfGame), Seating, nameof(SeatDisplayFullScreenBeforeStartOfGame));
            BindOneWayToSource(nameof(SeatDisplayReplacePreviousNextBlinds), Seating, nameof(SeatDisplayReplacePreviousNextBlinds));
            BindOneWayToSource(nameof(SeatDisplayOrder), Seating, nameof(SeatDisplayOrder));
            BindOneWayToSource(nameof(SeatDisplayAnimationInterval), Seating, nameof(SeatDisplayAnimationInterval));
            BindOneWayToSource(nameof(SeatDisplayScrollSpeed), Seating, nameof(SeatDisplayScrollSpeed));
            BindOneWayToSource(nameof(SeatDisplayTextSize), Seating, nameof(SeatDisplayTextSize));
            BindOneWayToSource(nameof(SeatDisplayOutlineText), Seating, nameof(SeatDisplayOutlineText));

            BindOneWayToSource(nameof(PlayerNameFormat), i_BlindsModel.SidebarModel, nameof(PlayerNameFormat));

            // These model values feed UpdateDisplay's choices, so each change triggers a refresh;
            // the other copied options only affect presentation.
            Bind(i_BlindsModel, nameof(XBlindsModel.TournamentStartUtc), UpdateDisplayDelayed);

            Bind(Seating, nameof(SeatingModel.SeatingEnabled), UpdateDisplayDelayed);
            Bind(Seating, nameof(SeatingModel.SeatDisplaySetting), UpdateDisplayDelayed);
            Bind(Seating, nameof(SeatingModel.SeatDisplayRecentMinutes), UpdateDisplayDelayed);

            // UpdateDisplay reads this local copy, so its change must also refresh.
            Bind(nameof(SeatDisplayFullScreenBeforeStartOfGame), UpdateDisplayDelayed);

            // Fills DisplaySeats once without waiting for a change.
            UpdateDisplayDelayed();
        }

        #endregion // Constructor

        #region Properties

        XBlindsModel BlindsModel { get; set; }
        SeatingModel Seating => BlindsModel.Seating;

        /// <summary>
        /// True when the last update left at least one seat in DisplaySeats.
        /// </summary>
        public bool IsShowingSeats
        {
            get { return GetBool(); }
            private set { Set(value); }
        }

        public bool ShowSeatsFullScreen
        {
            get { return GetBool(); }
            private set { Set(value); }
        }

        public XObject CustomTableNames => Seating.CustomTableNames;

        public string GetLongTableName(int i_TableNumber, string i_ShortTableName)
        {
            return Seating.GetLongTableName(i_TableNumber, i_ShortTableName);
        }

        #endregion // Properties

        #region Properties bound to display options and set from Seating Settings (for thread safety)

        public bool FullScreen
        {
            get { return GetBool(); }
            private set { Set(value); }
        }

        public bool SeatDisplayFullScreenBeforeStartOfGame
        {
            get { return GetBool(); }
            private set { Set(value); }
        }

        public bool SeatDisplayReplacePreviousNextBlinds
        {
            get { return Get(false); }
            private set { Set(value); }
        }

        public SeatDisplayOrder SeatDisplayOrder
        {
            get { return Get(SeatDisplayOrder.TableSeat); }
            private set { Set(value); }
        }

        public int SeatDisplayAnimationInterval
        {
            get { return GetInt(100); }
            private set { Set(value); }
        }

        public int SeatDisplayScrollSpeed
        {
            get { return GetInt(3); }
            private set { Set(value); }
        }

        public int SeatDisplayTextSize
        {
            get { return GetInt(3); }
            private set { Set(value); }
        }

        public bool SeatDisplayOutlineText
        {
            get { return GetBool(); }
            private set { Set(value); }
        }

        public PlayerNameFormat PlayerNameFormat
        {
            get { return Get(PlayerNameFormat.Nickname); }
            set { Set(value); }
        }

        #endregion // Properties bound to display options and set from Seating Settings (for thread safety)

        #region Data binding

        /// <summary>
        /// The list the view shows; each update replaces its whole contents.
        /// </summary>
        public readonly XCollection<SeatStatus> DisplaySeats = new XCollection<SeatStatus>(true);

        #endregion // Data binding

        #region Private methods

        /// <summary>
        /// Cancelling the Recent timer first leaves only one pending refresh; the update it runs
        /// arms a new Recent timer if one is still needed.
        /// </summary>
        private void UpdateDisplayDelayed()
        {
            _delayedUpdateDisplayForShowRecent.Cancel();
            _delayedUpdateDisplay.Start();
        }

        private void UpdateDisplay()
        {
            lock (_lockUpdateDisplaySeatsCollection)
            {
                // Another update is in progress; rather than block, try again after the delay.
                if (_inUpdateDisplaySeatsCollection)
                {
                    // Reschedule the update for later
                    this.UpdateDisplayDelayed();
                    return;
                }

                // We are updating so we block other threads while we update.
                _inUpdateDisplaySeatsCollection = true;
            }

            try
            {
                DateTime ldt_TSUtc = XUtils.RoundToSeconds(this.BlindsModel.TournamentStartUtc);
                // MinValue means no tournament start time has been set, i.e. the game has not
                // started.
                bool lb_Started = ldt_TSUtc != DateTime.MinValue;

                // Seating off, display off or nobody seated: show nothing and leave full screen.
                if (!Seating.SeatingEnabled
                    || Seating.SeatDisplaySetting == SeatDisplaySetting.Off
                    || Seating.SeatedPlayers.Count == 0)
                {
                    DisplaySeats.Clear();
                    this.ShowSeatsFullScreen = false;
                }
                else if (!lb_Started && SeatDisplayFullScreenBeforeStartOfGame)
                {
                    // In this case we display a screen full of all the seated players

                    DisplaySeats.ReplaceAll(Seating.SeatedPlayers.SafeCopy());

                    // We will display the seats full screen
                    this.ShowSeatsFullScreen = true;
                }
                else if (Seating.SeatDisplaySetting == SeatDisplaySetting.Recent)
                {
                    // First we find the seats which were occupied recently and build a list.
                    // Include anyone who has been sitting since after TournamentStarted minus
                    // RecentMinutes.

                    List<SeatStatus> l_ListRecent = new List<SeatStatus>();

                    // Seconds are rounded so the cutoff and pause are whole-second values.
                    var ldt_NowUtc = XUtils.RoundToSeconds(DateTime.UtcNow);
                    var ldt_RecentMinutesUtc = ldt_NowUtc.AddMinutes(-Seating.SeatDisplayRecentMinutes);

                    var ldt_EarliestFuture = DateTime.MaxValue;

                    foreach (SeatStatus ls in Seating.SeatedPlayers.SafeCopy())
                    {
                        if (ls.IsNoSeat)
                        {
                            continue;
                        }

                        var ldt_SeatTimeUtc = ls.SeatedPlayerStatus.SeatTimeUtc;

                        // Determine whether to include this player
                        // If the tournament has not started then everyone is included
                        bool lb_Include = lb_Started == false || ldt_RecentMinutesUtc < ldt_TSUtc || ldt_SeatTimeUtc > ldt_RecentMinutesUtc;

                        if (lb_Include)
                        {
                            l_ListRecent.Add(ls);
                            // Tracks the earliest seat time among those shown; it stays MaxValue
                            // if nobody was included.
                            if (ldt_SeatTimeUtc < ldt_EarliestFuture)
                            {
                                ldt_EarliestFuture = ldt_SeatTimeUtc;
                            }
                        }
                    }

                    DisplaySeats.ReplaceAll(l_ListRecent);

                    // The recent display will be full screen if the tournament has not started yet
                    this.ShowSeatsFullScreen = !lb_Started;

                    // Schedule the next update if appropriate
                    if (lb_Started && ldt_EarliestFuture < DateTime.MaxValue)
                    {
                        // Earliest seated player in the current list will be removed from the display
                        // on (ldt_EarliestFuture + SeatDisplayRecentMinutes)
                        var ldt_EarliestFutureRemoveUtc = ldt_EarliestFuture.AddMinutes(Seating.SeatDisplayRecentMinutes);

                        // The last seated player in the current list will cause the list to again
                        // change on (ldt_TSUtc + SeatDisplayRecentMinutes)
                        var ldt_LastFutureChangesUtc = ldt_TSUtc.AddMinutes(Seating.SeatDisplayRecentMinutes);

                        // Update on whichever comes last
                        if (ldt_EarliestFutureRemoveUtc < ldt_LastFutureChangesUtc)
                        {
                            ldt_EarliestFutureRemoveUtc = ldt_LastFutureChangesUtc;
                        }

                        var ldt_PauseUtc = ldt_EarliestFutureRemoveUtc - ldt_NowUtc;
                        int li_PauseMS = (int)ldt_PauseUtc.TotalMilliseconds;
                        // A zero or negative pause arms no timer; the next refresh then comes only
                        // from another change.
                        if (li_PauseMS > 0)
                        {
                            // Refresh us after this
                            _delayedUpdateDisplayForShowRecent.Start(li_PauseMS);
                        }
                    }
                }
                else
                {
                    // In this case we display all the seated players

                    DisplaySeats.ReplaceAll(Seating.SeatedPlayers.SafeCopy());

                    // We don't display the screen full-screen
                    this.ShowSeatsFullScreen = false;
                }

                // Evaluated for every branch, including the cleared one.
                this.IsShowingSeats = DisplaySeats.Count > 0;

                return;
            }
            catch (Exception e)
            {
                XLog.Error(e);

                // On failure the seat list and IsShowingSeats keep their previous values; only
                // full screen is turned off.
                this.ShowSeatsFullScreen = false;

                return;
            }
            finally
            {
                // Runs after either return, so a failed update never blocks later ones.
                _inUpdateDisplaySeatsCollection = false;
            }
        }

        #endregion // Private methods

    }
}

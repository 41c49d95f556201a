/*
 * Turns tournament state changes into TourneyEvent objects and raises them to the subscribers of
 * EventRaised. The Notify methods are called by other code for resets, level starts, level changes
 * and player-tracking actions, while timer start and pause are raised automatically from the
 * blinds model's Running property through the PropertyChanged subscription made in the
 * constructor. All events pass through Notify, which logs a handler's exception instead of passing
 * it to the caller.
 */
using System;
using System.ComponentModel;
using XLib;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;

namespace BrameVan.BlindsAreUp.Features.Tourney.Models
{
	public enum TourneyEventCategory
	{
		None = 0,
		ResetTournament = 1,
		TimerStart = 2,
        TimerPause = 3,
        StartOfLevel = 4,
        LevelChange = 5,
        PlayerTracking = 6,
    }

	public partial class TourneyEvents
	{
		public event Action<TourneyEvent> EventRaised;

		private readonly XBlindsModel _blindsModel;
		private readonly GameStatusModel _gameStatus;

		public TourneyEvents( XBlindsModel blindsModel, GameStatusModel gameStatus )
		{
            _blindsModel = blindsModel;
            _gameStatus = gameStatus;

            _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;
        }

        public void NotifyResetTournament()
        {
            Notify( new TourneyEvent( TourneyEventCategory.ResetTournament, _blindsModel, "Tournament Reset" ) );
        }

        public void NotifyTimerStart()
        {
            Notify( new TourneyEvent( TourneyEventCategory.TimerStart, _blindsModel, "Timer started" ) );
        }

        public void NotifyTimerPause()
        {
            Notify( new TourneyEvent( TourneyEventCategory.TimerPause, _blindsModel, "Timer paused" ) );
        }

        public void NotifyStartOfLevel()
        {
            // When on a break, the event text names the break instead of a level number.
            if ( _blindsModel.IsOnBreak )
            {
                Notify( new TourneyEvent( TourneyEventCategory.StartOfLevel, _blindsModel, "Break started" ) );
                return;
            }

            Notify( new TourneyEvent( TourneyEventCategory.StartOfLevel, _blindsModel, $"Level {_blindsModel.CurrentLevel} started" ) );
        }

        public void NotifyLevelChange()
        {
            if ( _blindsModel.IsOnBreak )
            {
                Notify( new TourneyEvent( TourneyEventCategory.StartOfLevel, _blindsModel, "Level changed to Break" ) );
                return;
            }

            Notify( new TourneyEvent( TourneyEventCategory.StartOfLevel, _blindsModel, $"Changed to Level {_blindsModel.CurrentLevel}" ) );
        }

        public void NotifyPlayerTrackingAction( PlayerTrackingOp playerTrackingOp, Player player = null )
        {
            // The operation's name becomes the description. The player is optional and stays null
            // for actions that don't concern one player.
            Notify( new TourneyEvent( TourneyEventCategory.PlayerTracking, _blindsModel, playerTrackingOp.ToString() ) { Player = player, PlayerAction = playerTrackingOp } );
        }

        private void Notify( TourneyEvent te )
        {
            try
            {
                // With no subscribers, nothing is raised.
                EventRaised?.Invoke( te );
            }
            catch ( Exception e )
            {
                // If one handler throws, any later handlers in the invocation list are not called
                // for this event.
                XLog.Error( e );
            }
        }

        private void _blindsModel_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Only changes to Running produce events; all other property changes are ignored.
            if( e.PropertyName == "Running" )
            {
                if ( _blindsModel.Running ) NotifyTimerStart();
                else NotifyTimerPause();
            }
        }
    }
}

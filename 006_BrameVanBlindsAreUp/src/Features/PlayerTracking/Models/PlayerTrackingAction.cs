/*
 * Defines the fixed set of player tracking actions: player, knockout, rebuy, add-on, bounty, early
 * bird and extra. Each is one shared subclass instance that passes its tracking type, tile titles,
 * text colour and property names to the protected constructor. Callers choose add or undo with a
 * bool, and ActionButtonProperties and DoPlayerAction route that choice to the matching virtual
 * hook, which subclasses override. DoNumbersOnlyAction instead steps a counter kept in PayCalc
 * under the named current and max properties. Exceptions thrown by either action path are logged
 * and returned as false.
 */
using System;
using System.Drawing;

using XLib;
using XPokerRef;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models.Actions;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Models
{
	public abstract class PlayerTrackingAction
	{
		/// <summary>
		/// Each field holds the single shared instance of its subclass. Static initializers run in
		/// textual order, so all seven exist before Actions collects them.
		/// </summary>
		public static readonly PlayerTrackingAction ActionPlayer = new PlayerTrackingAction_Player();
		public static readonly PlayerTrackingAction ActionKnockout = new PlayerTrackingAction_Knockout();
		public static readonly PlayerTrackingAction ActionRebuy = new PlayerTrackingAction_Rebuy();
		public static readonly PlayerTrackingAction ActionAddOn = new PlayerTrackingAction_AddOn();
		public static readonly PlayerTrackingAction ActionBounty = new PlayerTrackingAction_Bounty();
		public static readonly PlayerTrackingAction ActionEarlyBird = new PlayerTrackingAction_EarlyBird();
		public static readonly PlayerTrackingAction ActionExtra = new PlayerTrackingAction_Extra();
		/// <summary>
		/// The order of this array is the order in which callers that iterate Actions see the
		/// actions.
		/// </summary>
		public static readonly PlayerTrackingAction[] Actions = {
			ActionPlayer,
			ActionKnockout,
			ActionRebuy,
			ActionAddOn,
			ActionBounty,
			ActionEarlyBird,
			ActionExtra,
		};

		/// <summary>
		/// These are built once per action, one with true for add and one with false for undo, and
		/// both carry this action's tracking type.
		/// </summary>
		public readonly PlayerTrackingOp TrackingOpAdd,
			TrackingOpUndo;
		public readonly PlayerTrackingType PlayerTrackingType;
		
		public readonly string TileSingularTitle,
			TilePluralTitle;
			
		public readonly Color ActionTextColor;
		public readonly string PayCalcCurrentValuePropertyName,
			PayCalcMaxValuePropertyName;
		/// <summary>
		/// A null GameStatusShowPropertyName makes Show return true, so the action is shown
		/// unconditionally.
		/// </summary>
		public readonly string GameStatusShowPropertyName,
			PlayerStatusPropertyName;
		
		protected PlayerTrackingAction(PlayerTrackingType pType,
					string tileSingularTitle,
					string tilePluralTitle,
					Color actionTextColor,
					string payCalcCurrentValuePropertyName,
					string payCalcMaxValuePropertyName,
					string gameStatusShowPropertyName,
					string playerStatusPropertyName
				)
		{
			this.TrackingOpAdd = new(true, pType);
			this.TrackingOpUndo = new(false, pType);
			this.PlayerTrackingType = pType;
			this.TileSingularTitle = tileSingularTitle;
			this.TilePluralTitle = tilePluralTitle;
			this.ActionTextColor = actionTextColor;
			this.PayCalcCurrentValuePropertyName = payCalcCurrentValuePropertyName;
			this.PayCalcMaxValuePropertyName = payCalcMaxValuePropertyName;
			this.GameStatusShowPropertyName = gameStatusShowPropertyName;
			this.PlayerStatusPropertyName = playerStatusPropertyName;
		}

		public string PageTitleForAdd { get; protected set; }
		public string PageTitleForUndo { get; protected set; }
		public bool EnableMultiSelectForAdd { get; protected set; }
		public bool EnableMultiSelectForUndo { get; protected set; }
		
		/// <summary>
		/// When a property name is set, the named bool is read from the game status, with false
		/// passed as the fallback.
		/// </summary>
		public bool Show(GameStatusModel gameStatus)
		{
			bool show = true;
			if (GameStatusShowPropertyName != null)
				show = gameStatus.GetProperty<bool>(GameStatusShowPropertyName, false);
			return show;
		}

		public virtual bool CanAdd(PlayerStatus playerStatus) { return false; }
		public virtual bool CanUndo(PlayerStatus playerStatus) { return false; }
		public virtual void ActionButtonPropertiesForAdd(PlayerStatus playerStatus, int selectionCount, out string actionButtonText, out bool actionButtonEnabled) { actionButtonText = "TODO"; actionButtonEnabled = false; }
		public virtual void ActionButtonPropertiesForUndo(PlayerStatus playerStatus, int selectionCount, out string actionButtonText, out bool actionButtonEnabled) { actionButtonText = "TODO"; actionButtonEnabled = false; }
		protected virtual bool PlayerActionAdd(GameStatusModel gameStatus, PlayerStatus playerStatus, DateTime eventTime) { return false; }
		protected virtual bool PlayerActionUndo(GameStatusModel gameStatus, PlayerStatus playerStatus, DateTime eventTime) { return false; }

		public void ActionButtonProperties(bool add, PlayerStatus playerStatus, int selectionCount, out string actionButtonText, out bool actionButtonEnabled)
		{
			if (add)
				ActionButtonPropertiesForAdd(playerStatus, selectionCount, out actionButtonText, out actionButtonEnabled);
			else
				ActionButtonPropertiesForUndo(playerStatus, selectionCount, out actionButtonText, out actionButtonEnabled);
		}
		
		/// <summary>
		/// A thrown exception is logged and returned as false, the same value a hook returns when
		/// it declines the action.
		/// </summary>
		public bool DoPlayerAction(bool add, GameStatusModel gameStatus, PlayerStatus playerStatus, DateTime eventTime)
		{
			try
			{
				return add ? PlayerActionAdd(gameStatus, playerStatus, eventTime) : PlayerActionUndo(gameStatus, playerStatus, eventTime);
			}
			catch (Exception ex) { XLog.Error(ex); return false; }
		}
		
		/// <summary>
		/// PayCalc values read as 0 when the property is absent. For example, current 3 with max 5
		/// writes 4. Current 5 with max 5 gives 6, which fails the assertion, so nothing is
		/// written, yet the method still returns true.
		/// </summary>
		protected virtual bool NumbersOnlyActionAdd(GameStatusModel gameStatus)
		{
			int currentValue = gameStatus.PayCalc.IntProperty(PayCalcCurrentValuePropertyName, 0);
			int maxValue = gameStatus.PayCalc.IntProperty(PayCalcMaxValuePropertyName, 0);
			
			int newValue = currentValue + 1;
			if (XLog.Assert(newValue <= maxValue, "newValue <= maxValue", "NumbersOnlyActionAdd"))
				gameStatus.PayCalc.SetProperty(PayCalcCurrentValuePropertyName, newValue);

			return true;
		}
		
		/// <summary>
		/// Current 2 writes 1. Current 0 gives -1, which fails the assertion and leaves the stored
		/// value unchanged, and the method still returns true.
		/// </summary>
		protected virtual bool NumbersOnlyActionUndo(GameStatusModel gameStatus)
		{
			int currentValue = gameStatus.PayCalc.IntProperty(PayCalcCurrentValuePropertyName, 0);
			int maxValue = gameStatus.PayCalc.IntProperty(PayCalcMaxValuePropertyName, 0);
			
			int newValue = currentValue - 1;
			if (XLog.Assert(newValue >= 0, "newValue >= 0", "NumbersOnlyActionUndo"))
				gameStatus.PayCalc.SetProperty(PayCalcCurrentValuePropertyName, newValue);

			return true;
		}
		
		/// <summary>
		/// When XLog.AssertArgumentNotNull returns false for gameStatus, the method returns false
		/// without touching PayCalc.
		/// </summary>
		public virtual bool DoNumbersOnlyAction(bool add, GameStatusModel gameStatus)
		{
			if (!XLog.AssertArgumentNotNull(gameStatus, "gameStatus", "DoNumbersOnlyAction"))
				return false;
			
			try
			{
				return add ? NumbersOnlyActionAdd(gameStatus) : NumbersOnlyActionUndo(gameStatus);
			}
			catch (Exception ex) { XLog.Error(ex); return false; }
		}
	}
}

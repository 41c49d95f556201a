/*
 * Holds the Quick Setup wizard's settings as named properties and saves them after changes.
 * Property changes go through OnPropertyChanged, which queues a DelayedSave unless loading is in
 * progress. OnGameTypeChanged turns a game type into game length, level length, a starting-stack
 * index and chip-value formatting flags, then refreshes the starting stacks.
 * CalcStartingStackChipCounts hands a stack size and chip values to a starting-stack calculator
 * model and returns the counts it works out.
 */
using System;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;

namespace BrameVan.BlindsAreUp.Features.QuickSetup.Models
{
	/// <summary>
	/// Model for the Quick Setup Wizard.
	/// </summary>
	public partial class QuickSetupModel : XObject
	{

		#region Member Data <!--sep-->

		#endregion
		#region IsLoading

		/// <summary>
		/// Loading counts as in progress whenever _delayedSave is null, and both OnPropertyChanged
		/// and OnGameTypeChanged return early in that state.
		/// </summary>
		private bool					IsLoading
		{
			get { return _delayedSave == null; }
		}

		#endregion
		#region Constructor, etc. <!--sep-->

		#endregion
		#region Properties

		public XChipList						ChipList						= new XChipList(false);

		public GameType GameType
		{
			// Every property below is read and written through the base Get/Set, keyed by its own
			// name; the first argument to Get is the fallback value.
			get { return Get<GameType>(GameType.Normal, "GameType"); }
			set { Set(value, "GameType"); }
		}
		public int NumberOfPlayers
		{
			get { return GetInt(0, "NumberOfPlayers"); }
			set { Set(value, "NumberOfPlayers"); }
		}
		public int GameLengthMins
		{
			get { return GetInt(0, "GameLengthMins"); }
			set { Set(value, "GameLengthMins"); }
		}
		public int LevelLengthMins
		{
			get { return GetInt(0, "LevelLengthMins"); }
			set { Set(value, "LevelLengthMins"); }
		}
		public int SmallestChip
		{
			get { return GetInt(0, "SmallestChip"); }
			set { Set(value, "SmallestChip"); }
		}
		public int StartingStack
		{
			get { return GetInt(0, "StartingStack"); }
			set { Set(value, "StartingStack"); }
		}
		public AnteType AnteType
		{
			get { return Get<AnteType>(AnteType.None, "AnteType"); }
			set { Set(value, "AnteType"); }
		}
		public int[]			StartingStackSizes
		{
			get { return Get<int[]>(null, "StartingStackSizes"); }
			set { Set(value, "StartingStackSizes"); }
		}
		public bool				FormatChipValuesAsCurrency
		{
			get { return GetBool(false, "FormatChipValuesAsCurrency"); }
			set { Set(value, "FormatChipValuesAsCurrency"); }
		}
		public bool				FormatChipValuesAs100ths
		{
			get { return GetBool(false, "FormatChipValuesAs100ths"); }
			set { Set(value, "FormatChipValuesAs100ths"); }
		}

		#endregion
		#region ResetToDefaults <!--sep-->
		#endregion
		#region DoQuickSetup <!--sep-->
		#endregion
		#region UpdateChipList <!--sep-->

		#endregion
		#region CalcStartingStackChipCounts <!--sep-->

		/// <summary>
		/// Calculates chip counts for the specified chip values and starting stack size.
		/// </summary>
		/// <param name="startingStackSize"></param>
		/// <param name="chipValues"></param>
		/// <returns></returns>
		public static int[]		CalcStartingStackChipCounts(int startingStackSize, int[] chipValues)
		{
            // Create a new starting stack calculator model
            var model = new XStartingStackCalculatorModel(null, false)
            {
                StartingStackSize = startingStackSize,
                NumberOfChipValuesToUse = CalcNumberOfChipValuesToUse(startingStackSize, chipValues[0]),
                ChipCountWeight = 2,
                EarlyBirdBonusChips = 0,
                AutoCalcStartingStack = true
            };
            // The counts array starts at all zeros, one per chip value, and the calculator fills
            // StartingStackChipCounts from these inputs. NumberOfChipValuesToUse is worked out
            // from chipValues[0], so chipValues must not be empty.
            model.SetChipValuesAndCounts(chipValues, new int[chipValues.Length], true);

            return model.StartingStackChipCounts;
		}

		#endregion
		#region CalcNumberOfChipValuesToUse <!--sep-->

		#endregion
		#region FormatChipValue <!--sep-->

		/// <summary>
		/// Formats the chip value accorrding to FormatChipValuesAsCurrency and FormatChipValuesAs100ths values.
		/// </summary>
		/// <param name="amount"></param>
		/// <returns></returns>
		public string			FormatChipValue(long amount)
		{
			// Both formatting flags come from this model's current properties, so the result
			// follows the game type last applied in OnGameTypeChanged.
			return XBlindSchedule.FormatChipValue(amount, FormatChipValuesAsCurrency, FormatChipValuesAs100ths);
		}

		#endregion

		#region OnPropertyChanged <!--sep-->

		/// <summary>
		/// OnPropertyChanged override - called when a property changes.
		/// </summary>
		/// <param name="propertyName"></param>
		protected override void	OnPropertyChanged(string propertyName)
		{
			// The base handler runs first so change notification still happens while loading, even
			// though saving is skipped.
			base.OnPropertyChanged(propertyName);

			// Don't save while loading.
			if (IsLoading)
				return;

			// Save.
			DelayedSave();
		}

		#endregion
		#region DelayedSave
		#endregion
		#region Load/Save <!--sep-->

		#endregion

		#region OnGameTypeChanged <!--sep-->

		/// <summary>
		/// Called when GameType changes.
		/// </summary>
		private void			OnGameTypeChanged()
		{
			// Don't do anything while loading.
			if (IsLoading)
				return;

			// Values that may get changed based on GameType; leave turbo lengths behind.
			int gameLengthMins		= GameLengthMins;
			// 90 minutes is the Turbo length, so leaving Turbo for another type moves it to 240.
			// Example: Turbo at 90/10 switched to Normal becomes 240 minutes with 20-minute
			// levels.
			if (gameLengthMins == 90)
			{
				gameLengthMins = 240;
			}
			// Turbo's 10-minute levels are also left behind: any level shorter than 20 is raised
			// to 20.
			int levelLengthMins		= Math.Max(LevelLengthMins, 20);

			// Process based on GameType.
			bool formatChipValuesAsCurrency = false;
			bool formatChipValuesAs100ths = false;
			// Each case picks the default starting-stack index for its type. A GameType with no
			// case here keeps the current index.
			switch (GameType)
			{
				case GameType.Normal:
					_selectedStartingStackIndex = 1;
					break;
				case GameType.Turbo:
					gameLengthMins = 90;
					levelLengthMins = 10;
					_selectedStartingStackIndex = 0;
					break;
				case GameType.DeepStack:
					_selectedStartingStackIndex = 2;
					break;
				case GameType.Cash:
					_selectedStartingStackIndex = 1;
					formatChipValuesAsCurrency = true;
					break;
				case GameType.MicroStakes:
					_selectedStartingStackIndex = 1;
					formatChipValuesAsCurrency = true;
					formatChipValuesAs100ths = true;
					break;
			}

			// Apply values.
			GameLengthMins			= gameLengthMins;
			LevelLengthMins			= levelLengthMins;
			FormatChipValuesAsCurrency = formatChipValuesAsCurrency;
			FormatChipValuesAs100ths = formatChipValuesAs100ths;

			// Update starting stacks.
			UpdateStartingStacks();
		}

		#endregion
		#region UpdateNumberOfPlayersRange <!--sep-->
		#endregion
		#region OnSmallestChipChanged <!--sep-->
		#endregion
		#region UpdateStartingStacks <!--sep-->
		#endregion
		#region OnStartingStackChanged <!--sep-->

		#endregion
	}
}

using System;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.Models.Payouts;
using BrameVan.BlindsAreUp.Models.YourBlindScheduleGenerator;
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

		/// <summary>
		/// -1 means no preset is chosen, so UpdateStartingStacks leaves StartingStack alone until a
		/// game type sets an index or a preset value is picked.
		/// </summary>
		private int					_selectedStartingStackIndex	= -1;
		private XBlindsModel		_blindsModel;
		private XStartingStackCalculatorModel _startingStackCalculatorModel;
		private XPayoutCalculatorModel _payCalc;
		private XDelayedTask		_delayedSave;

		#endregion
		#region IsLoading

		/// <summary>
		/// _delayedSave is only assigned at the end of the constructor, so every property change
		/// made by ResetToDefaults and Load counts as loading and neither saves nor reacts to a
		/// game type change.
		/// </summary>
		private bool					IsLoading
		{
			get { return _delayedSave == null; }
		}

		#endregion
		#region Constructor, etc. <!--sep-->

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="pagesViewModel"></param>
		public					QuickSetupModel(XPagesViewModel pagesViewModel)
		{
			_blindsModel = pagesViewModel.BlindsModel;
			_startingStackCalculatorModel = _blindsModel.StartingStackCalculatorModel;
			_payCalc = _blindsModel.PayoutCalculatorModel;
			RunTourneyPageModel = pagesViewModel.RunTourneyPageModel;

			//
			// Configure not persisted via SaveInstanceState/RestoreInstanceState.
			//
			DontSaveProperty("StartingStackSizes");
			// The format flags are not persisted because the constructor derives them from
			// GameType after Load.
			DontSaveProperty("FormatChipValuesAsCurrency");
			DontSaveProperty("FormatChipValuesAs100ths");

			// Set initial values to defaults.
			ResetToDefaults();

			// Restore saved values.
			Load();

			// Initialize.
			FormatChipValuesAsCurrency = (GameType == GameType.Cash || GameType == GameType.MicroStakes);
			// This must follow Load so that the flags match the restored GameType rather than the
			// default.
			FormatChipValuesAs100ths = (GameType == GameType.MicroStakes);

			// Bind to properties.
			Bind("GameType", OnGameTypeChanged);
			Bind("NumberOfPlayers", UpdateNumberOfPlayersRange, true);
			Bind("SmallestChip", OnSmallestChipChanged, true);
			Bind("StartingStack", OnStartingStackChanged, true);

			// Initialize the delayed save.
			_delayedSave = new XDelayedTask(Save, 500);
		}

		#endregion
		#region Properties

		public XChipList						ChipList						= new XChipList(false);

		public GameType GameType
		{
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

		/// <summary>
		/// Sets values to default values.
		/// </summary>
		public void				ResetToDefaults()
		{
			GameType = GameType.Normal;
			NumberOfPlayers = 10;
			GameLengthMins = 240;
			LevelLengthMins = 20;
			SmallestChip = 25;
			StartingStack = 5000;
			AnteType = AnteType.None;
		}

		#endregion
		#region DoQuickSetup <!--sep-->

		/// <summary>
		/// Does quick setup of chips, blinds, and payouts.
		/// </summary>
		public async Task		DoQuickSetup()
		{
			// Set blind schedule from config.
			var schedule = await _blindsModel.ScheduleGenerator.QuickSetupAsync(NumberOfPlayers, GameLengthMins, SmallestChip, StartingStack, LevelLengthMins, (AnteType != AnteType.None), (AnteType == AnteType.BigBlind));
			_blindsModel.CopyScheduleAndNotify(schedule);

			// Set blind schedule name and description
			var rangesAndNames = NumberOfPlayersRange[0].ToString() + "-" + NumberOfPlayersRange[1].ToString() + " players" + ", " + schedule.Name;
			_blindsModel.BlindSchedule.Name = rangesAndNames;
			_blindsModel.BlindSchedule.Description = schedule.Description;
			_blindsModel.NotifyScheduleInfoChanged();

			// Use level lengths from schedule.
			_blindsModel.UseLevelLengthsFromSchedule = true;

			// Disable pause after every level.
			_blindsModel.PauseAfterEveryLevel = false;

			// Set stack sizes from config.
			_blindsModel.StackSizes.CopyFrom(schedule.ChipStacks);

			// Set currency/100ths format:
			_blindsModel.BlindSchedule.FormatChipValuesAsCurrency = FormatChipValuesAsCurrency;
			_blindsModel.BlindSchedule.FormatChipValuesAs100ths = FormatChipValuesAs100ths;

			// Set chip set from config and add to list if doesn't already exist.
			if (XLog.Assert(ChipSetArray.TryGetValue(SmallestChip, out var chips)))
			{
                _blindsModel.ChipList.AddMissingAndSelect(chips);
			}

            // Set starting stack settings from config.
            _startingStackCalculatorModel.AutoCalcStartingStack = true;
            _startingStackCalculatorModel.StartingStackSize = StartingStack;
            _startingStackCalculatorModel.PlayerCount = NumberOfPlayers;
            _startingStackCalculatorModel.EnableRebuysAddons = false;
            _startingStackCalculatorModel.RebuysAddonsCount = NumberOfPlayers;
            _startingStackCalculatorModel.EarlyBirdBonusChips = 0;
            _startingStackCalculatorModel.IncludeColorUpChips = true;
            // Matches the chip count logic of CalcStartingStackChipCounts, so both produce the
            // same number of denominations for a given stack and smallest chip.
            _startingStackCalculatorModel.NumberOfChipValuesToUse = CalcNumberOfChipValuesToUse(StartingStack, SmallestChip);
            _startingStackCalculatorModel.ChipCountWeight = 2;

			// Buy-in amount based on GameType.
			int amount = 0;
			if (GameType == GameType.Cash)
			{
				amount = StartingStack;
			}
			else if (GameType == GameType.MicroStakes)
			{
				// Micro stakes chips are counted in hundredths, so a 5000 stack buys in for 50.
				amount = StartingStack / 100;
			}
			else if (_payCalc.BuyinAmount < 10)
			{
				amount = 10;
			}
			if (amount > 0)
			{
				_payCalc.BuyinAmount = amount;
				_payCalc.RebuyAmount = amount;
				_payCalc.AddOnAmount = amount;
			}
			else
			{
				amount = _payCalc.BuyinAmount;
			}

			// Adjust the round-to-nearest value for BuyinAmounts less than 10, and greater than 10
			if (_payCalc.RoundToNearest > amount)
			{
				_payCalc.RoundToNearest = amount;
			}
			else if (amount > 10 && _payCalc.RoundToNearest < 10)
			{
				_payCalc.RoundToNearest = 10;
			}

			// Format the money amounts
			_payCalc.FormatMoneyAmountsAsCurrency = true;

			// Show the new setup page upon exit
			_payCalc.ShowTournamentView = true;

			// Set prize count.
			if (!_payCalc.AutoPrizeCountActive)
			{
				if (NumberOfPlayers >= 16)
				{
					_payCalc.UserChangesPrizeCountTo(4);
				}
				else if (NumberOfPlayers >= 7)
				{
					_payCalc.UserChangesPrizeCountTo(3);
				}
				else if (NumberOfPlayers >= 5)
				{
					_payCalc.UserChangesPrizeCountTo(2);
				}
				else
				{
					_payCalc.UserChangesPrizeCountTo(1);
				}
			}

			// Save current schedule    
			_blindsModel.SaveCurrentSchedule(false, true);
		}

		#endregion
		#region UpdateChipList <!--sep-->

		/// <summary>
		/// Updates ChipList property based on current selected chips.
		/// </summary>
		public void				UpdateChipList()
		{
			ChipList.ReplaceWithCopyOf(_blindsModel.ChipList);
			if (XLog.Assert(ChipSetArray.TryGetValue(SmallestChip, out var chips)))
			{
				ChipList.AddMissingAndSelect(chips);
			}
		}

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
            // The counts array starts at all zeros, one per chip value, so the calculator fills
            // them in itself.
            model.SetChipValuesAndCounts(chipValues, new int[chipValues.Length], true);

            return model.StartingStackChipCounts;
		}

		#endregion
		#region CalcNumberOfChipValuesToUse <!--sep-->

		/// <summary>
		/// Determines the max number of chip counts based on starting stack and smallest chip value.
		/// </summary>
		public static int		CalcNumberOfChipValuesToUse(int startingStackSize, int smallestChipValue)
		{
			// Calc max number of chip counts based on starting stack
			int numberOfChipValuesToUse = 4;
			if (XLog.Assert(StartingStackSizesArray.TryGetValue(smallestChipValue, out var startingStackSizes)) &&
				XLog.Assert(startingStackSizes != null) &&
				XLog.Assert(startingStackSizes.Length >= 3))
			{
				// Stacks above the middle preset use 5 denominations. With 25 chips, 10000 gives 5
				// and 5000 gives 4.
				if (startingStackSize > startingStackSizes[1])
				{
					numberOfChipValuesToUse = 5;
				}
				else if (smallestChipValue == 10 &&
					startingStackSize >= startingStackSizes[1])
				{
					numberOfChipValuesToUse = 5;
				}
			}
			return numberOfChipValuesToUse;
		}

		#endregion
		#region FormatChipValue <!--sep-->

		/// <summary>
		/// Formats the chip value accorrding to FormatChipValuesAsCurrency and FormatChipValuesAs100ths values.
		/// </summary>
		/// <param name="amount"></param>
		/// <returns></returns>
		public string			FormatChipValue(long amount)
		{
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
			base.OnPropertyChanged(propertyName);

			// Don't save while loading.
			if (IsLoading)
				return;

			// Save.
			DelayedSave();
		}

		#endregion
		#region DelayedSave

		/// <summary>
		/// Delayed save.
		/// </summary>
		void					DelayedSave()
		{
			// Null while loading, so changes made during construction are not saved.
			_delayedSave?.Start();
		}

		#endregion
		#region Load/Save <!--sep-->

		/// <summary>
		/// Loads member variable values from XPlatform.AppSettings.
		/// </summary>
		private void			Load()
		{
			var appSettings = XPlatform.AppSettings(true);
			RestoreInstanceState(appSettings, "QuickSetup");
		}

		/// <summary>
		/// Saves member variable values using XPlatform.AppSettings.
		/// </summary>
		private void			Save()
		{
			var appSettings = XPlatform.AppSettings(true);
			SaveInstanceState(appSettings, "QuickSetup");
		}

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
			// 90 minutes is the turbo length. It is reset to 240 so that leaving Turbo does not
			// keep the turbo game length, and levels are raised to at least 20 minutes for the
			// same reason.
			if (gameLengthMins == 90)
			{
				gameLengthMins = 240;
			}
			int levelLengthMins		= Math.Max(LevelLengthMins, 20);

			// Process based on GameType.
			bool formatChipValuesAsCurrency = false;
			bool formatChipValuesAs100ths = false;
			// The index picks a column of the stack presets: 0 is the smallest, 1 the middle and 2
			// the largest. It must be set before UpdateStartingStacks, which reads it.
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

		/// <summary>
		/// Updates NumberOfPlayersRange based on NumberOfPlayers.
		/// </summary>
		private void			UpdateNumberOfPlayersRange()
		{
			int[] range = null;
			// Searches from the largest range down and stops before index 0. Any count below 5
			// therefore falls back to 2-4, 10 maps to 8-11, and anything above 18 still maps to
			// 16-18.
			for (int i = NumberOfPlayersRanges.Length - 1; i > 0; i--)
			{
				var r = NumberOfPlayersRanges[i];
				if (NumberOfPlayers >= r[0])
				{
					range = NumberOfPlayersRanges[i];
					break;
				}
			}
			NumberOfPlayersRange = range ?? NumberOfPlayersRanges[0];
		}

		#endregion
		#region OnSmallestChipChanged <!--sep-->

		/// <summary>
		/// Called when SmallestChip changes.
		/// </summary>
		private void			OnSmallestChipChanged()
		{
			UpdateStartingStacks();
		}

		#endregion
		#region UpdateStartingStacks <!--sep-->

		/// <summary>
		/// Updates StartingStackSizes and StartingStack.
		/// </summary>
		private void			UpdateStartingStacks()
		{
			// Get starting stack sizes for current chip size, default to 25s.
			if (!XLog.Assert(StartingStackSizesArray.TryGetValue(SmallestChip, out var startingStackSizes), "Invalid SmallestChip/StartingStackSizesArray"))
			{
				// An unknown chip falls back to the 25 presets, so StartingStackSizes is never
				// null after this call.
				startingStackSizes = StartingStackSizes25;
			}
			StartingStackSizes = startingStackSizes;

			// Maintain selected starting stack index.
			if (_selectedStartingStackIndex >= 0 && _selectedStartingStackIndex < startingStackSizes.Length)
			{
				// Keeps the same column (small, middle or large) when the smallest chip changes.
				// For example, the middle preset moves from 5000 to 10000 when switching from 25
				// to 50 chips.
				StartingStack = startingStackSizes[_selectedStartingStackIndex];
			}
		}

		#endregion
		#region OnStartingStackChanged <!--sep-->

		/// <summary>
		/// Called when StartingStack changes.
		/// </summary>
		private void			OnStartingStackChanged()
		{
			// Get starting stack sizes for current chip size, default to 25s.
			if (!XLog.Assert(StartingStackSizesArray.TryGetValue(SmallestChip, out var startingStackSizes), "Invalid SmallestChip/StartingStackSizesArray"))
			{
				startingStackSizes = StartingStackSizes25;
			}

			// Update selected starting stack index when a different value is manually selected.
			for (int i = 0; i < startingStackSizes.Length; i++)
			{
				if (startingStackSizes[i] == StartingStack)
				{
					_selectedStartingStackIndex = i;
					break;
				}
			}
		}

		#endregion
	}
}

using BrameVan.BlindsAreUp.Features.QuickSetup.Models;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.QuickSetup.Models;

//======================================================================================================================
public class QuickSetupModel : XObject
{
	/// <summary>
	/// Static fields initialise in order before this body runs, so the arrays used here are already
	/// filled.
	/// </summary>
	static QuickSetupModel()
	{
		NumberOfPlayersStrings = new string[NumberOfPlayersRanges.Length];
		int index = 0;
		foreach (int[] range in NumberOfPlayersRanges)
		{
			// A range whose ends are equal gets a single number as its label; otherwise it is
			// shown as "low-high".
			if (range[0] == range[1])
				NumberOfPlayersStrings[index] = range[0].ToString("N");
			else
				NumberOfPlayersStrings[index] = $"{range[0]}-{range[1]}";
			index++;
		}

		StartingStackSizesArray = new()
		{
			[1] = StartingStackSizes1,
			[5] = StartingStackSizes5,
			[10] = StartingStackSizes10,
			[25] = StartingStackSizes25,
			[50] = StartingStackSizes50,
			[100] = StartingStackSizes100,
		};

		List<int> allSizes = new();
		foreach (int smallestChip in SmallestChipValues)
		{
			// Every entry of SmallestChipValues needs a key here, or the lookup throws while the
			// type initialises.
			foreach (int size in StartingStackSizesArray[smallestChip])
			{
				if (!allSizes.Contains(size))
					allSizes.Add(size);
			}
		}
		// Merges the per-chip sizes without duplicates, e.g. 1000 and 2000 appear in both the 5
		// and 10 lists but only once here.
		allSizes.Sort();
		StartingStackAllSizes = allSizes.ToArray();

		ChipSetArray = new()
		{
			[1] = ChipSet1,
			[5] = ChipSet5,
			[10] = ChipSet10,
			[25] = ChipSet25,
			[50] = ChipSet50,
			[100] = ChipSet100,
		};
	}

	public QuickSetupModel(XPagesViewModel pages)
	{
		_blindsModel = pages.BlindsModel;
		_startingStackCalculatorModel = _blindsModel.StartingStackCalculatorModel;
		_payCalc = _blindsModel.PayoutCalculatorModel;
		RunTourneyPageModel = pages.RunTourneyPageModel;

		// These are derived from GameType and SmallestChip, so they are rebuilt on each start
		// instead of being stored.
		DontSaveProperty(nameof(StartingStackSizes));
		DontSaveProperty(nameof(FormatChipValuesAsCurrency));
		DontSaveProperty(nameof(FormatChipValuesAs100ths));
		
		// Defaults are set first so any value missing from saved settings keeps its default after
		// Load.
		ResetToDefaults();
		Load();
		
		FormatChipValuesAsCurrency = GameType == GameType.Cash || GameType == GameType.MicroStakes;
		FormatChipValuesAs100ths = GameType == GameType.MicroStakes;
		
		Bind(nameof(GameType), OnGameTypeChanged);
		BindAndRunNow(nameof(NumberOfPlayers), UpdateNumberOfPlayersRange);
		BindAndRunNow(nameof(SmallestChip), OnSmallestChipChanged);
		BindAndRunNow(nameof(StartingStack), OnStartingStackChanged);
		
		// Created last, so IsLoading stays true through loading and the bindings above, and none
		// of that starts a save.
		_delayedSave = new(Save, 500, dispatcherPriority: true, periodic: false);
	}

	private bool IsLoading => _delayedSave == null;

	//------------------------------------------------------------------------------------------------------------------
	// Game options
	
	public static readonly string[] GameTypeStrings =
	[
		"Normal", "Turbo", "Deep\nStack", "Cash", "Micro\nStakes"
	];
	public static readonly GameType[] GameTypeValues =
	[
		GameType.Normal, GameType.Turbo, GameType.DeepStack, GameType.Cash, GameType.MicroStakes
	];
	public static readonly string[] NumberOfPlayersStrings;
	public static readonly int[][] NumberOfPlayersRanges =
	[
		[2, 4], 
		[5, 7],
		[8, 11],
		[12, 15],
		[16, 18],
	];
	/// <summary>
	/// Each value is the player count a range choice stores, and it lies inside the matching entry
	/// of NumberOfPlayersRanges.
	/// </summary>
	public static readonly int[] NumberOfPlayersValues =
	[
		3, 6, 10, 15, 18,
	];
	public static readonly string[] GameLengthStrings =
	[
		"90 Mins", "3 Hours", "4 Hours", "5 Hours"
	];
	public static readonly int[] GameLengthValues =
	[
		90, 180, 240, 300
	];
	public static readonly string[] LevelLengthStrings =
	[
		"10 Mins", "15 Mins", "20 Mins", "30 Mins"
	];
	public static readonly int[] LevelLengthValues =
	[
		10, 15, 20, 30
	];
	public static readonly int[] SmallestChipValues =
	[
		1, 5, 10, 25, 50, 100
	];
	
	public GameType GameType
	{
		get => Get(GameType.Normal);
		set => Set(value);
	}

	public int NumberOfPlayers
	{
		get => GetInt(0);
		set => Set(value);
	}

	public int GameLengthMins
	{
		get => GetInt(0);
		set => Set(value);
	}

	public int LevelLengthMins
	{
		get => GetInt(0);
		set => Set(value);
	}

	public int SmallestChip
	{
		get => GetInt(0);
		set => Set(value);
	}

	public int StartingStack
	{
		get => GetInt(0);
		set => Set(value);
	}

	public AnteType AnteType
	{
		get => Get(AnteType.None);
		set => Set(value);
	}

	public static readonly int[] StartingStackSizes1 = [100, 200, 400];
	public static readonly int[] StartingStackSizes5 = [500, 1000, 2000];
	public static readonly int[] StartingStackSizes10 = [1000, 2000, 4000];
	public static readonly int[] StartingStackSizes25 = [3000, 5000, 10000];
	public static readonly int[] StartingStackSizes50 = [5000, 10000, 20000];
	public static readonly int[] StartingStackSizes100 = [10000, 20000, 40000];
	public static readonly Dictionary<int, int[]> StartingStackSizesArray;
	public int[] StartingStackSizes
	{
		get => Get<int[]>(null);
		set => Set(value);
	}
	
	public static readonly int[] StartingStackAllSizes;
	
	public bool FormatChipValuesAsCurrency
	{
		get => GetBool(false);
		set => Set(value);
	}
	
	public bool FormatChipValuesAs100ths
	{
		get => GetBool(false);
		set => Set(value);
	}
	
	public static readonly int[] ChipSet1 = [1, 5, 10, 25, 100];
	public static readonly int[] ChipSet5 = [5, 10, 25, 100, 500];
	public static readonly int[] ChipSet10 = [10, 20, 50, 100, 500];
	public static readonly int[] ChipSet25 = [25, 100, 500, 1000, 5000];
	public static readonly int[] ChipSet50 = [50, 100, 500, 1000, 5000];
	public static readonly int[] ChipSet100 = [100, 500, 1000, 5000, 10000];
	public static readonly Dictionary<int, int[]> ChipSetArray;

	public readonly XChipList ChipList = new(false);
	
	public static readonly string[] AnteStrings = [
		"None", "Per Player", "Big Blind"
	];
	public static readonly AnteType[] AnteValues = [
		AnteType.None, AnteType.Normal, AnteType.BigBlind
	];
	
	//------------------------------------------------------------------------------------------------------------------

	public void ResetToDefaults()
	{
		GameType = GameType.Normal;
		NumberOfPlayers = 10;
		GameLengthMins = 240;
		LevelLengthMins = 20;
		SmallestChip = 25;
		StartingStack = 5000;
		AnteType = AnteType.None;
	}
	
	public async Task DoQuickSetup()
	{
		// Antes are on for any ante choice except None; the big-blind ante flag is set only for
		// the Big Blind choice.
		XBlindSchedule newBlindSchedule = await _blindsModel.ScheduleGenerator.QuickSetupAsync(NumberOfPlayers, GameLengthMins, SmallestChip, StartingStack, LevelLengthMins, AnteType != AnteType.None, AnteType == AnteType.BigBlind, FormatChipValuesAsCurrency, FormatChipValuesAs100ths);
		
		_blindsModel.CopyScheduleAndNotify(newBlindSchedule);
		// Rebuilds the schedule name with the player range in front, e.g. "8-11 players, "
		// followed by the generated name.
		string setupInfo = $"{NumberOfPlayersRange[0]}-{NumberOfPlayersRange[1]} players, {newBlindSchedule.Name}";
		_blindsModel.BlindSchedule.Name = setupInfo;
		_blindsModel.BlindSchedule.Description = newBlindSchedule.Description;
		_blindsModel.NotifyScheduleInfoChanged();
		
		_blindsModel.UseLevelLengthsFromSchedule = true;
		_blindsModel.PauseAfterEveryLevel = false;
		_blindsModel.StackSizes.CopyFrom(newBlindSchedule.ChipStacks);
		_blindsModel.BlindSchedule.FormatChipValuesAsCurrency = FormatChipValuesAsCurrency;
		_blindsModel.BlindSchedule.FormatChipValuesAs100ths = FormatChipValuesAs100ths;
		if (XLog.Assert(ChipSetArray.TryGetValue(SmallestChip, out int[] chipSet), "DoQuickSetup", nameof(DoQuickSetup)))
		{
			_blindsModel.ChipList.AddMissingAndSelect(chipSet);
		}
		
		_startingStackCalculatorModel.AutoCalcStartingStack = true;
		_startingStackCalculatorModel.StartingStackSize = StartingStack;
		_startingStackCalculatorModel.PlayerCount = NumberOfPlayers;
		_startingStackCalculatorModel.EnableRebuysAddons = false;
		_startingStackCalculatorModel.RebuysAddonsCount = NumberOfPlayers;
		_startingStackCalculatorModel.EarlyBirdBonusChips = 0;
		_startingStackCalculatorModel.IncludeColorUpChips = true;
		_startingStackCalculatorModel.NumberOfChipValuesToUse = CalcNumberOfChipValuesToUse(StartingStack, SmallestChip);
		_startingStackCalculatorModel.ChipCountWeight = 2;
		
		// Update Payout Calculator
		XDecimal<DecimalParams2> buyinAmount = 0;
		if (GameType == GameType.Cash)
		{
			buyinAmount = StartingStack;
		}
		else if (GameType == GameType.MicroStakes)
		{
			// Micro stakes treat chips as hundredths, e.g. a 5000 stack gives a buy-in of 50.
			buyinAmount = StartingStack / 100;
		}
		else
		{
			// Other game types keep the current buy-in unless it is below 10, in which case it is
			// raised to 10.
			if (_payCalc.BuyinAmount < 10)
				buyinAmount = 10;
		}
		if (buyinAmount > 0)
		{
			_payCalc.BuyinAmount = buyinAmount;
			_payCalc.RebuyAmount = buyinAmount;
			_payCalc.AddOnAmount = buyinAmount;
		}
		else
			buyinAmount = _payCalc.BuyinAmount;
		// Keeps the rounding step no larger than the buy-in, and at least 10 once the buy-in is
		// above 10.
		if (_payCalc.RoundToNearest > buyinAmount)
		{
			_payCalc.RoundToNearest = buyinAmount;
		}
		else if (buyinAmount > 10 && _payCalc.RoundToNearest < 10)
		{
			_payCalc.RoundToNearest = 10;
		}
		_payCalc.FormatMoneyAmountsAsCurrency = true;
		_payCalc.ShowTournamentView = true;
		if (!_payCalc.AutoPrizeCountActive)
		{
			// Only set the prize count if AutoPrizeCount is not active, since PrizeCount won't take effect if AutoPrizeCount is active
			if (NumberOfPlayers >= 16)
				_payCalc.UserChangesPrizeCountTo(4);
			else if (NumberOfPlayers >= 7)
				_payCalc.UserChangesPrizeCountTo(3);
			else if (NumberOfPlayers >= 5)
				_payCalc.UserChangesPrizeCountTo(2);
			else
				_payCalc.UserChangesPrizeCountTo(1);
		}

		_blindsModel.SaveCurrentSchedule();
		_blindsModel.NotifyQuickSetupfinished();
	}
	
	public void UpdateChipList()
	{
		ChipList.ReplaceWithCopyOf(_blindsModel.ChipList);
		if (!XLog.Assert(ChipSetArray.TryGetValue(SmallestChip, out int[] chipSet), "UpdateChipList", nameof(UpdateChipList)))
			return;
		ChipList.AddMissingAndSelect(chipSet);
	}
	
	public static int[] CalcStartingStackChipCounts(int startingStack, int[] chipValues)
	{
		XStartingStackCalculatorModel calc = new(null, false)
		{
			StartingStackSize = startingStack,
			NumberOfChipValuesToUse = CalcNumberOfChipValuesToUse(startingStack, chipValues[0]),
			ChipCountWeight = 2,
			EarlyBirdBonusChips = 0,
			AutoCalcStartingStack = true,
		};
		// The counts start as zeros and are then filled in by the calculator.
		calc.SetChipValuesAndCounts(chipValues, new int[chipValues.Length], true);
		return calc.StartingStackChipCounts;
	}

	/// <summary>
	/// Uses 5 chip values for stacks above the middle size offered for the smallest chip, e.g.
	/// 10000 with a 25 chip, and 4 otherwise. With a 10 chip the middle size itself, 2000, also
	/// gets 5.
	/// </summary>
	public static int CalcNumberOfChipValuesToUse(int startingStack, int smallestChip)
	{
		int numberOfChipValuesToUse = 4;
		if (XLog.Assert(StartingStackSizesArray.TryGetValue(smallestChip, out int[] startingStackSizes), "CalcNumberOfChipValuesToUse", nameof(CalcNumberOfChipValuesToUse))
		    && XLog.Assert(startingStackSizes != null, "CalcNumberOfChipValuesToUse", nameof(CalcNumberOfChipValuesToUse))
		    && XLog.Assert(startingStackSizes.Length >= 3, "CalcNumberOfChipValuesToUse", nameof(CalcNumberOfChipValuesToUse)))
		{
			if (startingStack > startingStackSizes[1])
			{
				numberOfChipValuesToUse = 5;
			}
			else if (smallestChip == 10 && startingStack >= startingStackSizes[1])
			{
				numberOfChipValuesToUse = 5;
			}
		}

		return numberOfChipValuesToUse;
	}

	public string FormatChipValue(long val)
	{
		return XBlindSchedule.FormatChipValue(val, FormatChipValuesAsCurrency, FormatChipValuesAs100ths);
	}
	
	//------------------------------------------------------------------------
	// Persistence
	
	protected override void OnPropertyChanged(string propertyName)
	{
		base.OnPropertyChanged(propertyName);
		if (!IsLoading)
			DelayedSave();
	}
	
	private void DelayedSave()
	{
		_delayedSave?.Start();
	}
	
	private void Load()
	{
		ISettings settings = XPlatform.AppSettings(true);
		RestoreInstanceState(settings, "QuickSetup");
	}
	
	private void Save()
	{
		ISettings settings = XPlatform.AppSettings(true);
		SaveInstanceState(settings, "QuickSetup");
	}
	

	//------------------------------------------------------------------------
	// Event handlers
	
	private void OnGameTypeChanged()
	{
		// Skips the start-up run, so saved game length, level length and stack are not
		// overwritten.
		if (IsLoading)
			return;
			
		int gameLengthMins = GameLengthMins;
		// Leaving Turbo resets its 90-minute length to 4 hours; other lengths are kept.
		if (gameLengthMins == 90)
			gameLengthMins = 240;

		// Level length is raised to at least 20 minutes, except Turbo, which always sets 10.
		int smallLevelLengthMins = Math.Max(LevelLengthMins, 20);
		bool formatAsCurrency = false;
		bool formatAs100ths = false;

		switch (GameType)
		{
			case GameType.Normal:
				_selectedStartingStackIndex = 1;
				break;
			case GameType.Turbo:
				gameLengthMins = 90;
				smallLevelLengthMins = 10;
				_selectedStartingStackIndex = 0;
				break;
			case GameType.DeepStack:
				_selectedStartingStackIndex = 2;
				break;
			case GameType.Cash:
				_selectedStartingStackIndex = 1;
				formatAsCurrency = true;
				break;
			case GameType.MicroStakes:
				_selectedStartingStackIndex = 1;
				formatAsCurrency = true;
				formatAs100ths = true;
				break;
		}
		
		GameLengthMins = gameLengthMins;
		LevelLengthMins = smallLevelLengthMins;
		FormatChipValuesAsCurrency = formatAsCurrency;
		FormatChipValuesAs100ths = formatAs100ths;
		UpdateStartingStacks();
	}
	
	private void UpdateNumberOfPlayersRange()
	{
		int[] numberOfPlayersRange = null;
		// Searches from the largest range down and stops at index 1; a count below 5 falls back to
		// the first range.
		for (int i = NumberOfPlayersRanges.Length - 1; i > 0; i--)
		{
			int[] numberRange = NumberOfPlayersRanges[i];
			if (NumberOfPlayers >= numberRange[0])
			{
				numberOfPlayersRange = NumberOfPlayersRanges[i];
				break;
			}
		}
		NumberOfPlayersRange = numberOfPlayersRange ?? NumberOfPlayersRanges[0];
	}

	private void OnSmallestChipChanged()
	{
		UpdateStartingStacks();
	}

	private void UpdateStartingStacks()
	{
		if (!XLog.Assert(StartingStackSizesArray.TryGetValue(SmallestChip, out int[] newStartingStackSizes), "Invalid SmallestChip/StartingStackSizesArray", nameof(UpdateStartingStacks)))
			newStartingStackSizes = StartingStackSizes25;
		StartingStackSizes = newStartingStackSizes;
		
		// Keeps the same position (small, middle or large) when the smallest chip changes, e.g.
		// middle at chip 25 is 5000 and becomes 10000 at chip 50.
		if (_selectedStartingStackIndex >= 0 && _selectedStartingStackIndex < newStartingStackSizes.Length)
			StartingStack = newStartingStackSizes[_selectedStartingStackIndex];
	}
	
	private void OnStartingStackChanged()
	{
		if (!XLog.Assert(StartingStackSizesArray.TryGetValue(SmallestChip, out int[] startingStackSizes), "Invalid SmallestChip/StartingStackSizesArray", nameof(OnStartingStackChanged)))
			startingStackSizes = StartingStackSizes25;
		// A stack not offered for the current smallest chip leaves the remembered index as it was.
		for (int i = 0; i < startingStackSizes.Length; i++)
		{
			if (startingStackSizes[i] == StartingStack)
			{
				_selectedStartingStackIndex = i;
				break;
			}
		}
	}

	//----------------------------------------------------------------------------
	// Member variables
	//----------------------------------------------------------------------------

	public readonly RunTourneyPageModel RunTourneyPageModel;
	
	private readonly XBlindsModel _blindsModel;
	private readonly XStartingStackCalculatorModel _startingStackCalculatorModel;
	private readonly XPayoutCalculatorModel _payCalc;

	private readonly XDelayedTask _delayedSave;
	private int _selectedStartingStackIndex = -1;
	private int[] NumberOfPlayersRange;
}

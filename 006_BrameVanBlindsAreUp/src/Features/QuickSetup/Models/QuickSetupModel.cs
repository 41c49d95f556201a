/*
 * Holds the Quick Setup choices, saves most of them in app settings under "QuickSetup", and
 * applies them in one step. The constructor sets defaults, loads saved values, derives the
 * chip-format flags from GameType, and binds handlers so that changing the smallest chip keeps the
 * starting stack at the same position in its size list. DoQuickSetup gets a schedule from the
 * blinds model's generator, then pushes it and matching settings into the blinds model, the
 * starting stack calculator and the payout calculator, saving and signalling completion last.
 */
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
public partial class QuickSetupModel : XObject
{

	public QuickSetupModel(XPagesViewModel pages)
	{
		_blindsModel = pages.BlindsModel;
		_startingStackCalculatorModel = _blindsModel.StartingStackCalculatorModel;
		_payCalc = _blindsModel.PayoutCalculatorModel;
		RunTourneyPageModel = pages.RunTourneyPageModel;

		// These three are set from SmallestChip and GameType within this class, so they are kept
		// out of the saved state and recomputed at startup.
		DontSaveProperty(nameof(StartingStackSizes));
		DontSaveProperty(nameof(FormatChipValuesAsCurrency));
		DontSaveProperty(nameof(FormatChipValuesAs100ths));
		
		// Defaults come first so that Load's restored values replace them; the format flags are
		// then computed from whichever GameType is in effect.
		ResetToDefaults();
		Load();
		
		FormatChipValuesAsCurrency = GameType == GameType.Cash || GameType == GameType.MicroStakes;
		FormatChipValuesAs100ths = GameType == GameType.MicroStakes;
		
		Bind(nameof(GameType), OnGameTypeChanged);
		// BindAndRunNow also runs each handler once now. _selectedStartingStackIndex is still -1
		// here, so OnSmallestChipChanged only sets StartingStackSizes and keeps the loaded
		// StartingStack; the StartingStack binding then records its index.
		BindAndRunNow(nameof(NumberOfPlayers), UpdateNumberOfPlayersRange);
		BindAndRunNow(nameof(SmallestChip), OnSmallestChipChanged);
		BindAndRunNow(nameof(StartingStack), OnStartingStackChanged);
		
		// Created last, so a DelayedSave call made before this line finds it null and does
		// nothing.
		_delayedSave = new(Save, 500, runOnUIThread: true);
	}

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
	public static readonly int[] NumberOfPlayersValues =
	[
		3, 6, 10, 15, 18,
	];

	/// <summary>
	/// Three stack choices per smallest chip, smallest first; CalcNumberOfChipValuesToUse compares
	/// against the middle one.
	/// </summary>
	public static readonly int[] StartingStackSizes1 = [100, 200, 400];
	public static readonly int[] StartingStackSizes5 = [500, 1000, 2000];
	public static readonly int[] StartingStackSizes10 = [1000, 2000, 4000];
	public static readonly int[] StartingStackSizes25 = [3000, 5000, 10000];
	public static readonly int[] StartingStackSizes50 = [5000, 10000, 20000];
	public static readonly int[] StartingStackSizes100 = [10000, 20000, 40000];
	public static readonly Dictionary<int, int[]> StartingStackSizesArray;
	
	public static readonly int[] StartingStackAllSizes;
	
	/// <summary>
	/// Denominations added to the chip list for each smallest chip; each set begins with that
	/// chip's own value.
	/// </summary>
	public static readonly int[] ChipSet1 = [1, 5, 10, 25, 100];
	public static readonly int[] ChipSet5 = [5, 10, 25, 100, 500];
	public static readonly int[] ChipSet10 = [10, 20, 50, 100, 500];
	public static readonly int[] ChipSet25 = [25, 100, 500, 1000, 5000];
	public static readonly int[] ChipSet50 = [50, 100, 500, 1000, 5000];
	public static readonly int[] ChipSet100 = [100, 500, 1000, 5000, 10000];
	public static readonly Dictionary<int, int[]> ChipSetArray;
	
	public static readonly string[] AnteStrings = [
		"None", "Per Player", "Big Blind"
	];
	
	//------------------------------------------------------------------------------------------------------------------

	public void ResetToDefaults()
	{
		// 5000 is the middle entry of StartingStackSizes25, the list for the default SmallestChip
		// of 25.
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
		// AnteType becomes two flags: antes on for anything but None, big-blind ante only for
		// BigBlind.
		XBlindSchedule newBlindSchedule = await _blindsModel.ScheduleGenerator.QuickSetupAsync(NumberOfPlayers, GameLengthMins, SmallestChip, StartingStack, LevelLengthMins, AnteType != AnteType.None, AnteType == AnteType.BigBlind, FormatChipValuesAsCurrency, FormatChipValuesAs100ths);
		
		_blindsModel.CopyScheduleAndNotify(newBlindSchedule);
		// Prefixes the generated name with the player range, e.g. a range of {7, 10} turns name N
		// into "7-10 players, N".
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
		// Trace: chip 25 with stack 10000 is above the middle size 5000, so five chip values are
		// used; 5000 gives four.
		_startingStackCalculatorModel.NumberOfChipValuesToUse = CalcNumberOfChipValuesToUse(StartingStack, SmallestChip);
		_startingStackCalculatorModel.ChipCountWeight = 2;
		
		// Update Payout Calculator
		XDecimal<DecimalParams2> buyinAmount = 0;
		// Cash uses the stack as the buy-in, MicroStakes divides it by 100 in integer arithmetic
		// (5000 gives 50), and other types only lift a buy-in below 10 to 10; otherwise
		// buyinAmount stays 0 and the calculator's amounts are kept.
		if (GameType == GameType.Cash)
		{
			buyinAmount = StartingStack;
		}
		else if (GameType == GameType.MicroStakes)
		{
			buyinAmount = StartingStack / 100;
		}
		else
		{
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
		// Keeps RoundToNearest no above the buy-in and, for buy-ins over 10, at least 10: buy-in
		// 50 turns rounding 100 into 50 and rounding 1 into 10.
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
		// Prize count by players: 16 or more gives 4, 7 to 15 gives 3, 5 or 6 gives 2, fewer gives
		// 1.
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
		// Rebuilds this model's ChipList from the blinds model's list, then adds and selects the
		// set for SmallestChip; an unknown SmallestChip leaves just the rebuilt list.
		ChipList.ReplaceWithCopyOf(_blindsModel.ChipList);
		if (!XLog.Assert(ChipSetArray.TryGetValue(SmallestChip, out int[] chipSet), "UpdateChipList", nameof(UpdateChipList)))
			return;
		ChipList.AddMissingAndSelect(chipSet);
	}

	/// <summary>
	/// Returns 5 when the stack is above the middle size for smallestChip, or equal to it for chip
	/// 10 only; otherwise, including a failed lookup, 4. Chip 10 with 2000 gives 5; chip 25 with
	/// 5000 gives 4.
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
	
	private void DelayedSave()
	{
		_delayedSave?.Start();
	}
	
	/// <summary>
	/// Load and Save share the "QuickSetup" key, so they read and write the same stored state.
	/// </summary>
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
	
	private void UpdateNumberOfPlayersRange()
	{
		int[] numberOfPlayersRange = null;
		// Walks down from the last range to index 1 and takes the first whose lower bound is at
		// most NumberOfPlayers; index 0 is never tested and is the fallback for smaller counts.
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
		
		// Keeps the position in the new list: with index 1 chosen, moving SmallestChip from 25 to
		// 100 changes StartingStack from 5000 to 20000. At -1 StartingStack is left as is.
		if (_selectedStartingStackIndex >= 0 && _selectedStartingStackIndex < newStartingStackSizes.Length)
			StartingStack = newStartingStackSizes[_selectedStartingStackIndex];
	}
	
	private void OnStartingStackChanged()
	{
		if (!XLog.Assert(StartingStackSizesArray.TryGetValue(SmallestChip, out int[] startingStackSizes), "Invalid SmallestChip/StartingStackSizesArray", nameof(OnStartingStackChanged)))
			startingStackSizes = StartingStackSizes25;
		// A stack not in the list leaves the previous index in place.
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
	/// <summary>
	/// Lower and upper player count, used to build the schedule name.
	/// </summary>
	private int[] NumberOfPlayersRange;
}

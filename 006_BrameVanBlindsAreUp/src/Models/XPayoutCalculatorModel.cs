/*
 * Works out a tournament's money figures from its settings and counts. RecalcAll turns amounts and
 * counts into totals, a prize pool, a prize count and a prize list, and writes them to the
 * calculated properties. Property changes reach OnPropertyChanged, which recalculates and, for the
 * current schedule, starts a delayed SaveState into the app settings. The _recalculating and
 * _restoring flags and the Loading property keep those writes from re-entering RecalcAll or saving
 * half-set values. RestoreState reads saved values back, and CopyFrom copies another model under
 * Loading before one recalculation. Per-count prize percentages live in the app settings for the
 * current schedule and in a private dictionary for other schedules.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Models.Prizes;
using XLib;

namespace BrameVan.BlindsAreUp.Models
{
	/// <summary>
	/// Money and prizes of a schedule: entry amounts and counts, the prize pool they make, and the
	/// prizes paid from it. The current schedule's model keeps its values in the app settings
	/// ("PayoutCalc." keys); other schedules are saved in their schedule files.
	/// </summary>
	public class XPayoutCalculatorModel : XObject
	{
		/// <summary>
		/// Upper bound on the prize count: ChangePrizeCount clamps to it, SetPercentages rejects
		/// longer lists, and ValidateCustomPlacesPaid sizes the places-paid table to exactly this
		/// many entries.
		/// </summary>
		public const int MaxConfigurablePlacesPaid = 15;

		/// <summary>
		/// Default back color of money totals; TotalBountiesBackColor switches to light yellow when
		/// bounties are subtracted.
		/// </summary>
		public static readonly Color MoneyBackColor = Color.LightGreen;

		/// <summary>
		/// Values offered by the money up/down controls.
		/// </summary>
		public static readonly XDecimal2[] MoneyAmounts = new XDecimal2[]
		{
			0, 0.25, 0.5, 1, 2, 2.5, 5, 10, 15, 20, 25, 30, 40, 50, 75, 100, 150, 200, 250, 300, 400, 500,
			750, 1000, 1500, 2000, 2500, 5000, 10000, 25000, 50000, 100000
		};

		/// <summary>
		/// Every saved key is this prefix plus the property name, both in SaveState and
		/// RestoreState, so renaming a property leaves its saved value unread.
		/// </summary>
		private const string SettingsPrefix = "PayoutCalc.";

		/// <summary>
		/// May be null; then rebuys and add-ons count as unavailable, both in the limits and in the
		/// summary text.
		/// </summary>
		private readonly XChipStackSizes _chipStacks;
		/// <summary>
		/// Decides where state goes: only the current schedule saves to and restores from the app
		/// settings, and reads its percentages from them.
		/// </summary>
		private readonly bool _isCurrentSchedule;
		/// <summary>
		/// Percentages by prize count for a schedule that is not current. Arrays are cloned when
		/// stored, and GetPrizePercentagesFor hands out clones.
		/// </summary>
		private readonly Dictionary<int, XDecimal1[]> _customSchedulePrizePercentages = new Dictionary<int, XDecimal1[]>();
		/// <summary>
		/// Made on the first save request and reused by every later call.
		/// </summary>
		private XDelayedTask _delayedSaveState;
		/// <summary>
		/// Set for the whole of RecalcAll, so the property sets made inside it do not re-enter
		/// RecalcAll through OnPropertyChanged.
		/// </summary>
		private bool _recalculating;
		/// <summary>
		/// Set while the constructor and RestoreState assign properties, so those assignments
		/// neither recalculate nor save.
		/// </summary>
		private bool _restoring;

		public XPayoutCalculatorModel(XChipStackSizes chipStacks, bool isCurrentSchedule, PlayerTrackingMode playerTrackingMode)
		{
			_chipStacks = chipStacks;
			_isCurrentSchedule = isCurrentSchedule;
			// Nothing is saved while the model is built: the current schedule's values are read
			// back by RestoreState.
			_restoring = true;
			PlayerTrackingMode = playerTrackingMode;
			_restoring = false;

			// The chip stack settings feed the rebuy and add-on limits and the summary, so any
			// change of theirs triggers a recalculation.
			if (_chipStacks != null)
				_chipStacks.PropertyChanged += (s, e) => RecalcAll();
			// A change of subscription can turn the automatic prize count on or off.
			if (AppConfig.SubscriptionLevel != null)
				AppConfig.SubscriptionLevel.Changed += RecalcAll;

			// Fills the calculated properties from the defaults, so they hold values before any
			// RestoreState.
			RecalcAll();
		}

		#region Settings

		public PlayerTrackingMode PlayerTrackingMode { get => Get(PlayerTrackingMode.NumbersOnly); set => Set(value); }

		/// <summary>
		/// While true no recalculation or save is made; setting it back to false does not
		/// recalculate, so loaders call RecalcAll afterwards.
		/// </summary>
		public bool Loading { get => GetBool(false); set => Set(value); }

		public bool ShowTournamentView { get => GetBool(true); set => Set(value); }
		public XDecimal2 SimplePrizePoolAmount { get => Get((XDecimal2)100); set => Set(value); }

		public XDecimal2 BuyinAmount { get => Get((XDecimal2)10); set => Set(value); }
		public XDecimal2 RebuyAmount { get => Get((XDecimal2)10); set => Set(value); }
		public XDecimal2 AddOnAmount { get => Get((XDecimal2)10); set => Set(value); }
		public XDecimal2 BountyAmount { get => Get((XDecimal2)5); set => Set(value); }
		public XDecimal2 ExtraAmount { get => Get((XDecimal2)5); set => Set(value); }
		public bool RebuysAddKnockouts { get => GetBool(false); set => Set(value); }

		public bool ShowBounties { get => GetBool(false); set => Set(value); }
		public bool BountiesLinkToBuyIns { get => GetBool(false); set => Set(value); }
		public bool BountiesLinkToRebuys { get => GetBool(false); set => Set(value); }
		public bool BountiesLinkToAddOns { get => GetBool(false); set => Set(value); }
		public bool SubtractBounties { get => GetBool(false); set => Set(value); }

		public bool ShowExtras { get => GetBool(false); set => Set(value); }

		public bool ShowTableFees { get => GetBool(false); set => Set(value); }
		public XDecimal2 TableFeesFixedAmount { get => Get((XDecimal2)0); set => Set(value); }
		public bool TableFeesUsePercentage { get => GetBool(false); set => Set(value); }
		public XDecimal1 TableFeesPercentage { get => Get((XDecimal1)0); set => Set(value); }

		public bool ShowPrizePoolGuaranteed { get => GetBool(false); set => Set(value); }
		public XDecimal2 PrizePoolGuaranteed { get => Get((XDecimal2)0); set => Set(value); }

		public XDecimal2 RoundToNearest { get => Get((XDecimal2)1); set => Set(value); }
		public bool FirstPrizeIsLargest { get => GetBool(true); set => Set(value); }
		public bool FormatMoneyAmountsAsCurrency { get => GetBool(true); set => Set(value); }
		public int PrizePoolInc { get => GetInt(10); set => Set(value); }
		public XDecimal1 PrizePercentInc { get => Get((XDecimal1)1); set => Set(value); }

		public bool AutoPrizeCountSelected { get => GetBool(false); set => Set(value); }
		public bool AutoPrizeIncludeRebuys { get => GetBool(false); set => Set(value); }
		/// <summary>
		/// Selects the places-paid table that the automatic prize count reads.
		/// </summary>
		public XPlacesPaid PlacesPaid { get => Get(XPlacesPaid.Top20pct); set => Set(value); }
		/// <summary>
		/// XPlacesPaidArrays.UpdateCustomPlacesPaid edits this list in place, so the default list
		/// is stored on first read.
		/// </summary>
		public List<int> CustomPlacesPaid
		{
			get
			{
				var customPlacesPaid = Get<List<int>>(null);
				if (customPlacesPaid == null)
				{
					customPlacesPaid = XPlacesPaidArrays.Default;
					// Stored without a change notification, so a first read does not set off a
					// recalculation or a save.
					SetPropertyWithoutNotify(nameof(CustomPlacesPaid), customPlacesPaid);
				}
				return customPlacesPaid;
			}
			set => Set(value);
		}

		/// <summary>
		/// Number of prizes paid; Percentages holds one percentage per prize.
		/// </summary>
		public int PrizeCount { get => GetInt(3); private set => Set(value); }
		/// <summary>
		/// The default is the preset for three prizes, matching PrizeCount's default of 3.
		/// </summary>
		public XDecimal1[] Percentages { get => Get(XPrizePercentages.GetPrizePercentagesPresetDefault(3)); private set => Set(value); }

		#endregion

		#region Counts

		public int Players { get => GetInt(0); set => Set(value); }
		public int Knockouts { get => GetInt(0); set => Set(value); }
		public int Rebuys { get => GetInt(0); set => Set(value); }
		public int AddOns { get => GetInt(0); set => Set(value); }
		public int EarlyBirds { get => GetInt(0); set => Set(value); }
		public int Extras { get => GetInt(0); set => Set(value); }
		/// <summary>
		/// Bounties counted by the user; when bounties are linked, BountiesUserOrLinked counts them
		/// from the linked entries instead.
		/// </summary>
		public int BountiesUser { get => GetInt(0); set => Set(value); }

		public int TotalEntries { get => GetInt(0); private set => Set(value); }
		/// <summary>
		/// Clamped at zero, so more knockouts than players never gives a negative count.
		/// </summary>
		public int PlayersRemaining => Math.Max(0, Players - Knockouts);

		#endregion

		#region Calculated (set by RecalcAll)

		public bool BountiesAreLinked { get => GetBool(false); private set => Set(value); }
		public int BountiesUserOrLinked { get => GetInt(0); private set => Set(value); }
		public string BountiesLinkedString { get => GetString(""); private set => Set(value); }

		/// <summary>
		/// Entries are limited to what the places-paid tables and counters handle.
		/// </summary>
		public int MaxPlayers { get => GetInt(10000); private set => Set(value); }
		/// <summary>
		/// Rebuys: the per-player maximum times the players, or MaxPlayers when there is no
		/// per-player maximum; 0 when rebuys are unavailable.
		/// </summary>
		public int MaxTotalRebuys { get => GetInt(0); private set => Set(value); }
		public int MaxTotalAddOns { get => GetInt(0); private set => Set(value); }
		public int MaxTotalBounties { get => GetInt(0); private set => Set(value); }
		public int MaxExtras { get => GetInt(0); private set => Set(value); }

		public XDecimal2 TotalBuyins { get => Get((XDecimal2)0); private set => Set(value); }
		public XDecimal2 TotalRebuys { get => Get((XDecimal2)0); private set => Set(value); }
		public XDecimal2 TotalAddOns { get => Get((XDecimal2)0); private set => Set(value); }
		public XDecimal2 TotalBounties { get => Get((XDecimal2)0); private set => Set(value); }
		public XDecimal2 TotalExtras { get => Get((XDecimal2)0); private set => Set(value); }
		public string TotalBuyinsString { get => GetString(""); private set => Set(value); }
		public string TotalRebuysString { get => GetString(""); private set => Set(value); }
		public string TotalAddOnsString { get => GetString(""); private set => Set(value); }
		public string TotalBountiesString { get => GetString(""); private set => Set(value); }
		public string TotalExtrasString { get => GetString(""); private set => Set(value); }
		/// <summary>
		/// Bounties taken out of the entries are shown apart from money that adds to the pool.
		/// </summary>
		public Color TotalBountiesBackColor { get => Get(MoneyBackColor); private set => Set(value); }

		/// <summary>
		/// Same value as TotalBounties, which is computed whether or not bounties are subtracted
		/// from the pool.
		/// </summary>
		public XDecimal2 BountyPool => TotalBounties;

		/// <summary>
		/// Collected money less any bounties taken out of it, before table fees.
		/// </summary>
		public XDecimal2 PrizePoolBeforeTableFees { get => Get((XDecimal2)0); private set => Set(value); }
		public XDecimal2 TableFeesPercentageAmount { get => Get((XDecimal2)0); private set => Set(value); }
		public XDecimal2 TableFees { get => Get((XDecimal2)0); private set => Set(value); }

		/// <summary>
		/// The tournament pool after table fees; negative when the fees are more than was collected.
		/// </summary>
		public XDecimal2 TournamentPrizePoolAmount { get => Get((XDecimal2)0); private set => Set(value); }
		public string TournamentPrizePoolAmountString { get => GetString(""); private set => Set(value); }

		/// <summary>
		/// What the house adds to reach the guarantee.
		/// </summary>
		public XDecimal2 PrizePoolOverlay { get => Get((XDecimal2)0); private set => Set(value); }
		public string PrizePoolOverlayString { get => GetString(""); private set => Set(value); }

		/// <summary>
		/// The pool the prizes are paid from: the simple amount, or the tournament pool raised to
		/// any guarantee.
		/// </summary>
		public XDecimal2 PrizePool { get => Get((XDecimal2)0); private set => Set(value); }
		public string PrizePoolString { get => GetString(""); private set => Set(value); }

		public XDecimal2[] PrizeArray { get => Get(new XDecimal2[0]); private set => Set(value); }
		/// <summary>
		/// The prizes as invariant comma-separated amounts.
		/// </summary>
		public string PrizeList { get => GetString(""); private set => Set(value); }

		/// <summary>
		/// Automatic prize counts follow the entries, so they need the tournament view and the
		/// feature.
		/// </summary>
		public bool AutoPrizeCountEnabled { get => GetBool(false); private set => Set(value); }
		/// <summary>
		/// True only when the automatic count is enabled and the user chose it; RecalcAll then sets
		/// the prize count from the entries.
		/// </summary>
		public bool AutoPrizeCountActive { get => GetBool(false); private set => Set(value); }

		#endregion

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			// Changes made by RecalcAll itself, by the constructor or RestoreState, or while
			// loading only notify.
			if (_recalculating || _restoring || Loading) return;
			// Reached only when Loading turns false; loaders such as CopyFrom run RecalcAll and
			// SaveStateDelayed themselves after that.
			if (propertyName == nameof(Loading)) return;

			// Each change recomputes everything, then asks for a delayed save, which returns
			// without saving for schedules that are not current.
			RecalcAll();
			SaveStateDelayed();
		}

		public void RecalcAll()
		{
			// Returns at once when re-entered from its own property sets or while loading. The
			// flag is cleared in finally, so an exception cannot leave recalculation switched off.
			if (_recalculating || Loading) return;
			_recalculating = true;
			try
			{
				// Bounties
				BountiesAreLinked = BountiesLinkToBuyIns || BountiesLinkToRebuys || BountiesLinkToAddOns;
				if (BountiesAreLinked)
				{
					// Example: linked to entries and rebuys, with 20 players and 6 rebuys, gives
					// 26 bounties; BountiesUser is not used while linked.
					BountiesUserOrLinked = (BountiesLinkToBuyIns ? Players : 0) + (BountiesLinkToRebuys ? Rebuys : 0) + (BountiesLinkToAddOns ? AddOns : 0);
					var linked = new List<string>();
					if (BountiesLinkToBuyIns) linked.Add("Entries");
					if (BountiesLinkToRebuys) linked.Add("Rebuys");
					if (BountiesLinkToAddOns) linked.Add("Add-ons");
					BountiesLinkedString = "Bounties are linked to " + string.Join(", ", linked);
				}
				else
				{
					BountiesUserOrLinked = BountiesUser;
					BountiesLinkedString = "";
				}

				// Limits, stored as the player tracking actions read them by name
				var maxPlayers = MaxPlayers;
				MaxPlayers = maxPlayers;
				TotalEntries = Players;
				// Example: a per-player maximum of 2 with 30 players allows 60 rebuys in total.
				MaxTotalRebuys = _chipStacks != null && _chipStacks.RebuysAvailable
					? (_chipStacks.RebuysMaxPerPlayer > 0 ? _chipStacks.RebuysMaxPerPlayer * Players : maxPlayers)
					: 0;
				MaxTotalAddOns = _chipStacks != null && _chipStacks.AddOnsAvailable ? Players : 0;
				MaxTotalBounties = ShowBounties ? maxPlayers : 0;
				MaxExtras = ShowExtras ? maxPlayers : 0;

				// Money collected
				TotalBuyins = (XDecimal2)(BuyinAmount * Players);
				TotalRebuys = (XDecimal2)(RebuyAmount * Rebuys);
				TotalAddOns = (XDecimal2)(AddOnAmount * AddOns);
				// Each total is amount times count, and bounties and extras count only when shown.
				// Example: a bounty of 5 times 26 bounties gives 130.
				TotalBounties = ShowBounties ? (XDecimal2)(BountyAmount * BountiesUserOrLinked) : 0;
				TotalExtras = ShowExtras ? (XDecimal2)(ExtraAmount * Extras) : 0;
				TotalBuyinsString = FormatMoneyAmount(TotalBuyins);
				TotalRebuysString = FormatMoneyAmount(TotalRebuys);
				TotalAddOnsString = FormatMoneyAmount(TotalAddOns);
				TotalBountiesString = FormatMoneyAmount(TotalBounties);
				TotalExtrasString = FormatMoneyAmount(TotalExtras);
				TotalBountiesBackColor = SubtractBounties ? Color.LightYellow : MoneyBackColor;

				// Tournament pool
				var beforeFees = TotalBuyins + TotalRebuys + TotalAddOns + TotalExtras;
				// Bounties are never added to the pool, and with SubtractBounties they are taken
				// out. Example: 200 in buy-ins plus 60 in rebuys, minus 130 in bounties, leaves
				// 130.
				if (ShowBounties && SubtractBounties)
					beforeFees = beforeFees - TotalBounties;
				PrizePoolBeforeTableFees = beforeFees;
				// Worked out in double and cast back, whether or not the percentage is in use.
				// Example: 10% of 130 is 13.
				TableFeesPercentageAmount = (XDecimal2)((double)beforeFees * (double)TableFeesPercentage / 100);
				TableFees = TableFeesUsePercentage ? TableFeesPercentageAmount : TableFeesFixedAmount;
				// Fees apply only when shown, and the result can go negative; for example, a fixed
				// fee of 150 on 130 gives -20.
				TournamentPrizePoolAmount = ShowTableFees ? beforeFees - TableFees : beforeFees;
				TournamentPrizePoolAmountString = FormatMoneyAmount(TournamentPrizePoolAmount);

				// Guarantee
				var overlay = (XDecimal2)0;
				// The overlay is only the shortfall: a guarantee of 500 on a 130 pool adds 370,
				// and a guarantee at or below the pool adds nothing.
				if (ShowPrizePoolGuaranteed && PrizePoolGuaranteed > TournamentPrizePoolAmount)
					overlay = PrizePoolGuaranteed - TournamentPrizePoolAmount;
				PrizePoolOverlay = overlay;
				PrizePoolOverlayString = FormatMoneyAmount(overlay);

				XDecimal2 prizePool;
				if (ShowTournamentView)
				{
					prizePool = TournamentPrizePoolAmount + overlay;
					// A negative tournament pool with no guarantee to cover it pays out from zero
					// rather than from a negative pool.
					if (prizePool < 0) prizePool = 0;
				}
				else
				{
					prizePool = SimplePrizePoolAmount;
				}
				PrizePool = prizePool;
				PrizePoolString = FormatMoneyAmount(prizePool);

				// Prize count
				AutoPrizeCountEnabled = ShowTournamentView && AppConfig.SubscriptionLevel != null && AppConfig.UserHasFeatureAutoPrizeCount;
				AutoPrizeCountActive = AutoPrizeCountEnabled && AutoPrizeCountSelected;
				if (AutoPrizeCountActive)
				{
					// Rebuys count as entries only when AutoPrizeIncludeRebuys is set.
					var entries = Players + (AutoPrizeIncludeRebuys ? Rebuys : 0);
					var placesPaidArray = XPlacesPaidArrays.GetPlacesPaidArray(PlacesPaid, this);
					var count = 1;
					// placesPaidArray[i] is the entry count at which i+1 prizes start, and index 0
					// is skipped, so at least one prize is paid. Example: with a table of 2, 8,
					// 16, 24 and 18 entries, the count becomes 3.
					for (int i = 1; i < placesPaidArray.Length; i++)
					{
						if (entries >= placesPaidArray[i]) count = i + 1;
					}
					// Clamps the count and loads the percentages for it only when it differs from
					// the current one.
					ChangePrizeCount(count);
				}

				// Prizes
				var percentages = Percentages;
				XDecimal2[] prizes;
				// Without a percentage for each prize, every prize is left at zero instead of
				// being calculated from a short list.
				if (percentages == null || percentages.Length < PrizeCount)
					prizes = new XDecimal2[PrizeCount];
				else
					prizes = CalculatePrizeList(PrizeCount, prizePool, percentages);
				var oldPrizes = PrizeArray;
				// The array is replaced only when the prizes differ, so an equal result does not
				// notify listeners.
				if (oldPrizes == null || !XDecimal2.Equals(oldPrizes, prizes))
					PrizeArray = prizes;
				// PrizeList is rewritten on every recalculation, even when PrizeArray was kept.
				PrizeList = prizes.ToInvariantCsv();
			}
			finally
			{
				_recalculating = false;
			}
		}

		public XDecimal2[] CalculatePrizeList(int prizeCount, XDecimal2 prizePool, XDecimal1[] percentages)
		{
			// FirstPrizeIsLargest chooses which PrizeMoneyUtils routine splits the pool; both get
			// the same count, pool, percentages and RoundToNearest step.
			if (FirstPrizeIsLargest)
				return PrizeMoneyUtils.CalculatePrizeList_Version3(prizeCount, prizePool, percentages, RoundToNearest);
			return PrizeMoneyUtils.CalculatePrizeList_Version1b(prizeCount, prizePool, percentages, RoundToNearest);
		}

		public string FormatMoneyAmount(XDecimal2 amount)
		{
			// Every money string goes through here, so toggling FormatMoneyAmountsAsCurrency
			// changes them all on the next recalculation.
			return FormatMoneyAmountsAsCurrency ? amount.ToCurrencyString() : amount.ToFormattedString();
		}

		#region Prize count and percentages

		private void ChangePrizeCount(int prizeCount)
		{
			// Counts out of range are clamped, not rejected, so the automatic count stays within 1
			// to MaxConfigurablePlacesPaid.
			if (prizeCount < 1) prizeCount = 1;
			if (prizeCount > MaxConfigurablePlacesPaid) prizeCount = MaxConfigurablePlacesPaid;
			// RecalcAll calls this on every pass while the count is automatic. This early return
			// keeps edited percentages when neither the count nor the length of Percentages has
			// changed.
			if (prizeCount == PrizeCount && Percentages != null && Percentages.Length == prizeCount) return;

			// The count goes first, so whoever follows Percentages reads it with its count.
			PrizeCount = prizeCount;
			Percentages = GetPrizePercentagesFor(prizeCount);
		}

		private XDecimal1[] GetPrizePercentagesFor(int prizeCount)
		{
			// Copies, so the presets and stored lists are never changed through Percentages.
			XDecimal1[] percentages;
			// Current schedule: the percentages stored in the app settings. Other schedules: their
			// own stored list, or the preset for that count when there is none.
			if (_isCurrentSchedule)
				percentages = XPrizePercentages.GetPrizePercentages(XPlatform.AppSettings(true), prizeCount);
			else if (!_customSchedulePrizePercentages.TryGetValue(prizeCount, out percentages))
				percentages = XPrizePercentages.GetPrizePercentagesPresetDefault(prizeCount);
			// A null from either source stays null rather than throwing.
			return (XDecimal1[])percentages?.Clone();
		}

		public void UserChangesPrizeCountTo(int prizeCount)
		{
			ChangePrizeCount(prizeCount);
		}

		public void UserSetsPercentageTo(int prizeIndex, XDecimal1 percentage)
		{
			// Edits a copy, so Percentages is replaced rather than changed in place, and the
			// property change is raised.
			var percentages = GetCurrentPercentagesArray().ToArray();
			// An index outside the current list is logged and ignored.
			if (!XLog.Assert(prizeIndex >= 0 && prizeIndex < percentages.Length, nameof(prizeIndex), nameof(UserSetsPercentageTo))) return;

			percentages[prizeIndex] = percentage;
			// The adjusted array is stored for this count before it becomes Percentages, so
			// switching back to this count later reloads the edit.
			XPrizePercentages.AdjustPercentages(percentages, percentages.Length);
			SetCustomSchedulePrizePercentages(percentages.Length, percentages);
			Percentages = percentages;
		}

		public void UserAppliesPresetPercentages(XDecimal1[] percentages)
		{
			// A null or empty preset is ignored.
			if (percentages == null || percentages.Length == 0) return;
			SetPercentages(percentages);
			SetCustomSchedulePrizePercentages(percentages.Length, percentages);
		}

		/// <summary>
		/// Sets the prize count to the number of percentages given.
		/// </summary>
		public void SetPercentages(IEnumerable<XDecimal1> percentages)
		{
			// Counts outside 1 to MaxConfigurablePlacesPaid are ignored. PrizeCount is set before
			// Percentages, in the same order as ChangePrizeCount.
			var array = percentages.ToArray();
			if (array.Length < 1 || array.Length > MaxConfigurablePlacesPaid) return;
			PrizeCount = array.Length;
			Percentages = array;
		}

		/// <summary>
		/// Percentages kept for one prize count: the app settings' for the current schedule, the
		/// schedule's own otherwise.
		/// </summary>
		public void SetCustomSchedulePrizePercentages(int prizeCount, XDecimal1[] percentages)
		{
			// A list whose length does not match the count is dropped.
			if (percentages == null || percentages.Length != prizeCount) return;
			if (_isCurrentSchedule)
				XPrizePercentages.SavePrizePercentages(prizeCount, percentages);
			else
				_customSchedulePrizePercentages[prizeCount] = (XDecimal1[])percentages.Clone();
		}

		public Dictionary<int, XDecimal1[]> GetAllPrizePercentages()
		{
			if (_isCurrentSchedule)
				return XPrizePercentages.GetAllPrizePercentages();
			// A new dictionary, though the arrays in it are the stored ones.
			return new Dictionary<int, XDecimal1[]>(_customSchedulePrizePercentages);
		}

		public List<XDecimal1> GetCurrentPercentagesArray()
		{
			var percentages = Percentages;
			// A copy that callers can edit, or null when Percentages is null.
			return percentages == null ? null : new List<XDecimal1>(percentages);
		}

		public List<int> ValidateCustomPlacesPaid(List<int> customPlacesPaid)
		{
			// Example: 1, 5, 5 becomes 2, 5, 6, with the rest taken from the default table and
			// each entry raised above the one before it.
			var result = customPlacesPaid == null ? new List<int>() : new List<int>(customPlacesPaid);
			var defaults = XPlacesPaidArrays.Default;
			// One entry count per prize count; missing ones come from the default table, and each
			// must be above the one before it.
			for (int i = result.Count; i < MaxConfigurablePlacesPaid; i++)
				result.Add(defaults[i]);
			if (result.Count > MaxConfigurablePlacesPaid)
				result.RemoveRange(MaxConfigurablePlacesPaid, result.Count - MaxConfigurablePlacesPaid);
			if (result[0] < 2) result[0] = 2;
			for (int i = 1; i < result.Count; i++)
			{
				if (result[i] <= result[i - 1]) result[i] = result[i - 1] + 1;
			}
			return result;
		}

		public string CustomPlacesPaidToString()
		{
			var customPlacesPaid = CustomPlacesPaid;
			return customPlacesPaid == null ? "" : string.Join(",", customPlacesPaid);
		}

		#endregion

		public void SetTableFeesFixedAmount(XDecimal2 amount)
		{
			// Setting a fixed amount also switches the fee mode to fixed, so the amount entered
			// takes effect.
			TableFeesUsePercentage = false;
			TableFeesFixedAmount = amount;
		}

		public void ResetCounts()
		{
			// Each assignment recalculates and requests a save on its own unless the caller has
			// set Loading first.
			Players = 0;
			Knockouts = 0;
			Rebuys = 0;
			AddOns = 0;
			EarlyBirds = 0;
			Extras = 0;
			BountiesUser = 0;
		}

		/// <summary>
		/// Copies the settings and percentages of another schedule; the counts of the game in play
		/// stay.
		/// </summary>
		public void CopyFrom(XPayoutCalculatorModel source)
		{
			// The previous Loading value is restored rather than cleared, so a CopyFrom inside
			// another load keeps that load in force.
			var loading = Loading;
			Loading = true;
			try
			{
				ShowTournamentView = source.ShowTournamentView;
				SimplePrizePoolAmount = source.SimplePrizePoolAmount;
				BuyinAmount = source.BuyinAmount;
				RebuyAmount = source.RebuyAmount;
				AddOnAmount = source.AddOnAmount;
				BountyAmount = source.BountyAmount;
				ExtraAmount = source.ExtraAmount;
				RebuysAddKnockouts = source.RebuysAddKnockouts;
				ShowBounties = source.ShowBounties;
				BountiesLinkToBuyIns = source.BountiesLinkToBuyIns;
				BountiesLinkToRebuys = source.BountiesLinkToRebuys;
				BountiesLinkToAddOns = source.BountiesLinkToAddOns;
				SubtractBounties = source.SubtractBounties;
				ShowExtras = source.ShowExtras;
				ShowTableFees = source.ShowTableFees;
				TableFeesFixedAmount = source.TableFeesFixedAmount;
				TableFeesUsePercentage = source.TableFeesUsePercentage;
				TableFeesPercentage = source.TableFeesPercentage;
				ShowPrizePoolGuaranteed = source.ShowPrizePoolGuaranteed;
				PrizePoolGuaranteed = source.PrizePoolGuaranteed;
				RoundToNearest = source.RoundToNearest;
				FirstPrizeIsLargest = source.FirstPrizeIsLargest;
				FormatMoneyAmountsAsCurrency = source.FormatMoneyAmountsAsCurrency;
				AutoPrizeCountSelected = source.AutoPrizeCountSelected;
				AutoPrizeIncludeRebuys = source.AutoPrizeIncludeRebuys;
				PlacesPaid = source.PlacesPaid;
				// Copied into a new list, so later in-place edits of one model's places-paid list
				// do not reach the other.
				CustomPlacesPaid = source.CustomPlacesPaid == null ? null : new List<int>(source.CustomPlacesPaid);

				// For the current schedule these per-count lists are written into the app
				// settings. SetPercentages then sets the current count and percentages last.
				foreach (var pair in source.GetAllPrizePercentages())
					SetCustomSchedulePrizePercentages(pair.Key, pair.Value);
				SetPercentages(source.GetCurrentPercentagesArray());
			}
			finally
			{
				Loading = loading;
			}
			// One recalculation and save after all the copies, since the assignments above were
			// made under Loading.
			RecalcAll();
			SaveStateDelayed();
		}

		#region Save and restore (current schedule)

		public void SaveStateDelayed()
		{
			// Only the current schedule saves, and never during a restore or a load, when some
			// values are still unset.
			if (!_isCurrentSchedule || _restoring || Loading) return;
			if (_delayedSaveState == null)
				_delayedSaveState = new XDelayedTask(SaveState, 1000);
			_delayedSaveState.Start();
		}

		public void DoPendingSaves()
		{
			// Runs a save that is still waiting right away instead of after its delay.
			_delayedSaveState?.RunNowIfPending();
		}

		private void SaveState()
		{
			if (!_isCurrentSchedule) return;
			var settings = XPlatform.AppSettings(true);
			var p = SettingsPrefix;

			// Money amounts go through XMoney's money and percent helpers, and the other values
			// through the plain setters. Each key is SettingsPrefix plus the property name,
			// matching RestoreState.
			settings.SetBoolean(p + nameof(ShowTournamentView), ShowTournamentView);
			XMoney.SetMoneyInt(settings, p + nameof(SimplePrizePoolAmount), SimplePrizePoolAmount);
			XMoney.SetMoneyInt(settings, p + nameof(BuyinAmount), BuyinAmount);
			XMoney.SetMoneyInt(settings, p + nameof(RebuyAmount), RebuyAmount);
			XMoney.SetMoneyInt(settings, p + nameof(AddOnAmount), AddOnAmount);
			XMoney.SetMoneyInt(settings, p + nameof(BountyAmount), BountyAmount);
			XMoney.SetMoneyInt(settings, p + nameof(ExtraAmount), ExtraAmount);
			settings.SetBoolean(p + nameof(RebuysAddKnockouts), RebuysAddKnockouts);
			settings.SetBoolean(p + nameof(ShowBounties), ShowBounties);
			settings.SetBoolean(p + nameof(BountiesLinkToBuyIns), BountiesLinkToBuyIns);
			settings.SetBoolean(p + nameof(BountiesLinkToRebuys), BountiesLinkToRebuys);
			settings.SetBoolean(p + nameof(BountiesLinkToAddOns), BountiesLinkToAddOns);
			settings.SetBoolean(p + nameof(SubtractBounties), SubtractBounties);
			settings.SetBoolean(p + nameof(ShowExtras), ShowExtras);
			settings.SetBoolean(p + nameof(ShowTableFees), ShowTableFees);
			XMoney.SetMoneyInt(settings, p + nameof(TableFeesFixedAmount), TableFeesFixedAmount);
			settings.SetBoolean(p + nameof(TableFeesUsePercentage), TableFeesUsePercentage);
			XMoney.SetPercent(settings, p + nameof(TableFeesPercentage), TableFeesPercentage);
			settings.SetBoolean(p + nameof(ShowPrizePoolGuaranteed), ShowPrizePoolGuaranteed);
			XMoney.SetMoneyInt(settings, p + nameof(PrizePoolGuaranteed), PrizePoolGuaranteed);
			XMoney.SetMoneyInt(settings, p + nameof(RoundToNearest), RoundToNearest);
			settings.SetBoolean(p + nameof(FirstPrizeIsLargest), FirstPrizeIsLargest);
			settings.SetBoolean(p + nameof(FormatMoneyAmountsAsCurrency), FormatMoneyAmountsAsCurrency);
			settings.SetInt(p + nameof(PrizePoolInc), PrizePoolInc);
			XMoney.SetPercent(settings, p + nameof(PrizePercentInc), PrizePercentInc);
			settings.SetBoolean(p + nameof(AutoPrizeCountSelected), AutoPrizeCountSelected);
			settings.SetBoolean(p + nameof(AutoPrizeIncludeRebuys), AutoPrizeIncludeRebuys);
			// The enum is saved by name and parsed back with Enum.TryParse; the custom table is
			// saved as comma-separated integers.
			settings.SetString(p + nameof(PlacesPaid), PlacesPaid.ToString());
			settings.SetString(p + nameof(CustomPlacesPaid), CustomPlacesPaidToString());

			settings.SetInt(p + nameof(Players), Players);
			settings.SetInt(p + nameof(Knockouts), Knockouts);
			settings.SetInt(p + nameof(Rebuys), Rebuys);
			settings.SetInt(p + nameof(AddOns), AddOns);
			settings.SetInt(p + nameof(EarlyBirds), EarlyBirds);
			settings.SetInt(p + nameof(Extras), Extras);
			settings.SetInt(p + nameof(BountiesUser), BountiesUser);

			// Percentages are saved only when their length matches PrizeCount, and they are stored
			// per count, where GetPrizePercentagesFor reads them back.
			settings.SetInt(p + nameof(PrizeCount), PrizeCount);
			var percentages = Percentages;
			if (percentages != null && percentages.Length == PrizeCount)
				XPrizePercentages.SavePrizePercentages(PrizeCount, percentages);
		}

		public void RestoreState()
		{
			if (!_isCurrentSchedule) return;
			var settings = XPlatform.AppSettings(true);
			var p = SettingsPrefix;

			_restoring = true;
			try
			{
				// Each read passes the current value as its default.
				ShowTournamentView = settings.GetBoolean(p + nameof(ShowTournamentView), ShowTournamentView);
				SimplePrizePoolAmount = XMoney.GetMoneyInt(settings, p + nameof(SimplePrizePoolAmount), SimplePrizePoolAmount);
				BuyinAmount = XMoney.GetMoneyInt(settings, p + nameof(BuyinAmount), BuyinAmount);
				RebuyAmount = XMoney.GetMoneyInt(settings, p + nameof(RebuyAmount), RebuyAmount);
				AddOnAmount = XMoney.GetMoneyInt(settings, p + nameof(AddOnAmount), AddOnAmount);
				BountyAmount = XMoney.GetMoneyInt(settings, p + nameof(BountyAmount), BountyAmount);
				ExtraAmount = XMoney.GetMoneyInt(settings, p + nameof(ExtraAmount), ExtraAmount);
				RebuysAddKnockouts = settings.GetBoolean(p + nameof(RebuysAddKnockouts), RebuysAddKnockouts);
				ShowBounties = settings.GetBoolean(p + nameof(ShowBounties), ShowBounties);
				BountiesLinkToBuyIns = settings.GetBoolean(p + nameof(BountiesLinkToBuyIns), BountiesLinkToBuyIns);
				BountiesLinkToRebuys = settings.GetBoolean(p + nameof(BountiesLinkToRebuys), BountiesLinkToRebuys);
				BountiesLinkToAddOns = settings.GetBoolean(p + nameof(BountiesLinkToAddOns), BountiesLinkToAddOns);
				SubtractBounties = settings.GetBoolean(p + nameof(SubtractBounties), SubtractBounties);
				ShowExtras = settings.GetBoolean(p + nameof(ShowExtras), ShowExtras);
				ShowTableFees = settings.GetBoolean(p + nameof(ShowTableFees), ShowTableFees);
				TableFeesFixedAmount = XMoney.GetMoneyInt(settings, p + nameof(TableFeesFixedAmount), TableFeesFixedAmount);
				TableFeesUsePercentage = settings.GetBoolean(p + nameof(TableFeesUsePercentage), TableFeesUsePercentage);
				TableFeesPercentage = XMoney.GetPercent(settings, p + nameof(TableFeesPercentage), TableFeesPercentage);
				ShowPrizePoolGuaranteed = settings.GetBoolean(p + nameof(ShowPrizePoolGuaranteed), ShowPrizePoolGuaranteed);
				PrizePoolGuaranteed = XMoney.GetMoneyInt(settings, p + nameof(PrizePoolGuaranteed), PrizePoolGuaranteed);
				RoundToNearest = XMoney.GetMoneyInt(settings, p + nameof(RoundToNearest), RoundToNearest);
				FirstPrizeIsLargest = settings.GetBoolean(p + nameof(FirstPrizeIsLargest), FirstPrizeIsLargest);
				FormatMoneyAmountsAsCurrency = settings.GetBoolean(p + nameof(FormatMoneyAmountsAsCurrency), FormatMoneyAmountsAsCurrency);
				PrizePoolInc = settings.GetInt(p + nameof(PrizePoolInc), PrizePoolInc);
				PrizePercentInc = XMoney.GetPercent(settings, p + nameof(PrizePercentInc), PrizePercentInc);
				AutoPrizeCountSelected = settings.GetBoolean(p + nameof(AutoPrizeCountSelected), AutoPrizeCountSelected);
				AutoPrizeIncludeRebuys = settings.GetBoolean(p + nameof(AutoPrizeIncludeRebuys), AutoPrizeIncludeRebuys);
				// A missing or unknown name leaves PlacesPaid as it is.
				if (Enum.TryParse<XPlacesPaid>(settings.GetString(p + nameof(PlacesPaid), ""), out var placesPaid))
					PlacesPaid = placesPaid;
				var customPlacesPaid = settings.GetString(p + nameof(CustomPlacesPaid), "");
				if (!string.IsNullOrEmpty(customPlacesPaid))
				{
					var values = new List<int>();
					// Items that are not integers are skipped, so a damaged list loses those
					// entries instead of failing.
					foreach (var s in customPlacesPaid.Split(','))
					{
						if (int.TryParse(s, out var v)) values.Add(v);
					}
					CustomPlacesPaid = values;
				}

				Players = settings.GetInt(p + nameof(Players), Players);
				Knockouts = settings.GetInt(p + nameof(Knockouts), Knockouts);
				Rebuys = settings.GetInt(p + nameof(Rebuys), Rebuys);
				AddOns = settings.GetInt(p + nameof(AddOns), AddOns);
				EarlyBirds = settings.GetInt(p + nameof(EarlyBirds), EarlyBirds);
				Extras = settings.GetInt(p + nameof(Extras), Extras);
				BountiesUser = settings.GetInt(p + nameof(BountiesUser), BountiesUser);

				// A saved count outside 1 to MaxConfigurablePlacesPaid is replaced by the current
				// PrizeCount.
				var prizeCount = settings.GetInt(p + nameof(PrizeCount), PrizeCount);
				if (prizeCount < 1 || prizeCount > MaxConfigurablePlacesPaid) prizeCount = PrizeCount;
				// Here Percentages is set before PrizeCount, the reverse of ChangePrizeCount; both
				// happen under _restoring, so no recalculation sees the pair half-changed.
				Percentages = GetPrizePercentagesFor(prizeCount);
				PrizeCount = prizeCount;
			}
			finally
			{
				_restoring = false;
			}
			// _restoring held back every recalculation above, so one runs now over the restored
			// values.
			RecalcAll();
		}

		#endregion

		/// <summary>
		/// When abbreviated, the money items are joined with commas and the rounding line is left
		/// out; otherwise each item gets its own line. Rebuy and add-on appear only when the chip
		/// stacks allow them.
		/// </summary>
		public string GetMoneyAndPrizesSummaryText(bool abbreviated = false)
		{
			var sb = new StringBuilder();
			if (ShowTournamentView)
			{
				sb.Append($"Buy-in: {FormatMoneyAmount(BuyinAmount)}");
				if (_chipStacks != null && _chipStacks.RebuysAvailable)
					sb.Append($"{(abbreviated ? ", " : "\n")}Rebuy: {FormatMoneyAmount(RebuyAmount)}");
				if (_chipStacks != null && _chipStacks.AddOnsAvailable)
					sb.Append($"{(abbreviated ? ", " : "\n")}Add-on: {FormatMoneyAmount(AddOnAmount)}");
				if (ShowBounties)
					sb.Append($"{(abbreviated ? ", " : "\n")}Bounty: {FormatMoneyAmount(BountyAmount)}");
				if (ShowExtras)
					sb.Append($"{(abbreviated ? ", " : "\n")}Extra: {FormatMoneyAmount(ExtraAmount)}");
				if (ShowTableFees)
					sb.Append($"{(abbreviated ? ", " : "\n")}Table Fees: {(TableFeesUsePercentage ? TableFeesPercentage.ToFormattedString() + "%" : FormatMoneyAmount(TableFeesFixedAmount))}");
				if (ShowPrizePoolGuaranteed)
					sb.Append($"{(abbreviated ? ", " : "\n")}Guaranteed: {FormatMoneyAmount(PrizePoolGuaranteed)}");
			}
			else
			{
				sb.Append($"Prize Pool: {FormatMoneyAmount(SimplePrizePoolAmount)}");
			}

			sb.Append('\n');
			// With the automatic count active the count reads Auto, while the percentages are
			// still listed.
			sb.Append(AutoPrizeCountActive ? "Prizes: Auto" : $"Prizes: {PrizeCount}");
			var percentages = Percentages;
			if (percentages != null)
				sb.Append($" ({XPrizePercentages.ToDisplayPercentagesText(percentages)})");
			if (!abbreviated)
				sb.Append($"\nRound to Nearest: {FormatMoneyAmount(RoundToNearest)}");
			return sb.ToString();
		}
	}
}

/*
 * Holds six player rows and six prize inputs, saves each edit to app settings under "DealCalc."
 * keys, and on Calculate passes copies to DealCalcModel.Calc before copying the model's formatted
 * results into per-row output properties named by stem plus row number. Each prize has two linked
 * properties, a typed edit string and a parsed decimal; OnPropertyChanged routes changes by
 * splitting the property name into stem and number, and _updating keeps one side's handler from
 * undoing a write made by the other. The save methods and change handlers skip work while
 * _initialising is set, so defaults and restored values are not written back. Changing
 * RoundToNearest reapplies only the model's rounding to the last results.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Common.Tools.DealCalc.Models;
using XLib;

namespace BrameVan.BlindsAreUp.Common.Tools.DealCalc.ViewModels;

public class DealCalcViewModel: XObject
{
    /// <summary>
    /// Stays true until the constructor ends, so seeding defaults and restoring settings do not
    /// save anything or rerun rounding.
    /// </summary>
    private bool _initialising = true;

    /// <summary>
    /// The last positive RoundToNearest, restored when a non-positive value is entered.
    /// </summary>
    private XDecimal<DecimalParams2> _lastValidRoundToNearest = (XDecimal<DecimalParams2>)0.01;

    /// <summary>
    /// After Calc its PlayerStacks list is sorted by stack descending, which is the order
    /// UpdateOutputTable shows.
    /// </summary>
    public readonly DealCalcModel DealCalc;

    /// <summary>
    /// Six fixed rows; the constructor subscribes each row's PropertyChanged so edits are saved.
    /// </summary>
    public XCollection<PlayerStack> PlayerStacks = new(true);

    /// <summary>
    /// placed here so that you know when user is changing things, so you can ignore changes to the XxxEditString values.
    /// </summary>
    private bool _updating = false;

    /// <summary>
    /// Cached for speed
    /// </summary>
    private readonly char[] _digits = "1234567890".ToCharArray();

    /// <summary>
    /// Order matters: rows exist and are subscribed before defaults are seeded, and RestoreState
    /// then overwrites only the values that have saved keys, so a first run shows the sample
    /// three-player game.
    /// </summary>
    public DealCalcViewModel(DealCalcModel dealCalc)
    {
        DealCalc = dealCalc;

        // Set while _initialising is true, so the RoundToNearest branch of OnPropertyChanged does
        // not run.
        RoundToNearest = (XDecimal<DecimalParams2>)0.01;

        for (var i = 1; i <= 6; i++)
        {
            var playerStack = new PlayerStack(playerNum: i);

            this.PlayerStacks.Add(playerStack);

            playerStack.PropertyChanged += PlayerStack_PropertyChanged;
        }

        InitAsFirstInstall();
        RestoreState();

        // A restored zero or negative value keeps the 0.01 fallback as the value to restore later.
        if (RoundToNearest > 0)
        {
            _lastValidRoundToNearest = RoundToNearest;
        }

        _initialising = false;
    }

    /// <summary>
    /// Called when the page loads on the first time for the user
    /// </summary>
    public void InitAsFirstInstall()
    {
        // Seeds 2000/1500/500 chips and prizes of 500/300/200; if called after construction these
        // writes are saved, since _initialising is then false.
        ClearAll();

        // Initial stack sizes
        this.PlayerStacks[0].Stack = 2000;
        this.PlayerStacks[1].Stack = 1500;
        this.PlayerStacks[2].Stack = 500;

        // Set up the knock-outs with the new prize values
        this.SetInputPrize(1, 500);
        this.SetInputPrize(2, 300);
        this.SetInputPrize(3, 200);
    }

    public void ClearAll()
    {
        foreach (var playerStack in this.PlayerStacks)
        {
            playerStack.Name = "";
            playerStack.Stack = 0;
        }

        for (var i = 1; i <= 6; i++)
        {
            // Prize numbers are 1-based, matching the property name suffix.
            SetInputPrize(i, 0);
        }

        for (var i = 1; i <= 6; i++)
        {
            // Output rows stay hidden until UpdateOutputTable shows rows with chips.
            SetOutputValue("OutputRowVisible", i, false);
        }
    }

    #region Input stack prizes (one-way)

    private string InputPrizePropertyName(int i)
    {
        // For i = 3 this gives "InputPrize3"; OnPropertyChanged depends on the stem being followed
        // directly by the number.
        return $"{"InputPrize"}{i}";
    }

    /// <summary>
    /// One-way property (not set by UI).
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public XDecimal<DecimalParams2> GetInputPrize(int i)
    {
        // Gives the default value for a prize that has never been set.
        return Get(default(XDecimal<DecimalParams2>), InputPrizePropertyName(i));
    }

    public void SetInputPrize(int i, XDecimal<DecimalParams2> x)
    {
        Set(x, InputPrizePropertyName(i));
    }

    public string InputPrizeEditStringPropertyName(int i)
    {
        // For i = 3 this gives "InputPrizeEdit3"; because the split is at the first digit, its
        // stem is matched exactly and not confused with "InputPrize".
        return $"{"InputPrizeEdit"}{i}";
    }

    private string GetInputPrizeEditString(int i)
    {
        return StringProperty(InputPrizeEditStringPropertyName(i), "");
    }

    private void SetInputPrizeEditString(int i, string x)
    {
        this.Set(x, InputPrizeEditStringPropertyName(i));
    }

    #endregion

    public XDecimal<DecimalParams2> RoundToNearest
    {
        // Defaults to 1 if never set, though the constructor always sets it to 0.01 first.
        get => Get(new XDecimal<DecimalParams2>(1), nameof(RoundToNearest));
        set => Set(value, nameof(RoundToNearest));
    }


    #region Is busy with calculation?

    /// <summary>
    /// If true, show roller/cancel UI
    /// </summary>
    public bool IsCalculating
    {
        get => GetBool(false, nameof(IsCalculating));
        set => Set(value, nameof(IsCalculating));
    }

    #endregion

    public string OutputMessage
    {
        set => Set(value, nameof(OutputMessage));
    }

    #region Output table rows (one-way)

    public string OutputPropertyName(string stem, int i)
    {
        // For ("OutputICMFormatted", 2) this gives "OutputICMFormatted2".
        return $"{stem}{i}";
    }

    private void SetOutputValue(string stem, int i, object value)
    {
        Set(value, OutputPropertyName(stem, i));
    }

    #endregion

    private void PlayerStack_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var playerStack = sender as PlayerStack;

        if (!XLog.AssertNotNull(playerStack, nameof(playerStack), nameof(PlayerStack_PropertyChanged)))
        {
            return;
        }

        if (!this._initialising)
        {
            if (e.PropertyName == nameof(playerStack.Name))
            {
                this.SaveStringProperty($"PlayerName{playerStack.PlayerNum}", playerStack.Name);
            }
            else if (e.PropertyName == nameof(playerStack.Stack))
            {
                // Stored as an int, so a fractional stack is truncated, e.g. 1500.75 is saved as
                // 1500; the key matches the one RestoreState reads.
                this.SaveIntProperty($"{nameof(PlayerStack)}{playerStack.PlayerNum}", (int)(double)playerStack.Stack);
            }
        }
    }

    protected override void OnPropertyChanged(string name)
    {
        base.OnPropertyChanged(name);

        // digitPos > 0 means a non-empty stem followed by a digit; names with no digit (-1) go to
        // the else branch.
        var digitPos = name.IndexOfAny(_digits);

        if (digitPos > 0)
        {
            // For "InputPrize12" this parses 12; a suffix with non-digits, such as "Row1x", fails
            // the parse and is ignored.
            if (int.TryParse(name.Substring(digitPos), out var playerNum))
            {
                var stem = name.Substring(0, digitPos);

                switch (stem)
                {
                    case "InputPrize":
                        OnInputPrizeChanged(name, playerNum);
                        return;

                    case "InputPrizeEdit":
                        OnInputPrizeEditChanged(name, playerNum);
                        return;
                }
            }
        }
        else
        {
            if (name == nameof(RoundToNearest) && !this._initialising)
            {
                // A non-positive value is replaced by the last valid one; that assignment comes
                // back through this branch with a positive value, which is then saved and applied.
                if (!XLog.Assert(RoundToNearest > 0, $"RoundToNearest == {RoundToNearest}", "OnPropertyChanged"))
                {
                    RoundToNearest = _lastValidRoundToNearest;
                    return;
                }

                _lastValidRoundToNearest = RoundToNearest;

                this.SaveMoneyIntProperty(nameof(RoundToNearest), RoundToNearest);

                // Recomputes rounded prizes from the percentages kept by the last Calc, without
                // recomputing ICM.
                this.DealCalc.UpdatePrizesRoundToNearest(RoundToNearest);

                UpdateOutputTable();
            }
        }
    }

    /// <summary>
    /// Rows follow the model's sorted order, so row 1 is the largest stack, not player 1; rows past
    /// the list's end or with zero chips are hidden.
    /// </summary>
    private void UpdateOutputTable()
    {
        var playerStacks = this.DealCalc.PlayerStacks;

        const int playersShown = 6;

        for (var i = 1; i <= playersShown; i++)
        {
            if (i > playerStacks.Count)
            {
                // No point initialising for blank rows
                SetOutputValue("OutputRowVisible", i, false);
                continue;
            }

            var playerStack = playerStacks[i - 1];

            SetOutputValue("OutputPlayerName", i, playerStack.DisplayName);
            SetOutputValue("OutputPrizeFormatted", i, playerStack.OriginalPrizeFormatted);
            SetOutputValue("OutputICMFormatted", i, playerStack.ICMPrizeFormatted);
            SetOutputValue("OutputChipChopFormatted", i, playerStack.ChipChopPrizeFormatted);
            SetOutputValue("OutputRowVisible", i, playerStack.Stack > 0);
        }
    }

    #region Input prize setters

    private void OnInputPrizeChanged(string name, int prizeNum)
    {
        var prize = GetInputPrize(prizeNum);

        if (!this._initialising)
        {
            // Saved under the property name, e.g. "DealCalc.InputPrize3", the key RestoreState
            // reads.
            this.SaveMoneyIntProperty(name, prize);
        }

        // When the edit handler set this prize, the edit string is left as typed; otherwise typing
        // "5." would be reformatted to "5" mid-entry.
        if (this._updating)
        {
            // This prize value was updated by the code
            return;
        }

        this._updating = true;

        ReformatPrizeEditString(prizeNum);

        this._updating = false;
    }


    private void OnInputPrizeEditChanged(string name, int prizeNum)
    {
        if (this._updating)
        {
            // This prize value was updated by the code
            return;
        }

        XDecimal<DecimalParams2> newPrize = default;

        // Empty, unparsable or negative text becomes a prize of 0, e.g. "abc" or "-5", while the
        // edit string keeps what was typed.
        var s = GetInputPrizeEditString(prizeNum);

        if (string.IsNullOrWhiteSpace(s))
        {
            newPrize = 0;
        }
        else
        {
            if (!XDecimal<DecimalParams2>.TryParse(s, out newPrize) || newPrize < 0)
            {
                newPrize = 0;
            }
        }

        // The flag makes OnInputPrizeChanged save the value but skip reformatting.
        this._updating = true;

        SetInputPrize(prizeNum, newPrize);

        this._updating = false;

        // Note that the subscriber will read the new prize and update the edit string
    }

    /// <summary>
    /// Called both after user input, and also after state restoration
    /// </summary>
    public void ReformatPrizeEditString(int prizeNum)
    {
        var prize = GetInputPrize(prizeNum);

        // 0 shows as an empty field, 12.5 as "12.50" and 250 as "250".
        if (prize == 0)
        {
            SetInputPrizeEditString(prizeNum, "");
        }
        else if (prize.HasFraction)
        {
            SetInputPrizeEditString(prizeNum, prize.ToString("F2"));
        }
        else
        {
            SetInputPrizeEditString(prizeNum, prize.ToString("F0"));
        }
    }

    #endregion

    /// <summary>
    /// async void wrapper for UI callers; CalculateAsync catches its own exceptions.
    /// </summary>
    public async void Calculate()
    {
        await CalculateAsync();
    }

    public async Task CalculateAsync()
    {
        // Prevents a second run while one is in progress.
        if (this.IsCalculating)
        {
            return;
        }

        this.IsCalculating = true;

        try
        {
            // IsCalculating is already true during this half-second wait, so the busy UI is shown.
            await Task.Delay(500);

            // Copy the prizes to a List

            var prizes = new List<XDecimal<DecimalParams2>>();

            // All six prizes are passed, including zeros; the model counts only positive ones.
            for (var i = 1; i <= 6; i++)
            {
                prizes.Add(GetInputPrize(i));
            }

            // Copy the player stacks, as we don't want the change to activate the property changed code below
            var playerStacks = this.PlayerStacks.OwnSafeCopy();

            // The model reports input problems through its Error property rather than by throwing.
            await DealCalc.Calc(playerStacks, prizes, RoundToNearest);

            this.OutputMessage = "";

            UpdateOutputTable();
        }
        catch (Exception ex)
        {
            XLog.Error(ex);

            this.OutputMessage = ex.Message;
        }
        finally
        {
            this.IsCalculating = false;

            // Runs after both paths, so the displayed message ends as the model's Error.
            this.OutputMessage = DealCalc.Error;
        }
    }

    #region // Persistence

    public void SaveIntProperty(string name, int value)
    {
        if (this._initialising)
        {
            return;
        }

        XPlatform.AppSettings(true).SetInt($"DealCalc.{name}", value);
    }

    public void SaveStringProperty(string name, string? value = null)
    {
        if (this._initialising)
        {
            return;
        }

        // With no value given, the view model's own string property of that name is saved.
        XPlatform.AppSettings(true).SetString($"DealCalc.{name}", value ?? this.StringProperty(name, ""));
    }

    public void SaveMoneyIntProperty(string name, XDecimal<DecimalParams2> value)
    {
        if (this._initialising)
        {
            return;
        }

        // Money is stored as a float and read back through double in RestoreState.
        XPlatform.AppSettings(true).SetFloat($"DealCalc.{name}", (float)(double)value);
    }

    public void RestoreState()
    {
        var appSettings = XPlatform.AppSettings(true);

        foreach (var playerStack in this.PlayerStacks)
        {
            // Names are always overwritten, becoming "" when no key exists; stacks and prizes
            // change only when their keys exist.
            playerStack.Name = appSettings.GetString($"{"DealCalc."}PlayerName{playerStack.PlayerNum}", null) ?? "";

            var stackKey = $"{"DealCalc."}{nameof(PlayerStack)}{playerStack.PlayerNum}";

            if (appSettings.Contains(stackKey))
            {
                playerStack.Stack = (XDecimal<DecimalParams2>)appSettings.GetInt(stackKey, 0);
            }
        }

        for (var i = 1; i <= 6; i++)
        {
            var prizeKey = "DealCalc." + InputPrizePropertyName(i);

            if (appSettings.Contains(prizeKey))
            {
                // Setting a prize here also runs OnInputPrizeChanged, which skips saving during
                // initialisation but fills in the edit string.
                SetInputPrize(i, (XDecimal<DecimalParams2>)(double)appSettings.GetFloat(prizeKey, 0f));
            }
        }

        // Falls back to 0.01 when nothing has been saved.
        this.RoundToNearest = (XDecimal<DecimalParams2>)(double)appSettings.GetFloat($"{"DealCalc."}{nameof(RoundToNearest)}", (float)0.01);
    }

    #endregion
}

/*
 * Holds one player's row in the deal calculator. It keeps the input stack in two forms, a numeric
 * Stack and an editable text StackEditString, and keeps them in step. It also gives a display name
 * that falls back to "Player n" and holds the percentages and prize amounts DealCalcModel writes
 * after each calculation. OnPropertyChanged drives both the syncing and the fallback name.
 */
namespace BrameVan.BlindsAreUp.Tools.DealCalc.Models;

using XLib;
using XDecimal = XLib.XDecimal<XLib.DecimalParams2>;
public class PlayerStack : XObject
{
    public readonly string DefaultName;
    public readonly int PlayerNum;

    public PlayerStack(int playerNum, string name, XDecimal stack)
    {
        DefaultName = DefaultPlayerName(playerNum);
        PlayerNum = playerNum;
        Name = name;
        Stack = stack;
    }
    protected override bool NotifyPropertyChangesOnUIThread => true;

    public XDecimal Stack
    {
        get => Get<XDecimal>();
        set => Set(value);
    }
    public string StackEditString
    {
        get => GetString();
        set => Set(value);
    }
    public string DisplayName // this is what is displayed on UI - allows default name, etc.
    {
        get => GetString();
        private set => Set(value);
    }
    public XDecimal OriginalPrize
    {
        get => Get<XDecimal>();
        set => Set(value);
    }
    public string OriginalPrizeFormatted
    {
        get => GetString();
        set => Set(value);
    }
    public XDecimalPercent4 ChipChopPercent
    {
        get => Get<XDecimalPercent4>();
        set => Set(value);
    }
    public XDecimal ChipChopPrize
    {
        get => Get<XDecimal>();
        set => Set(value);
    }
    public string ChipChopPrizeFormatted
    {
        get => GetString();
        set => Set(value);
    }
    public XDecimalPercent4 ICMPercent
    {
        get => Get<XDecimalPercent4>();
        set => Set(value);
    }
    public XDecimal ICMPrize
    {
        get => Get<XDecimal>();
        set => Set(value);
    }
    public string ICMPrizeFormatted
    {
        get => GetString();
        set => Set(value);
    }

    /// <summary>
    /// A Stack change rewrites StackEditString and a text change rewrites Stack; this flag stops
    /// the second change from echoing back. So text rejected by the parser, like "12a" or "-5",
    /// stays on screen while Stack becomes 0.
    /// </summary>
    private bool _updating;

    public static int OrderByStackDesc(PlayerStack a, PlayerStack b)
    {
        // The arguments are swapped so larger stacks sort first.
        return b.Stack.CompareTo(a.Stack);
    }

    public static string DefaultPlayerName(int playerNum)
    {
        return $"Player {playerNum}";
    }

    protected override void OnPropertyChanged(string? propName)
    {
        base.OnPropertyChanged(propName);

        switch (propName)
        {
            case nameof(Name):
                // A blank or whitespace Name shows the default, e.g. "Player 3".
                DisplayName = string.IsNullOrWhiteSpace(Name) ? DefaultName : Name;
                break;
            case nameof(Stack):
                if (!_updating)
                {
                    _updating = true;
                    ReformatStackEditString();
                    _updating = false;
                }
                break;
            case nameof(StackEditString):
                if (!_updating)
                {
                    _updating = true;
                    if (string.IsNullOrWhiteSpace(StackEditString))
                    {
                        Stack = 0;
                    }
                    else
                    {
                        // Only plain whole numbers parse, so "1,000" or "1.5" fail and set the
                        // stack to 0.
                        var n = int.TryParse(StackEditString, out var v);
                        if (!n || v < 0)
                        {
                            Stack = 0;
                        }
                        else
                        {
                            Stack = v;
                        }
                    }
                    _updating = false;
                }
                break;
        }

    }

    /// <summary>
    /// Zero or negative stacks show as empty text, and others show with no decimals, e.g. 1500 as
    /// "1500".
    /// </summary>
    public void ReformatStackEditString()
    {
        if (Stack <= 0)
        {
            StackEditString = "";
        }
        else
        {
            StackEditString = Stack.ToString("F0");
        }
    }
}

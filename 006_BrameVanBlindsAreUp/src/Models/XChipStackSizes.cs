/*
 * Holds a tournament's chip stack settings: the starting stack, rebuys, add-ons and early-bird
 * chips, each read and written through the XObject base with a default. Init resets every value
 * from one starting stack. CopyFrom copies another instance, and LoadFromVersion2Settings reads
 * older settings keys. Early birds are switched off when the user lacks the early-bird feature,
 * both when copying and when the subscription level changes.
 */
using XLib;

namespace BrameVan.BlindsAreUp.Models;

public class XChipStackSizes : XObject
{
    public int StartingStackSize { get { return GetInt(0); } set { Set(value); } }

    public bool RebuysAvailable { get { return GetBool(false); } set { Set(value); } }
    public int RebuyStackSize { get { return GetInt(0); } set { Set(value); } }
    public int RebuysMaxPerPlayer { get { return GetInt(0); } set { Set(value); } }

    public bool AddOnsAvailable { get { return GetBool(false); } set { Set(value); } }
    public int AddOnStackSize { get { return GetInt(0); } set { Set(value); } }

    public bool EarlyBirdsAvailable { get { return GetBool(false); } set { Set(value); } }
    public int EarlyBirdChips { get { return GetInt(0); } set { Set(value); } }
    public bool EarlyBirdAutoAdd { get { return GetBool(false); } set { Set(value); } }

    private bool Loading = true;

    public XChipStackSizes(int a = 3000)
    {
        Init(a);
    }

    public void Init(int a = 3000)
    {
        Loading = true;

        StartingStackSize = a;

        RebuysAvailable = false;
        RebuyStackSize = a;
        RebuysMaxPerPlayer = 2;

        AddOnsAvailable = false;
        AddOnStackSize = a;

        EarlyBirdsAvailable = false;
        // A starting stack under 3000 gives no early-bird chips, so Init(2000) sets 0 while the
        // default 3000 sets 1000.
        EarlyBirdChips = a < 3000 ? 0 : 1000;
        EarlyBirdAutoAdd = false;

        // Each time the subscription level changes, early birds are switched off if the user no
        // longer has the feature.
        AppConfig.SubscriptionLevel.Changed += () =>
        {
            if (!AppConfig.UserHasFeatureEarlyBirds)
                EarlyBirdsAvailable = false;
        };

        Loading = false;
    }
    public void CopyFrom(XChipStackSizes a)
    {
        Loading = true;

        StartingStackSize = a.StartingStackSize;

        RebuysAvailable = a.RebuysAvailable;
        RebuyStackSize = a.RebuyStackSize;
        RebuysMaxPerPlayer = a.RebuysMaxPerPlayer;

        AddOnsAvailable = a.AddOnsAvailable;
        AddOnStackSize = a.AddOnStackSize;

        // Early birds stay on only if the source has them on and the current user has the feature.
        EarlyBirdsAvailable = a.EarlyBirdsAvailable && AppConfig.UserHasFeatureEarlyBirds;
        EarlyBirdChips = a.EarlyBirdChips;
        EarlyBirdAutoAdd = a.EarlyBirdAutoAdd;

        Loading = false;
    }
    
    public void LoadFromVersion2Settings(ISettings a)
    {
        RebuysAvailable = a.GetBoolean("PayoutCalc.ShowRebuys", false);
        AddOnsAvailable = a.GetBoolean("PayoutCalc.ShowAddOns", false);

        // A value of 0 counts as unset, so the size falls back to a second key and then to 3000.
        // The result becomes the starting, rebuy and add-on stack.
        int b = a.GetInt("ChipCalcModel.StartingStackChipCounts", 0);

        if (b == 0)
            b = a.GetInt("GenStartingChipStack", 0);

        if (b == 0)
            b = 3000; // Default

        StartingStackSize = b;
        RebuyStackSize = b;
        AddOnStackSize = b;
    }

    protected override void OnPropertyChanged(string name)
    {
        base.OnPropertyChanged(name);
    }

}

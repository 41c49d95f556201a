/*
 * Holds a tournament's chip-stack settings (starting, rebuy and add-on stacks with on/off flags, a
 * per-player rebuy cap, and early-bird bonus chips), each stored through XObject's
 * GetInt/GetBool/Set accessors. Init derives every default from one stack size, CopyFrom mirrors
 * another instance, and LoadFromVersion2Settings fills flags and stack sizes from stored settings
 * keys. Init and CopyFrom set Loading to true before their assignments and back to false
 * afterwards.
 */
using XLib;

namespace BrameVan.BlindsAreUp.Models {
	public class XChipStackSizes : XObject {

		public int StartingStackSize
			{ get { return GetInt(0); } set { Set(value); } }

		public bool RebuysAvailable
			{ get { return GetBool(false); } set { Set(value); } }
        
		public int RebuyStackSize
			{ get { return GetInt(0); } set { Set(value); } }
		
		public int RebuysMaxPerPlayer
			{ get { return GetInt(0); } set { Set(value); } }

		public bool AddOnsAvailable
			{ get { return GetBool(false); } set { Set(value); } }

		public int AddOnStackSize
			{ get { return GetInt(0); } set { Set(value); } }

		public bool EarlyBirdsAvailable
			{ get { return GetBool(false); } set { Set(value); } }

		public int EarlyBirdChips
			{ get { return GetInt(0); } set { Set(value); } }



		public XChipStackSizes(int stackSize = 3000) {
			Loading = true;
			Init(stackSize);
		}

		public void Init(int stackSize = 3000) {
			Loading = true;
			StartingStackSize   = stackSize;

			RebuysAvailable    = false;
			RebuyStackSize      = stackSize;
			RebuysMaxPerPlayer = 2;

			AddOnsAvailable    = false;
			AddOnStackSize      = stackSize;

			EarlyBirdsAvailable = false;
			// Early-bird chips default to 1000 only for stacks of at least 3000, so 3000 gives
			// 1000 and 2500 gives 0.
			EarlyBirdChips      = (stackSize >= 3000 ? 1000 : 0);

			// Whenever the subscription level changes and the early-bird feature is not granted,
			// the early-bird flag is switched off.
			AppConfig.SubscriptionLevel.Changed += () => {
				if(!AppConfig.UserHasFeatureEarlyBirds)
					EarlyBirdsAvailable = false;
			};

			Loading = false;
		}

		public void CopyFrom(XChipStackSizes other) {
			Loading = true;
			StartingStackSize = other.StartingStackSize;

			RebuysAvailable    = other.RebuysAvailable;
			RebuyStackSize      = other.RebuyStackSize;
			RebuysMaxPerPlayer = other.RebuysMaxPerPlayer;

            AddOnsAvailable     = other.AddOnsAvailable;
			AddOnStackSize      = other.AddOnStackSize;

			// The flag carries over only while the user has the early-bird feature.
			EarlyBirdsAvailable = other.EarlyBirdsAvailable && AppConfig.UserHasFeatureEarlyBirds;
			EarlyBirdChips      = other.EarlyBirdChips;
			Loading             = false;
		}

		public void LoadFromVersion2Settings(ISettings state) {
			RebuysAvailable = state.GetBoolean("PayoutCalc.ShowRebuys", false);
			AddOnsAvailable = state.GetBoolean("PayoutCalc.ShowAddOns", false);

			// Falls back to the second key when the first yields 0, then to 3000; the result also
			// sets the rebuy and add-on stacks.
			int val = state.GetInt("ChipCalcModel.StartingStackChipCounts", 0);
			if(val == 0)
				val = state.GetInt("GenStartingChipStack", 0);
			if(val == 0)
				val = 3000;
			StartingStackSize = val;
			RebuyStackSize     = val;
			AddOnStackSize     = val;
		}



		protected override void OnPropertyChanged(string propertyName) {
			base.OnPropertyChanged(propertyName);
		}
	}

}

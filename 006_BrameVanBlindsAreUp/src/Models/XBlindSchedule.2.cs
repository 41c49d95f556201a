using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using System.Text;
using XLib;
using XLib.Timer;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.Models.SaveLoad;

namespace BrameVan.BlindsAreUp.Models
{
    // ================================================================================================================================
    /**
    * A tournament blind schedule: its blind levels and breaks, chip stacks, chip list and the chip and payout calculators.
    */
    public partial class XBlindSchedule : XObject
    {
        // --------------------------------------------------------------------------------------------------------------------------------
        // P U B L I C   S T A T I C   C O N S T R U C T O R S 

        /** 
        * Construct the 'current' Schedule.
        * There is only one of these and it is used by the 'Blinds Cannon' and the 'Payout Calculator'. 
        */
        public static XBlindSchedule NewCurrentSchedule(XBlindsModel blindsModel)
        {
            // We want the Current schedule to contain everything.
            var sched = new XBlindSchedule(blindsModel);
            // Id 0 is what marks this as the current schedule (see IsCurrentSchedule), so no other
            // constructor may hand out 0; _nextId starts at 1.
            sched._id                   = 0; 
            sched._filename             = "CurrentSchedule.txt";
            sched._name                 = "The Current Blinds schedule";
            sched._description          = "Internal use only.";
            sched.InitChipStacks();    // Always have a ChipStacks object so even when no Valuated Chips object is present we can 
                                                                                //   record the starting stack size, etc. in the schedule. 
            sched.InitChipList();
            // The chip list must exist first, because the current schedule's chip calculator is
            // built from it.
            sched.InitChipCalc();
            // BlindsModel must be non-null here; the current schedule's payout calculator reads
            // and follows its PlayerTrackingMode.
            sched.InitPayCalc();
            return sched;
        }


        /** 
         * Answer a new empty schedule.
         */
        public static XBlindSchedule NewEmptySchedule()
        {
            var sched = new XBlindSchedule(null);
            sched._id = _nextId++;      // A new unused Id!
            return sched;   
        }

        /** 
         * Answer an internal (acutally in use) blind schedule.
         */
        public static XBlindSchedule NewInternalSchedule(string name, string description, int startingStack)
        {
            var sched = new XBlindSchedule(null);
            sched.IsInternalSchedule = true;
            sched._id                   = _nextId++;      // A new unused Id!
            sched._name                 = sanitise(name, 80);
            sched._description          = sanitise(description, 250);

            // A zero or negative starting stack leaves the chip stacks unset, so HasChipStacks
            // stays false until they are set up elsewhere.
            if (startingStack>0) {
                sched.InitChipStacks(startingStack);
            }   

            sched.InitChipList();            
            sched.InitChipCalc();            
            return sched;
        }


        /** 
        * Construct a Custom schedule.
        * The schedule is a copy of scheduleToCopy saved under the passed file name. 
        */
        public static XBlindSchedule NewCustomSchedule(string filename, XBlindSchedule scheduleToCopy)
        {
            var sched = new XBlindSchedule(null);
            sched._id = _nextId++;      // A new unused Id!
            sched.InitChipStacks();
            sched.InitPayCalc();
            // Copying replaces the name, description, levels and chip and payout data but keeps
            // the id given above.
            sched.CopyAllFrom(scheduleToCopy);
            // The file name is set after the copy, because CopyAllFrom clears the cached base name
            // and never takes the source's file name.
            sched._filename = filename;   // Don't match AllFrom!
            return sched;   
        }


        /** 
        * Private constructor. 
        */
        private XBlindSchedule(XBlindsModel blindsModel = null)
        {
            _blinds = new List<XBlind>();
            BlindsModel = blindsModel;
            IsInternalSchedule = false;
            FormatChipValuesAsCurrency = false;
            FormatChipValuesAs100ths = false;           
        }

        static XBlindSchedule()
        {
            _nextId = 1;
        }

        public void InitChipStacks(int stackSize = 3000)
        {
            // An existing stack object is reset to the new size only when it has not been marked
            // as holding stacks yet; later calls keep the stored sizes.
            if (_chipStacks==null) {
                _chipStacks = new XChipStackSizes(stackSize);
            }  else if (!HasChipStacks) {   
                _chipStacks.Init(stackSize);
            }
            this.HasChipStacks = true;
        }
        public XChipStackSizes ChipStacks { get {
            // Reading ChipStacks never returns null and creates a 3000 stack on demand, but it
            // does not set HasChipStacks.
            if (_chipStacks==null) {
                _chipStacks = new XChipStackSizes(3000);
            }
            return _chipStacks;
        }}

        public bool HasChipList { get{
            return _chipList!=null;
        }}       
        public bool HasNonEmptyChipList { get{
            return _chipList!=null && _chipList.Count>0;
        }}  
        public void InitChipList()
        {
            if (_chipList==null)  
                _chipList = new XChipList(this.IsCurrentSchedule);
        }
        public void RemoveChipList()
        {
            _chipList?.Clear();
            _chipList = null;
        }       
        public XChipList ChipList { get {
            // A missing chip list is logged as an assertion failure and then created rather than
            // returned as null.
            if (!XLog.AssertNotNull(_chipList,"_chipList")) {
                this.InitChipList();
            }
            return _chipList;
        }}       


        /**
         * When set, valuated chips are displayed with a currency pattern.
         */
        public bool FormatChipValuesAsCurrency {  
            get { return this.GetBool(false, nameof(FormatChipValuesAsCurrency)); } 
            set { this.Set(value, nameof(FormatChipValuesAsCurrency)); }  
        }

        /**
         * When set, valuated chips are displayed to scale - 100th by 10th.
         */
        public bool FormatChipValuesAs100ths {  
            get { return this.GetBool(false, nameof(FormatChipValuesAs100ths)); } 
            set { this.Set(value, nameof(FormatChipValuesAs100ths)); }  
        }     

        /**
         * Answer the passed amount formatted as best as possible given the options set.
         */
        public string FormatChipValue(long amount){
            return FormatChipValue(amount, this.FormatChipValuesAsCurrency, this.FormatChipValuesAs100ths);            
        }
        

            
        public static string FormatChipValue(long amount, bool formatAsCurrency, bool formatAs100ths)
        {
            if (formatAs100ths) {
                // Amounts are held as whole hundredths: 12345 shows as 123.45 and 1200 as 12 with
                // no decimal places, since the remainder is zero.
                double valuatedChips = amount / 100f;
                double remainder = valuatedChips - Math.Floor(valuatedChips);
                string formatCode = formatAsCurrency ? "C" : "N";
                string num100thsToShow = remainder==0 ? "0" : "2";  
                // Both checks test that the value survives the round trip back to whole
                // hundredths; they only log and never change the returned text.
                XLog.AssertEqual((int)Math.Round(valuatedChips * 100),amount,"Chip amount");            
                XLog.AssertEqual((int)Math.Round(float.Parse(valuatedChips.ToString("N2")) * 100),amount,"Chip amount");
                return valuatedChips.ToString(formatCode + num100thsToShow);    
            } 
            // Without 100ths the amount is shown as a whole number with group separators, or as
            // currency without decimals.
            return amount.ToString(formatAsCurrency ? "C0" : "N0");             
        }



        public bool HasChipCalc { get{
            return _chipCalc!=null;
        }}       
        public void InitChipCalc()
        {
            // Calling this again resets the existing calculator instead of replacing it, so
            // objects that hold it stay valid.
            if (_chipCalc!=null) {
                _chipCalc.Init();
                return;
            }
            if (this.IsCurrentSchedule) {
                _chipCalc = new XStartingStackCalculatorModel(this.ChipList, true);         // Built from by the ChipList.
            } else {
                _chipCalc = new XStartingStackCalculatorModel(null, false);                 // Loaded from files, etc. 
            }
        }
        public XStartingStackCalculatorModel ChipCalc { get {
            if (!XLog.AssertNotNull(_chipCalc, "_stacksSizes")) {
                this.InitChipCalc();
            }
            return _chipCalc;
        }}       

        public bool HasPayCalc { get{
            return _payCalc!=null;
        }}             
        public void InitPayCalc()
        {
            if (_payCalc==null) {
                if (this.IsCurrentSchedule) {
                    _payCalc = new XPayoutCalculatorModel(this.ChipStacks, this.IsCurrentSchedule, BlindsModel.PlayerTrackingMode);
                    // Keeps the payout calculator's tracking mode in step with the blinds model
                    // after it is created.
                    this.Bind(BlindsModel, nameof(XBlindsModel.PlayerTrackingMode), () => {
                        _payCalc.PlayerTrackingMode = BlindsModel.PlayerTrackingMode;
                    }, false);
                } else {
                    _payCalc = new XPayoutCalculatorModel(this.ChipStacks, false, PlayerTrackingMode.NumbersOnly);
                }
            }
        }
        public XPayoutCalculatorModel PayoutCalculatorModel { get {
            if (_payCalc==null) {
                this.InitPayCalc();
            }
            return _payCalc;
        }}   


        public ModelSettings ModelSettings { get {
            if (_modelSettings==null) {
                _modelSettings = new ModelSettings();
            }
            return _modelSettings;
        }}       
        public bool HasModelSettings { get{
            return _modelSettings!=null;
        }}          


        /** 
         * Copies all from the passed schedule EXCEPT the schedule's FileName.
         */
        public void CopyAllFrom(XBlindSchedule scheduleToCopy)
        {
            _name = scheduleToCopy._name;
            _description = scheduleToCopy._description;
            // Clears the cached base name so it is worked out again from this schedule's own file
            // name.
            _filebasename = null;
            _needToSave = true;

            this.CopyBlindLevelsOnly(scheduleToCopy);
            this.CopyChipStacksOnly(scheduleToCopy);
            this.CopyChipListOnly(scheduleToCopy);
            this.CopyPayCalcOnly(scheduleToCopy);        
            this.CopyChipCalcOnly(scheduleToCopy);        
        }


        /** 
         * Copies ONLY the info properties WITHOUT the schedule's FileName.
         */
        public void CopyInfoOnly(XBlindSchedule scheduleToCopy)
        {
            _name = scheduleToCopy._name;
            _description = scheduleToCopy._description;
        }


        /** 
         * Copies ONLY the blind levels.
         */
        public void CopyBlindLevelsOnly(XBlindSchedule scheduleToCopy)
        {
            // Levels are rebuilt as new XBlind objects owned by this schedule rather than sharing
            // the source's objects; a null source leaves the list empty.
            _blinds.Clear();
            if (scheduleToCopy!=null && scheduleToCopy._blinds!=null) {
                foreach(var b in scheduleToCopy._blinds){
                    _blinds.Add(new XBlind(this, b, true));
                }
            }
            this.SetNeedToSave(true);
        }


        /** 
         * Copies ONLY the chip stacks. 
         */
        public void CopyChipStacksOnly(XBlindSchedule scheduleToCopy)
        {
            // Nothing is copied when the source has no stacks, so the target keeps its own values
            // and format flags.
            if (scheduleToCopy.HasChipStacks) {
                this.InitChipStacks();
                this.ChipStacks.CopyFrom(scheduleToCopy.ChipStacks);
                FormatChipValuesAsCurrency = scheduleToCopy.FormatChipValuesAsCurrency;
                FormatChipValuesAs100ths = scheduleToCopy.FormatChipValuesAs100ths;
            }
        }


        /** 
         * Copies ONLY the chip list. 
         */
        public void CopyChipListOnly(XBlindSchedule scheduleToCopy)
        {
            if (scheduleToCopy.HasChipList) {
                this.InitChipList();
                // Chips are merged into the existing list rather than replacing it, so chips only
                // in the target are kept.
                this.ChipList.AddMissingAndSelect(scheduleToCopy.ChipList);
                FormatChipValuesAsCurrency = scheduleToCopy.FormatChipValuesAsCurrency;
                FormatChipValuesAs100ths = scheduleToCopy.FormatChipValuesAs100ths;
            }
        }


        /** 
         * Copies ONLY the Pay Calc. 
         */
        public void CopyPayCalcOnly(XBlindSchedule scheduleToCopy)
        {
            if (scheduleToCopy.HasPayCalc) {
                this.InitPayCalc();
                this.PayoutCalculatorModel.CopyFrom(scheduleToCopy.PayoutCalculatorModel);
            }
        }


        /** 
         * Copies ONLY the Chip Calc. 
         */
        public void CopyChipCalcOnly(XBlindSchedule scheduleToCopy)
        {
            if (scheduleToCopy.HasChipCalc) {
                this.InitChipCalc();
                this.ChipCalc.CopyChipCalcValuesFrom(scheduleToCopy.ChipCalc);
            }
        }        


    // ================================================================================================================================
    // P U B L I C  A C C E S S

        // ----------------------------------------------------------------------------------------------------------------------------
        //

        /** 
         * Answer the schedule's name.
         */
        public override string ToString()
        {
            return Name;
        }

        
        /** 
         * The schedule's id. 
         */
        public int Id{ get { return _id; }}
        
        
        /** 
         * The schedule's file name should it be saved. May be null. 
         */
        public string getFileName() { return _filename; }
        public void setFileName(string filename) { _filename = filename; _filebasename = null;}
        public string getFileBaseName() {
            if (_filebasename == null) {
                if (_filename == null) {
                    _filebasename = "";
                } else {
                    try {
                        // Path.GetFileNameWithoutExtension can throw on invalid path characters on
                        // some runtimes; the raw file name is then used as is.
                        _filebasename = Path.GetFileNameWithoutExtension(_filename);    // Removes the ".txt" but returns the file name (and not a path).
                    } catch {
                        _filebasename = _filename;
                    }
                }
            }
            return _filebasename;
        }

        /** 
         * The schedule's name, usually cached when loaded from file. It is limited to 80 characters.
         */
        public string Name { 
            get { return _name; }
            set { 
                _name = value ?? ""; 
                if (_name.Length > 80) {
                        _name = _name.Substring(0, 80);
                }
            }
        }
        public bool HasName { get{ return !string.IsNullOrWhiteSpace(_name); }}                    
        public string SaveName { get { 
            // Internal schedules are saved under their name, others under the file's base name,
            // which is empty when there is no file name.
            if (this.IsInternalSchedule) 
                return this.Name; 
            return this.getFileBaseName(); 
        }}


        /** 
         * The schedule's description, usually cached when loaded from file. It is limited to 250 characters.
         */
        public string Description { 
            get { return _description; }
            set { _description = sanitise(value, 250); }
        }
        private static string sanitise(string text, int maxLen) {
            if (text==null) {
                return "";
            }
            string newText = text;
            if (newText.Contains("\r")) {
                newText = newText.Replace("\r"," ");
            }
            if (newText.Contains("\n")) {
                newText = newText.Replace("\n"," ");
            }
            // Replaces double spaces until none are left, so any run of spaces, including ones
            // from removed line breaks, becomes one space.
            while(newText.Contains("  ")) {
                newText = newText.Replace("  "," ");
            }           
            // Trimming comes last so the limit applies to the cleaned text.
            if (newText.Length > maxLen) {
                newText = newText.Substring(0,maxLen);
            }
            return newText;
        }

        public bool getNeedToSave() { return _needToSave; }

        public void SetNeedToSave(bool needToSave) {
            if (_needToSave!=needToSave) {
                _needToSave = needToSave;
            }
        }

        public bool HasAnyBlindLevels { get {
            return (_blinds!=null) && _blinds.Count>0;
        }}
        public XBlind GetBlind(int level)
        {
            XBlind blind; 
            int index = level - 1;
            // An empty schedule logs an assertion and returns a new unattached XBlind; level
            // numbers below 1 or past the end are clamped to the first or last level.
            if (!XLog.Assert(_blinds.Count>0)) {
                blind = new XBlind(this);
            } else if (index<0) {
                blind = _blinds[0];
            } else if (index>=_blinds.Count) {
                blind = _blinds[_blinds.Count-1];
            } else {
                blind = _blinds[index];
            }        
            return blind;
        }       
        public int BlindsCount { get { return _blinds.Count; }}

        public List<XBlind> BlindList { get {
            return _blinds;
        }}

        public bool IsCurrentSchedule { get {
            return _id == 0;
        }}


        // ============================================================================================================================
        // P U B L I C  M E T H O D S


        /**
        * Add a new XBlind to the Schedule after the specified levelAfter. The level number of this and subsequent levels are renumbered.
        * The addAfterLevel must be valid or the result is 'undefined'.
        */
        public XBlind AddBlind(int addAfterLevel)
        {
            // Matches on the Level property, so this relies on the levels being numbered; the new
            // level copies the one it follows.
            for(var i=0;i < _blinds.Count;i++){
                if (_blinds[i].Level == addAfterLevel) {
                    var blind = new XBlind(this, _blinds[i], false);
                    _blinds.Insert(i+1, blind);
                    // Renumbering after insert or delete keeps the levels numbered 1..n in list
                    // order.
                    this.renumberLevels();
                    this.SetNeedToSave(true);
                    return blind;
                }
            }
            XLog.Error("Invalid addAfterLevel value");
            return null;
        }


        public void deleteBlind(int levelToDelete)
        {
            for(var i=0;i<_blinds.Count;i++){
                if (_blinds[i].Level == levelToDelete) {
                    _blinds.RemoveAt(i);
                    this.renumberLevels();
                    this.SetNeedToSave(true);
                    return;
                }
            }
        }


        // Add a new Blind to the Schedule as the last round with the specified parameters. 
        public void Add(int sb)
        {
            // The Add overloads do not mark the schedule as needing a save.
            int level = _blinds.Count + 1;      // +1; Levels are numbered from 1.
            _blinds.Add(new XBlind(this, level, sb));
        }
        
        
        public void Add(int sb, int levelLength)
        {
            int level = _blinds.Count + 1;
            var b = new XBlind(this, level, sb);
            b.LevelLength = levelLength;
            _blinds.Add(b);
        }
        
        
        public void Add(int sb, int levelLength, int breakLength)
        {
            int level = _blinds.Count + 1;
            var b = new XBlind(this, level, sb);
            b.LevelLength = levelLength;
            b.Break = true;
            b.BreakLength = breakLength;
            _blinds.Add(b);
        }
        
        
        // Ensure blind levels are numbered from 1 to n in sequence. 
        public void renumberLevels()
        {
            for(var i=0;i < _blinds.Count;i++){
                _blinds[i].Level = i + 1; 
            }
        }    
        
        
        // Sets all blinds Ante values to the BB amount. 
        public void SetAllLevelsToBigBlindAnte()
        {
            for(var i=0;i < _blinds.Count;i++){
                // -2 is the ante value this class uses for a big blind ante on every level.
                _blinds[i].Ante = -2;    // Big Blind Ante
            }
        } 



        // ------------------------------------------------------------------------------------------------------------------------       
        //     

        public bool HasFirstLevelLength { get {
            return _blinds.Count>0 && 
                    _blinds[0].HasLevelLength;
        }}        

        public bool HasLevelLengths { get {
            foreach(var b in _blinds){
                if (b.HasLevelLength) {
                    return true;
                }
            } 
            return false;
        }}   

        public bool HasNoLevelLengthsUpToLevel(int level) {
            // A level at or beyond the level count returns false, and level 0 returns true because
            // no levels are checked.
            if (_blinds==null || level >= _blinds.Count) {
                return false;
            }
            for (int i = 0; i < level; i++) {
                if (_blinds[i].HasLevelLength) {
                    return false;
                }
            }
            return true;
        }      

        public bool HasBreaks { get {
            foreach(var b in _blinds){
                if (b.HasBreak) {
                    return true;
                }
            } 
            return false;
        }}          

        public List<XBlind> BlindsWithLevelLengths { get {
            return _blinds.Where(x => x.HasLevelLength).ToList();
        }}   

        public List<XBlind> BlindsWithBreaks { get {
            return _blinds.Where(x => x.HasBreak).ToList();
        }}               



        // ----------------------------------------------------------------------------------------------------------------------------
        //     


        /**
         * Answer the level length for the given blind level, using the default length nominated if there is no
         * specific level length at the given blind level. 
         * 
         * This assumes that the blind levels are defined in order and takes the last of each level length going forwards, i.e. the 
         * level length used is forwarded indefinateley to subsequently level lengths until the next level length is reached.          
         */
        public float EffectiveLevelLength(int level, float defaultLevelLength)
        {
            float levelLength = defaultLevelLength;
            // If no level has that number the last length in the schedule is returned.
            foreach (var b in _blinds){
                if (b.HasLevelLength) {
                    levelLength = b.LevelLength;
                } 
                if (b.Level == level) {
                    break;
                }
            }
            return levelLength;
        }



        // ----------------------------------------------------------------------------------------------------------------------------
        //     

        /**
         * Answer a textual description of this schedule's Chip stack.
         */

        public string GetChipStacksInfoString()
        {
            // A zero starting stack is treated as no stacks; reading ChipStacks here may create a
            // default one.
            if (this.ChipStacks.StartingStackSize == 0) { 
                return "No stack sizes present.";
            }
            var sb = new StringBuilder();
            sb.Append("Starting Stack: " + this.FormatChipValue(this.ChipStacks.StartingStackSize));
            if (this.ChipStacks.RebuysAvailable) {
                sb.Append("\nRebuy Stack: " + this.FormatChipValue(this.ChipStacks.RebuyStackSize));
            }
            if (this.ChipStacks.AddOnsAvailable) {
                sb.Append("\nAdd-on Stack: " + this.FormatChipValue(this.ChipStacks.AddOnStackSize));
            }
            // The early bird line shows only when the user also has that feature enabled.
            if (this.ChipStacks.EarlyBirdsAvailable && AppConfig.UserHasFeatureEarlyBirds) {
                sb.Append("\nEarly Bird Bonus: " + this.FormatChipValue(this.ChipStacks.EarlyBirdChips));
            }    
            if (FormatChipValuesAsCurrency) {
                sb.Append("\nDisplay chips as Currency");
            }        
            if (FormatChipValuesAs100ths) {
                sb.Append("\nDisplay chips as 100ths");
            }                        
            return sb.ToString();
        }  


        // ----------------------------------------------------------------------------------------------------------------------------
        //     

        /**
         * Answer a textual description of this schedule's level lengths.
         */
        public string GetLevelLengthsInfoString()
        {
            var levelLengthBlinds = this.BlindsWithLevelLengths;
            var sb = new StringBuilder();
            if (levelLengthBlinds.Count == 0) { 
                sb.Append("Schedule does not contain any Level Lengths.");
            } else {
                sb.Append("Level Lengths:");
                foreach(var b in levelLengthBlinds) {
                    if (XLog.Assert(b.HasLevelLength)) {
                        sb.AppendFormat("\n    From Level {0})  {1}", b.Level, b.LevelLengthString);
                    }
                }
            }
            return sb.ToString();
        }  


        // ----------------------------------------------------------------------------------------------------------------------------
        //     

        /**
         * Answer a textual description of this schedule's breaks.
         */

        public string GetBreaksInfoString()
        {
            var breaksBlinds = this.BlindsWithBreaks;
            var sb = new StringBuilder();
            if (breaksBlinds.Count == 0) {
                sb.Append("Schedule does not contain any Breaks.");
            } else {
                sb.Append("Breaks:");
                foreach(var b in breaksBlinds) {
                    if (XLog.Assert(b.HasBreak)) {
                        string breakTime="";
                        if (b.BreakLengthIsCustom) {
                            breakTime = XLevelLength.FormatLength(b.BreakLength);
                        } else if (b.BreakLengthIsIndefinite) {
                            breakTime = "Indefinite";
                        }else if (b.BreakLevelIsSameAsLevel) {
                            breakTime = "Same as Level";
                        } else {
                            XLog.InternalError("Unsupported break type: {0}",b.BreakLength);
                        }
                        sb.AppendFormat("\n    After Level {0})  {1}", b.Level, breakTime);
                    }
                }
            }
            return sb.ToString();
        }  



        // ----------------------------------------------------------------------------------------------------------------------------
        //     


        /**
         * When the blindLevel is a 'Level' this relates to the start of the level.
         * When the blindLevel is a 'Break' this relates to the start of the break.
         * 
         * To show both Level and Break times, we invoke this twice - second time with breakTimings true.
         */
        private bool GetElapsedTimesForLevel(int blindLevel, bool breakTimings, float defaultLevelLengthMinutes, bool useScheduleLevelLengths,
                                                out int startSeconds, out int endSeconds, out bool hasIndefiniteBreak)
        {
            startSeconds = endSeconds = 0;
            hasIndefiniteBreak = false;
            // Levels outside 1..BlindsCount give false with both times zero, and the public
            // overload then returns an empty string.
            if (blindLevel<1 || blindLevel>_blinds.Count) {
                return false;
            }
            // Time is counted in whole seconds from the tournament start; minutes are rounded, so
            // 12.5 minutes becomes 750 seconds and 0.01 minutes becomes 1.
            int timeToday = (int) Math.Round(defaultLevelLengthMinutes*60);
            int endTimeToday = 0;
            // Walks the levels in order and carries the current length forward: a level without
            // its own length keeps the last one seen, so levels 1-3 with lengths 20, none, 15
            // (default 10) give 1200, 1200 and 900 seconds.
            foreach(var bl in _blinds){             
                startSeconds = endTimeToday;
                if (bl.HasLevelLength & useScheduleLevelLengths) {
                    timeToday = (int) Math.Round(bl.LevelLength*60);
                }
                endTimeToday = startSeconds + timeToday;
                endSeconds = endTimeToday;

                // For level timings the loop stops once the requested level is reached, so the
                // start and end describe that level and not any break after it.
                if (!breakTimings && bl.Level>=blindLevel) {
                    break;
                }   

                if (bl.HasBreak) {
                    if (bl.BreakLengthIsIndefinite) {
                        hasIndefiniteBreak = true;
                    }
                    // A break begins where its level ends; an indefinite break adds no time, so
                    // later start times leave it out and only the flag marks it.
                    startSeconds = endTimeToday;
                    if (bl.BreakLevelIsSameAsLevel) {
                        endTimeToday += timeToday;
                    } else if (bl.BreakLengthIsCustom) {
                        endTimeToday += (int) Math.Round(bl.BreakLength*60);
                    }
                    endSeconds = endTimeToday;
                }

                // With breakTimings set the loop runs one step further than for levels, so the
                // start and end come from the break after the requested level, or from the level
                // itself when it has no break.
                if (bl.Level>=blindLevel) {
                    break;
                }
            }
            return true;
        }
        public string GetElapsedTimesForLevel(int blindLevel, bool breakTimings, float defaultLevelLength, bool useScheduleLevelLengths)
        {
            int startSeconds;
            int endSeconds;
            bool hasIndefiniteBreak;

            if (!GetElapsedTimesForLevel(blindLevel, breakTimings, defaultLevelLength, 
                                         useScheduleLevelLengths, out startSeconds, out endSeconds, out hasIndefiniteBreak)) {
                return "";
            }

            // Seconds are shown only when a time falls off a whole minute, for example 750 seconds
            // shows as 00:12:30 and 720 as 00:12.
            bool showingSeconds = ((startSeconds % 60) > 0) || ((endSeconds % 60) > 0);
            // For an indefinite break no end is shown, because no end time can be worked out.
            bool showingIndefiniteBreak = breakTimings && GetBlind(blindLevel).BreakLengthIsIndefinite;
            var sb = new StringBuilder();
            if (breakTimings) {
                sb.Append("Elapsed times for Break:");
            } else { 
                sb.Append($"Elapsed times for Level {blindLevel}:");        
            }
            sb.Append("\n    Start: " + FormatTime(startSeconds, showingSeconds));
            if (showingIndefiniteBreak) {
                // Show nothing
            } else {
                sb.Append("\n    End: " + FormatTime(endSeconds, showingSeconds));
                if (hasIndefiniteBreak) {
                    sb.Append("\n    (Plus Indefinite Breaks)");  
                }
            }

            return sb.ToString();
        }


        public static string FormatTime(int seconds, bool showSeconds)
        {
            // Hours are not wrapped at 24, so 90000 seconds format as 25:00.
            int hoursToday = (int) Math.Floor((float) seconds / (60 * 60));
            int minutesToday = (int) Math.Floor((float) (seconds - ((float) hoursToday * 60 * 60)) / 60);
            int secondsToday = seconds % 60;
            string timeTodayString = hoursToday.ToString("00") + ":" + minutesToday.ToString("00");
            if (showSeconds) {
                timeTodayString += ":" + secondsToday.ToString("00");
            }
            return timeTodayString;
        }    

    }
}

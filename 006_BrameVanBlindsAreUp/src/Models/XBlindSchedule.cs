/*
 * Holds one tournament blind schedule: an ordered list of blind levels plus optional chip stack
 * sizes, chip list, starting-stack and payout calculators, and seating and model settings. The
 * private constructor is reached only through the factory methods, which pick the kind of schedule
 * by its id: 0 is the current schedule, and every other id comes from a static counter. Most
 * optional parts are created on demand, and paired Has… properties report whether a part exists,
 * so the copy methods only carry over parts the source actually has. The level queries walk the
 * 1-based levels to build display strings, elapsed clock times and chip requirements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Serialization;
using BrameVan.BlindsAreUp.Models.Chips;
using XLib;

namespace BrameVan.BlindsAreUp.Models {
    public partial class XBlindSchedule : XObject {
        /// <summary>
        /// Id 0 is reserved for the current schedule (see IsCurrentSchedule); the other factory
        /// methods take ids from _nextId, which starts at 1.
        /// </summary>
        private int _id;
        private string _filename;
        private string _name;
        private string _description;
        /// <summary>
        /// Read through getNeedToSave; set by CopyAllFrom, CopyBlindLevelsOnly, AddBlind and
        /// deleteBlind, but not by the Add overloads.
        /// </summary>
        private bool _needToSave;
        /// <summary>
        /// This can be non-null while HasChipStacks is still false, because the ChipStacks getter
        /// creates a default instance without setting that flag.
        /// </summary>
        private XChipStackSizes _chipStacks;
        private XChipList _chipList;
        private XStartingStackCalculatorModel _chipCalc;
        private XPayoutCalculatorModel _payCalc;
        private Features.Seating.Models.SeatingSettings _seatingSettings;
        private Models.SaveLoad.ModelSettings _modelSettings;

        /// <summary>
        /// Only NewCurrentSchedule supplies this; InitPayCalc reads PlayerTrackingMode from it for
        /// the current schedule, so the current schedule must have a non-null model.
        /// </summary>
        public readonly XBlindsModel BlindsModel;

        private readonly XCollection<XBlind> _blinds = new XCollection<XBlind>(true);

        private XBlindSchedule(XBlindsModel blindsModel = null) {
            this.BlindsModel = blindsModel;

            this.IsInternalSchedule = false;    // may override in factory methods.
            _blinds.NotifyChangeEvents = false; // to avoid change events for each blind

            this.FormatChipValuesAsCurrency = false;  // will be overwritten by copy operations
            this.FormatChipValuesAs100ths = false;    // will be overwritten by copy operations
        }

        // factory method for the current schedule in the model
        public static XBlindSchedule NewCurrentSchedule(XBlindsModel blindsModel) {
            // The object initializer sets _id to 0 before the Init calls run, so IsCurrentSchedule
            // is already true inside them and they build the save-and-restore chip list and the
            // model-bound calculators.
            var model = new XBlindSchedule(blindsModel) {
                _id = 0,
                _filename = "CurrentSchedule.txt",
                _name = "The Current Blinds schedule",
                _description = "Internal use only."
            };

            // The chip list is created before the chip calculator because InitChipCalc hands
            // this.ChipList to the calculator for the current schedule.
            model.InitChipStacks();
            model.InitChipList();

            model.InitChipCalc(); 
            // InitPayCalc binds to BlindsModel here, so this step needs the model passed in above.
            model.InitPayCalc();

            return model;
        }

        // factory method for an empty blind levels schedule
        public static XBlindSchedule NewEmptySchedule() {
            // The result has no chip stacks, chip list or calculators; each is created later by
            // its Init method or lazy getter.
            return new XBlindSchedule(null) {
                _id = _nextId++,
            };
        }

        /// <summary>
        /// This counter is shared by all schedules and is incremented on every non-current factory
        /// call.
        /// </summary>
        private static int _nextId = 1;

        public static XBlindSchedule NewInternalSchedule(string name, string description, int smallestChip) {
            // Name is cut to 80 characters and description to 250 by sanitise, which also flattens
            // line breaks into single spaces.
            var model = new XBlindSchedule() {
                IsInternalSchedule = true,
                _id = _nextId++,
                _name = sanitise(name, 80),
                _description = sanitise(description, 250),
            };

            // With a smallestChip of zero or less, HasChipStacks stays false, so
            // CopyChipStacksOnly will not copy stacks from this schedule.
            if (smallestChip > 0) {
                model.InitChipStacks(smallestChip);
            }
            model.InitChipList();
            model.InitChipCalc();

            return model;
        }

        // factory method allowing a new custom schedule to be copied from another
        public static XBlindSchedule NewCustomSchedule(string filename, XBlindSchedule source) {
            // The nonzero id makes this a custom schedule, so the Init calls below build
            // calculators that are not bound to the model.
            var model = new XBlindSchedule {
                _id = _nextId++,
            };

            // new custom schedule has no rebuys or addons by default so don't carry everything over 
            model.InitChipStacks();     // init with default stack size
            model.InitPayCalc();        // no copy at the moment.
            // CopyAllFrom replaces the name, description and levels, but it copies stacks, chip
            // list, calculators and seating only where the source has them. Where the source lacks
            // stacks, the default stacks created above remain.
            model.CopyAllFrom(source);

            // CopyAllFrom has already cleared the cached base name, so getFileBaseName will derive
            // it from this filename on first use.
            model._filename = filename; // override the filename which was copied from source
            return model;
        }

        #region Chip Stacks ===========================================

        public bool HasChipStacks { get; private set; } = false;

        /// <summary>
        /// There are three cases. With no instance, one is created at smallestChip. If an instance
        /// was created lazily by the ChipStacks getter, it is reinitialised at smallestChip. If
        /// HasChipStacks is already true, nothing changes and smallestChip is ignored.
        /// </summary>
        public void InitChipStacks(int smallestChip = 3000) {
            if (this._chipStacks == null) {
                this._chipStacks = new XChipStackSizes(smallestChip);
                this.HasChipStacks = true;
            }
            else if (!this.HasChipStacks) {   // someone has already asked for the stack sizes
                this._chipStacks.Init(smallestChip);
                this.HasChipStacks = true;
            }
        }

        /// <summary>
        /// Lazily creates stacks at 3000 but leaves HasChipStacks false, so reading stacks never
        /// counts as having configured them.
        /// </summary>
        public XChipStackSizes ChipStacks {
            get {
                if (this._chipStacks == null) {
                    this._chipStacks = new XChipStackSizes(3000);
                }
                return this._chipStacks;
            }
        }

        #endregion ChipList

        #region Chip List ===========================================

        public bool HasChipList => this._chipList != null;

        public bool HasNonEmptyChipList => this._chipList != null && this._chipList.Count > 0;

        public void InitChipList() {
            if (this._chipList == null) {
                // Only the current schedule's chip list saves and restores its changes;
                // IsCurrentSchedule depends on _id being set before this call.
                this._chipList = new XChipList(saveAndRestoreChanges: this.IsCurrentSchedule);
            }
        }

        public void RemoveChipList() {
            // The list is cleared before the reference is dropped, so code still holding the old
            // list sees it empty.
            this._chipList?.Clear();
            this._chipList = null;
        }

        public XChipList ChipList {
            get {
                // When the assertion helper reports the field as null, the list is created through
                // InitChipList, and the getter never returns null.
                if (XLog.AssertNotNull(this._chipList, nameof(this._chipList), nameof(ChipList))) {
                    // ok
                }
                else {
                    this.InitChipList();
                }

                return this._chipList;
            }
        }

        #endregion ChipList

        #region "Formatting" Chips ==========================================

        /// <summary>
        /// Stored through XObject's GetBool and Set helpers with a default of false. The
        /// constructor sets both format flags to false, and CopyChipStacksOnly and CopyChipListOnly
        /// overwrite them from the source.
        /// </summary>
        public bool FormatChipValuesAsCurrency {
            get => this.GetBool(false);
            set => this.Set(value);
        }

        public bool FormatChipValuesAs100ths {
            get => this.GetBool(false);
            set => this.Set(value);
        }

        public string FormatChipValue(long value) => FormatChipValue(value, this.FormatChipValuesAsCurrency, this.FormatChipValuesAs100ths);

        /// <summary>
        /// In 100ths mode the value is a count of hundredths. For example, 12345 becomes 123.45 and
        /// uses two decimal places ("123.45"), while 1200 becomes 12.0, has no remainder and prints
        /// with none ("12"). "C" formats add the current culture's currency symbol. Without 100ths
        /// mode the whole value prints with no decimals, grouped by the culture, e.g. 3000 gives
        /// "3,000".
        /// </summary>
        public static string FormatChipValue(long value, bool asCurrency, bool as100ths) {
            if (as100ths) {
                double dollars = value / 100f;  // int div--make sure it's a float
                var remainder = dollars - Math.Floor(dollars);
                var num = asCurrency ? "C" : "N";
                var places = remainder == 0 ? "0" : "2";

                // These assertions check that the dollar figure, and its two-decimal text, round
                // back to the original chip amount.
                XLog.AssertEqual((int)Math.Round(dollars * 100), value, "Chip amount", nameof(FormatChipValue));
                XLog.AssertEqual((int)Math.Round(((float.Parse(dollars.ToString("N2")) * 100))), value, "Chip amount", nameof(FormatChipValue));

                return (dollars.ToString(num + places));
            }
            else {
                return (value.ToString(asCurrency ? "C0" : "N0"));
            }
        }

        #endregion

        #region ChipCalc ==============================

        public bool HasChipCalc => this._chipCalc != null;

        /// <summary>
        /// Unlike the other Init methods, an existing calculator is not kept as is but reset
        /// through its own Init. A new calculator is tied to the chip list only for the current
        /// schedule; other schedules get one with no chip list.
        /// </summary>
        public void InitChipCalc() {
            if (this._chipCalc != null) {
                this._chipCalc.Init();
            }
            else if (this.IsCurrentSchedule) {
                // Reading ChipList here creates the list if InitChipList has not yet run.
                this._chipCalc = new XStartingStackCalculatorModel(this.ChipList, true);
            }
            else {
                this._chipCalc = new XStartingStackCalculatorModel(null, false);
            }
        }

        public XStartingStackCalculatorModel ChipCalc {
            get {
                if (XLog.AssertNotNull(this._chipCalc, "_stacksSizes", nameof(ChipCalc))) {
                    // ok
                }
                else {
                    InitChipCalc();
                }

                return this._chipCalc;
            }
        }

        #endregion ChipCalc

        #region PayCalc ===============================

        public bool HasPayCalc => this._payCalc != null;

        /// <summary>
        /// Does nothing if a calculator already exists. Reading ChipStacks may lazily create
        /// default stacks, which is the case InitChipStacks later reinitialises.
        /// </summary>
        public void InitPayCalc() {
            if (this._payCalc == null) {
                if (this.IsCurrentSchedule) {
                    this._payCalc = new XPayoutCalculatorModel(this.ChipStacks, true, this.BlindsModel.PlayerTrackingMode);
                    // The binding copies each later change of the model's PlayerTrackingMode into
                    // the calculator, so the two stay in step after construction.
                    this.Bind(this.BlindsModel, nameof(this.BlindsModel.PlayerTrackingMode), () => this._payCalc.PlayerTrackingMode = this.BlindsModel.PlayerTrackingMode);
                }
                else {
                    // Non-current schedules have no model to follow, so they use a fixed tracking
                    // mode.
                    this._payCalc = new XPayoutCalculatorModel(this.ChipStacks, false, Features.PlayerTracking.Models.PlayerTrackingMode.NumbersOnly);
                }
            }
        }

        public XPayoutCalculatorModel PayoutCalculatorModel {
            get {
                if (this._payCalc == null) {
                    this.InitPayCalc();
                }
                return this._payCalc;
            }
        }

        #endregion PayCalc

        #region SeatingSettings =======================

        public bool HasSeatingSettings => this._seatingSettings != null;

        public void InitSeatingSettings() {
            if (this._seatingSettings == null) {
                this._seatingSettings = new Features.Seating.Models.SeatingSettings();
            }
        }

        public Features.Seating.Models.SeatingSettings SeatingSettings {
            get {
                if (this._seatingSettings == null) {
                    this.InitSeatingSettings();
                }
                return this._seatingSettings;
            }
        }

        #endregion SeatingSettings

        #region ModelSettings =======================

        /// <summary>
        /// Lazily created with defaults. CopyAllFrom does not copy this part, and it has no Init
        /// method.
        /// </summary>
        public Models.SaveLoad.ModelSettings ModelSettings {
            get {
                if (this._modelSettings == null) {
                    this._modelSettings = new Models.SaveLoad.ModelSettings();
                }
                return this._modelSettings;
            }
        }

        public bool HasModelSettings => this._modelSettings != null;

        #endregion ModelSettings

        #region "copy" methods ==============================

        /// <summary>
        /// Identity (id, filename, internal flag) is left untouched. Blind levels are always
        /// replaced, while each other part is copied only when the source has it. Clearing
        /// _filebasename makes the save name come from whatever filename is set afterwards.
        /// </summary>
        public void CopyAllFrom(XBlindSchedule source) {
            this._name = source._name;
            this._description = source._description;
            this._filebasename = null;
            this._needToSave = true;

            this.CopyBlindLevelsOnly(source);
            this.CopyChipStacksOnly(source);
            this.CopyChipListOnly(source);
            this.CopyPayCalcOnly(source);
            this.CopyChipCalcOnly(source);
            this.CopySeatingOnly(source);
        }

        /// <summary>
        /// Copies only the name and description fields, without marking the schedule as needing a
        /// save.
        /// </summary>
        public void CopyInfoOnly(XBlindSchedule source) {
            this._name = source._name;
            this._description = source._description;
        }

        /// <summary>
        /// Each level is rebuilt as a new XBlind owned by this schedule rather than shared with the
        /// source. A null source leaves this schedule with no levels but still marks it as needing
        /// a save.
        /// </summary>
        public void CopyBlindLevelsOnly(XBlindSchedule source) {
            this._blinds.Clear();
            if (source != null && source._blinds != null) {
                foreach (var blind in source._blinds) {
                    // add list to existing
                    this._blinds.Add(new XBlind(this, blind, true));
                }
            }
            this.SetNeedToSave(true);
        }

        public void CopyChipStacksOnly(XBlindSchedule source) {
            if (source.HasChipStacks) {
                // InitChipStacks may create stacks at the default 3000, but CopyFrom then
                // overwrites them with the source's values.
                this.InitChipStacks();
                this.ChipStacks.CopyFrom(source.ChipStacks);
                this.FormatChipValuesAsCurrency = source.FormatChipValuesAsCurrency;
                this.FormatChipValuesAs100ths = source.FormatChipValuesAs100ths;
            }
        }

        public void CopyChipListOnly(XBlindSchedule source) {
            if (source.HasChipList) {
                this.InitChipList();
                // This merges rather than replaces: it adds chips this list lacks and applies the
                // source's selection, so chips already present are kept.
                this.ChipList.AddMissingAndSelect(source.ChipList);
                // The same format flags are also set in CopyChipStacksOnly; both come from the
                // same source, so the order does not change the result.
                this.FormatChipValuesAsCurrency = source.FormatChipValuesAsCurrency;
                this.FormatChipValuesAs100ths = source.FormatChipValuesAs100ths;
            }
        }

        public void CopyPayCalcOnly(XBlindSchedule source) {
            if (source.HasPayCalc) {
                this.InitPayCalc();
                this.PayoutCalculatorModel.CopyFrom(source.PayoutCalculatorModel);
            }
        }

        public void CopyChipCalcOnly(XBlindSchedule source) {
            if (source.HasChipCalc) {
                // This resets an existing calculator before the source's values are copied in.
                this.InitChipCalc();

                this.ChipCalc.CopyChipCalcValuesFrom(source.ChipCalc);
            }
        }

        public void CopySeatingOnly(XBlindSchedule source) {
            if (source.HasSeatingSettings) {
                this.InitSeatingSettings();

                // The copy runs from source to target, the reverse of the other copy methods'
                // CopyFrom calls.
                source.SeatingSettings.CopyTo(this.SeatingSettings);
            }
        }

        #endregion "copy" methods


        /// <summary>
        /// Returns the display name, which may be null for a schedule built by NewEmptySchedule or
        /// NewCustomSchedule from a source with no name.
        /// </summary>
        public override string ToString() {
            return this.Name;
        }

        public int Id => this._id;

        public string getFileName() {
            return this._filename;
        }

        /// <summary>
        /// Clearing the cached base name makes getFileBaseName recompute it from the new filename.
        /// </summary>
        public void setFileName(string filename) {
            this._filename = filename;
            this._filebasename = null;  // mark dirty
        }

        private string _filebasename = null;
        /// <summary>
        /// The result is cached until the filename changes. A null filename gives "". Otherwise
        /// "Schedules\Turbo.txt" gives "Turbo", and if the path call throws, the full filename is
        /// used unchanged.
        /// </summary>
        public string getFileBaseName() {
            if (this._filebasename == null) {
                if (this._filename == null) {
                    this._filebasename = "";
                }
                else {
                    try {
                        this._filebasename = System.IO.Path.GetFileNameWithoutExtension(this._filename);
                    }
                    catch {
                        this._filebasename = this._filename;
                    }
                }
            }
            return this._filebasename;
        }

        public string Name {
            get { return this._name; }

            set {
                // Null becomes "", and names longer than 80 characters are cut to their first 79.
                // Unlike Description, line breaks are not flattened here.
                this._name = value ?? "";
                if (this._name.Length > 80) {
                    this._name = this._name.Substring(0, 79);
                }
            }
        }

        public bool HasName => !String.IsNullOrWhiteSpace(this._name);


        /// <summary>
        /// Excluded from System.Text.Json serialisation, because the value is derived from Name or
        /// the filename.
        /// </summary>
        [JsonIgnore]
        public string SaveName {
            get {
                // Internal schedules are saved under their name, and all others under the filename
                // without its extension.
                if (this.IsInternalSchedule) {
                    return this.Name;
                }
                else {
                    return this.getFileBaseName();
                }
            }
        }

        public string Description {
            get { return this._description; }
            set {
                this._description = sanitise(value, 250);
            }
        }

        /// <summary>
        /// Carriage returns and line feeds become spaces, and runs of spaces are collapsed before
        /// truncation. For example, "Turbo\r\n  event" becomes "Turbo    event" and then "Turbo
        /// event". Null gives "".
        /// </summary>
        private static string sanitise(string s, int maxlen) {
            if (s == null) {
                return "";
            }

            string o = s;
            if (o.Contains("\r")) {
                o = o.Replace("\r", " ");
            }
            if (o.Contains("\n")) {
                o = o.Replace("\n", " ");
            }
            while (o.Contains("  ")) {
                o = o.Replace("  ", " ");
            }
            if (o.Length > maxlen) {
                o = o.Substring(0, maxlen);
            }

            return o;
        }

        #region Need_to_Save flag

        public bool getNeedToSave() {
            return this._needToSave;
        }

        public void SetNeedToSave(bool needsToBeSaved) {
            // Assigning only on a real change keeps the flag's behaviour the same whether it is
            // set once or repeatedly.
            if (this._needToSave != needsToBeSaved) {
                this._needToSave = needsToBeSaved;
            }
        }

        #endregion Need_to_Save

        #region Level/Break string lists

        /// <summary>
        /// Levels are 1-based. Any level outside 1..BlindsCount, including any level of an empty
        /// schedule, gives "" instead of the clamped level GetBlind would return.
        /// </summary>
        public string GetLevelTitle(int level) {
            if (level < 1 || level > this._blinds.Count) {
                return "";
            }

            var blind = this.GetBlind(level);

            return blind.LevelTitle;
        }

        public string GetBreakTitle(int level) {
            if (level < 1 || level > this._blinds.Count) {
                return "";
            }

            var blind = this.GetBlind(level);

            // A level without a break has no break title, so "" is returned whatever BreakTitle
            // holds.
            if (!blind.HasBreak) {
                return "";
            }

            return blind.BreakTitle;
        }

        #endregion "Level/Break string lists"

        #region Blind levels

        public bool HasAnyBlindLevels => this._blinds != null && this._blinds.Count > 0;

        /// <summary>
        /// Out-of-range levels are clamped rather than rejected. With 10 levels, level 0 returns
        /// level 1 and level 15 returns level 10. On an empty schedule, a fresh XBlind owned by
        /// this schedule is returned but not added to the list.
        /// </summary>
        public XBlind GetBlind(int level) {
            XBlind result;

            int index = (level - 1);

            if (!XLog.Assert(this._blinds.Count > 0, $"{nameof(this._blinds)}.Count ({this._blinds.Count}) > 0", nameof(this.GetBlind))) {
                result = new XBlind(this);
            }
            else if (index < 0) {
                result = this._blinds[0];
            }
            else if (index >= this._blinds.Count) {
                result = this._blinds[this._blinds.Count - 1];
            }
            else {
                result = this._blinds[index];
            }

            return result;
        }

        public int BlindsCount => this._blinds.Count;

        public XCollection<XBlind> BlindList => this._blinds;

        #endregion blind levels

        #region "what kind of schedule" ======

        public bool IsInternalSchedule { get; private set; }

        /// <summary>
        /// Only NewCurrentSchedule produces id 0, since the counter used elsewhere starts at 1.
        /// </summary>
        public bool IsCurrentSchedule => this._id == 0;

        /// <summary>
        /// A schedule counts as custom when it is neither internal nor current, which includes
        /// those made by NewEmptySchedule.
        /// </summary>
        public bool IsCustomSchedule => !this.IsInternalSchedule && !this.IsCurrentSchedule;

        #endregion "what kind of schedule"

        #region "add/delete level" stuff

        /// <summary>
        /// Matches on each blind's Level property rather than list position, then inserts a copy of
        /// that blind directly after it and renumbers all levels. When no level matches, an error
        /// is logged and null is returned with the list unchanged.
        /// </summary>
        public XBlind AddBlind(int addAfterLevel) {
            for (var i = 0; i < this._blinds.Count; i++) {
                if (this._blinds[i].Level == addAfterLevel) {
                    var newBlind = new XBlind(this, this._blinds[i], false);

                    this._blinds.Insert(i + 1, newBlind);
                    this.renumberLevels();

                    this.SetNeedToSave(true);

                    return newBlind;
                }
            }

            XLog.Error("Invalid addAfterLevel value");
            return null;
        }

        /// <summary>
        /// Only the first blind whose Level matches is removed, followed by a renumber. An unknown
        /// level is ignored without logging.
        /// </summary>
        public void deleteBlind(int deleteLevel) {
            for (var i = 0; i < this._blinds.Count; i++) {
                if (this._blinds[i].Level == deleteLevel) {
                    this._blinds.RemoveAt(i);
                    this.renumberLevels();

                    this.SetNeedToSave(true);
                    break;
                }
            }
        }

        /// <summary>
        /// Adds a new Blind to the end of the Levels list, based on the previous level
        /// Expects that at the level specified in parameter at Level-1 exists.
        /// </summary>
        /// <param name="bigBlind"> The big blind value for the next level.</param>
        public void Add(int bigBlind) {
            // The new level number assumes the existing levels are numbered 1..Count. These Add
            // overloads do not mark the schedule as needing a save.
            var level = this._blinds.Count + 1;
            this._blinds.Add(new XBlind(this, level, bigBlind));
        }

        /// <summary>
        /// Adds a new Blind to the end of the Levels list, based on the previous level.
        /// </summary>
        /// <param name="bigBlind"> The big blind value for the next level.</param>
        /// <param name="levelLength">The Level Length.</param>
        /// <param name="levelTitle">(optional) Level title.</param>
        public void Add(int bigBlind, int levelLength, string levelTitle = null) {
            var level = this._blinds.Count + 1;
            var newBlind = new XBlind(this, level, bigBlind);
            newBlind.LevelLength = levelLength;
            newBlind.LevelTitle = levelTitle;
            this._blinds.Add(newBlind);
        }

        /// <summary>
        /// Adds a break to the end of the Levels list, based on the previous level.
        /// </summary>
        /// <param name="bigBlind"> The big blind value for the next level.</param>
        /// <param name="levelLength">The Level Length.</param>
        public void Add(int bigBlind, int levelLength, int breakLength) {
            var level = this._blinds.Count + 1;
            var newBlind = new XBlind(this, level, bigBlind);
            // The casts are int to int and do not change the values.
            newBlind.LevelLength = (int)levelLength;
            newBlind.Break = true;
            newBlind.BreakLength = (int)breakLength;
            this._blinds.Add(newBlind);
        }

        /// <summary>
        /// Restores consecutive 1-based numbering after an insert or removal, which the lookups by
        /// Level in AddBlind and deleteBlind depend on.
        /// </summary>
        public void renumberLevels() {
            for (int i = 0; i < this._blinds.Count; i++) {
                this._blinds[i].Level = i + 1;
            }
        }

        /// <summary>
        /// Gives every level the same Ante value of -2, without marking the schedule as needing a
        /// save.
        /// </summary>
        public void SetAllLevelsToBigBlindAnte() {
            for (var i = 0; i < this._blinds.Count; i++) {
                var blind = this._blinds[i];
                blind.Ante = -2;
            }
        }

        public bool HasFirstLevelLength => this._blinds.Count > 0 && this._blinds[0].HasLevelLength;

        public bool HasLevelLengths {
            get {
                foreach (var blind in this._blinds) {
                    if (blind.HasLevelLength) {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Checks levels 1 through level. For level 3, the first three blinds must all lack a level
        /// length. A level equal to or beyond BlindsCount returns false, and level 0 returns true
        /// on a non-empty schedule.
        /// </summary>
        public bool HasNoLevelLengthsUpToLevel(int level) {
            if (this._blinds == null || level >= this._blinds.Count) {
                return false;
            }

            for (int i = 0; i < level; i++) {
                if (this._blinds[i].HasLevelLength) {
                    return false;
                }
            }

            return true;
        }

        public bool HasBreaks {
            get {
                foreach (var blind in this._blinds) {
                    if (blind.HasBreak) {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the Level of the first blind that sets its own length, or -1 when none does.
        /// </summary>
        public int FirstLevelWithLevelLength {
            get {
                foreach (var blind in this._blinds) {
                    if (blind.HasLevelLength) {
                        return blind.Level;
                    }
                }

                return -1;
            }
        }

        public List<XBlind> BlindsWithLevelLengths {
            get {
                return this._blinds.Where(x => x.HasLevelLength).ToList();
            }
        }

        public List<XBlind> BlindsWithBreaks {
            get {
                return this._blinds.Where(x => x.HasBreak).ToList();
            }
        }


        /// <summary>
        /// A length set on any level carries forward until a later level sets another. With a
        /// default of 20, level 1 at 15 and level 4 at 30, level 3 gives 15 and level 5 gives 30. A
        /// level not in the list scans to the end and yields the last length set.
        /// </summary>
        public float EffectiveLevelLength(int level, float defaultLevelLength) {
            float result = defaultLevelLength;
            foreach (var blind in this._blinds) {
                if (blind.HasLevelLength) {
                    result = blind.LevelLength;
                }
                if (blind.Level == level) {
                    break;
                }
            }

            return result;
        }

        #endregion "add/delete level" stuff

        #region CHIP STACKS

        /// <summary>
        /// Reading ChipStacks may create default stacks. The lines are joined with "\n", and the
        /// early-bird line also requires the app's early-birds feature to be enabled.
        /// </summary>
        public string GetChipStacksInfoString() {
            if (this.ChipStacks.StartingStackSize == 0) {
                return "No stack sizes present.";
            }

            StringBuilder sb = new StringBuilder();

            sb.Append($"Starting Stack: {this.FormatChipValue(this.ChipStacks.StartingStackSize)}");
            if (this.ChipStacks.RebuysAvailable) {
                sb.Append($"\nRebuy Stack: {this.FormatChipValue(this.ChipStacks.RebuyStackSize)}");
            }

            if (this.ChipStacks.AddOnsAvailable) {
                sb.Append($"\nAdd-on Stack: {this.FormatChipValue(this.ChipStacks.AddOnStackSize)}");
            }

            if (this.ChipStacks.EarlyBirdsAvailable && AppConfig.UserHasFeatureEarlyBirds) {
                sb.Append($"\nEarly Bird Bonus: {this.FormatChipValue(this.ChipStacks.EarlyBirdChips)}");
            }

            if (this.FormatChipValuesAsCurrency) {
                sb.Append($"\nDisplay chips as Currency");
            }
            if (this.FormatChipValuesAs100ths) {
                sb.Append($"\nDisplay chips as 100ths");
            }

            return sb.ToString();
        }

        #endregion

        #region LEVEL LENGTHS

        /// <summary>
        /// The result is a heading followed by one indented "From Level N)" line for each level
        /// that sets its own length.
        /// </summary>
        public string GetLevelLengthsInfoString() {
            var lengths = this.BlindsWithLevelLengths;

            StringBuilder sb = new StringBuilder();

            if (lengths.Count == 0) {
                sb.Append($"Schedule does not contain any Level Lengths.");
            }
            else {
                sb.Append($"Level Lengths:");
                foreach (var blind in lengths) {
                    if (XLog.Assert(blind.HasLevelLength, nameof(this.GetLevelLengthsInfoString), nameof(this.GetLevelLengthsInfoString))) {
                        sb.AppendFormat("\n    From Level {0})  {1}", blind.Level, blind.LevelLengthString);
                    }
                }
            }

            return sb.ToString();
        }

        #endregion

        #region BREAKS

        /// <summary>
        /// Each break is described by its kind: a custom length is formatted, while indefinite and
        /// same-as-level breaks get fixed text. A break matching none of these is logged as an
        /// internal error and listed with an empty length.
        /// </summary>
        public string GetBreaksInfoString() {
            var breaks = this.BlindsWithBreaks;

            StringBuilder sb = new StringBuilder();

            if (breaks.Count == 0) {
                sb.Append($"Schedule does not contain any Breaks.");
            }
            else {
                sb.Append($"Breaks:");
                foreach (var blind in breaks) {
                    if (XLog.Assert(blind.HasBreak, nameof(this.GetBreaksInfoString), nameof(this.GetBreaksInfoString))) {
                        string lengthString = "";

                        if (blind.BreakLengthIsCustom) {
                            lengthString = XLevelLength.FormatLength(blind.BreakLength);
                        }
                        else if (blind.BreakLengthIsIndefinite) {
                            lengthString = "Indefinite";
                        }
                        else if (blind.BreakLevelIsSameAsLevel) {
                            lengthString = "Same as Level";
                        }
                        else {
                            XLog.InternalError($"Unsupported break type: {blind.BreakLength}");
                        }

                        sb.AppendFormat("\n    After Level {0})  {1}", blind.Level, lengthString);
                    }
                }
            }

            return sb.ToString();
        }

        #endregion 

        #region Elapsed Levels Times

        /// <summary>
        /// Calculates the duration and end times based on levelsynchrolist length infoirmaton, returning information about the ending blind level.
        /// </summary>
        /// <param name="level">The blind level of interest.</param>
        /// <param name="isClockRunning">True if the clock is running and the first level break length should be used to start the timer counting down. False if no break should be used. Normally passed in as Model.IsClockRunning() value.</param>
        /// <param name="startingLevelLength">The starting level length. Normally passed in as Model._defaultLevelTime value.</param>
        /// <param name="levelSynching">True if level length information in the schedule should be used.</param>
        /// <param name="atStartSecs">The duration in seconds from starting the level/clock to starting this level. If level-1 was 20 mins long, this would be 1200</param>
        /// <param name="atEndSecs">The duration in seconds from starting the level/clock to ending this level. If level-1 and level were 20 min long, this would be 2400</param>
        /// <param name="breakIsIndefinite">True if an indefinite break is parked at/after this level.</param>
        public bool GetElapsedTimesForLevel(int level, bool isClockRunning, float startingLevelLength, bool levelSynching, out int atStartSecs, out int atEndSecs, out bool breakIsIndefinite) {
            // The out values are zeroed first, so callers get zeros whenever false is returned for
            // an out-of-range level.
            atStartSecs = atEndSecs = 0;
            breakIsIndefinite = false;

            if (level < 1 || level > this._blinds.Count) {
                return false;
            }

            // Converts minutes to whole seconds, e.g. 20 minutes gives 1200. With levelSynching, a
            // level's own length replaces this value for that level and all later ones until
            // another level sets a length.
            int levelSecs = (int)(Math.Round(startingLevelLength * 60));
            int elapsedTime = 0;

            foreach (var blind in this._blinds) {
                atStartSecs = elapsedTime;  // part way through, this is used initially for pre-clock-starting breaks

                if (blind.HasLevelLength && levelSynching) {
                    levelSecs = (int)(Math.Round(blind.LevelLength * 60));
                }

                elapsedTime += levelSecs;
                atEndSecs = elapsedTime;

                // With the clock stopped, the walk ends before the target level's break is added,
                // so the times cover the level itself. Breaks after earlier levels are still
                // counted.
                if (!isClockRunning && blind.Level >= level) {
                    break;
                }

                // Example with 20-minute levels and a 10-minute custom break after level 2, target
                // level 2, clock running: level 1 ends at 1200 s and level 2 spans 1200 to 2400 s.
                // The break then moves the result to start 2400 and end 3000. An indefinite break
                // adds no time but sets breakIsIndefinite, which stays true for any later target.
                if (blind.HasBreak) {
                    if (blind.BreakLengthIsIndefinite) {
                        breakIsIndefinite = true;
                    }

                    atStartSecs = elapsedTime;

                    // calculate the end time of the break
                    if (blind.BreakLevelIsSameAsLevel) {
                        elapsedTime += levelSecs;
                    }
                    else if (blind.BreakLengthIsCustom) {
                        // add length of break to end of level
                        elapsedTime += (int)Math.Round(blind.BreakLength * 60f);
                    }
                    atEndSecs = elapsedTime;    // value for the break end
                }
                if (blind.Level >= level) {
                    break;
                }
            }

            return true;
        }

        #endregion

        #region Min Chip Values

        /// <summary>
        /// Example: a 25 chip can pay a 75 blind because 75 % 25 is 0. A chip value of 0 would
        /// throw, and MinChipRequiredFromLevel catches and logs that.
        /// </summary>
        private bool ChipValueCanBeUsedForBlind(int chipValue, int blindValue) {
            // chip value has been validated by caller
            return (blindValue % chipValue) == 0;
        }

        /// <summary>
        /// Gets the chips required as listed in the ChipList.
        /// </summary>
        /// <param name="chipValues">The chip values.</param>
        /// <param name="level">The level.</param>
        /// <param name="index">The index.</param>
        private bool MaxChipRequiredForLevel(int[] chipValues, int level, out int index) {
            index = -1;

            if (!XLog.AssertArgumentNotNull(chipValues, nameof(chipValues), nameof(MaxChipRequiredForLevel))) {
                return false;
            }
            if (!XLog.Assert(chipValues.Length > 0, "No chips", nameof(MaxChipRequiredForLevel))) {
                return false;
            }
            if (!XLog.Assert((this._blinds != null && level >= 1 && level <= this._blinds.Count), $"Invalid Level '{level}'", nameof(MaxChipRequiredForLevel))) {
                return false;
            }

            var blind = this.GetBlind(level);

            int smallblind = blind.SmallBlind;
            int bigblind = blind.BigBlindAmount;
            int ante = blind.AnteAmount;

            // The array is scanned from the last index down, so the highest index whose chip
            // divides the small blind, big blind and any positive ante wins. With chips [25, 100,
            // 500], small blind 100, big blind 200 and no ante, 500 fails on 100 and index 1 is
            // returned.
            for (int i = chipValues.Length - 1; i >= 0; i--) {
                int chipValue = chipValues[i];

                if (ChipValueCanBeUsedForBlind(chipValue, smallblind) && ChipValueCanBeUsedForBlind(chipValue, bigblind)) {
                    if (ante <= 0 || ChipValueCanBeUsedForBlind(chipValue, ante)) {
                        index = i;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// For each level from fromLevel to the last, the per-level chip is found, and the smallest
        /// such chip value is kept together with its index in chips. For example, if level 5 needs
        /// 100 at index 1 and level 6 needs 500 at index 2, indexRequired is 1. False means that no
        /// level could be paid with the selected chips.
        /// </summary>
        public bool MinChipRequiredFromLevel(int fromLevel, out int[] chips, out int indexRequired) {
            chips = null;
            indexRequired = -1;

            if (!XLog.Assert(fromLevel >= 1 && fromLevel <= this._blinds.Count, $"Invalid Level '{fromLevel}'", nameof(MinChipRequiredFromLevel))) {
                return false;
            }

            if (this._chipList == null || this._chipList.Count == 0) {
                return false;   // no chips to calc
            }

            try {
                // chips is assigned before the loop, so the caller may receive the array even when
                // false is returned.
                chips = this._chipList.GetSelectedChipValues().ToArray();

                int min_chip = -1;
                for (int level = fromLevel; level <= this.BlindsCount; level++) {
                    int index2;
                    if (this.MaxChipRequiredForLevel(chips, level, out index2)) {
                        // Despite its name, this variable holds the chip value found at index2,
                        // and that value is what gets compared.
                        int index = chips[index2];
                        if (min_chip == -1 || index < min_chip) {
                            min_chip = index;
                            indexRequired = index2;
                        }
                    }
                }

                if (min_chip == -1) {
                    return false;
                }

                return true;
            }
            catch (Exception ex) {
                // Any exception, such as a zero chip value in the division check, is logged and
                // reported as false rather than thrown to the caller.
                XLib.XLog.Error(ex);
                return false;
            }
        }

        #endregion
    }
}

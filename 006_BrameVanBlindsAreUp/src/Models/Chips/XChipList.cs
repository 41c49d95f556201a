/*
 * Keeps a list of chips that re-sorts itself and can persist to app settings. Each collection
 * change detaches or attaches the per-chip PropertyChanged handler, re-sorts, and saves when
 * persistence is on and no load is in progress. Each chip property edit raises ChipChanged,
 * re-sorts and saves the same way. The _loading flag suppresses those saves and chip notifications
 * during Restore, NotifyAllValuesChanged and default-list construction. Static tables supply one
 * template chip per value for the selection helpers, a full default list, and a color palette.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using XLib;
using XLib.Drawing;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BrameVan.BlindsAreUp.Models.Chips
{
    public class XChipList :XCollection<XChip>
    {
        private bool _saveAndRestoreChanges;
        /// <summary>
        /// Stays null unless persistence is enabled. Attaching a null handler adds nothing, so
        /// chips in a non-persisted list never raise ChipChanged and do not trigger a re-sort when
        /// edited.
        /// </summary>
        private PropertyChangedEventHandler _chipPropertyChangedEventHandler;
        /// <summary>
        /// While true, collection changes skip saving and chip property changes are ignored
        /// entirely.
        /// </summary>
        private bool _loading;

        public event EventHandler<XChipEventArgs> ChipChanged;

        /// <summary>
        /// Passing true loads the saved chips from settings straight away, inside the constructor.
        /// </summary>
        public XChipList(bool saveAndRestoreChanges = false)
            : base(false)
        {
            if (saveAndRestoreChanges)
            {
                EnableSaveAndRestoreChanges();
            }
        }

        private void EnableSaveAndRestoreChanges()
        {
            _saveAndRestoreChanges = true;
            // The handler must exist before Restore, because the chips Restore adds through
            // ReplaceAll are subscribed with it in OnCollectionChanged.
            _chipPropertyChangedEventHandler = new PropertyChangedEventHandler(Chip_PropertyChanged);
            Restore(XPlatform.AppSettings());
        }

        public void ResetToDefaultChipList()
        {
            ReplaceAll(NewDefaultChipList());
        }

        public void ReplaceWithCopyOf(XChipList chipList)
        {
            // Each Add raises its own collection change, so the list re-sorts and, when persisted,
            // saves once per copied chip. Copies keep edits here from reaching the source list.
            this.Clear();
            foreach (XChip chip in chipList)
            {
                XChip chipCopy = new XChip(chip);
                Add(chipCopy);
            }
        }

        public void SelectNone()
        {
            foreach (XChip chip in this) 
            {
                // In a persisted list each change triggers a ChipChanged event, a re-sort and a
                // save.
                chip.ShowChip = false;
            }
        }

        public void AddMissingAndSelect(XChipList chipList)
        {
            // Everything is deselected first, so afterwards only chips matching an entry in
            // chipList that is itself shown remain selected.
            SelectNone();
            foreach (XChip chip in chipList)
            {
                AddMissingAndSelect(chip);
            }
        }

        public void AddMissingAndSelect(XChip chip)
        {
            // Matching requires the same value, fill, stripe and style, so a chip that differs
            // only in stripe is added as a new entry rather than merged.
            XChip chipMatching = FindMatchingChip(chip);
            if (chipMatching != null)
            {
                chipMatching.ShowChip = chip.ShowChip;
            }
            else
            {
                XChip chipCopy = new XChip(chip);
                Add(chipCopy);
            }
        }

        /// <summary>
        /// Selects one chip per requested value and never selects two chips of the same color. For
        /// each value it prefers the list's copy of the default template, then any chip of that
        /// value in an unused color, then adds the template. Example: for {25}, if the list has no
        /// Red 25 and no other 25, a shown copy of the default Red 25 is added.
        /// </summary>
        public void AddMissingAndSelect(int[] chipValues)
        {
            SelectNone();
            List<Color> selectedChipColours = new List<Color>();
            foreach (int chipValue in chipValues)
            {
                XChip chipDefault;
                // TryGetValue runs as the assert's argument, so the lookup happens regardless. For
                // a value with no template, such as 2, chipDefault is null and only the same-value
                // search below applies.
                XLog.Assert(InternalDefaultChipList.TryGetValue(chipValue, out chipDefault), "Missing default chip: "+chipValue);
                if (chipDefault != null)
                {
                    if (ContainsColor(selectedChipColours, chipDefault.ChipColor) == false)
                    {
                        XChip chipMatching = FindMatchingChip(chipDefault);
                        if (chipMatching != null)
                        {
                            chipMatching.ShowChip = true;
                            selectedChipColours.Add(chipMatching.ChipColor);
                            continue;
                        }
                    }
                }

                // Fallback: the first chip with this value whose color has not been selected yet.
                XChip chipSameValue = this.Find(delegate(XChip c)
                {
                    return (c.ChipValue == chipValue && ContainsColor(selectedChipColours, c.ChipColor)==false);
                });
                if (chipSameValue != null)
                {
                    chipSameValue.ShowChip = true;
                    selectedChipColours.Add(chipSameValue.ChipColor);
                }
                else if (chipDefault != null)
                {
                    AddMissingAndSelect(chipDefault);
                    selectedChipColours.Add(chipDefault.ChipColor);
                }
            }
        }

        /// <summary>
        /// Compares ARGB values, so a named color and an unnamed color with the same components
        /// count as equal.
        /// </summary>
        public static bool ContainsColor(List<Color> list, Color color)
        {
            int argb = color.ToArgb();
            foreach (Color c in list)
            {
                if (c.ToArgb() == argb)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies of the shared default instances are added, so editing them here never changes
        /// them in the default table.
        /// </summary>
        public void AddDefaultChips(params int[] chipValues)
        {
            foreach (int chipValue in chipValues)
            {
                XChip chip;
                // Values without a template are logged and skipped; the remaining values are still
                // added.
                if (InternalDefaultChipList.TryGetValue(chipValue, out chip))
                {
                    Add(new XChip(chip));
                }
                else
                {
                    XLog.InternalError("Unsupported Default Chip Value: " + chipValue);
                }
            }
        }

        /// <summary>
        /// Returns the first match in list order, or null when nothing matches.
        /// </summary>
        private XChip FindMatchingChip(XChip chip)
        {
            foreach (XChip c in this)
            {
                if (c.Matches(chip))
                {
                    return c;
                }
            }
            return null;
        }

        public List<XChip> GetSelectedChips()
        {
            List<XChip> chips = new List<XChip>();
            foreach (XChip chip in this)
            {
                if (chip.ShowChip)
                {
                    chips.Add(chip);
                }
            }
            return chips;
        }

        public List<int> GetSelectedChipValues()
        {
            List<int> values = new List<int>();
            foreach (XChip chip in this)
            {
                if (chip.ShowChip)
                {
                    values.Add(chip.ChipValue);
                }
            }
            return values;
        }

        public bool HasSelectedChips
        {
            get
            {
                foreach (XChip chip in this)
                {
                    if (chip.ShowChip)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Relies on the list being kept in SortString order, which sorts by ascending value, so
        /// the first shown chip is the smallest. Example: shown chips 25 and 100 return 25, and a
        /// list with nothing shown returns the argument.
        /// </summary>
        public int SmallestSelectedChipValue(int value)
        {
            foreach (XChip chip in this)
            {
                if (chip.ShowChip)
                {
                    return chip.ChipValue;
                }
            }
            return value;
        }

        #region Serialization

        /// <summary>
        /// Writes five parallel comma-separated settings in which position i of each describes the
        /// same chip. Example: White 1 shown and Red 5 hidden store values "1,5" and shown flags
        /// "1,0". Colors are stored as signed ARGB integers and styles as their enum numbers.
        /// </summary>
        private void Save(ISettings settings)
        {
            // Returns without writing unless persistence was enabled.
            if (!XLog.Assert(_saveAndRestoreChanges))
                return;
            try
            {
                StringBuilder chipColors = new StringBuilder();
                StringBuilder chipStripeColors = new StringBuilder();
                StringBuilder chipValues = new StringBuilder();
                StringBuilder chipShown = new StringBuilder();
                StringBuilder chipStyles = new StringBuilder();

                for (int i = 0; i < this.Count; i++)
                {
                    XChip c = this[i];
                    chipColors.Append(c.ChipColor.ToArgb().ToString());
                    chipColors.Append(',');

                    chipStripeColors.Append(c.ChipStripeColor.ToArgb().ToString());
                    chipStripeColors.Append(',');

                    chipValues.Append(c.ChipValue.ToString());
                    chipValues.Append(',');

                    chipShown.Append(c.ShowChip ? "1," : "0,");

                    chipStyles.Append((int)c.ChipStyle);
                    chipStyles.Append(',');
                }

                settings.SetString("ChipDisplayColors", chipColors.ToString().TrimEnd(','));
                settings.SetString("ChipDisplayStripeColors", chipStripeColors.ToString().TrimEnd(','));
                settings.SetString("ChipDisplayValues", chipValues.ToString().TrimEnd(','));
                settings.SetString("ChipDisplayShown", chipShown.ToString().TrimEnd(','));
                settings.SetString("ChipDisplayStyles", chipStyles.ToString().TrimEnd(','));

            }
            catch (Exception e)
            {
                XLog.Error(e);
            }
        }

        /// <summary>
        /// Rebuilds the list from the five settings written by Save and replaces the contents in a
        /// single ReplaceAll. If colors, values or shown flags are missing, the default list is
        /// used instead. Missing styles fall back to Classic, and missing stripes fall back to
        /// stripes derived from the fill color.
        /// </summary>
        private void Restore(ISettings settings)
        {
            int colorTransparent = Color.Transparent.ToArgb();
            // Keeps the ReplaceAll below from saving the data it just read. The finally block
            // clears the flag even if parsing throws.
            _loading = true;

            try
            {
                string chipColorsString = settings.GetString("ChipDisplayColors", null);
                string chipValuesString = settings.GetString("ChipDisplayValues", null);
                string chipShownString = settings.GetString("ChipDisplayShown", null);
                string chipStylesString = settings.GetString("ChipDisplayStyles", null);
                if (chipColorsString == null || chipValuesString == null || chipShownString == null)
                {
                    // Runs while _loading is set, so the defaults are not written back here; they
                    // are first saved on the next change.
                    ReplaceAll(NewDefaultChipList());
                    return;
                }
                string[] chipColorStrings = chipColorsString.Split(',');
                string[] chipValueStrings = chipValuesString.Split(',');
                string[] chipShownStrings = chipShownString.Split(',');
                string[] chipStyleStrings = null;
                if (chipStylesString != null)
                {
                    chipStyleStrings = chipStylesString.Split(',');
                }

                // Extra entries in any of the three lists are ignored. For example, five colors,
                // four values and five flags give four chips.
                int count = Math.Min(chipColorStrings.Length, Math.Min(chipValueStrings.Length, chipShownStrings.Length));

                string[] chipStripeColorStrings = null;
                string chipStripeColorsString = settings.GetString("ChipDisplayStripeColors", null);
                if (chipStripeColorsString != null)
                {
                    chipStripeColorStrings = chipStripeColorsString.Split(',');
                }            
                // A stripe list of a different length is discarded entirely rather than paired by
                // position. Every chip then gets a Transparent placeholder, which resolves to the
                // default stripe below.
                if (chipStripeColorStrings == null || chipStripeColorStrings.Length != count)
                {
                    chipStripeColorStrings = new string[count];
                    for (int i = 0; i < count; i++)
                    {
                        chipStripeColorStrings[i] = colorTransparent.ToString();
                    }
                }

                List<XChip> chipList = new List<XChip>();
                for (int i = 0; i < count; i++)
                {
                    int color;
                    if (int.TryParse(chipColorStrings[i], out color) == false)
                    {
                        XLog.InternalError("Invalid Chip Color: " + chipColorStrings[i]);
                        // A chip whose color, value or shown flag does not parse is skipped
                        // entirely. The stripe and style fall back instead.
                        continue;
                    }
                    Color c = Color.FromArgb(color);

                    Color cs;
                    int stripeColor;
                    if (int.TryParse(chipStripeColorStrings[i], out stripeColor) == false)
                    {
                        XLog.InternalError("Invalid Chip Stripe Color: " + chipStripeColorStrings[i]);
                        cs = XChip.DefaultStripeColor(c);
                    }
                    else if (stripeColor == colorTransparent)
                    {
                        cs = XChip.DefaultStripeColor(c);
                    }
                    else
                    {
                        cs = Color.FromArgb(stripeColor);
                    }

                    int val;
                    if (int.TryParse(chipValueStrings[i], out val) == false)
                        continue;
                    // Out-of-range values are clamped: 0 becomes 1 and 20,000,000 becomes
                    // 10,000,000.
                    if (val < 1)
                        val = 1;
                    else if (val > 10000000)
                        val = 10000000;

                    int show;
                    // Only a stored 1 makes the chip shown; any other number leaves it hidden.
                    if (int.TryParse(chipShownStrings[i], out show) == false)
                        continue;

                    XChipStyle style = XChipStyle.Classic;
                    int iStyle;
                    if (chipStyleStrings != null && i < chipStyleStrings.Length 
                        && int.TryParse(chipStyleStrings[i], out iStyle))
                    {
                        // Style numbers outside the enum fall back to Classic.
                        if (Enum.IsDefined(typeof(XChipStyle), iStyle))
                        {
                            style = (XChipStyle) iStyle;
                        }
                    }

                    XChip chip = new XChip
                    {
                        ChipColor = c,
                        ChipStripeColor = cs,
                        ChipValue = val,
                        ShowChip = (show == 1),
                        ChipStyle = style
                    };
                    chipList.Add(chip);
                }

                ReplaceAll(chipList);
            }
            catch (Exception e)
            {
                XLog.Error(e);
            }
            finally
            {
                _loading = false;
            }
        }

        /// <summary>
        /// Detaching from removed chips keeps edits to removed chips from re-sorting or saving this
        /// list. Attaching to added chips lets their edits do so.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (XChip chip in e.OldItems)
                {
                    chip.PropertyChanged -= _chipPropertyChangedEventHandler;
                }
            }

            if (e.NewItems != null)
            {
                foreach (XChip chip in e.NewItems)
                {
                    chip.PropertyChanged += _chipPropertyChangedEventHandler;
                }
            }

            // Subscribers hear of the change before the moves that sorting it makes.
            base.OnCollectionChanged(e);

            // Sorting works through Move, which calls back into this method. Skipping the sort for
            // Move events stops that recursion, but each move still reaches the save step below.
            if (e.Action != NotifyCollectionChangedAction.Move)
            {
                SortChips();
            }

            if (_loading == false)
            {
                if (_saveAndRestoreChanges)
                    Save(XPlatform.AppSettings());
            }
        }

        void Chip_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Set by Restore, NotifyAllValuesChanged and NewDefaultChipList, so no event, sort or
            // save happens during those.
            if (_loading)
                return;

            XChip chip = sender as XChip;
            if (!XLog.AssertNotNull(chip, "Not an XChip!"))
            {
                return;
            }

            // Raised for every chip property, ShowChip included, before the list is re-sorted.
            if (ChipChanged != null)
            {
                ChipChanged(this, new XChipEventArgs(chip, e.PropertyName));
            }

            SortChips();

            if (_saveAndRestoreChanges)
                Save(XPlatform.AppSettings());
        }

        /// <summary>
        /// Every chip raises ChipValue to its other subscribers, but this list's own handler
        /// returns early. As a result nothing is sorted, saved or forwarded as ChipChanged. Must
        /// run on the UI thread.
        /// </summary>
        public void NotifyAllValuesChanged()
        {
            XLog.AssertOnUIThread();

            _loading = true;
            foreach (XChip c in this)
            {
                c.NotifyPropertyChanged("ChipValue");
            }
            _loading = false;
        }

        /// <summary>
        /// Computes the sorted order of keys, then walks the positions: whenever the chip at i has
        /// the wrong key, the chip holding the expected key is moved to i. Example: values [25, 5,
        /// 1] become [1, 25, 5] at i = 0 and [1, 5, 25] at i = 1.
        /// </summary>
        public void SortChips()
        {
            List<string> chipSortStrings = new List<string>();
            foreach (XChip chip in this)
            {
                chipSortStrings.Add(chip.SortString);
            }
            chipSortStrings.Sort();

            for (int i = 0; i < chipSortStrings.Count; i++)
            {
                if (this[i].SortString != chipSortStrings[i])
                {
                    int j = ChipWithSortString(chipSortStrings[i]);
                    // If no chip carries the expected key, sorting stops and the list keeps its
                    // partial order.
                    if (!XLog.Assert(j != -1))
                    {
                        return;
                    }
                    Move(j, i);
                }
            }
        }

        /// <summary>
        /// Linear scan that returns the first index with the key, or -1.
        /// </summary>
        private int ChipWithSortString(string sortString)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].SortString == sortString)
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion

        #region Default Lists

        /// <summary>
        /// Built once on first use. Holds one shown template chip per value and is read by
        /// AddMissingAndSelect and AddDefaultChips. Values such as 250 have no entry. Some colors
        /// differ from NewDefaultChipList; for example, 5 is Gray here and Red there.
        /// </summary>
        private static Dictionary<int, XChip> _internalDefaultChipList;
        private static Dictionary<int, XChip> InternalDefaultChipList
        {
            get
            {
                if (_internalDefaultChipList == null)
                {
                    _internalDefaultChipList = new Dictionary<int, XChip>();
                    _internalDefaultChipList[1] = new XChip(Color.White, 1, true);
                    _internalDefaultChipList[5] = new XChip(Color.Gray, 5, true);
                    _internalDefaultChipList[10] = new XChip(Color.Blue, 10, true);
                    _internalDefaultChipList[20] = new XChip(Color.Gray, 20, true);
                    _internalDefaultChipList[25] = new XChip(Color.Red, 25, true);
                    _internalDefaultChipList[50] = new XChip(Color.DarkOrange, 50, true);
                    _internalDefaultChipList[100] = new XChip(Color.Black, 100, true);
                    _internalDefaultChipList[500] = new XChip(Color.White, 500, true);
                    _internalDefaultChipList[1000] = new XChip(Color.Green, 1000, true);
                    _internalDefaultChipList[5000] = new XChip(Color.Yellow, 5000, true);
                    _internalDefaultChipList[10000] = new XChip(Color.DarkOrange, 10000, true);
                    _internalDefaultChipList[25000] = new XChip(Color.Brown, 25000, true);
                    _internalDefaultChipList[100000] = new XChip(Color.Yellow, 100000, true, XChipStyle.Plaque);
                    _internalDefaultChipList[500000] = new XChip(Color.Goldenrod, 500000, true, XChipStyle.Plaque);
                    _internalDefaultChipList[1000000] = new XChip(Color.Gold, 1000000, true, XChipStyle.Plaque);
                }
                return _internalDefaultChipList;
            }    
        }

        /// <summary>
        /// Builds the list with persistence off and _loading set, so the adds neither save nor
        /// react to chip edits, though each Add still re-sorts. Only Red 25, Black 100, White 500,
        /// Green 1000 and Yellow 5000 start shown; the two-argument constructor leaves the rest
        /// hidden.
        /// </summary>
        public static XChipList NewDefaultChipList()
        {
            XChipList defaultChipList = new XChipList(false);
            defaultChipList._loading = true;
            defaultChipList.Add(new XChip(Color.White, 1));
            defaultChipList.Add(new XChip(Color.Red, 5));
            defaultChipList.Add(new XChip(Color.Blue, 10));
            defaultChipList.Add(new XChip(Color.Gray, 20));
            defaultChipList.Add(new XChip(Color.DarkGreen, 25));
            defaultChipList.Add(new XChip(Color.Red, 25, true));
            defaultChipList.Add(new XChip(Color.DarkOrange, 50));
            defaultChipList.Add(new XChip(Color.DeepSkyBlue, 50));
            defaultChipList.Add(new XChip(Color.Black, 100, true));
            defaultChipList.Add(new XChip(Color.Purple, 100));
            defaultChipList.Add(new XChip(Color.HotPink, 250));
            defaultChipList.Add(new XChip(Color.Purple, 500));
            defaultChipList.Add(new XChip(Color.White, 500, true));
            defaultChipList.Add(new XChip(Color.Gold, 1000));
            defaultChipList.Add(new XChip(Color.Green, 1000, true));
            defaultChipList.Add(new XChip(Color.DeepSkyBlue, 2000));
            defaultChipList.Add(new XChip(Color.Brown, 5000));
            defaultChipList.Add(new XChip(Color.HotPink, 5000));
            defaultChipList.Add(new XChip(Color.Yellow, 5000, true));
            defaultChipList.Add(new XChip(Color.DarkOrange, 10000));
            defaultChipList.Add(new XChip(Color.Brown, 25000));
            defaultChipList.Add(new XChip(Color.Ivory, 100000, false, XChipStyle.Plaque));
            defaultChipList.Add(new XChip(Color.DarkKhaki, 250000, false, XChipStyle.Plaque));
            defaultChipList.Add(new XChip(Color.Goldenrod, 500000, false, XChipStyle.Plaque));
            defaultChipList.Add(new XChip(Color.Gold, 1000000, false, XChipStyle.Plaque));
            defaultChipList._loading = false;

            return defaultChipList;
        }

        private static Color[] _colors;

        /// <summary>
        /// A twelve-color palette created on first access. Every caller receives the same array
        /// instance.
        /// </summary>
        public static Color[] Colors
        {
            get
            {
                if (_colors == null)
                {
                    _colors = new[] { Color.White, Color.Red, Color.Blue, Color.Gray, Color.DarkGreen, Color.DarkOrange, Color.Black, Color.HotPink, Color.Purple, Color.Gold, Color.DeepSkyBlue, Color.Brown };
                }
                return _colors;
            }
        }

        #endregion
    }

    /// <summary>
    /// Carries the changed chip and the name of the property that changed, as raised by
    /// ChipChanged.
    /// </summary>
    public class XChipEventArgs : EventArgs
    {
        public XChipEventArgs(XChip chip, string propertyName)
        {
            Chip = chip;
            PropertyName = propertyName;
        }

        public XChip Chip { get; private set; }
        public string PropertyName { get; private set; }
    }
}

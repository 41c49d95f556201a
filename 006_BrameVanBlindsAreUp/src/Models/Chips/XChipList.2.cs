/*
 * Holds a chip set kept sorted by SortString and can mirror it to app settings. With
 * saveAndRestoreChanges it loads from settings, subscribes to each chip added, and saves after
 * every collection change or chip edit; _loading suppresses this while the list rebuilds itself.
 * Selection is the ShowChip flag on each chip. The AddMissingAndSelect overloads turn values or
 * another list into a selection, adding copies from the shared default table when no chip fits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Text;
using XLib;


namespace BrameVan.BlindsAreUp.Models.Chips
{
	public partial class XChipList : XCollection<XChip>
	{
		/// <summary>
		/// Raised only by Chip_PropertyChanged, which is attached only when save-and-restore is
		/// enabled.
		/// </summary>
		public event EventHandler<XChipEventArgs> ChipChanged;


		public XChipList(bool saveAndRestoreChanges = false) : base(false)
		{
			if (saveAndRestoreChanges)
			{
				EnableSaveAndRestoreChanges();
			}
		}

		private void EnableSaveAndRestoreChanges()
		{
			_saveAndRestoreChanges = true;
			// This handler is created only here, and it must exist before Restore because
			// OnCollectionChanged subscribes it to each chip Restore adds.
			_chipPropertyChangedEventHandler = new PropertyChangedEventHandler(Chip_PropertyChanged);
			Restore(XPlatform.AppSettings(true));
		}

		public void ResetToDefaultChipList()
		{
			ReplaceAll(NewDefaultChipList());
		}

		/// <summary>
		/// Adds copies, so later edits in either list don't reach the other.
		/// </summary>
		public void ReplaceWithCopyOf(XChipList other)
		{
			Clear();
			foreach (var chip in other)
			{
				var copy = new XChip(chip);
				Add(copy);
			}
		}

		public void SelectNone()
		{
			foreach (var chip in this)
			{
				chip.ShowChip = false;
			}
		}

		/// <summary>
		/// Every chip is hidden first, so chips found only in this list end up hidden.
		/// </summary>
		public void AddMissingAndSelect(XChipList other)
		{
			SelectNone();
			foreach (var chip in other)
			{
				AddMissingAndSelect(chip);
			}
		}

		public void AddMissingAndSelect(XChip otherChip)
		{
			var chip = FindMatchingChip(otherChip);
			if (chip != null)
			{
				chip.ShowChip = otherChip.ShowChip;
			}
			else
			{
				var newChip = new XChip(otherChip);
				Add(newChip);
			}
		}

		/// <summary>
		/// Example with the NewDefaultChipList set and values {1, 500}: value 1's default (White)
		/// matches the White 1 chip exactly, which is shown. The default for 500 is also White,
		/// which is already taken, so the value search shows Purple 500 instead.
		/// </summary>
		public void AddMissingAndSelect(int[] chipValues)
		{
			SelectNone();

			// Make sure we only pick 1 chip with the same color
			var selectedChipColours = new List<Color>();

			foreach (var value in chipValues)
			{
				XChip defaultChip;
				// A value with no default leaves defaultChip null, and only the value search below
				// applies.
				var hasDefaultChip = InternalDefaultChipList.TryGetValue(value, out defaultChip);
				XLog.Assert(hasDefaultChip, $"Missing default chip: {value}");

				if (defaultChip != null && !ContainsColor(selectedChipColours, defaultChip.ChipColor))
				{
					var existingChip = FindMatchingChip(defaultChip);
					if (existingChip != null)
					{
						existingChip.ShowChip = true;
						selectedChipColours.Add(existingChip.ChipColor);
						continue;
					}
				}

				var chip = Find(c => c.ChipValue == value && !ContainsColor(selectedChipColours, c.ChipColor));
				if (chip != null)
				{
					chip.ShowChip = true;
					selectedChipColours.Add(chip.ChipColor);
				}
				else if (defaultChip != null)
				{
					// Reached when no chip with this value has a free colour. The call shows an
					// exact match of the default or adds a copy of it, and every default is
					// created shown.
					AddMissingAndSelect(defaultChip);
					selectedChipColours.Add(defaultChip.ChipColor);
				}
			}
		}

		public static bool ContainsColor(List<Color> colors, Color color)
		{
			var colorArgb = color.ToArgb();
			foreach (var c in colors)
			{
				if (c.ToArgb() == colorArgb) return true;
			}
			return false;
		}

		/// <summary>
		/// Values with no default entry, such as 2 or 250, are logged and skipped.
		/// </summary>
		public void AddDefaultChips(params int[] chipValues)
		{
			foreach (var value in chipValues)
			{
				XChip chip;
				if (InternalDefaultChipList.TryGetValue(value, out chip))
				{
					// Adds a copy of the shared cached instance, so property changes on it never
					// reach the default table used by every list.
					Add(new XChip(chip));
				}
				else
				{
					XLog.InternalError($"Unsupported Default Chip Value: {value}");
				}
			}
		}

		private XChip FindMatchingChip(XChip chip)
		{
			foreach (var c in this)
			{
				if (c.Matches(chip)) return c;
			}

			return null;
		}

		public List<XChip> GetSelectedChips()
		{
			List<XChip> selectedChips = new List<XChip>();
			foreach (var c in this)
			{
				if (c.ShowChip)
				{
					selectedChips.Add(c);
				}
			}

			return selectedChips;
		}


		public List<int> GetSelectedChipValues()
		{
			List<int> selectedChipValues = new List<int>();
			foreach (var c in this)
			{
				if (c.ShowChip)
				{
					selectedChipValues.Add(c.ChipValue);
				}
			}

			return selectedChipValues;
		}

		public bool HasSelectedChips
		{
			get
			{
				foreach (var chip in this)
				{
					if (chip.ShowChip) return true;
				}

				return false;
			}
		}

		/// <summary>
		/// The first shown chip is also the smallest because the list is kept sorted by value.
		/// Example: with 25 and 100 shown it returns 25; with none shown it returns the argument.
		/// </summary>
		public int SmallestSelectedChipValue(int defaultIfNoneSelected)
		{
			foreach (var chip in this)
			{
				if (chip.ShowChip)
				{
					return chip.ChipValue;
				}
			}

			return defaultIfNoneSelected;
		}

		/// <summary>
		/// Writes five parallel comma-separated lists, one entry per chip in list order. Colours
		/// are stored as signed ARGB integers. Example: two chips give ChipDisplayValues "25,100"
		/// and ChipDisplayShown "1,0".
		/// </summary>
		private void Save(ISettings settings)
		{
			if (!XLog.Assert(_saveAndRestoreChanges)) return;

			try
			{
				var colorsSB = new StringBuilder();
				var stripeColorsSB = new StringBuilder();
				var valuesSB = new StringBuilder();
				var selectedSB = new StringBuilder();
				var stylesSB = new StringBuilder();

				for (int i = 0; i < this.Count; i++)
				{
					var chip = this[i];
					colorsSB.Append(chip.ChipColor.ToArgb().ToString());
					colorsSB.Append(',');
					stripeColorsSB.Append(chip.ChipStripeColor.ToArgb().ToString());
					stripeColorsSB.Append(',');
					valuesSB.Append(chip.ChipValue.ToString());
					valuesSB.Append(',');
					selectedSB.Append(chip.ShowChip ? "1," : "0,");
					stylesSB.Append((int)chip.ChipStyle);
					stylesSB.Append(',');
				}

				settings.SetString("ChipDisplayColors", colorsSB.ToString().TrimEnd(','));
				settings.SetString("ChipDisplayStripeColors", stripeColorsSB.ToString().TrimEnd(','));
				settings.SetString("ChipDisplayValues", valuesSB.ToString().TrimEnd(','));
				settings.SetString("ChipDisplayShown", selectedSB.ToString().TrimEnd(','));
				settings.SetString("ChipDisplayStyles", stylesSB.ToString().TrimEnd(','));
			}
			catch (Exception e)
			{
				XLog.Error(e);
			}
		}

		private void Restore(ISettings settings)
		{
			var transparentColorArgb = Color.Transparent.ToArgb();

			_loading = true;
			try
			{
				var colorsString = settings.GetString("ChipDisplayColors", null);
				var valuesString = settings.GetString("ChipDisplayValues", null);
				var selectedString = settings.GetString("ChipDisplayShown", null);
				var stylesString = settings.GetString("ChipDisplayStyles", null);

				// Missing colours, values or shown flags discard everything for the default list.
				// Missing styles or stripes only fall back per chip.
				if (colorsString == null || valuesString == null || selectedString == null)
				{
					ReplaceAll(NewDefaultChipList());
					return;
				}

				var colorTokens = colorsString.Split(',');
				var valueTokens = valuesString.Split(',');
				var selectedTokens = selectedString.Split(',');
				var stylesTokens = stylesString?.Split(',');

				// Lists of unequal length are cut to the shortest: 4 colours, 5 values and 3 flags
				// give 3 chips.
				var count = Math.Min(colorTokens.Length, Math.Min(valueTokens.Length, selectedTokens.Length));

				string[] stripeColorTokens = null;
				var stripeColorsString = settings.GetString("ChipDisplayStripeColors", null);
				if (stripeColorsString != null)
				{
					stripeColorTokens = stripeColorsString.Split(',');
				}

				// The stripe list must match count exactly, or every stripe becomes transparent,
				// which the loop maps to DefaultStripeColor.
				if (stripeColorTokens == null || stripeColorTokens.Length != count)
				{
					// No usable stripe colours, so fill in with transparent so the defaults are used
					stripeColorTokens = new string[count];
					for (int i = 0; i < count; i++) stripeColorTokens[i] = transparentColorArgb.ToString();
				}


				var chips = new List<XChip>();

				for (int i = 0; i < count; i++)
				{
					int colorInt;
					if (!int.TryParse(colorTokens[i], out colorInt))
					{
						XLog.InternalError("Invalid Chip Color: {0}", colorTokens[i]);
						// A bad colour drops only this chip.
						continue;
					}
					var color = Color.FromArgb(colorInt);

					Color stripeColor;
					int stripeColorInt;
					if (!int.TryParse(stripeColorTokens[i], out stripeColorInt))
					{
						XLog.InternalError("Invalid Chip Stripe Color: {0}", stripeColorTokens[i]);
						stripeColor = XChip.DefaultStripeColor(color);
					}
					else if (stripeColorInt == transparentColorArgb)
					{
						stripeColor = XChip.DefaultStripeColor(color);
					}
					else
					{
						stripeColor = Color.FromArgb(stripeColorInt);
					}

					int value;
					if (int.TryParse(valueTokens[i], out value))
					{
						// Clamps to the range 1 to 10000000, so a stored 0 becomes 1.
						if (value < 1)
						{
							value = 1;
						}
						else if (value > 10000000)
						{
							value = 10000000;
						}

						int selected;
						// A chip whose value or shown flag fails to parse is dropped without
						// logging; only 1 counts as shown.
						if (int.TryParse(selectedTokens[i], out selected))
						{
							var style = XChipStyle.Classic;

							// Missing, unparsable or undefined styles fall back to Classic.
							if (stylesTokens != null && i < stylesTokens.Length && int.TryParse(stylesTokens[i], out var styleValue))
							{
								if (Enum.IsDefined(typeof(XChipStyle), styleValue))
								{
									style = (XChipStyle)styleValue;
								}
							}

							XChip chip = new XChip();
							chip.ChipColor = color;
							chip.ChipStripeColor = stripeColor;
							chip.ChipValue = value;
							chip.ShowChip = selected == 1;
							chip.ChipStyle = style;
							chips.Add(chip);
						}
					}
				}

				// This runs while _loading is set, so the loaded data is not saved straight back.
				ReplaceAll(chips);
			}
			catch (Exception e)
			{
				XLog.Error(e);
			}
			finally
			{
				// Cleared even after an exception, so later edits save again.
				_loading = false;
			}
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
			{
				foreach (XChip chip in e.OldItems)
				{
					// Pairing unsubscribe with subscribe leaves only chips in the list attached to
					// the handler.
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

			// SortChips moves chips and each move comes back through here, so sorting on moves
			// would re-enter it.
			if (e.Action != NotifyCollectionChangedAction.Move)
			{
				SortChips();
			}

			// Moves still save, because the stored lists are written in list order.
			if (!_loading && _saveAndRestoreChanges)
			{
				Save(XPlatform.AppSettings(true));
			}
		}

		private void Chip_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Skips edits made during Restore or NotifyAllValuesChanged.
			if (_loading) return;

			var chip = sender as XChip;
			if (!XLog.AssertNotNull(chip, "Not an XChip!")) return;

			ChipChanged?.Invoke(this, new XChipEventArgs(chip, e.PropertyName));

			// Value or colour edits change the chip's SortString and can leave it out of order.
			SortChips();

			if (_saveAndRestoreChanges)
			{
				Save(XPlatform.AppSettings(true));
			}
		}

		/// <summary>
		/// Sets _loading so each chip's other subscribers hear ChipValue while this list raises no
		/// ChipChanged, doesn't re-sort and doesn't save.
		/// </summary>
		public void NotifyAllValuesChanged()
		{
			XLog.AssertOnUIThread();

			_loading = true;
			foreach (var chip in this)
			{
				chip.NotifyPropertyChanged(nameof(XChip.ChipValue));
			}
			_loading = false;
		}

		public void SortChips()
		{
			// Sort the chip list by sort string, which places low valued chips before high
			// valued chips, and light chips before dark chips within a value group

			var sortStrings = new List<string>();
			foreach (var chip in this)
			{
				sortStrings.Add(chip.SortString);
			}
			sortStrings.Sort();

			// To avoid duplication, we'll only move the chips that are necessary

			for (int sortPosition = 0; sortPosition < sortStrings.Count; sortPosition++)
			{
				// Example: values 100, 25, 1 sort to 1, 25, 100. At position 0 the chip 1 moves
				// from index 2, giving 1, 100, 25; at position 1 the chip 25 moves from index 2,
				// giving 1, 25, 100.
				if (this[sortPosition].SortString != sortStrings[sortPosition])
				{
					var chipIndex = ChipWithSortString(sortStrings[sortPosition]);
					// If a string is not found, sorting stops and the list is left partly ordered.
					if (!XLog.Assert(chipIndex != -1)) return;

					Move(chipIndex, sortPosition);
				}
			}
		}

		private int ChipWithSortString(string sortString)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].SortString == sortString) return i;
			}

			return -1;
		}

		/// <summary>
		/// A lazily built table shared by all lists and keyed by value. Callers add copies, never
		/// these instances, and every entry is shown.
		/// </summary>
		static private Dictionary<int, XChip> InternalDefaultChipList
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
		/// The result has save-and-restore off, so it never writes settings. Of the chips added,
		/// only 25 Red, 100 Black, 500 White, 1000 Green and 5000 Yellow start shown.
		/// </summary>
		public static XChipList NewDefaultChipList()
		{
			var chipList = new XChipList();
			chipList._loading = true;

			// These are all the default chips that can be combined to create the classic denominations
			chipList.Add(new XChip(Color.White, 1));
			chipList.Add(new XChip(Color.Red, 5));
			chipList.Add(new XChip(Color.Blue, 10));
			chipList.Add(new XChip(Color.Gray, 20));
			chipList.Add(new XChip(Color.DarkGreen, 25));

			// These are the chips that are selected by default
			chipList.Add(new XChip(Color.Red, 25, true));
			chipList.Add(new XChip(Color.DarkOrange, 50));
			chipList.Add(new XChip(Color.DeepSkyBlue, 50));
			chipList.Add(new XChip(Color.Black, 100, true));
			chipList.Add(new XChip(Color.Purple, 100));
			chipList.Add(new XChip(Color.HotPink, 250));
			chipList.Add(new XChip(Color.Purple, 500));
			chipList.Add(new XChip(Color.White, 500, true));
			chipList.Add(new XChip(Color.Gold, 1000));
			chipList.Add(new XChip(Color.Green, 1000, true));
			chipList.Add(new XChip(Color.DeepSkyBlue, 2000));
			chipList.Add(new XChip(Color.Brown, 5000));
			chipList.Add(new XChip(Color.HotPink, 5000));
			chipList.Add(new XChip(Color.Yellow, 5000, true));
			chipList.Add(new XChip(Color.DarkOrange, 10000));
			chipList.Add(new XChip(Color.Brown, 25000));

			chipList.Add(new XChip(Color.Ivory, 100000, false, XChipStyle.Plaque));
			chipList.Add(new XChip(Color.DarkKhaki, 250000, false, XChipStyle.Plaque));
			chipList.Add(new XChip(Color.Goldenrod, 500000, false, XChipStyle.Plaque));
			chipList.Add(new XChip(Color.Gold, 1000000, false, XChipStyle.Plaque));

			chipList._loading = false;
			return chipList;
		}

		static private Color[] _colors;
		/// <summary>
		/// Built once and shared, so every caller gets the same array instance.
		/// </summary>
		static public Color[] Colors
		{
			get
			{
				if (_colors == null)
				{
					_colors = new Color[] { Color.White, Color.Red, Color.Blue, Color.Gray, Color.DarkGreen, Color.DarkOrange, Color.Black, Color.HotPink, Color.Purple, Color.Gold, Color.DeepSkyBlue, Color.Brown };
				}
				return _colors;
			}
		}
	}
}

/*
 * Shows the selected chips in two table rows: each chip's image is in row 0, above a label in row
 * 1 that gives its count from ChipCounts. Setting ChipList hooks the list's events and rebuilds at
 * once. Later list changes and ShowChip toggles go through a shared delayed task, which clears
 * every cell and rebuilds one column per selected chip.
 */
using System.Collections.Generic;
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Chips
{
	public class XChipsCountsView : XTableLayoutView
	{
		private XChipList _chipList;
		/// <summary>
		/// Private empty schedule that the chip images take their value formatting from;
		/// SetFormattingOptions edits its two flags.
		/// </summary>
		private XBlindSchedule _schedule;
		private XDelayedTask _delayedUpdateChipDisplay;

		/// <summary>
		/// Keyed by chip value. Edits show up only at the next rebuild.
		/// </summary>
		public readonly Dictionary<int, int> ChipCounts = [];

		public XChipsCountsView() => _schedule = XBlindSchedule.NewEmptySchedule();

		public XChipList ChipList
		{
			get => _chipList;
			set
			{
				if (_chipList != null)
				{
					_chipList.CollectionChanged -= _chipList_CollectionChanged;
					_chipList.ChipChanged -= _chipList_ChipChanged;
				}

				_chipList = value;

				if (_chipList != null)
				{
					_chipList.CollectionChanged += _chipList_CollectionChanged;
					_chipList.ChipChanged += _chipList_ChipChanged;
				}

				UpdateChipDisplay();
			}
		}

		public void SetFormattingOptions(bool FormatChipValuesAsCurrency, bool FormatChipValuesAs100ths)
		{
			_schedule.FormatChipValuesAsCurrency = FormatChipValuesAsCurrency;
			_schedule.FormatChipValuesAs100ths = FormatChipValuesAs100ths;
			Invalidate();
			ChipList.NotifyAllValuesChanged();
		}

		private void _chipList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => UpdateChipDisplayDelayed();

		private void _chipList_ChipChanged(object sender, XChipEventArgs e)
		{
			if (e.PropertyName == nameof(XChip.ShowChip))
			{
				UpdateChipDisplayDelayed();
			}
		}

		public void UpdateChipDisplayDelayed()
		{
			_delayedUpdateChipDisplay ??= new XDelayedTask(UpdateChipDisplay, 100, runOnUIThread: true);

			_delayedUpdateChipDisplay.Start();
		}

		private void UpdateChipDisplay()
		{
			if (_chipList == null)
			{
				Clear();
				return;
			}

			SuspendLayout();
			Clear();

			var chips = _chipList.GetSelectedChips();

			for (var x = 0; x < chips.Count; x++)
			{
				var chip = chips[x];
				// A font height of 16, for example, gives a ChipSize of 32.
				var chipImage = new XChipImage(_schedule, chip) { ChipSize = (int)(Font.Height * 2f), Margins = new XThickness(left:3, top:6, right:3, bottom:0) };
				var chipLabel = new XTextView { WidthFillParent = true, TextAlign = XContentAlignment.TopCenter };

				chipLabel.FontSize *= 0.9f;

				// ChipCounts[25] = 4 labels a 25 chip "x 4"; no entry or a count of 0 leaves the
				// label blank.
				if (ChipCounts.TryGetValue(chip.ChipValue, out var count) && count > 0)
				{
					chipLabel.Text = "x " + count.ToString();
				}
				else
				{
					chipLabel.Text = "";
				}

				SetCellView(0, x, chipImage);
				SetCellView(1, x, chipLabel);
			}

			ResumeLayout();
		}
	}
}

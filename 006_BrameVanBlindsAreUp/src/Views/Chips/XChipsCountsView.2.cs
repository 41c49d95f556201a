/*
 * Shows the selected chips of a chip list as a row of chip images with an "x N" count beneath
 * each, where N comes from ChipCounts keyed by chip value. Setting ChipList rewires handlers and
 * rebuilds at once; collection changes and ShowChip changes rebuild through one shared delayed
 * task. The private schedule only carries the formatting flags that each chip image is built with.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;

using Common.Lang.CSharp.ExtensionMethods;
using XLib;
using XLib.Views;
using XLib.Drawing;
using XLib.Drawing.XGraphics;
using BrameVan.BlindsAreUp.Features.Lang.CSharp.ExtensionMethods;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;

namespace BrameVan.BlindsAreUp.Views.Chips
{
	public partial class XChipsCountsView : XTableLayoutView
	{
		//Constructor
		public XChipsCountsView()
		{
			ChipCounts = new Dictionary<int, int>();
			// An empty schedule whose only role here is holding the formatting flags passed to
			// each XChipImage.
			_schedule = XBlindSchedule.NewEmptySchedule();
		}

		//Properties
		public XChipList ChipList
		{
			get { return _chipList; }
			set
			{
				if (_chipList != null)
				{
					//Remove event handlers on chiplist
					_chipList.CollectionChanged -= _chipList_CollectionChanged;
					_chipList.ChipChanged -= _chipList_ChipChanged;
				}

				_chipList = value;

				if (_chipList != null)
				{
					//Add event handlers on chiplist
					_chipList.CollectionChanged += _chipList_CollectionChanged;
					_chipList.ChipChanged += _chipList_ChipChanged;
				}

				UpdateChipDisplay();
			}
		}

		//Methods
		public void SetFormattingOptions(bool formatChipValuesAsCurrency, bool formatChipValuesAs100ths)
		{
			_schedule.FormatChipValuesAsCurrency = formatChipValuesAsCurrency;
			_schedule.FormatChipValuesAs100ths = formatChipValuesAs100ths;

			Invalidate(); //Invalidate this graphic view
			// Has the list report every value as changed after the formatting flags switch.
			ChipList.NotifyAllValuesChanged();
		}

		private void _chipList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateChipDisplayDelayed();
		}

		private void _chipList_ChipChanged(object sender, XChipEventArgs e)
		{
			// Only ShowChip changes what is displayed; other chip properties are ignored.
			if (e.PropertyName == "ShowChip")
			{
				UpdateChipDisplayDelayed();
			}
		}

		public void UpdateChipDisplayDelayed()
		{
			if (_delayedUpdateChipDisplay == null)
			{
				// One task is made on first use and restarted on every later event.
				_delayedUpdateChipDisplay = new XDelayedTask(() => UpdateChipDisplay(), 100, true);
			}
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

			//Iterate through each chip and setup the tablelayout
			Clear();

			// Each selected chip gets column i: image in row 0, count text in row 1.
			var chipList = _chipList.GetSelectedChips();
			for (int i = 0; i < chipList.Count; i++)
			{
				XChip chip = chipList[i];

				//Create the chip image
				var chipImage = new XChipImage(_schedule, chip);
				// Chips are drawn at twice the view's font height.
				chipImage.ChipSize = (int) (Font.Height * 2f);
				chipImage.Margins = new XThickness(3, 6, 3, 0);

				//Create Chip count text: in below row (row == 1)
				var chipCountText = new XTextView();
				chipCountText.FontSize *= 0.9f;
				chipCountText.WidthFillParent = true; //Set width: fill parent
				chipCountText.TextAlign = XContentAlignment.TopCenter;

				int numChipsIn;
				// A value missing from ChipCounts or counting zero shows no text; a count of 3
				// shows "x 3".
				if (ChipCounts.TryGetValue(chip.ChipValue, out numChipsIn) && numChipsIn > 0)
				{
					chipCountText.Text = $"x {numChipsIn}";
				}
				else
				{
					chipCountText.Text = "";
				}

				SetCellView(0, i, chipImage);
				SetCellView(1, i, chipCountText);
			}

			ResumeLayout();
		}
	}
}

/*
 * Shows a horizontal row of bordered text items, each tagged with a value of type T in an
 * "OptionValue" property, and keeps one value selected. Clicking a tagged item writes its value to
 * SelectedOptionValue. The binding made in the constructor then recolours every item, highlighting
 * those whose value equals the selection. The sizing helpers measure only items already added, so
 * call them after the last AddOptionItem.
 */
using System;
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.QuickSetup.Views
{
	public class OptionListView<T> : XLinearLayoutView
	{
		public OptionListView()
		{
			Orientation = XOrientation.Horizontal;
			// Ties SelectedOptionValue to the recolouring pass, so clicks and code that sets the
			// property both update the highlight.
			Bind(nameof(SelectedOptionValue), OnSelectedOptionValueChanged, true);
		}

		public Color DefaultNormalItemBackColor => Color.White;
		public Color DefaultSelectedItemBackColor => Color.LightSteelBlue;

		public void AddOptionItem(string text, T optionValue, float adjustFontSize = 1.0f)
		{
			var item = CreateOptionItem(text, adjustFontSize);
			// OnClick looks for this tag, so items added any other way cannot be selected by
			// clicking.
			item["OptionValue"] = optionValue;
			Add(item);
		}

		/// <summary>
		/// A padding of -1 keeps each item's padding; any other value sets the horizontal padding
		/// and resets the vertical padding to 3. Example: content widths 40, 62 and 55 all get a
		/// minimum of 62. The maximum starts at 1, so the minimum is never below 1.
		/// </summary>
		public void MakeItemsSameWidth(int leftRightPadding = -1)
		{
			// Get the max width
			int maxWidth = 1;
			foreach (var item in ChildViews)
			{
				if (leftRightPadding != -1) item.Padding = new XThickness(leftRightPadding, 3);
				var itemSize = item.GetPreferredSize(UnconstrainedSize);
				var contentRect = item.ContentRectFromViewSize(itemSize);
				if (contentRect.Width > maxWidth) maxWidth = contentRect.Width;
			}

			// Set the max width
			foreach (var item in ChildViews)
			{
				item.MinimumContentWidth = maxWidth;
			}
		}

		public void MakeItemsSameHeight(int itemTopBottomPadding = -1)
		{
			// Get the max height
			int maxHeight = 1;
			foreach (var item in ChildViews)
			{
				// Unlike MakeItemsSameWidth, this keeps each item's horizontal padding.
				if (itemTopBottomPadding != -1) item.Padding = new XThickness(item.Padding.Left, itemTopBottomPadding);
				var itemSize = item.GetPreferredSize(UnconstrainedSize);
				var contentRect = item.ContentRectFromViewSize(itemSize);
				if (contentRect.Height > maxHeight) maxHeight = contentRect.Height;
			}

			// Set the max height
			foreach (var item in ChildViews)
			{
				item.MinimumContentHeight = maxHeight;
			}
		}

		public T SelectedOptionValue
		{
			get => Get<T>(default(T));
			set => Set(value);
		}

		protected XView CreateOptionItem(string text, float adjustFontSize)
		{
			var item = new XTextView(text);
			item.FontSize = item.FontSize * adjustFontSize;
			item.Padding = new XThickness(4, 3);
			item.BordersAll = 1;
			item.BorderColor = Theme.LightBorderColor;
			item.Margins = new XThickness(0, 0, 0, 0);
			item.TextAlign = XContentAlignment.MiddleCenter;
			return item;
		}

		protected void SetItemSelectionState(XView item, bool selected)
		{
			item.BackColor = (selected) ? DefaultSelectedItemBackColor : DefaultNormalItemBackColor;
		}

		protected void OnSelectedOptionValueChanged()
		{
			var optionValue = SelectedOptionValue;

			foreach (var item in ChildViews)
			{
				var value = item.GetProperty<T>("OptionValue", default(T));
				// A null selection highlights nothing. Otherwise items compare with Equals, so two
				// items tagged with equal values are both highlighted.
				SetItemSelectionState(item, (optionValue != null) ? optionValue.Equals(value) : false);
			}
		}

		protected override void OnClick(XViewUIEventArgs e)
		{
			base.OnClick(e);

			if (e.OriginatingView.HasProperty("OptionValue"))
			{
				SelectedOptionValue = e.OriginatingView.GetProperty<T>("OptionValue", default(T));
			}
		}
	}
}

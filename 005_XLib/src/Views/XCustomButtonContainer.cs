using System;
using System.Drawing;

namespace XLib.Views
{
	/// <summary>
	/// Table layout that draws itself as a button and tracks pressed, hover, selected and focus
	/// state for styling.
	/// </summary>
	public class XCustomButtonContainer : XTableLayoutView
	{
		public Action ClickAction;

		public XCustomButtonContainer(string name="", Action clickAction = null)
			: base(name)
		{
			// Default appearance settings
			ForeColor = Color.Black;
			MarginsAll = 3;
			BordersAll = 1;
			PaddingAll = 6;
			DefaultCellAlignment = XContentAlignment.Fill;
			ClickAction = clickAction;

			// By default, this container will draw itself as a button.
			ApplyButtonStyling();
		}

		// The content inside the button (XTextView, XImageView, or a custom layout).
		public XView ContentView
		{
			get { return Get<XView>(); }
			set { Set(value); }
		}
		public int OverrideContentHeight
		{
			get { return GetInt(); }
			set { Set(value); }
		}

		// Styling behavior
		public Color ButtonColor
		{
			get { return GetProperty(nameof(ButtonColor), DefaultButtonColor); }
			set { SetProperty(nameof(ButtonColor), value); }
		}
		public Color ButtonBorderColor
		{
			get { return GetProperty(nameof(ButtonBorderColor), DefaultButtonBorderColor); }
			set { SetProperty(nameof(ButtonBorderColor), value); }
		}
		public bool GradientButton
		{
			get { return GetProperty(nameof(GradientButton), true); }
			set { SetProperty(nameof(GradientButton), value); }
		}
		public Color SelectedColor
		{
			get { return GetProperty(nameof(SelectedColor), DefaultSelectedColor); }
			set { SetProperty(nameof(SelectedColor), value); }
		}
		public bool EnableHover
		{
			get { return GetProperty(nameof(EnableHover), true); }
			set { SetProperty(nameof(EnableHover), value); }
		}
		public bool SquareButton
		{
			get { return GetProperty(nameof(SquareButton), false); }
			set { SetProperty(nameof(SquareButton), value); }
		}
		public bool Pressed
		{
			get { return GetProperty(nameof(Pressed), false); }
			set { SetProperty(nameof(Pressed), value); }
		}
		public bool Hover
		{
			get { return GetProperty(nameof(Hover), false); }
			set { SetProperty(nameof(Hover), value); }
		}
		public bool Selected
		{
			get { return GetProperty(nameof(Selected), false); }
			set { SetProperty(nameof(Selected), value); }
		}

		protected override void OnEnabledChanged()
		{
			base.OnEnabledChanged();
			ApplyButtonStyling();
		}

		protected override void OnFocusedChanged()
		{
			base.OnFocusedChanged();
			ApplyButtonStyling();
		}

		/// <summary>
		/// Each property change is routed to its handler before the base notification runs.
		/// </summary>
		protected override void OnPropertyChanged(string name)
		{
			if (name == nameof(ContentView))
				LayoutButtonContent();
			else if (name == nameof(ButtonColor))
				OnButtonColorChanged();
			else if (name == nameof(ButtonBorderColor))
				OnButtonBorderColorChanged();
			else if (name == nameof(GradientButton))
				OnGradientButtonChanged();
			else if (name == nameof(SelectedColor))
				OnSelectedColorChanged();
			else if (name == nameof(SquareButton))
				OnSquareButtonChanged();
			else if (name == nameof(Pressed))
				OnPressedChanged();
			else if (name == nameof(Hover))
				OnHoverChanged();
			else if (name == nameof(EnableHover))
				OnEnableHoverChanged();
			else if (name == nameof(Selected))
				OnSelectedChanged();

			base.OnPropertyChanged(name);
		}

		// Called when content changes, subclasses should override this for custom layout
		protected virtual void LayoutButtonContent()
		{
			SuspendLayout();
			Clear();
			if (ContentView != null)
			{
				ContentView.FillParent = true;
				Add(ContentView);
			}
			ResumeLayout();
		}

		// Called when a relevant property are changed, should be monitored and handled
		protected virtual void OnButtonColorChanged() { ApplyButtonStyling(); }
		protected virtual void OnButtonBorderColorChanged() { ApplyButtonStyling(); }
		protected virtual void OnGradientButtonChanged() { ApplyButtonStyling(); }
		protected virtual void OnSelectedColorChanged() { ApplyButtonStyling(); }
		/// <summary>
		/// Square shape changes size rather than colors, so it asks for layout instead of
		/// restyling.
		/// </summary>
		protected virtual void OnSquareButtonChanged() { RequiresLayout(); }
		protected virtual void OnPressedChanged() { ApplyButtonStyling(); }
		protected virtual void OnHoverChanged() { ApplyButtonStyling(); }
		protected virtual void OnEnableHoverChanged() { ApplyButtonStyling(); }
		protected virtual void OnSelectedChanged() { ApplyButtonStyling(); }

		/// <summary>
		/// The base click is not run here; it runs from the mouse-up handler so a press and release
		/// on this button raises exactly one click.
		/// </summary>
		protected override void OnClick(XViewUIEventArgs e)
		{
			// Intentionally do not pass clicks to the parent

			// Button click will be handled by mouse up, which should be executed on the main UI thread.
		}
		protected override void OnDoubleClick(XViewUIEventArgs e)
		{
			base.OnDoubleClick(e);
		}


		// Handle events such as mouse down, up, enter, leave, and cancel; updating state accordingly.
		protected override void OnUIEvent(XViewUIEventArgs e)
		{
			if (e.EventType == XViewUIEventType.MouseDown && e.Button == XMouseButton.Left)
			{
				Pressed = true;
			}
			else if (e.EventType == XViewUIEventType.MouseUp && e.Button == XMouseButton.Left)
			{
				// A release counts as a click only if the left button was pressed on this button
				// first; Cancel clears Pressed so no click follows.
				if (Pressed)
				{
					Pressed = false;

					// Fire click action on the main UI thread
					XObject.PostToUIThread(() =>
					{
						try
						{
							// Call default click handler for this view
							base.OnClick(e);

							// Call the assigned click action
							ClickAction?.Invoke();
						}
						catch (Exception ex)
						{
							XLog.Error(ex);
						}
					});
				}
			}
			else if (e.EventType == XViewUIEventType.MouseEnter)
			{
				Hover = true;
			}
			else if (e.EventType == XViewUIEventType.MouseLeave)
			{
				Hover = false;
			}
			else if (e.EventType == XViewUIEventType.Cancel)
			{
				Pressed = false;
			}
			else if (e.EventType == XViewUIEventType.Click)
			{
				// Marks this button as the source so clicks from child views are reported as the
				// button.
				e.OriginatingView = this;
			}

			base.OnUIEvent(e);
		}

		// Updates colors based on visual state: enabled, pressed, hover, square, and gradient.
		protected virtual void ApplyButtonStyling()
		{
			Color colorStart, colorEnd;
			float angle = 90;

			Color borderColor;

			if (Enabled == false)
			{
				// Disabled: lighter versions of color
				colorStart = ButtonColor.Lighten(0.5);
				colorEnd = colorStart;
				borderColor = Color.LightGray;
			}
			else
			{
				// Enabled: consider pressed and hover
				Color color;
				if (Pressed)
					color = (Selected ? SelectedColor : ButtonColor).Lighten(0.5);
				else if (Selected)
					color = SelectedColor;
				else
					color = ButtonColor;

				if (EnableHover && Hover)
					color = color.Interpolate(SelectedColor, 0.25);

				// Gradient
				if (GradientButton)
				{
					if (Pressed)
						angle = 270;
					colorStart = color.Lighten(0.5);
					colorEnd = color.Darken(0.25);
				}
				else
				{
					colorStart = color;
					colorEnd = color;
				}

				borderColor = ButtonBorderColor;
				// The focus border is shown only on Windows.
				if (XPlatform.IsWindows && Focused)
					borderColor = Color.RoyalBlue;
			}

			BackgroundBrush = new XLib.Drawing.XGradientBrush(colorStart, colorEnd, angle);
			BorderColor = borderColor;
		}

		// Layout the button content; if SquareButton is true, the base size is modified.
		protected override Size LayoutContent(Rectangle constraint, bool doLayout)
		{
			Size size = base.LayoutContent(constraint, doLayout);

			if (doLayout)
			{
				// The height override and the squaring apply only to the layout pass, not to the
				// measure pass.
				int overrideHeight = OverrideContentHeight;
				if (overrideHeight > 0)
					size.Height = overrideHeight;

				// Make the button square with width and height equal to the max dimension of content, if SquareButton is true
				if (SquareButton)
				{
					// A square side is the larger dimension, e.g. 40 by 24 becomes 40 by 40.
					int sideSize = Math.Max(size.Width, size.Height);
					size = new Size(sideSize, sideSize);
				}
			}
			
			return size;
		}

		// Default values
		public static readonly Color DefaultButtonColor = Color.WhiteSmoke;
		public static readonly Color DefaultButtonBorderColor = Color.LightGray;
		public static readonly Color DefaultSelectedColor = Color.Orange;
	}
}

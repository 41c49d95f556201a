using System.Drawing;
using XLib.Drawing;

namespace XLib.Views
{
	//
	// XTextPanel is a multi-line table view control container for "row based" views that represent lines of text
	// with an optional icon at the left, a text line in a second column and an optional arrow icon at the right.
	//
	// This layout is a common one in mobile app where UI is a vertical tall list. The second column of the text can
	// optionally have a second line, allowing us to do heading+value as well as settings titles with a help/description line.
	//
	public class XTextPanel : XTableLayoutView
	{
		//
		// Controls internal child views
		//
		private XTableLayoutView _mainLayout;

		//
		// (Row 1)
		//
		private XTextView _txtTitle;
		private XTableLayoutView _rowTitle;
		private XImageView _imgTitle;


		//
		// (Row 2)
		//
		private XTableLayoutView _rowSubTitle;
		private XImageView _imgSubTitle;
		private XTextView _txtSubTitle;

		//
		// (Row 3)
		//
		private XTextView _txtText;

		//
		// Right Arrow
		//
		private XImageView _imgRightArrow;

		//
		// Default background colors for normal, hover and pressed
		//
		private Color _backColorNormal = Color.White;
		private Color _backColorPressed = Color.LightSteelBlue;
		private Color _backColorHover
		{
			get
			{
				// Hover is one quarter of the way from the normal colour to the pressed colour.
				return XUtils.Interpolate(_backColorNormal, _backColorPressed, 0.25);
			}
		}

		// Allows disabling style changes when ClickAction is set. When true, XTextPanel will manage
		// styling between Normal, Pressed, Hover. If you don't want pressed/hover styling on your
		// UI when click action is set, set this to false
		//
		public bool EnableStyleChangesWhenClickActionIsSet = true;

		//
		// constructors
		//
		public XTextPanel()
		{
			//
			// Defaults
			//
			WidthFillParent = true;
			Margins = new XThickness(12, 6);
			PaddingAll = 12;

			BordersAll = 1;
			BorderColor = Color.LightGray;

			BackColor = Color.White;

			//
			// views
			//
			_mainLayout = new XTableLayoutView();
			// The outer grid has the content stack in column 0 and the optional right arrow in
			// column 1.
			SetCellView(0, 0, _mainLayout);
			SetCellView(0, 1, null); // right arrow
			// Column 0 is given -2 and the arrow column -1, which are different sizing modes.
			SetColumnWidths(-2f, -1f);

			// A height of -1 leaves row 0 sized by its content.
			SetRowHeight(0, -1f);

			//
			// Bindings
			//
			Bind(nameof(Title), OnTitleChanged);
			Bind(nameof(TitleIcon), OnTitleChanged);
			Bind(nameof(SubTitle), OnSubTitleChanged);
			Bind(nameof(SubTitleIcon), OnSubTitleChanged);

			Bind(nameof(ShowRightArrow), OnShowRightArrowChanged);

			Bind(nameof(ClickAction), OnClickActionChanged);

			Bind(nameof(Pressed), UpdateStyles);
			Bind(nameof(Hover), UpdateStyles);

			// This runs once at construction so the colours are right before any bound property
			// changes.
			UpdateStyles();
		}

		public XBitmap TitleIcon
		{
			get => Get<XBitmap>(null);
			set => Set(value);
		}

		public string Title
		{
			get => GetString("");
			set => Set(value);
		}

		public string SubTitle
		{
			get => GetString("");
			set => Set(value);
		}

		public XBitmap SubTitleIcon
		{
			get => Get<XBitmap>(null);
			set => Set(value);
		}

		public bool ShowRightArrow
        {
			get => GetBool(false);
			set => Set(value);
        }

		//
		// sets the event callback to execute when the XTextPanel is clicked by the user
		//
		public System.Action ClickAction
		{
			get => Get<System.Action>(null);
			set => Set(value);
		}

		//
		// Whether or not the view is pressed
		//
		public bool Pressed
        {
			get => GetBool(false);
			set => Set(value);
        }

		//
		// Whether or not the cursor is hovering
		//
		public bool Hover
        {
			get => GetBool(false);
			set => Set(value);
        }

		//
		// Whether or not styling is enabled, which is true when EnableStyleChangesWhenClickActionIsSet is true
		// and ClickAction is set
		//
		// Style changes enable hover, pressed and click actions
		//
		public bool StyleChangesEnabled
        {
            get
            {
				return (EnableStyleChangesWhenClickActionIsSet && ClickAction != null);
            }
        }

		//
		// Override callbacks
		//
		void OnTitleChanged()
		{
			// conditionally create and show
			//
			if (string.IsNullOrEmpty(Title) && (TitleIcon == null))
			{
				// Clearing the cell removes the row while keeping _rowTitle, so a later title
				// reuses it.
				_mainLayout.SetCellView(0, 0, null);
				return;
			}

			// create row container with icon and title
			//
			if (_rowTitle == null)
			{
				_txtTitle = new XTextView();
				_txtTitle.Padding = new XThickness(3, 0);
				_txtTitle.BoldFont = true;
				// The text view follows the Title property through binding, so it is not set again
				// on later changes.
				_txtTitle.BindTextTo(this, nameof(Title));

				_rowTitle = new XTableLayoutView();
				_rowTitle.SetCellView(0, 1, _txtTitle);
				_rowTitle.SetColumnWidths(-1f, -2f);

				// The new text view needs its colour for the current enabled state.
				UpdateStyles();
			}

			// The icon must be updated after _rowTitle and _txtTitle exist, because it reads both.
			UpdateTitleIcon();

			// add row into layout
			//
			_mainLayout.SetCellView(0, 0, _rowTitle);
		}

		//
		// conditionally creates/configures title icon view in row and creates title icon view
		//
		void UpdateTitleIcon()
		{
			var icon = TitleIcon;
			if (icon == null)
			{
				_rowTitle.SetCellView(0, 0, null);
				return;
			}

			if (_imgTitle == null)
			{
				_imgTitle = new XImageView();
				// The icon height is capped at the title font's character height so it does not
				// make the row taller.
				_imgTitle.MaximumViewHeight = _txtTitle.Font.CharHeight;
			}

			// The image is only assigned when it differs, to avoid needless updates.
			if (_imgTitle.Image != icon)
			{
				_imgTitle.Image = icon;
			}

			_rowTitle.SetCellView(0, 0, _imgTitle);
		}

		void OnSubTitleChanged()
		{
			// conditionally create and show
			//
			if (string.IsNullOrEmpty(SubTitle) && (SubTitleIcon == null))
			{
				_mainLayout.SetCellView(1, 0, null);
				return;
			}

			// create row container with icon and subtitle
			//
			if (_rowSubTitle == null)
			{
				_txtSubTitle = new XTextView();
				_txtSubTitle.Padding = new XThickness(3, 0);
				// Subtitle and description text are drawn at 90% of the default font size.
				_txtSubTitle.FontSize *= 0.9f;
				_txtSubTitle.BindTextTo(this, nameof(SubTitle));

				_rowSubTitle = new XTableLayoutView();
				_rowSubTitle.SetCellView(0, 1, _txtSubTitle);
				_rowSubTitle.SetColumnWidths(-1f, -2f);

				UpdateStyles();
			}

			UpdateSubTitleIcon();

			// add row into layout
			//
			_mainLayout.SetCellView(1, 0, _rowSubTitle);
		}

		//
		// conditionally creates/configures subtitle icon view in row and creates title icon view
		//
		void UpdateSubTitleIcon()
		{
			var icon = SubTitleIcon;
			if (icon == null)
			{
				_rowSubTitle.SetCellView(0, 0, null);
				return;
			}

			if (_imgSubTitle == null)
			{
				_imgSubTitle = new XImageView();
				// The icon is capped at the smaller subtitle font height.
				_imgSubTitle.MaximumViewHeight = _txtSubTitle.Font.CharHeight;
			}

			if (_imgSubTitle.Image != icon)
			{
				_imgSubTitle.Image = icon;
			}

			_rowSubTitle.SetCellView(0, 0, _imgSubTitle);
		}

		protected override void OnTextChanged()
		{
			// call base
			//
			base.OnTextChanged();

			// conditionally create and show
			//
			if (string.IsNullOrEmpty(Text))
			{
				_mainLayout.SetCellView(2, 0, null);
				return;
			}

			// create text view
			//
			if (_txtText == null)
			{
				_txtText = new XTextView();
				_txtText.Padding = new XThickness(3, 0);
				// The description is always grey, and UpdateStyles does not change its colour.
				_txtText.ForeColor = Color.Gray;
				_txtText.FontSize *= 0.9f;
				_txtText.BindTextTo(this, nameof(Text));

				UpdateStyles();
			}

			// add row into layout
			//
			_mainLayout.SetCellView(2, 0, _txtText);
		}

		void OnShowRightArrowChanged()
		{
			if (ShowRightArrow)
			{
				// create right arrow view if needed
				//
				if (_imgRightArrow == null)
                {
					_imgRightArrow = new XImageView();
					_imgRightArrow.ImageDrawMethod = XIconDrawMethods.DrawIconCollapsed;
					_imgRightArrow.Margins = new XThickness(6, 0, 0, 0);

					// increase the arrow icon size on Maui for Windows
					//
					if (XPlatform.IsMaui && XPlatform.IsWindows)
                    {
                        _imgRightArrow.FontSize *= 1.5f;
					}

					UpdateStyles();
				}

				// configure cell
				//
				SetCellView(0, 1, _imgRightArrow, XContentAlignment.MiddleRight);
			}
			else
            {
				SetCellView(0, 1, null);
			}
		}

		void OnClickActionChanged()
        {
			UpdateStyles();
        }

		//
		// Handle click
		//
		protected override void OnClick(XViewUIEventArgs args)
		{
			// call base
			//
			base.OnClick(args);

			//
			// Call click action
			//
			try
			{
				// A disabled panel still passes the click to the base but does not run the action.
				// An exception from the action is logged, not propagated to the UI event path.
				if (Enabled)
                {
					ClickAction?.Invoke();
				}
			}
			catch (System.Exception exc)
			{
				XLog.Error(exc);
			}
		}

		//
		// Use mouse down/up and enter/leave to set pressed and hover state
		//
		protected override void OnUIEvent(XViewUIEventArgs args)
		{
			// Pressed and hover state is tracked only when styling is enabled, but the base always
			// receives the event.
			if (StyleChangesEnabled)
			{
				if (args.EventType == XViewUIEventType.MouseDown && args.Button == XMouseButton.Left)
				{
					Pressed = true;
				}
				else if (args.EventType == XViewUIEventType.MouseUp && args.Button == XMouseButton.Left)
                {
					Pressed = false;
				}
				else if (args.EventType == XViewUIEventType.MouseEnter)
                {
					Hover = true;
				}
				else if (args.EventType == XViewUIEventType.MouseLeave)
                {
					Hover = false;
				}
				else if (args.EventType == XViewUIEventType.Cancel)
				{
					// A cancelled gesture clears the pressed state, since no MouseUp may follow.
					Pressed = false;
				}
			}

			//
			// call base
			//
			base.OnUIEvent(args);
		}

		//
		// Update colors based on properties
		//
		protected virtual void UpdateStyles()
        {
			// A disabled panel always shows the normal background even while pressed or hovered.
			bool styleChangesEnabled = (StyleChangesEnabled && Enabled);

			//
			// Update background color based on pressed, hover or normal
			//
			if (styleChangesEnabled && Pressed)
            {
				BackColor = _backColorPressed;
			}
			else if (styleChangesEnabled && Hover)
            {
				BackColor = _backColorHover;
			}
			else
            {
				BackColor = _backColorNormal;
			}

			// update text color
			//
			var textColor = Enabled ? XPlatform.NativeViews.DefaultTextColor : Color.Gray;

			if (_txtTitle != null)
            {
				_txtTitle.ForeColor = textColor;
			}

			if (_txtSubTitle != null)
            {
				_txtSubTitle.ForeColor = textColor;
			}

			if (_imgRightArrow != null)
            {
				_imgRightArrow.ForeColor = textColor;
			}
		}

		//
		// Update back color for enabled change
		//
		protected override void OnEnabledChanged()
		{
			// call base
			//
			base.OnEnabledChanged();

			// always update back color on enabled changed to reflect it accoridngly
			//
			UpdateStyles();
		}
	}
}

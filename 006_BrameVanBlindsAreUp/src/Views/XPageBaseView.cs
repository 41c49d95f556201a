/*
 * An abstract base for app pages, laid out as a one-column, three-row table: a title or breadcrumb
 * row, a content row that subclasses fill through ContentView, and a button bar that always ends
 * with a back button. The constructor takes the pages view model and its blinds model, builds the
 * shared loading message and button bar, and hooks theme colour changes. OnAppearing refreshes the
 * title and back button, and CheckFirstAppearance runs subclass loading work once on a background
 * thread. That work can use the section helpers, which marshal onto the UI thread and keep the
 * loading message last in a layout. Static factories build panels, navigation buttons and
 * subscription-gated upgrade prompts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using XLib;
using XLib.Drawing;
using XLib.Views;
using XLib.Native;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views;
using BrameVan.BlindsAreUp.Views.Main.NavBar;
using BrameVan.BlindsAreUp.Views.Pages;
using BrameVan.BlindsAreUp.Views.Main;
using BrameVan.BlindsAreUp.Views.Pages.Upgrades;
using BrameVan.BlindsAreUp.Views.Chips;
using BrameVan.BlindsAreUp.Models.Chips;

namespace BrameVan.BlindsAreUp.Views
{
    public abstract partial class XPageBaseView : XTableLayoutView
    {
        /// <summary>
        /// Exposes the custom button's default selected colour so pages can use the same highlight.
        /// </summary>
        public static readonly Color SelectedHighlightColor = XCustomButton.DefaultSelectedColor;
        
        #region Construct
        /// <summary>
        /// The base view name is the enum value followed by "Page", e.g. ChipStacks becomes
        /// "ChipStacksPage".
        /// </summary>
        public XPageBaseView(XPageViewType pageViewType, XPagesViewModel controlsViewModel)
            : base(pageViewType + "Page")
        {
            PageViewType = pageViewType;
            ControlsViewModel = controlsViewModel;
            BlindsModel = controlsViewModel.BlindsModel;
            // The backing field already defaults to true, so this assignment causes no title
            // refresh here.
            ShowBreadcrumbsInTitle = true;

            // One loading message instance is shared by every layout this page passes to the
            // loading and section helpers.
            _txtLoading = Theme2.LoadingMessage();
            _txtLoading.Borders = new XThickness(0, 1, 0, 0);
            _txtLoading.BorderColor = Theme.LightBorderColor;

            ButtonBar = new XPageButtonBar();
            // This runs before any derived constructor body, so settings such as
            // ButtonBarUseNoSpace made there only apply if the subclass calls InitButtonBar again.
            InitButtonBar();

            FillParent = true;
            RowCount = 3;
            ColumnCount = 1;
            // Row 0 holds the title view once Title is set, and row 1 holds ContentView; both
            // start empty. Only the button bar is placed now.
            SetCellView(0, 0, null);  SetRowHeight(0, -1);
            SetCellView(1, 0, null);  SetRowHeight(1, -2);
            SetCellView(2, 0, ButtonBar);  SetRowHeight(2, -1);

			// OnThemeColorsChanged is virtual, so a subclass override runs here before the derived
			// constructor body has set its own fields.
			Theme.ColorsChanged += OnThemeColorsChanged; 
			// Applies the current colours right away; later theme changes arrive through the
			// event.
			OnThemeColorsChanged(); 
		}

        IDictionary<string, Object> _pageParams;
        public IDictionary<string, Object> PageParams
        {
            get { return _pageParams; }
            set
            {
                if (_pageParams != value)
                {
                    _pageParams = value;
                }
            }
        }
        
        /// <summary>
        /// Overrides should call this so the title, back button visibility and IsShown stay
        /// current; IsShown turns true only after the title and button are updated.
        /// </summary>
        public virtual void OnAppearing()
        {
            UpdatePageTitle();
            UpdateOkButton();

            IsShown = true;
        }
        
        public virtual void OnDisappearing()
        {
            IsShown = false;
        }

        /// <summary>
        /// Remembers the orientation at construction so OnSizeChanged can tell a rotation from an
        /// ordinary resize.
        /// </summary>
        XOrientation _orientation = XPlatform.DeviceOrientation;
        public override void OnSizeChanged()
        {
            base.OnSizeChanged();
            // Breadcrumb titles insert a line break based on orientation, so the title is rebuilt
            // only when orientation actually changes and only for pages that show breadcrumbs.
            if (_orientation != XPlatform.DeviceOrientation)
            {
                _orientation = XPlatform.DeviceOrientation;
                if (ShowBreadcrumbsInTitle && !AppNavConfig.IsNavBarRootScreen(PageViewType))
                {
                    UpdatePageTitle();
                }
            }
        }

        /// <summary>
        /// Stored through the base view's Get/Set store under its own name, defaulting to None; it
        /// is set once, in the constructor.
        /// </summary>
        public XPageViewType PageViewType
        {
            get { return Get<XPageViewType>(XPageViewType.None, nameof(PageViewType)); }
            private set { Set(value, nameof(PageViewType)); }
        }
        #endregion

        #region First Appearance
        /// <summary>
        /// Cleared before the background work starts, so a second call while the first is still
        /// awaiting does not run the work again.
        /// </summary>
        protected bool IsFirstAppearance = true;
        /// <summary>
        /// Volatile because it is written after an awaited background task and polled by
        /// WaitForFirstAppearanceFinishedAsync.
        /// </summary>
        public volatile bool IsFirstAppearanceFinished = false;

        /// <summary>
        /// Async void: callers cannot await it, so they use IsFirstAppearanceFinished or
        /// WaitForFirstAppearanceFinishedAsync to learn when OnFirstAppearanceBackgroundThread has
        /// returned.
        /// </summary>
        public async void CheckFirstAppearance()
        {
            if (IsFirstAppearance)
            {
                IsFirstAppearance = false;
                XLog.AssertOnUIThread("CheckFirstAppearance");
                
                await Task.Run(OnFirstAppearanceBackgroundThread);
                
                IsFirstAppearanceFinished = true;
            }
        }
        
        /// <summary>
        /// Polls every 200 ms until the flag is set or the time runs out; timeoutSeconds 5 gives at
        /// most 25 polls. The result is true whenever at least one poll was needed, even if the
        /// work then finished, and false when the work was already finished on entry or
        /// timeoutSeconds is zero or less.
        /// </summary>
        public async Task<bool> WaitForFirstAppearanceFinishedAsync(int timeoutSeconds = 5)
        {
            var timeoutMilliseconds = timeoutSeconds * 1000;
            var timedOut = false;
            while (!IsFirstAppearanceFinished && timeoutMilliseconds > 0)
            {
                timedOut = true;
                await Task.Delay(200);
                timeoutMilliseconds -= 200;
            }

            return timedOut;
        }
        
        /// <summary>
        /// Subclasses override this to build their content away from the UI thread, typically
        /// through AddSection, AddLoadingMessage and AddEndOfPage, which marshal UI changes back
        /// themselves.
        /// </summary>
        protected virtual void OnFirstAppearanceBackgroundThread() {}

        protected void Pause() { XObject.Pause(100); }
        #endregion

        #region Loading and Sections
        /// <summary>
        /// Removing and then re-adding moves the message to the end of the layout. With a null
        /// message the text is "Loading...". Runs synchronously on the UI thread, so it is safe to
        /// call from the background loading work.
        /// </summary>
        protected void AddLoadingMessage(XLinearLayoutView layout, string message = null)
        {
            XObject.RunOnUIThreadAndWait(() =>
            {
                _txtLoading.Text = (message ?? "Loading...");
                if (layout.Contains(_txtLoading))
                {
                    layout.Remove(_txtLoading);
                }

                // When the layout is empty the border takes the message's back colour, so no
                // divider line shows above it; otherwise it shows as a light divider under the
                // previous content.
                if (layout.ChildViewCount == 0)
                {
                    _txtLoading.BorderColor = _txtLoading.BackColor;
                }
                else
                {
                    _txtLoading.BorderColor = Theme.LightBorderColor;
                }

                layout.Add(_txtLoading);
            });
        }

        /// <summary>
        /// Does nothing when the message is not in this layout.
        /// </summary>
        protected void RemoveLoadingMessage(XLinearLayoutView layout)
        {
            XObject.RunOnUIThreadAndWait(() =>
            {
                if (layout.Contains(_txtLoading))
                {
                    layout.Remove(_txtLoading);
                }
            });
        }


        /// <summary>
        /// Pulls the loading message out, lets addSectionMethod add its views, then puts the
        /// message back so it stays last. Layout is suspended for the whole change, so it runs
        /// once. A null addSectionMethod only moves the message.
        /// </summary>
        protected void AddSection(XLinearLayoutView layout, Action addSectionMethod)
        {
            XObject.RunOnUIThreadAndWait(() =>
            {
                layout.SuspendLayout();
                
                var loadingMessageWasShowing = false;
                if (layout.Contains(_txtLoading))
                {
                    loadingMessageWasShowing = true;
                    layout.Remove(_txtLoading);
                }
                
                addSectionMethod?.Invoke();

                if (loadingMessageWasShowing)
                {
                    // The message now follows content, so it gets the visible divider colour even
                    // if it was hidden on an empty layout.
                    _txtLoading.BorderColor = Theme.LightBorderColor;
                    layout.Add(_txtLoading);
                }
                
                layout.ResumeLayout();
            });
            // Runs after the UI-thread work has completed, on the caller's thread, so the UI
            // thread is not held while the caller waits.
            Pause();
        }

        /// <summary>
        /// Meant as the last step of loading: drops the loading message and appends the end-of-page
        /// border. Each call appends another border.
        /// </summary>
        protected void AddEndOfPage(XLinearLayoutView layout)
        {
            XObject.RunOnUIThreadAndWait(() =>
            {
                layout.SuspendLayout();

                if (layout.Contains(_txtLoading))
                {
                    layout.Remove(_txtLoading);
                }

                layout.Add(Theme2.EndOfPageBorder());

                layout.ResumeLayout();
            });
        }
        #endregion

        #region Properties and Buttons
        /// <summary>
        /// True between OnAppearing and OnDisappearing.
        /// </summary>
        public bool IsShown { get; private set; }
        
        /// <summary>
        /// Rebuilds the bar from scratch in a fixed order: subclass buttons, an optional spacer,
        /// then the back button, so the back button is always last. Each call makes a new back
        /// button and replaces _btnBack.
        /// </summary>
        protected void InitButtonBar()
        {
            ButtonBar.Clear();
            InitButtonBarButtons();
            // ButtonBarUseNoSpace wins over ButtonBarUseNarrowSpace; with neither set, a normal
            // spacer is added.
            if (!ButtonBarUseNoSpace)
            {
                if (ButtonBarUseNarrowSpace) { ButtonBar.AddEmptyNarrowSpace(); }
                else { ButtonBar.AddEmptySpace(); }
            }
            AddBackButton();
        }
        
        /// <summary>
        /// The default fills two button slots with empty space so the back button keeps its place
        /// on pages without buttons.
        /// </summary>
        protected virtual void InitButtonBarButtons()
        {
            ButtonBar.AddEmptyButtonSpace();
            ButtonBar.AddEmptyButtonSpace();
        }
        
        protected virtual void OnThemeColorsChanged() { }

        protected bool ButtonBarUseNoSpace = false;
        protected bool ButtonBarUseNarrowSpace = false;
        protected readonly XPageButtonBar ButtonBar;
        #endregion

        #region Properties and Buttons
        /// <summary>
        /// Setting null or empty removes the title row's view; any other text stores it, refreshes
        /// the display text, and places the title view in row 0.
        /// </summary>
        protected string Title
        {
            get { return _titleText; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _titleText = null;
                    SetCellView(0, 0, null);
                }
                else
                {
                    _titleText = value;
                    UpdatePageTitle();
                    SetCellView(0, 0, _titleTextView);
                }
            }
        }

        /// <summary>
        /// Creates the title view on first use, so OnAppearing can call this before Title is ever
        /// set. Root nav-bar screens and pages with breadcrumbs off show the plain title.
        /// </summary>
        void UpdatePageTitle()
        {
            if (_titleTextView == null)
            {
                _titleTextView = Theme2.PageTitle("");
            }
            
            if (ShowBreadcrumbsInTitle && !AppNavConfig.IsNavBarRootScreen(PageViewType))
            {
                _titleTextView.Text = GetBreadcrumbsTitleForThisPage();
            }
            else
            {
                _titleTextView.Text = _titleText;
            }
        }

        /// <summary>
        /// Re-entry guard for GetBreadcrumbsTitleForThisPage, because resolving other pages' titles
        /// goes through the view cache.
        /// </summary>
        bool _inGetBreadcrumbsTitleForThisPage = false;
        public bool ShowBreadcrumbsInTitle
        {
            get { return _showBreadcrumbsInTitle; }
            protected set
            {
                // Only a real change triggers a title refresh.
                if (_showBreadcrumbsInTitle != value)
                {
                    _showBreadcrumbsInTitle = value;
                    UpdatePageTitle();
                }
            }
        }

        /// <summary>
        /// Joins the titles of each page in this page's breadcrumb path with " &gt; ". This page
        /// uses its own title, root pages use their nav text with newlines turned into spaces, and
        /// other pages are fetched from the view cache for their Title. On re-entry, a missing main
        /// view or page, or any exception, it returns the plain title.
        /// </summary>
        string GetBreadcrumbsTitleForThisPage()
        {
            if (!XLog.Assert(!_inGetBreadcrumbsTitleForThisPage, "GetBreadcrumbsTitleForThisPage", "GetBreadcrumbsTitleForThisPage")) { return _titleText; }
            
            _inGetBreadcrumbsTitleForThisPage = true;
            try
            {
                var mainView = (XPlatform.Application?.AppView as RalleDexAppView)?.MainAppView;
                if (!XLog.AssertNotNull(mainView, "mainView", "GetBreadcrumbsTitleForThisPage")) { return _titleText; }

                var str = new StringBuilder();
                var currentPageTypeBreadcrumbs = AppNavConfig.PageTypeBreadcrumbsList(PageViewType);
                for (var index = 0; index < currentPageTypeBreadcrumbs.Count; index++)
                {
                    var pageType = currentPageTypeBreadcrumbs[index];
                    string thisPageText;
                    if (pageType == PageViewType) { thisPageText = _titleText; }
                    else
                    {
                        var navConfig = AppNavConfig
                            .AllRootPages
                            .FirstOrDefault(c => c.RootPageType == pageType);
                        if (navConfig != null)
                        {
                            thisPageText = navConfig.Text.Replace('\n', ' ');
                        }
                        else
                        {
                            var pageView = mainView.ViewCache.GetView(pageType) as XPageBaseView;
                            if (!XLog.AssertNotNull(pageView, "pageView", "GetBreadcrumbsTitleForThisPage")) { return _titleText; }
                            thisPageText = pageView.Title;
                        }
                    }

                    if (str.Length > 0)
                    {
                        str.Append(" > ");
                    }

                    // Before the third crumb a line break is added when the device is vertical or
                    // that crumb's text is longer than 20 characters. E.g. vertical with Home,
                    // Setup, Chip Set gives "Home > Setup > " then a new line with "Chip Set".
                    if (index == 2
                        && (XPlatform.DeviceOrientation == XOrientation.Vertical || (thisPageText ?? "").Length > 20))
                    {
                        str.AppendLine();
                    }
                    
                    str.Append(thisPageText);
                }

                return str.ToString();
            }
            catch (Exception e2)
            {
                XLog.Error(e2);
                return _titleText;
            }
            finally
            {
                // Clears the guard on every exit, including the early returns inside the try.
                _inGetBreadcrumbsTitleForThisPage = false;
            }
        }

	    /// <summary>
	    /// Setting this replaces whatever view is in the content row; it stores the reference and
	    /// does no other bookkeeping.
	    /// </summary>
	    protected XView ContentView 
	    { 
	        get { return _contentView; } 
	        set
	        {
	            _contentView = value;
	            SetCellView(1, 0, _contentView);
	        }
	    }
        #endregion

        #region Buttons
        /// <summary>
        /// The back button has no text; DrawBackButton paints it. Its image size is the font height
        /// plus padding scaled by device pixel density: with font height 20 and scaling 2, the
        /// image is 20+36 = 56 wide and 20+24 = 44 high.
        /// </summary>
        protected void AddBackButton()
        {
            var btnBack = ButtonBar.AddButton("", null, 1f) as XCustomButton;
            btnBack.ImageDrawMethod = DrawBackButton;
            btnBack.ForeColor = AppNavBarButton.NormalBackgroundColor;
            
            var width = btnBack.Font.Height + (Int32)Math.Ceiling(18 * XPlatform.NativeViews.DevicePixelScaling);
            var height = btnBack.Font.Height + (Int32)Math.Ceiling(12 * XPlatform.NativeViews.DevicePixelScaling);
            btnBack.ImageSize = new Size(width, height);
            btnBack.Padding = new XThickness(3, 3);
            _btnBack = btnBack;
            ButtonBar.SetButtonWidth(_btnBack, -1);
        }

        /// <summary>
        /// The path, pen and font are static, so every back button on every page shares them; the
        /// path is reset and rebuilt on each draw.
        /// </summary>
        private static XGraphicsPath _pathBackButton = null;
        
        /// <summary>
        /// Draws a left-pointing arrow filling availableRect, with "BACK" over its shaft. For a
        /// 60x30 rect at the origin: xMid 30, yMid 15, a third of the height is 10, so the shaft
        /// runs from y 6 to 24 and x 30 to 60, and the head spans x 0 to 30 across the full height.
        /// </summary>
        public static void DrawBackButton(XView parentView, XGraphics graphics, Rectangle availableRect)
        {
            // Arrow colour follows the button's current text draw colour when the parent is an
            // XCustomButton, otherwise its ForeColor.
            var dwgClr = parentView is XCustomButton button ? button.TextDrawColor : parentView.ForeColor;
            var borderClr = AppNavBarButton.NormalTextColor;
            
            var l = availableRect.Left;
            var t = availableRect.Top;
            var r = availableRect.Right;
            var b = availableRect.Bottom;
            var xMid = (availableRect.Left + availableRect.Right) / 2;
            var yMid = (availableRect.Top + availableRect.Bottom) / 2;
            var dyHalfHorizLines = availableRect.Height / 3;
            var yMidTop = yMid - dyHalfHorizLines + 1;
            var yMidBottom = yMid + dyHalfHorizLines - 1;
            
	        if (_pathBackButton == null)
	        {
		        _pathBackButton = XPlatform.NewGraphicsPath();
		        _penBackButton = new XPen();
		        _penBackButton.Width = 1.0f;
	        }

            _pathBackButton.Reset();
            _pathBackButton.MoveTo(l, yMid);
            _pathBackButton.LineTo(xMid, t);
            _pathBackButton.LineTo(xMid, yMidTop);
            _pathBackButton.LineTo(r, yMidTop);
            _pathBackButton.LineTo(r, yMidBottom);
            _pathBackButton.LineTo(xMid, yMidBottom);
            _pathBackButton.LineTo(xMid, b);
            _pathBackButton.LineTo(l, yMid);
	        graphics.FillPath(dwgClr, _pathBackButton);
            
            //-- draw "BACK"
            var xText = (l + xMid) / 2;
            // The text box starts halfway into the arrow head and takes 90% of the rest: for the
            // 60x30 example, x 15, width 40, height 19.
            var wText = (Int32)((r - xText) * 0.9f);
            var rcText = new Rectangle(xText, yMidTop, wText, yMidBottom - yMidTop + 1);
            var text = "BACK";
            // The font is sized to the first rectangle ever drawn and reused afterwards, even if
            // later buttons have a different size.
            if (_fontBackButton == null)
            {
                var fontSize = XFont.FontSizeToFit(text, rcText.Width, rcText.Height, XFont.DefaultFont);
                _fontBackButton = new XFont(XFont.DefaultFont, fontSize);
            }
	        graphics.DrawText(text, _fontBackButton, rcText, borderClr, XContentAlignment.MiddleRight);
        }
        
        private static XPen _penBackButton;
        private static XFont _fontBackButton;

        /// <summary>
        /// Shows the back button except on the selected tab's root screen, and hides the whole bar
        /// when that leaves no visible buttons. It requires AddBackButton to have run.
        /// </summary>
        public void UpdateOkButton()
        {
            if (!XLog.AssertNotNull(_btnBack, "_btnBack", "UpdateOkButton")) { return; }
            _btnBack.Visible = ButtonBarShouldShowBackButton();
            ButtonBar.Visible = ButtonBar.HasVisibleButtons;
        }
        
        public bool ButtonBarShouldShowBackButton()
        {
            return (!AppNavConfig.IsNavBarRootScreen(ControlsViewModel.SelectedTab, PageViewType));
        }

        /// <summary>
        /// Click events from child views bubble here: the back button navigates back, views whose
        /// name starts with "#Button" go to OnButtonBarClicked, and everything else, including
        /// other clicks, goes to the base handler.
        /// </summary>
        protected override void OnUIEvent(XViewUIEventArgs e)
        {
            if (e.EventType == XViewUIEventType.Click)
            {
                if (e.OriginatingView == _btnBack)
                {
                    ControlsViewModel.NavigateBack();
                    return;
                }
                else if (e.OriginatingView.Name.StartsWith("#Button"))
                {
                    OnButtonBarClicked(e.OriginatingView);
                    return;
                }
            }

            base.OnUIEvent(e);
        }

        protected virtual void OnButtonBarClicked(XView sender) {}

	    public virtual void OnNavigatingBack() { }
        #endregion
        
        #region Static - Controls
        /// <summary>
        /// Builds a full-width table with no margins, 12 horizontal padding (or 0) and 6 vertical;
        /// addDivider adds a one-pixel light border line.
        /// </summary>
        protected static XTableLayoutView NewPanelTable(bool addDivider = true, bool horizontalPadding = true)
        {
            var vTable = new XTableLayoutView();
            vTable.Padding = new XThickness(horizontalPadding ? 12 : 0, 6);
            vTable.WidthFillParent = true;
            vTable.MarginsAll = 0;
            if (addDivider)
            {
                vTable.Borders = new XThickness(0, 0, 0, 1);
                vTable.BorderColor = Theme.LightBorderColor;
            }
            return vTable;
        }

        /// <summary>
        /// The handler invokes onClick on each click; a null onClick makes clicks do nothing.
        /// </summary>
        public static XCustomButton NewThinButton(string text, Action onClick)
        {
            var btn = new XCustomButton(text);
            btn.Padding = new XThickness(12, 3);
            btn.Click += (s, e) => onClick?.Invoke();
            return btn;
        }
        
        public static XCustomButton NewThinButton(string text, Action onClick, XViewDrawMethod imageDrawMethod)
        {
            var btn = new XCustomButton(text);
            btn.Padding = new XThickness(12, 3);
            btn.Click += (s, e) => onClick?.Invoke();
            btn.ImageDrawMethod = imageDrawMethod;
            btn.ImageAlignment = XContentAlignment.MiddleLeft;
            // The icon is four fifths of the font pixel size with integer division: 20 px gives a
            // 16x16 image, 17 px gives 13x13.
            int iSizePixels = btn.FontSizePixels * 4 / 5;
            btn.ImageSize = new Size(iSizePixels, iSizePixels);
            return btn;
        }

        /// <summary>
        /// Uses XPageViewType.None, so the button never navigates; only its height is reduced to
        /// 1.1 font heights from the default 1.9.
        /// </summary>
        public static XCustomButton2 NewToolButtonSlim(string text, XPagesViewModel controlsViewModel)
        {
            var btnTool = NewToolButton2(text, XPageViewType.None, controlsViewModel);
            btnTool.OverrideContentHeight = (int)(btnTool.Font.Height * 1.1f);
            return btnTool;
        }


        /// <summary>
        /// Loads any image from this base class's assembly.
        /// </summary>
        public static XCustomButton2 NewToolButton2(string text, XPageViewType viewRef, XPagesViewModel controlsViewModel, string imageResName = null)
        {
            return NewToolButton2(text, viewRef, controlsViewModel, typeof(XPageBaseView).Assembly, imageResName);
        }

        /// <summary>
        /// The image is loaded only when a name is given and the assembly is not null, and a click
        /// handler is added only for a real target with a non-null view model; otherwise the button
        /// is inert.
        /// </summary>
        public static XCustomButton2 NewToolButton2(string text, XPageViewType viewRef, XPagesViewModel controlsViewModel, Assembly imageResourceAssembly, string imageResName)
        {
            var pagesViewModel = controlsViewModel;
            var navigateTo = viewRef;

            var btnTool = new XCustomButton2(text);
            btnTool.WidthFillParent = true;
            btnTool.MarginsAll = 1;
            btnTool.OverrideContentHeight = (int)(btnTool.Font.Height * 1.9f);
            
            if (imageResName != null && XLog.AssertNotNull(imageResourceAssembly, "imageResourceAssembly", "NewToolButton2"))
            {
                btnTool.Image = XBitmap.FromResource(imageResourceAssembly, imageResName);
            }
            
            if (navigateTo != XPageViewType.None && XLog.AssertNotNull(pagesViewModel, "pagesViewModel", "NewToolButton2"))
            {
                btnTool.Click += (s, e) => { pagesViewModel.NavigateTo(navigateTo); };
            }
            
            return btnTool;
        }
        #endregion
        
        #region Static - Buttons
        /// <summary>
        /// Common styling for screen buttons: full width, content 1.8 default font heights tall,
        /// font capped at 1.2 times the default size, and no left image padding.
        /// </summary>
        public static XCustomButton2 NewScreenButton()
        {
            var btn = new XCustomButton2();
            btn.WidthFillParent = true;
            btn.OverrideContentHeight = (int)(XFont.DefaultFont.Height * 1.8f);
            btn.MaxFontSize = XFont.DefaultFont.Size * 1.2f;
            btn.Padding = new XThickness(3,6,3,6);
            btn.ImagePadding = btn.ImagePadding.WithLeftSetTo(0);
            btn.Margins = new XThickness(3, 0);

            return btn;
        }

        public static XCustomButton2 NewScreenButton(string text, string imageResName = null, Action onClick = null)
        {
            var btn = NewScreenButton();
            btn.Text = text;
            if (imageResName != null)
            {
                btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, imageResName);
            }
            // Uses ClickAction rather than the Click event.
            if (onClick != null) { btn.ClickAction = onClick; }
            return btn;
        }
        
        public static XCustomButton2 NewScreenButtonSlim()
        {
            var btn = NewScreenButton();
            btn.Padding = new XThickness(3, 0, 6, 0);
            return btn;
        }

        public static XCustomButton2 NewScreenButton(XPageViewType destinationViewType, XPagesViewModel pagesViewModel)
        {
            return NewScreenButton(destinationViewType, pagesViewModel, null, true);
        }

        /// <summary>
        /// With no override text, the default two-line label is turned into one line (e.g.
        /// "Blinds\nSchedule" becomes "Blinds Schedule"), and the padding is tightened.
        /// </summary>
        protected XCustomButton2 NewScreenButtonSlim(XPageViewType viewRef, string imageResName = null, bool navigate = true)
        {
            var btn = NewScreenButton(viewRef, imageResName, navigate);
            if (imageResName == null) { btn.Text = btn.Text.Replace('\n', ' '); }
            btn.Padding = new XThickness(3, 0, 6, 0);
            return btn;
        }

        protected XCustomButton2 NewScreenButton(XPageViewType viewRef, string imageResName = null, bool navigate = true)
        {
            return NewScreenButton(viewRef, ControlsViewModel, imageResName, navigate);
        }


        /// <summary>
        /// Despite its name, imageResName is used as the button text: when given it replaces the
        /// default text chosen below, while the image for each destination is always the fixed one.
        /// navigate false, or a None destination, leaves the button without a click handler.
        /// </summary>
        public static XCustomButton2 NewScreenButton(XPageViewType destinationViewType, XPagesViewModel pagesViewModel, string imageResName, bool navigate)
        {
            var pagesVm = pagesViewModel;
            var destViewType = destinationViewType;

            var btn = NewScreenButton();
            if (imageResName != null) { btn.Text = imageResName; }
            if (navigate && destViewType != XPageViewType.None)
            {
                btn.Click += (s, f) => { pagesVm.NavigateTo(destViewType); };
            }

            // Draws a classic-style white chip marked "1" into the icon rect for the chip set
            // button.
            void DrawChipIcon(XView xView, XGraphics graphics, Rectangle drawRect)
            {
                var clrBG = Color.White;
                XChipImage.DrawChip(graphics, drawRect, clrBG, XChip.DefaultStripeColor(clrBG), "1", XChip.DefaultTextColor(clrBG), XChipStyle.Classic);
            }

	        switch (destinationViewType)
	        {
                case XPageViewType.LoadTourney:
	                if (imageResName == null) { btn.Text = "Load"; }
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Load.png");
                    btn.SetImageTextSizeRatios(35, 40);
                    btn.MaxFontSize *= 0.9f;
                    break;
                case XPageViewType.SaveTourney:
	                if (imageResName == null) { btn.Text = "Save"; }
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Save.png");
                    btn.SetImageTextSizeRatios(35, 40);
                    btn.MaxFontSize *= 0.9f;
                    break;
                case XPageViewType.EditTourneyInfo:
                    if (imageResName == null) { btn.Text = "Info"; }
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "ic_edit_black_36dp.png");
                    btn.ImagePadding = new XThickness(0,6,6,6);
                    break;
                case XPageViewType.ChipStacks:
                    if (imageResName == null) { btn.Text = "Chip Stacks"; }
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "ChipStackCalculator.png");
                    btn.ImagePadding = btn.ImagePadding.WithRightSetTo(0);
                    btn.Padding = btn.Padding.WithRightSetTo(0);
                    break;
                case XPageViewType.ChipSetEditor:
                    if (imageResName == null) { btn.Text = "Chip Set"; }
                    btn.ImageDrawMethod = DrawChipIcon;
                    break;
                case XPageViewType.BlindsSchedule:
                    
                    if (imageResName == null) { btn.Text = "Blinds\nSchedule"; }
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.Schedule.png");
                    break;
                case XPageViewType.Upgrades:
	                if (imageResName == null) { btn.Text = "Upgrades"; }
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.NoAds.png");
                    break;
                case XPageViewType.ScheduleGenerator:
                    if (imageResName == null) { btn.Text = "Schedule\nGenerator"; }
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.ScheduleGenerator.png");
                    break;
                case XPageViewType.TimerOptions:
	                if (imageResName == null) { btn.Text = "Timer\nOptions"; }
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.ic_access_time_black_36dp.png");
                    break;
                case XPageViewType.MoneyAndPrizes:
	                if (imageResName == null) { btn.Text = "Money\n& Prizes"; }
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.prize.png");
                    break;
                // This destination gets text only, no image.
                case XPageViewType.TourneyPlayersPage:
                    if (imageResName == null) { btn.Text = "Tourney\nPlayers"; }
                    break;
                case XPageViewType.ConfigSeating:
	                if (imageResName == null) { btn.Text = "Config\nSeating"; }
                    btn.Padding = new XThickness(3, 0, 3, 0);
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.SeatingSetUp.png");
                    btn.ImagePadding = new XThickness(0, 6, 0, 6);
                    btn.SetImageTextSizeRatios(20, 40);
                    break;
                case XPageViewType.RunSeating:
	                if (imageResName == null) { btn.Text = "Seating"; }
                    btn.Padding = new XThickness(3, 0, 3, 0);
                    btn.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.Seating.png");
                    btn.ImagePadding = new XThickness(0, 6, 0, 6);
                    btn.SetImageTextSizeRatios(20, 40);
                    break;
                // None is listed separately so it gets the default padding without the
                // missing-image warning of the default case.
                case XPageViewType.None:
                    btn.Padding = new XThickness(6, 3);
                    break;
                default:
                    btn.Padding = new XThickness(6, 3);
                    XLog.Warning($"No Image for Screen Button: {destinationViewType}");
                    break;
            }
            
            return btn;
        }

        /// <summary>
        /// Uses None so the button does not navigate; its click opens the quick setup dialog. The
        /// image comes from the runtime type's assembly, which is the subclass's assembly rather
        /// than this base class's.
        /// </summary>
        protected XCustomButton2 NewQuickSetupButton()
        {
            var btnQuickSetup = this.NewScreenButtonSlim(XPageViewType.None, "Quick\nSetup");
            btnQuickSetup.Image = XBitmap.FromResource(GetType().Assembly, "Images.QuickSetup.png");
            btnQuickSetup.SetImageTextSizeRatios(30, 30);
            btnQuickSetup.Click += (s, e) =>
            {
                ControlsViewModel.ShowQuickSetupDialog();
            };
            return btnQuickSetup;
        }

        /// <summary>
        /// Shows an Android or Windows icon on those platforms and none elsewhere; clicking opens
        /// the given system dialog.
        /// </summary>
        public static XCustomButton2 NewSystemShortcutButton(string text, SystemDialog systemDialog, XPagesViewModel controlsViewModel)
        {
            var btnSystemShortcut = NewToolButtonSlim(text, controlsViewModel);
            if (XPlatform.IsAndroid) { btnSystemShortcut.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "ic_android_black_36dp.png"); }
            else if (XPlatform.IsWindows) { btnSystemShortcut.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "windows.png"); }
            btnSystemShortcut.Click += (s, e) => { XPlatform.Native.OpenSystemDialog(systemDialog); };
            return btnSystemShortcut;
        }
        
        /// <summary>
        /// BindAndRunNow applies the image and text immediately and again on every
        /// PlayerTrackingMode change: database tracking shows "Tourney Players", otherwise "Tourney
        /// Status". With allowSelectTrackingMode false no click handler is added.
        /// </summary>
        protected XCustomButton2 NewPlayerTrackingButton(bool allowSelectTrackingMode = true)
        {
            var btnPlayers = this.NewScreenButtonSlim(XPageViewType.None, "Tourney\nPlayers");
            btnPlayers.ImagePadding = btnPlayers.ImagePadding.WithLeftSetTo(3).WithRightSetTo(3);
            btnPlayers.SetImageTextSizeRatios(30, 40);
            BindAndRunNow(BlindsModel, nameof(BlindsModel.PlayerTrackingMode), () =>
            {
                if (BlindsModel.PlayerTrackingUsesDatabase)
                {
                    btnPlayers.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.PlayersInTourney.png");
                    btnPlayers.Text = "Tourney\nPlayers";
                }
                else
                {
                    btnPlayers.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.PlayerNumbers.png");
                    btnPlayers.Text = "Tourney\nStatus";
                }
            });
            if (allowSelectTrackingMode)
            {
                btnPlayers.Click += (s, e) => { OnPlayersButtonClicked(); };
            }
            return btnPlayers;
        }

        /// <summary>
        /// Text stays "Tracking Mode"; only the image follows the tracking mode, rebound on each
        /// change. The click starts the mode dialog without awaiting it.
        /// </summary>
        protected XCustomButton2 NewPlayerTrackingModeButton()
        {
            var btnSelectTrackingMode = this.NewScreenButtonSlim(XPageViewType.None, "Tracking\nMode");
            btnSelectTrackingMode.MaxFontSize *= 0.8f;
            btnSelectTrackingMode.ImagePadding = btnSelectTrackingMode.ImagePadding.WithLeftSetTo(3).WithRightSetTo(3);
            btnSelectTrackingMode.SetImageTextSizeRatios(30, 40);
            btnSelectTrackingMode.Click += (s, e) =>
            {
                ControlsViewModel.ShowPlayerTrackingModeDialogAsync();
            };
            btnSelectTrackingMode.MarginsAll = 0;
            BindAndRunNow(BlindsModel, nameof(BlindsModel.PlayerTrackingMode), () =>
            {
                if (BlindsModel.PlayerTrackingUsesDatabase)
                {
                    btnSelectTrackingMode.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.PlayersInTourney.png");
                }
                else
                {
                    btnSelectTrackingMode.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.PlayerNumbers.png");
                }
            });
            return btnSelectTrackingMode;
        }

        /// <summary>
        /// Navigation is posted to the UI thread, so this may be called from any thread.
        /// </summary>
        public void OnPlayersButtonClicked()
        {
            XObject.RunOnUIThread(() =>
            {
                ControlsViewModel.NavigateToPlayerTrackingPage(null);
            });
        }
        #endregion

        #region Expandable Panel and Upgrade Button
        /// <summary>
        /// Instance shortcut that supplies this page's view model, needed when the panel shows an
        /// upgrade button.
        /// </summary>
        protected XExpandablePanelView NewExpandablePanelView(string title, out XTableLayoutView contentTable, AppSubscriptionLevel requiredSubscriptionLevel)
        {
            return NewExpandablePanelView(title, out contentTable, requiredSubscriptionLevel, ControlsViewModel);
        }

        /// <summary>
        /// Passes no subscription level, so the panel never shows an upgrade button.
        /// </summary>
        public static XExpandablePanelView NewExpandablePanelView(string title, out XTableLayoutView contentTable)
        {
            return NewExpandablePanelView(title, out contentTable, null, null);
        }

        /// <summary>
        /// Builds an expanded panel whose content table is returned through contentTable for the
        /// caller to fill. When a level other than None and a view model are given, the header
        /// summary shows an upgrade button while the app's subscription level is below the required
        /// one.
        /// </summary>
        public static XExpandablePanelView NewExpandablePanelView(string title, out XTableLayoutView contentTable, AppSubscriptionLevel? requiredSubscriptionLevel, XPagesViewModel pagesViewModel)
        {
            contentTable = NewPanelTable(false, true);
            contentTable.PaddingAll = 0;
            contentTable.DefaultCellAlignment = XContentAlignment.MiddleLeft;
		    contentTable.BackColor = Theme.ControlsBackColor;

            var expandable = new XExpandablePanelView(title, true);
            expandable.HeaderBackColor = Theme.ExpandableTitleBackColor;
            expandable.HeaderTextColor = Theme.ExpandableTitleTextColor;
            expandable.ContentView = contentTable;
            expandable.Expanded = true;
            expandable.Margins = new XThickness(0, 0, 0, 1);

            XView upgradeButton = null;
            if (requiredSubscriptionLevel.HasValue && (requiredSubscriptionLevel.Value != AppSubscriptionLevel.None) 
                && XLog.AssertNotNull(pagesViewModel, "pagesViewModel", "NewExpandablePanelView"))
            {
                upgradeButton = NewUpgradeRequiredButton(requiredSubscriptionLevel.Value, pagesViewModel);

                void OnUserSubscriptionLevelChanged()
                {
                    if (!XLog.AssertArgumentNotNull(requiredSubscriptionLevel, "requiredSubscriptionLevel", "NewExpandablePanelView")) { return; }
                    // Compares the app config's subscription level; the button's own visibility is
                    // bound separately to the blinds model's UserSubscriptionLevel.
                    if (AppConfig.SubscriptionLevel.Value >= requiredSubscriptionLevel) { expandable.SummaryView = null; }
                    else { expandable.SummaryView = upgradeButton; }
                }
                // The handler captures the panel and button and runs once now so the initial state
                // is right.
                AppConfig.SubscriptionLevel.Changed += OnUserSubscriptionLevelChanged;
                OnUserSubscriptionLevelChanged();
            }
		    return expandable;
        }

        /// <summary>
        /// The click navigates to the Upgrades page through the given view model.
        /// </summary>
        public static XView NewUpgradeRequiredButton(AppSubscriptionLevel requiredSubscriptionLevel, XPagesViewModel pagesViewModel, bool useLargeText = true)
        {
            var pagesVm = pagesViewModel;
            return NewUpgradeRequiredButton(requiredSubscriptionLevel, pagesVm.BlindsModel, () => { pagesVm.NavigateTo(XPageViewType.Upgrades); }, useLargeText);
        }
        /// <summary>
        /// NoAds gets "Upgrade Required" and levels at or above Pro1 get the bold pro styling;
        /// useLargeText false shortens the text. Any other level leaves the text unset. Visibility
        /// is bound to the blinds model, so the button hides once the user's level reaches the
        /// required one.
        /// </summary>
        public static XView NewUpgradeRequiredButton(AppSubscriptionLevel requiredSubscriptionLevel, XBlindsModel blindsModel, Action clickAction = null, bool useLargeText = true)
        {
            var btnUpgradeRequired = new XCustomButton();
            btnUpgradeRequired.ButtonBorderColor = Color.Gray;
            btnUpgradeRequired.GradientButton = true;
            btnUpgradeRequired.Padding = new XThickness(10, 3);
            btnUpgradeRequired.FontSize *= 0.9f;

            if (requiredSubscriptionLevel == AppSubscriptionLevel.NoAds)
            {
                btnUpgradeRequired.Text = (useLargeText) ? "Upgrade Required" : "Upgrade";
                btnUpgradeRequired.ButtonColor = UpgradeItemBaseView.ButtonColorUpgrade;
            }
            else if (requiredSubscriptionLevel >= AppSubscriptionLevel.Pro1)
            {
                btnUpgradeRequired.Text = (useLargeText) ? "Pro Upgrade Required" : "Pro Upgrade";
                btnUpgradeRequired.ButtonColor = UpgradeItemBaseView.ButtonColorUpgrade;
                btnUpgradeRequired.ForeColor = UpgradeItemBaseView.ButtonTextColorProUpgrade;
                btnUpgradeRequired.BoldFont = true;
            }

            if (clickAction != null)
            {
                btnUpgradeRequired.Click += (s, e) => { clickAction(); };
            }

		    btnUpgradeRequired.BindAndRunNow(blindsModel, nameof(XBlindsModel.UserSubscriptionLevel), () =>
            {
                btnUpgradeRequired.Visible = blindsModel.UserSubscriptionLevel < requiredSubscriptionLevel;
            });
            return btnUpgradeRequired;
        }

        /// <summary>
        /// Instance shortcut that binds to this page's blinds model and navigates to Upgrades on
        /// click.
        /// </summary>
        protected XTextView NewUpgradeRequiredTextBox(AppSubscriptionLevel requiredSubscriptionLevel, string longText)
        {
            return NewUpgradeRequiredTextBox(requiredSubscriptionLevel, longText, ControlsViewModel.BlindsModel, () => { ControlsViewModel.NavigateTo(XPageViewType.Upgrades); });
        }
        
        /// <summary>
        /// A bordered green notice showing longText, visible only while the user's subscription
        /// level is below requiredSubscriptionLevel and updated on each change of that level.
        /// </summary>
        public static XTextView NewUpgradeRequiredTextBox(AppSubscriptionLevel requiredSubscriptionLevel, string longText, XBlindsModel blindsModel, Action clickAction = null)
        {
            var txtUpgrade = Theme2.Text(longText);
            txtUpgrade.Margins = new XThickness(24, 12);
            txtUpgrade.TextAlign = XContentAlignment.MiddleCenter;
            txtUpgrade.ForeColor = Color.Green;
            txtUpgrade.BorderColor = Theme.LightBorderColor;
            txtUpgrade.BordersAll = 1;
            txtUpgrade.FontSize *= 0.9f;

            if (clickAction != null)
            {
                txtUpgrade.Click += (s, e) => { clickAction(); };
            }

            txtUpgrade.BindAndRunNow(blindsModel, nameof(XBlindsModel.UserSubscriptionLevel), () =>
            {
                txtUpgrade.Visible = blindsModel.UserSubscriptionLevel < requiredSubscriptionLevel;
            });
            return txtUpgrade;
        }
        #endregion

        #region Helper properties
        /// <summary>
        /// Null when the current view is not a page.
        /// </summary>
        protected XPageBaseView CurrentPageView { get { return ControlsViewModel.CurrentView as XPageBaseView; } }
        #endregion
        
        #region View Variables
        protected readonly XPagesViewModel ControlsViewModel;
        protected readonly XBlindsModel BlindsModel;

        private XTextView _titleTextView;
        private XView _contentView;

        private bool _showBreadcrumbsInTitle = true;
        private string _titleText;

	    /// <summary>
	    /// Set by AddBackButton; UpdateOkButton and OnUIEvent rely on it.
	    /// </summary>
	    private XView _btnBack;

        private XTextView _txtLoading = null;
        #endregion
    }
}

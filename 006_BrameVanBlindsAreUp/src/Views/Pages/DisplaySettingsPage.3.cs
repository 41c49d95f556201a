/*
 * Builds a scrolling settings page of collapsible sections whose checkboxes, radio groups and
 * colour swatches are bound to BlindsModel properties, while each section's expanded state is
 * bound to a DisplayPageViewModel. The constructor shows only a loading message. The sections are
 * built later on a background thread in OnFirstAppearanceBackgroundThread, which then posts
 * OnThemeColorsChanged to the UI thread so the swatches show the current selection. Clicking a
 * standard swatch writes its colour straight to the theme display colour, and clicking an Edit
 * button records which colour is being edited and then switches to the colours page.
 * OnThemeColorsChanged highlights the swatch matching each theme colour and falls back to the
 * custom square when none matches.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using XPoker;
using XLib;
using XLib.Views;
using XLib.Drawing;
using XLib.FileStorage;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Resources;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Dialogs;
using BrameVan.BlindsAreUp.Views.Headers;
using BrameVan.BlindsAreUp.Views.Pages.DisplaySettings;
using L = BrameVan.BlindsAreUp.Theme;
using static BrameVan.BlindsAreUp.App;


namespace BrameVan.BlindsAreUp.Views.Pages
{
	public class DisplaySettingsPage : BaseNavPage
	{


		public DisplaySettingsPage(XPagesViewModel controlsViewModel) : base("DisplaySettingsPage", controlsViewModel)
		{ 
			// AddExpandableSection applies SectionPadding to every section table, so it must be
			// set before any section is built.
			SectionPadding = new XThickness(0, 6, 3, 6);

			Title = "Display Settings";

			// Every section is appended to this layout in build order, so the order of the
			// AddSection calls is the on-screen order.
			_pageLayout = new XLinearLayoutView("PageLayout");
			_pageLayout.VerticalScrolling = true;

			// This placeholder stays visible until OnFirstAppearanceBackgroundThread has built the
			// sections and removes it.
			AddLoadingMessage(_pageLayout);

			// The view model must exist before any section is built, because AddExpandableSection
			// binds each panel's Expanded property to it.
			_displayPageViewModel = new DisplayPageViewModel();
			
			ContentView = _pageLayout;
		}


		protected override void OnFirstAppearanceBackgroundThread()
		{
			// The section order here is the order the sections appear on the page.
			AddSection(_pageLayout, AddSidebarSection);
			AddSection(_pageLayout, AddMainDisplaySection);
			AddSection(_pageLayout, AddColoursSection);
			AddSection(_pageLayout, AddBackgroundImageSection);
			AddSection(_pageLayout, AddControlsSection);
			AddSection(_pageLayout, AddScreenSection);

			RemoveLoadingMessage(_pageLayout); 
	
			// The colour tables only exist from this point on, and OnThemeColorsChanged returns
			// early while _backColorTable is null, so this first call is what highlights the
			// initial selection.
			XObject.PostToUIThread(OnThemeColorsChanged);
		}



		void AddSidebarSection()
		{
			XTableLayoutView sidebarSectionTable;
			AddExpandableSection("Sidebar", nameof(DisplayPageViewModel.SidebarSectionExpanded), out sidebarSectionTable); 
			sidebarSectionTable.SetColumnWidths(-2, -1);

			var sidebarCheckboxesLayout = new XLinearLayoutView(XOrientation.Vertical);
			sidebarCheckboxesLayout.Add(L.Checkbox("Prize List", BlindsModel, nameof(BlindsModel.ShowPrizes)));
			sidebarCheckboxesLayout.Add(L.Checkbox("Prize Pool", BlindsModel, nameof(BlindsModel.ShowPrizePool)));
			sidebarCheckboxesLayout.Add(L.Checkbox("Players, Avg Stack", BlindsModel, nameof(BlindsModel.ShowGameStatus)));
			sidebarCheckboxesLayout.Add(L.Checkbox("Time to Next Break", BlindsModel, nameof(BlindsModel.ShowTimeToNextBreak)));

			// Rows end up as: 0 prize checkboxes plus a Money and Prizes button, 1 chip set plus
			// editor button, 2 hand rankings spanning both columns, 3 divider, 4 width radio
			// buttons.
			int row = 0;
			sidebarSectionTable.SetCellView(row, 0, sidebarCheckboxesLayout);
			sidebarSectionTable.SetCellView(row, 1, NewScreenButton(XPageViewType.MoneyAndPrizes, null, true));
			row++;

			sidebarSectionTable.SetCellView(row, 0, L.Checkbox("Chip Set", BlindsModel, nameof(BlindsModel.ShowChipColorValues)));
			sidebarSectionTable.SetCellView(row, 1, NewScreenButton(XPageViewType.ChipSetEditor, null, true));
			row++;

			sidebarSectionTable.SetCellView(row, 0, L.Checkbox("Poker Hand Rankings", BlindsModel, nameof(BlindsModel.ShowHandRankings)));
			sidebarSectionTable.SetCellView(row, 1, null);
			sidebarSectionTable.SetColSpan(row, 0, 2);
			row++;

			sidebarSectionTable.SetCellView(row, 0, L.LabelDivider("Sidebar Width:"));
			sidebarSectionTable.SetColSpan(row, 0, 2);

			var widthRadioButtonsLayout = new XLinearLayoutView(XOrientation.Horizontal);
			widthRadioButtonsLayout.Add(new XRadioButtonView("Narrow"));
			widthRadioButtonsLayout.Add(new XRadioButtonView("Default"));
			widthRadioButtonsLayout.Add(new XRadioButtonView("Wide"));
			widthRadioButtonsLayout.Add(new XRadioButtonView("Widest"));
			widthRadioButtonsLayout.Padding = new XThickness(L.LeftIndent + 3, 3, 0, 3);
			// The converter turns the group's checked index into a SidebarWidthType value, so the
			// order of the buttons in the layout decides which value each button selects.
			var widthRadioButtonGroup = new XRadioButtonGroup(new XEnumIntConverter(typeof(XBlindsModel.SidebarWidthType)));
			widthRadioButtonGroup.AddRadioButtonsFrom(widthRadioButtonsLayout);
			widthRadioButtonGroup.BindToSource("CheckedIndexEnum", BlindsModel, nameof(BlindsModel.LeftSidebarWidth));

			// The divider row was not advanced past, so this moves from row 3 to row 4.
			row++;
			sidebarSectionTable.SetCellView(row, 0, widthRadioButtonsLayout);
			sidebarSectionTable.SetColSpan(row, 0, 2);
		}



		void AddMainDisplaySection()
		{
			XTableLayoutView mainDisplaySectionTable;
			AddExpandableSection("Main Display", nameof(DisplayPageViewModel.MainDisplaySectionExpanded), out mainDisplaySectionTable);

			mainDisplaySectionTable.Add(L.Checkbox("Tournament Title", BlindsModel, nameof(BlindsModel.ShowMainTitle)));
			mainDisplaySectionTable.Add(L.Checkbox("Current Level Number", BlindsModel, nameof(BlindsModel.ShowCurrentLevelNumber)));
			
			mainDisplaySectionTable.Add(L.Checkbox("Previous and Next Blinds", BlindsModel, nameof(BlindsModel.ShowPrevNextBlinds)));
			mainDisplaySectionTable.Add(L.Checkbox("Upcoming Breaks", BlindsModel, nameof(BlindsModel.ShowUpcomingBreaks)));
			mainDisplaySectionTable.Add(L.Checkbox("Shadows on Timer/Blinds Text", BlindsModel, nameof(BlindsModel.ShadowsOnText)));
			mainDisplaySectionTable.Add(L.Checkbox("Outlined Timer/Blinds Text", BlindsModel, nameof(BlindsModel.OutlineText))); 
		}



		void AddColoursSection()
		{
			XTableLayoutView coloursSectionTable;
			AddExpandableSection(XLang.COLORS, nameof(DisplayPageViewModel.ColoursSectionExpanded), out coloursSectionTable);

			coloursSectionTable.Add(L.Label("Background:"));
			_backColorTable = ColorTable();
			_backColorTable.Click += _backColorTable_Click;
			coloursSectionTable.Add(_backColorTable);

			_customBackColorTable = CustomColorTable("Custom Background:", L.CustomBlindsDisplayBackColor, out _customBackColorSquare);
			_customBackColorTable.Click += _customBackColorTable_Click;
			coloursSectionTable.Add(_customBackColorTable);


			coloursSectionTable.Add(L.Label("Text:"));
			_textColorTable = ColorTable();
			_textColorTable.Click += _textColorTable_Click;
			coloursSectionTable.Add(_textColorTable);

			_customTextColorTable = CustomColorTable("Custom Text:", L.CustomBlindsDisplayTextColor, out _customTextColorSquare);
			_customTextColorTable.Click += _customTextColorTable_Click;
			coloursSectionTable.Add(_customTextColorTable);
		}



		void AddBackgroundImageSection()
		{
			XTableLayoutView backgroundSectionTable;
			AddExpandableSection("Background Image", nameof(DisplayPageViewModel.BackgroundSectionExpanded), out backgroundSectionTable);

			var thumbnailImageView = new XImageView();
			thumbnailImageView.Margins = new XThickness (12, 0);
			thumbnailImageView.ImageBorderSize = 1;
			// The thumbnail is kept at a 3:2 ratio of the font size; a 16-pixel font gives 48 by
			// 32.
			thumbnailImageView.OverrideImageSize = new Size (1 * base.FontSizePixels * 3, 1 * base.FontSizePixels * 2);
			thumbnailImageView.BackColor = Color.White;

			var noneRadioButton = new XRadioButtonView("None");
			var imageRadioButton = new XRadioButtonView("Image:");

			var radioButtonTable = new XTableLayoutView();
			radioButtonTable.SetCellView(0,0, imageRadioButton);
			radioButtonTable.SetCellView(0,1, thumbnailImageView);

			var optionsLayout = new XLinearLayoutView(XOrientation.Vertical);
			optionsLayout.Padding = new XThickness(12, 3);
			optionsLayout.Add(noneRadioButton);
			optionsLayout.Add(radioButtonTable);

			// The order in which buttons are added sets their indexes, None 0 and Image 1, and
			// these are converted to BackgroundImageSource values.
			var optionsGroup = new XRadioButtonGroup(new XEnumIntConverter(typeof(XBackgroundImageSource)));
			optionsGroup.Add(noneRadioButton);
			optionsGroup.Add(imageRadioButton);

			backgroundSectionTable.Add(optionsLayout);

			thumbnailImageView.Click += (s, e) =>
			{	optionsGroup.CheckedIndex = 1;
				ControlsViewModel.NavigateTo(XPageViewType.BackgroundImage, true);
			};

			optionsGroup.BindToSource("CheckedIndexEnum", BlindsModel, nameof(BlindsModel.BackgroundImageSource));
			// The thumbnail is reloaded whenever BackgroundImageName changes. A load failure is
			// only logged, and the view keeps whatever image it had.
			Bind(BlindsModel, nameof(BlindsModel.BackgroundImageName), () =>
			{
				try
				{
					thumbnailImageView.Image = XResources.LoadBackgroundImageThumbnail(BlindsModel.BackgroundImageName);
				}
				catch (Exception ex)
				{
					XLog.Error(ex);
				}
			}, true);
		}



		void AddControlsSection()
		{
			XTableLayoutView controlsSectionTable;
			AddExpandableSection("Controls", nameof(DisplayPageViewModel.ControlsSectionExpanded), out controlsSectionTable);

			controlsSectionTable.Add(L.Checkbox(XLang.SWIPE_DRAG + " Blinds Display to toggle Full Screen\n(Alternative to " + XLang.TAPPING_CLICKING.ToLower() + " the Small/Big Blinds)", BlindsModel, nameof(BlindsModel.SwipeForFullScreen)));
			controlsSectionTable.Add(L.Checkbox(XLang.TAP_CLICK + " Remaining Level Time to Start/Pause", BlindsModel, nameof(BlindsModel.TapTimeToStartPause)));
			controlsSectionTable.Add(L.Checkbox(XLang.TAP_CLICK + " Previous/Next to change Level", BlindsModel, nameof(BlindsModel.TapPrevNextToChangeLevel)));
			controlsSectionTable.Add(L.Checkbox(XLang.TAP_CLICK + " Sidebar to view Settings", BlindsModel, nameof(BlindsModel.TapSidebarToViewSettings)));
			controlsSectionTable.Add(L.Checkbox("Show the Reset Confirmation message box", BlindsModel, nameof(BlindsModel.EnableResetConfirmation)));
		}



		void AddScreenSection()
		{
			// The whole section is skipped when the platform supports neither screen option.
			// Otherwise only the supported checkboxes are added.
			if (!XPlatform.Native.SupportsKeepScreenOn && !XPlatform.Native.SupportsImmersiveFullScreen)
			{
				return;
			}

			XTableLayoutView screenSectionTable;
			AddExpandableSection("Screen", nameof(DisplayPageViewModel.ScreenSectionExpanded), out screenSectionTable);

			if (XPlatform.Native.SupportsKeepScreenOn)
			{
				screenSectionTable.Add(L.Checkbox("Keep Screen On", BlindsModel, nameof(BlindsModel.KeepScreenOn)));
			}

			// The immersive checkbox needs pro features. Its visibility is set now and again on
			// every subscription change, so it appears or hides without rebuilding the page.
			if (EnableProFeatures && XPlatform.Native.SupportsImmersiveFullScreen)
			{
				var immersiveFullScreenCheckbox = L.Checkbox("Hide System/Navigation Bars in Full Screen mode", BlindsModel, nameof(BlindsModel.HideSystemBarsInFullScreenMode));
				screenSectionTable.Add(immersiveFullScreenCheckbox);

				SubscriptionLevel.Changed += () =>
				{	immersiveFullScreenCheckbox.Visible = UserHasFeatureImmersiveFullScreen;
				};

				immersiveFullScreenCheckbox.Visible = UserHasFeatureImmersiveFullScreen;
			}
		}



		/// <summary>
		/// Creates the panel, binds its Expanded state to the named DisplayPageViewModel property,
		/// appends it to the page layout and applies SectionPadding. The callers here use only the
		/// out table.
		/// </summary>
		XExpandablePanelView AddExpandableSection(string caption, string expandedPropertyName, out XTableLayoutView sectionTable)
		{
			var expandablePanelView = NewExpandablePanelView(caption, out sectionTable, null);
			expandablePanelView.BindToSource("Expanded", _displayPageViewModel, expandedPropertyName);
			_pageLayout.Add(expandablePanelView);
			sectionTable.Padding = SectionPadding;
			return expandablePanelView;
		}


		/// <summary>
		/// Builds one row of nine swatches, all of equal column width. The click handlers read the
		/// colour from the clicked swatch's BackColor, so the swatch background is the colour
		/// value.
		/// </summary>
		XTableLayoutView ColorTable()
		{
			var table = new XTableLayoutView();
			table.WidthFillParent = true;
			table.Margins = new XThickness (L.LeftIndent, 0, 0,0);

			int col = 0;
			table.SetCellView (0, col++, ColorSquare(Color.Black));
			table.SetCellView (0, col++, ColorSquare(Color.DimGray));
			table.SetCellView (0, col++, ColorSquare(Color.White));

			table.SetCellView (0, col++, ColorSquare(Color.Red));
			table.SetCellView (0, col++, ColorSquare(Color.Maroon));
			
			table.SetCellView (0, col++, ColorSquare(Color.Green));
			table.SetCellView (0, col++, ColorSquare(Color.Olive));

			table.SetCellView (0, col++, ColorSquare(Color.Blue));
			table.SetCellView (0, col++, ColorSquare(Color.Teal));

			table.SetAllColumnWidths (1);

			return table;
		}


		XView ColorSquare(Color c, int minWidth = 0)
		{
			// The swatch is a blank text view whose background is the colour. It is an XTextView
			// so the click handlers can identify it by type.
			return new XTextView() { Name="ColorSquare", Text=" ", FillParent=true, BorderColor=Color.DarkGray, BordersAll=1, BackColor=c, MinimumContentWidth=minWidth };
		}

		/// <summary>
		/// Builds a row of three cells: a "Custom:" label, a swatch at least three font heights
		/// wide, and an Edit button. The swatch is returned so the handlers can recognise it by
		/// reference.
		/// </summary>
		XTableLayoutView CustomColorTable(string buttonText, Color selectedColor, out XView customColorSquare)
		{
			var table = new XTableLayoutView();
			table.Margins = new XThickness (L.LeftIndent, 0, 0,0);
			table.Padding = new XThickness (0, 3, 0,6); 
			var textView = new XTextView ("Custom:");
			textView.Margins = textView.Margins.WithLeftSetTo(12);
			textView.HeightFillParent = true;
			textView.TextAlign = XContentAlignment.MiddleRight; 

			customColorSquare = ColorSquare(selectedColor, Font.Height * 3);
			customColorSquare.Margins = customColorSquare.Margins.WithLeftSetTo(8);

			var button = new XCustomButton("Edit", " Edit ");
			button.Margins = button.Margins.WithLeftSetTo(6);

			int col = 0;
			table.SetCellView (0, col++, textView);
			table.SetCellView (0, col++, customColorSquare);
			table.SetCellView (0, col++, button);

			return table;
		}


		XLinearLayoutView _pageLayout;
		DisplayPageViewModel _displayPageViewModel;

		/// <summary>
		/// The swatch tables and custom squares are kept so the click handlers and
		/// OnThemeColorsChanged can reach them. They stay null until the colours section has been
		/// built.
		/// </summary>
		XTableLayoutView _backColorTable;
		XView _customBackColorSquare;
		XTableLayoutView _customBackColorTable;

		XTableLayoutView _textColorTable;
		XView _customTextColorSquare;
		XTableLayoutView _customTextColorTable;
	

		 void _backColorTable_Click(object sender, XViewUIEventArgs e)
		{
			// The standard table holds only swatches, so any XTextView that raised the click
			// carries the chosen colour.
			var thisSquare = e.OriginatingView as XTextView;
			if (thisSquare == null) return; 

			L.BlindsDisplayBackColor = thisSquare.BackColor;
		}


		void _customBackColorTable_Click(object sender, XViewUIEventArgs e)
		{
			// The static fields on BlindsDisplayColoursPage tell it which colour is being edited
			// and what its value was before the page changes.
			if (e.OriginatingView is XCustomButton) { // Custom Background
				BlindsDisplayColoursPage.ChooseBackgroundColour = true; 
				BlindsDisplayColoursPage.OriginalColor = L.BlindsDisplayBackColor;
				ControlsViewModel.CurrentPage = XPageViewType.BlindsDisplayColours;
				return;
			}

			// The "Custom:" label is also an XTextView, so only the custom square applies its
			// colour.
			var thisSquare = e.OriginatingView as XTextView;
			if (thisSquare == null || thisSquare != _customBackColorSquare) return; 

			L.BlindsDisplayBackColor = thisSquare.BackColor;
		}


		void _textColorTable_Click(object sender, XViewUIEventArgs e)
		{
			var thisSquare = e.OriginatingView as XTextView;
			if (thisSquare == null) return; 

			L.BlindsDisplayTextColor = thisSquare.BackColor;
		}


		void _customTextColorTable_Click(object sender, XViewUIEventArgs e)
		{
			// This mirrors the background handler, but for the text colour.
			if (e.OriginatingView is XCustomButton) { // Custom Text Colour
				BlindsDisplayColoursPage.ChooseBackgroundColour = false; 
				BlindsDisplayColoursPage.OriginalColor = L.BlindsDisplayTextColor;
				ControlsViewModel.CurrentPage = XPageViewType.BlindsDisplayColours;
				return;
			}

			var thisSquare = e.OriginatingView as XTextView;
			if (thisSquare == null || thisSquare != _customTextColorSquare) return; 

			L.BlindsDisplayTextColor = thisSquare.BackColor;
		}


		/// <summary>
		/// ToArgb compares the actual colour values, so a stored colour equal to a named swatch
		/// still matches. If the background is Black, the first swatch is highlighted and the
		/// custom square is not. If the background is a colour outside the nine, no standard swatch
		/// matches and the custom square is highlighted.
		/// </summary>
		protected override void OnThemeColorsChanged()
		{
			if (_backColorTable == null) return; 

			// Layout is suspended so the many margin and border changes below cause only one
			// relayout.
			SuspendLayout();

			int backArgb = L.BlindsDisplayBackColor.ToArgb();
			int textArgb = L.BlindsDisplayTextColor.ToArgb();
			bool customBackSquareSelected = true;

			foreach (var view in _backColorTable.ChildViews)
			{
				if (view.BackColor.ToArgb() == backArgb)						// Match Standard Background
				{
					SetColorSquareSelected(view, true);
					customBackSquareSelected = false;
				}
				else
				{
					SetColorSquareSelected(view, false);
				}
			}
			
			// The custom square always shows the stored custom colour, even when a standard swatch
			// is the selected one.
			_customBackColorSquare.BackColor = L.CustomBlindsDisplayBackColor;
			SetColorSquareSelected(_customBackColorSquare, customBackSquareSelected);


			bool customTextSquareSelected = true;

			foreach (var view in _textColorTable.ChildViews)
			{
				if (view.BackColor.ToArgb() == textArgb)						// Match Standard Text
				{
					SetColorSquareSelected(view, true);
					customTextSquareSelected = false;
				}
				else
				{
					SetColorSquareSelected(view, false); 
				}
			}
			
			_customTextColorSquare.BackColor = L.CustomBlindsDisplayTextColor; 		
			SetColorSquareSelected(_customTextColorSquare, customTextSquareSelected);

			ResumeLayout();
		}

		

		/// <summary>
		/// The margin and border add up to 5 per side in both states (0+5 or 4+1), so a selected
		/// square draws a thicker border without changing its outer size.
		/// </summary>
		void SetColorSquareSelected(XView view, bool selected)
		{
			if (selected)
			{
				view.MarginsAll = 0;
				view.BordersAll = 5;
			}
			else
			{
				view.MarginsAll = 4;
				view.BordersAll = 1;
			}
		}


	}
}

/*
 * Builds the page where the user picks the blinds display language and edits the strings of a
 * custom language. The constructor puts the language picker in row 0 of the page layout and leaves
 * row 1 empty. On first appearance the work moves to the UI thread, which fills row 1 with the
 * custom-language name and base fields, two column headers, and one row per language string id.
 * Every control binds to the page model held by the pages model, so enabled state, visibility and
 * text all follow that model's properties. The button bar's Import and Export buttons bind through
 * ControlsViewModel's page model instead.
 */
using System;
using System.Threading.Tasks;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Features.Language;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    public class BlindsDisplayLanguagePage : XPageBaseView
    {
        private readonly BlindsDisplayLanguagePageModel _pageModel;
        private readonly XTableLayoutView _pageLayout;

        //============================================================================================================
        public BlindsDisplayLanguagePage(XPageViewType pageType, XPagesViewModel pagesModel) : base(pageType, pagesModel)
        {
            // Every binding in the page body reads from this instance, so it must be set before
            // any section is built.
            _pageModel = pagesModel.BlindsDisplayLanguagePageModel;

            this.Title = "Blinds Display Language";
            _pageLayout = new XTableLayoutView();
            _pageLayout.SetCellView(0, 0, CreateSection_LanguageSelection(), XContentAlignment.Fill);
            // Row 1 stays empty here and is filled later by
            // AddSection_LanguageInfoAndCustomStrings, first with a placeholder and then with the
            // finished section.
            _pageLayout.SetCellView(1, 0, null);
            _pageLayout.SetRowHeights(-1, -2);
            this.ContentView = _pageLayout;
        }

        //============================================================================================================
        protected override void InitButtonBarButtons()
        {
            // The button bar takes its model from ControlsViewModel rather than from the
            // _pageModel field.
            var pageModel = ControlsViewModel.BlindsDisplayLanguagePageModel;

            var importButton = ButtonBar.AddImageButton("Import\nCustom", "CustomLangImport.png");
            // Enabled state follows the model's EnableImportButton and EnableExportButton, so the
            // model decides when import and export are allowed. The clicks only forward to the
            // model.
            importButton.BindEnabledTo(pageModel, nameof(pageModel.EnableImportButton));
            importButton.Click += (s, e) => pageModel.OnImportClicked();

            ButtonBar.AddEmptyNarrowSpace();

            var exportButton = ButtonBar.AddImageButton("Export\nCustom", "CustomLangExport.png");
            exportButton.BindEnabledTo(pageModel, nameof(pageModel.EnableExportButton));
            exportButton.Click += (s, e) => pageModel.OnExportClicked();

            ButtonBar.AddEmptyButtonSpace();
        }

        //============================================================================================================
        protected override void OnFirstAppearanceBackgroundThread()
        {
            // The section creates and attaches views, so it is handed to the UI thread rather than
            // built on the background thread this override runs on.
            XObject.RunOnUIThread(async () =>
            {
                await AddSection_LanguageInfoAndCustomStrings();
            });
        }

        #region Section: Language selection =======================================================================
        private XView CreateSection_LanguageSelection()
        {
            var label = new XTextView("Blinds Display Language: ");

            var button = new XCustomButton();
            button.BindEnabledTo(_pageModel, nameof(_pageModel.EnableControls));
            // The button's caption comes from LanguageSelectionButtonText, so it changes with the
            // model's current selection.
            button.BindTextTo(_pageModel, nameof(_pageModel.LanguageSelectionButtonText));
            button.Click += (s, e) => _pageModel.OnLanguageSelectionClicked();

            var layout = new XTableLayoutView();
            // Only the bottom border is drawn, which separates the picker from the content below
            // it.
            layout.Borders = layout.Borders.WithBottomSetTo(1);
            layout.BorderColor = Theme.LightBorderColor;
            layout.Padding = new XThickness(10, 10);
            layout.SetCellView(0, 0, label);
            layout.SetCellView(0, 1, button);
            layout.SetCellView(0, 2, null);
            layout.DefaultCellAlignment = XContentAlignment.MiddleLeft;
            layout.SetColumnWidths(-1, -1, -2);
            return layout;
        }
        #endregion

        //============================================================================================================
        private async Task AddSection_LanguageInfoAndCustomStrings()
        {
            // The placeholder shows while the rows are built. Task.Yield returns control once so
            // the placeholder can appear before the heavier work starts.
            _pageLayout.SetCellView(1, 0, new XTextView("Initialising..."));
            await Task.Yield();

            var nameLabel = new XTextView("Name: ");
            var editName = new XTextEditView();
            editName.BackColor = System.Drawing.Color.White;
            editName.BordersAll = 1;
            editName.Padding = new XThickness(6, 0);
            // The minimum width is measured from a 22-digit sample in the page font, so the box is
            // at least as wide as that sample at the current font size.
            editName.MinimumContentWidth = XPlatform.MeasureText(this.Font, "0123456789001234567890").Width;
            editName.SingleLine = true;
            // Names are limited to 20 characters.
            editName.MaxTextLength = 20;
            editName.BindEnabledTo(_pageModel, nameof(_pageModel.EnableControls));
            editName.BindToSource("Text", _pageModel, nameof(_pageModel.EditCustomLangName));
            
            var baseNameLabel = new XTextView("Base: ");
            var baseLangButton = new XCustomButton();
            baseLangButton.BindEnabledTo(_pageModel, nameof(_pageModel.EnableControls));
            baseLangButton.BindTextTo(_pageModel, nameof(_pageModel.BaseLanguageButtonText));
            baseLangButton.Click += (s, e) => _pageModel.OnBaseLanguageButtonClicked();

            var customProperties = new XTableLayoutView();
            customProperties.Padding = new XThickness(10, 10);
            customProperties.SetCellView(0, 0, nameLabel);
            customProperties.SetCellView(0, 1, editName);
            customProperties.SetCellView(1, 0, baseNameLabel);
            customProperties.SetCellView(1, 1, baseLangButton);
            customProperties.DefaultCellAlignment = XContentAlignment.MiddleLeft;
            // The name and base rows are shown only while the model reports IsCustomLang.
            customProperties.BindVisibleTo(_pageModel, nameof(_pageModel.IsCustomLang));

            // The headers start empty and take their text from the model's BaseHeaderText and
            // CustomHeaderText.
            var baseHeader = new XTextView("", true);
            baseHeader.BindTextTo(_pageModel, nameof(_pageModel.BaseHeaderText));
            var customHeader = new XTextView("", true);
            customHeader.BindTextTo(_pageModel, nameof(_pageModel.CustomHeaderText));

            var headerLayout = new XTableLayoutView();
            headerLayout.Padding = new XThickness(10, 0);
            headerLayout.DefaultCellAlignment = XContentAlignment.MiddleLeft;
            headerLayout.WidthFillParent = true;
            headerLayout.SetCellView(0, 0, baseHeader);
            headerLayout.SetCellView(0, 1, customHeader);
            // These column weights match the ones each item row uses, so the two headers sit over
            // the label and edit columns.
            headerLayout.SetColumnWidths(1, 1);

            var itemsLayout = new XLinearLayoutView();
            itemsLayout.WidthFillParent = true;

            // The loop runs off the UI thread. For each id it yields, then creates and adds that
            // id's row on the UI thread and waits for it, so rows are added one at a time in the
            // order of Lang.AllLangStringIds. If there are no ids, itemsLayout stays empty.
            await Task.Run(async () =>
            {
                foreach (var langStringId in Lang.AllLangStringIds)
                {
                    await Task.Yield();
                    XObject.RunOnUIThreadAndWait(() =>
                    {
                        itemsLayout.Add(NewLangStringItem(langStringId));
                    });
                }
            });

            // This suspends layout of the item list while EnableControls is false and resumes it
            // once it is true again. The LayoutSuspended checks keep suspend and resume paired, so
            // a repeated change in the same direction does nothing.
            void UpdateVisibleState()
            {
                if (!_pageModel.EnableControls && !itemsLayout.LayoutSuspended)
                {
                    itemsLayout.SuspendLayout();
                }
                else if (_pageModel.EnableControls && itemsLayout.LayoutSuspended)
                {
                    itemsLayout.ResumeLayout();
                }
            }

            // The callback is registered against the model's EnableControls property.
            Bind(_pageModel, nameof(_pageModel.EnableControls), UpdateVisibleState);

            var pageLayout = new XLinearLayoutView();
            pageLayout.VerticalScrolling = true;
            pageLayout.Add(customProperties);
            pageLayout.Add(headerLayout);
            pageLayout.Add(itemsLayout);

            // The finished scrolling section replaces the "Initialising..." placeholder in row 1.
            _pageLayout.SetCellView(1, 0, pageLayout);
        }

        /// <summary>
        /// Builds one row: a label showing the base-language text for the id and an edit box for
        /// the custom text. Both bind by the id's ToString name, so BaseLangStrings and
        /// EditCustomLangStrings are looked up by that name.
        /// </summary>
        private XView NewLangStringItem(LangStringId langStringId)
        {
            var labelView = new XTextView();
            labelView.Margins = labelView.Margins.WithRightSetTo(10);
            labelView.TextAlign = XContentAlignment.MiddleLeft;
            labelView.BindTextTo(_pageModel.BaseLangStrings, langStringId.ToString());

            var editView = new XTextEditView();
            editView.BordersAll = 0;
            editView.Padding = new XThickness(6, 3);
            editView.TextAlign = XContentAlignment.MiddleLeft;
            editView.BackColor = System.Drawing.Color.White;
            editView.SingleLine = true;
            editView.WordWrap = true;
            // Custom strings are limited to 55 characters.
            editView.MaxTextLength = 55;
            // Visibility and editability come from two separate model properties, so the edit box
            // can be shown while it is disabled.
            editView.BindVisibleTo(_pageModel, nameof(_pageModel.ShowCustomLangStrings));
            editView.BindEnabledTo(_pageModel, nameof(_pageModel.EnableEditCustomLangStrings));
            editView.BindToSource("Text", _pageModel.EditCustomLangStrings, langStringId.ToString());
            
            var itemLayout = new XTableLayoutView();
            itemLayout.DefaultCellAlignment = XContentAlignment.Fill;
            itemLayout.WidthFillParent = true;
            itemLayout.Margins = new XThickness(10, 2);
            itemLayout.SetCellView(0, 0, labelView);
            itemLayout.SetCellView(0, 1, editView);
            itemLayout.SetColumnWidths(1, 1);

            return itemLayout;
        }
    }
}

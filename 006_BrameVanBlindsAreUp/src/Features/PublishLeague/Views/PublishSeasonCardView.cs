/*
 * Builds the card for one season's publishing settings. The title, subtitle and text come from the
 * view model, and tapping the card navigates to the details page. A footer holds a row of Preview,
 * Save As, Update and Open buttons above an error message. PublishViewUtils creates each button
 * with an icon, optional visible and enabled bindings, and a click handler.
 */
using BrameVan.BlindsAreUp.Features.PublishLeague.ViewModels;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.PublishLeague.Views;

public class PublishSeasonCardView : XTextPanel
{
    private readonly PublishSeasonCardViewModel _publishSeasonCardViewModel;

    public PublishSeasonCardView(PublishSeasonCardViewModel viewModel) : base()
    {
        _publishSeasonCardViewModel = viewModel;

        ShowRightArrow = true;

        // One-way bindings copy the view model's card strings into the panel's own Title, SubTitle
        // and Text.
        BindOneWayToSource("Title", _publishSeasonCardViewModel, "CardTitle");
        BindOneWayToSource("SubTitle", _publishSeasonCardViewModel, "CardSubTitle");
        BindOneWayToSource("Text", _publishSeasonCardViewModel, "CardText");

        // Clicking anywhere on the card body calls the details navigation, and style changes on
        // click are switched off.
        ClickAction = _publishSeasonCardViewModel.OnNavigateToDetailsPageClicked;
        EnableStyleChangesWhenClickActionIsSet = false;
        AddCustomCardRow();
    }

    private void AddCustomCardRow()
    {
        // Each button's enabled state, and its visibility where a binding is given, follows the
        // named view-model property.
        XCustomButton previewButton = PublishViewUtils.NewPreviewButton(_publishSeasonCardViewModel,
            enabledBinding: "PreviewButtonEnabled",
            clickAction: _publishSeasonCardViewModel.OnPreviewClicked);
        
        XCustomButton saveAsButton = PublishViewUtils.NewSaveAsButton(_publishSeasonCardViewModel,
            visibleBinding: "SaveAsButtonVisible",
            enabledBinding: "SaveAsButtonEnabled",
            clickAction: _publishSeasonCardViewModel.OnPublishClicked);

        XCustomButton updateButton = PublishViewUtils.NewUpdateButton(_publishSeasonCardViewModel,
            visibleBinding: "UpdateButtonVisible",
            enabledBinding: "UpdateButtonEnabled",
            clickAction: _publishSeasonCardViewModel.OnUpdateClicked);

        XCustomButton openButton = PublishViewUtils.NewOpenButton(_publishSeasonCardViewModel,
            visibleBinding: "OpenButtonVisible",
            enabledBinding: "OpenButtonEnabled",
            clickAction: _publishSeasonCardViewModel.OnOpenClicked);
        // If Open were ever hidden, it would keep its space instead of collapsing.
        openButton.GoneWhenNotVisible = false;  // To prevent layout jumping around, we keep it visible.
        
        // The four buttons share one row, in columns 0 to 3, each centred in its cell.
        XTableLayoutView buttonsTable = new XTableLayoutView();
        buttonsTable.SetCellView(0, 0, previewButton, XContentAlignment.MiddleCenter);
        buttonsTable.SetCellView(0, 1, saveAsButton, XContentAlignment.MiddleCenter);
        buttonsTable.SetCellView(0, 2, updateButton, XContentAlignment.MiddleCenter);
        buttonsTable.SetCellView(0, 3, openButton, XContentAlignment.MiddleCenter);

        XTextView publishingErrorView = Theme2.CenterErrorText();
        publishingErrorView.Margins = new XLib.Drawing.XThickness(3, 9, 3, 3);
        publishingErrorView.BindTextTo(_publishSeasonCardViewModel, "PublishingError");
        // The error text is visible only when PublishingError is not null or empty.
        publishingErrorView.BindVisibleTo(_publishSeasonCardViewModel, "PublishingError", XConverters.StringNotNullOrEmpty);

        // The footer stacks the button row above the error text, with a top margin of 20.
        XTableLayoutView footerTable = new XTableLayoutView();
        footerTable.Margins = new XLib.Drawing.XThickness(0, 20, 0, 0);
        footerTable.SetCellView(0, 0, buttonsTable);
        footerTable.SetCellView(1, 0, publishingErrorView);

        // The footer goes into row 1 of the panel and spans both columns.
        SetCellView(1, 0, footerTable);
        SetColSpan(1, 0, 2);
        SetRowHeight(1, -1);
    }
}

/// <summary>
/// Factory methods for the publishing buttons; each named method sets only the label and icon
/// resource and defers to NewButton.
/// </summary>
public static class PublishViewUtils
{
    public static XCustomButton NewPreviewButton(XObject? boundObject = null, 
        string? visibleBinding = null, string? enabledBinding = null, Action? clickAction = null)
    {
        return NewButton("Preview", "outline_preview_black_48dp.png",
            boundObject, visibleBinding, enabledBinding, clickAction);
    }

    public static XCustomButton NewSaveAsButton(XObject? boundObject = null,
        string? visibleBinding = null, string? enabledBinding = null, Action? clickAction = null)
    {
        return NewButton("Save As...", "document_arrow_right_outline_64.png",
            boundObject, visibleBinding, enabledBinding, clickAction);
    }
    
    public static XCustomButton NewUpdateButton(XObject? boundObject = null,
        string? visibleBinding = null, string? enabledBinding = null, Action? clickAction = null)
    {
        return NewButton("Update", "document_update_outline_64.png",
            boundObject, visibleBinding, enabledBinding, clickAction);
    }

    public static XCustomButton NewOpenButton(XObject? boundObject = null,
        string? visibleBinding = null, string? enabledBinding = null, Action? clickAction = null)
    {
        return NewButton("Open", "outline_open_in_new_black_48dp.png",
            boundObject, visibleBinding, enabledBinding, clickAction);
    }

    public static XCustomButton NewFileTypeButton(XObject? boundObject = null,
        string? visibleBinding = null, string? enabledBinding = null, Action? clickAction = null)
    {
        return NewButton("File Type", "outline_insert_drive_file_black_48dp.png",
            boundObject, visibleBinding, enabledBinding, clickAction);
    }

    /// <summary>
    /// Creates a button with an optional image, bindings and click action; every argument may be
    /// omitted.
    /// </summary>
    public static XCustomButton NewButton(string? text = null, string? imageName = null,
        XObject? boundObject = null, string? visibleBinding = null, string? enabledBinding = null,
        Action? clickAction = null)
    {
        Action? originalClickAction = clickAction;
        
        XCustomButton button = new XCustomButton(text);

        if (imageName != null)
        {
            button.ImageAlignment = XContentAlignment.MiddleLeft;
            // Icons are loaded from resources embedded in this class's assembly and aligned to the
            // left of the label.
            button.Image = XLib.Drawing.XBitmap.FromResource(typeof(PublishViewUtils).Assembly, imageName);
        }

        // Bindings are applied only when a bound object is given, and each one is skipped when its
        // property name is null.
        if (boundObject != null)
        {
            if (visibleBinding != null)
                button.BindVisibleTo(boundObject, visibleBinding);
            if (enabledBinding != null)
                button.BindEnabledTo(boundObject, enabledBinding);
        }

        if (originalClickAction != null)
        {
            button.Click += (_, args) =>
            {
                args.Handled = true;
                originalClickAction?.Invoke();
            };
        }

        return button;
    }
}

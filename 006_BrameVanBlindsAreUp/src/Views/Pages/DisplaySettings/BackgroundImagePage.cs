/*
 * Shows the background images as a scrolling grid of thumbnails grouped under category headings,
 * and lets the user pick, import and remove images. RefreshBackgroundImageListAsync rebuilds the
 * grid and tags each tile with its resource item. OnBackgroundImageNameChanged later reads those
 * tags to outline the selected tile and to set the state of the remove button. That method runs
 * whenever BlindsModel.BackgroundImageName changes, after each rebuild and when the subscription
 * level changes. Import and remove both end by rebuilding the grid and changing the selected name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Resources;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.IO;
using XLib.Views;


namespace BrameVan.BlindsAreUp.Views.Pages.DisplaySettings;

public partial class BackgroundImagePage : XPageBaseView
{
    private XTableLayoutView _imageList;
    private XView _btnAddImage;
    private XView _btnRemoveImage;

    public BackgroundImagePage(XPageViewType viewType, XPagesViewModel viewModel)
        : base(viewType, viewModel)
    {
        Title = "Select Background Image";

        _imageList = new XTableLayoutView();
        _imageList.VerticalScrolling = true;
        _imageList.DefaultCellAlignment = XContentAlignment.MiddleCenter;
        ContentView = _imageList;

        // The callback runs on every change of the selected image name, which keeps tile borders
        // and the remove button in step with the model.
        Bind(BlindsModel, nameof(BlindsModel.BackgroundImageName), OnBackgroundImageNameChanged);
        AppConfig.SubscriptionLevel.Changed += OnSubsLevelChanged;
        // Run once here to set button visibility from the current subscription level; it reads
        // both button fields, so InitButtonBarButtons must already have assigned them.
        OnSubsLevelChanged();
        // The grid is filled asynchronously and the constructor does not wait for it.
        _ = RefreshBackgroundImageListAsync();
    }

    /// <summary>
    /// Loads every background image item, builds thumbnails off the UI thread, then lays them out
    /// three to a row, with a full-width header row before each new category.
    /// </summary>
    private async Task RefreshBackgroundImageListAsync()
    {
        var imageItems = await XResources.GetAllBackgroundImageItemsSortedAsync();
        var thumbnails = new Dictionary<XResourceItem, XBitmap>();

        // Thumbnail loading runs on a worker thread. Items with an empty category are skipped here
        // and in the layout loop, so every item that is laid out has a dictionary entry.
        await Task.Run(() =>
        {
            foreach (var i in imageItems)
            {
                if (!string.IsNullOrEmpty(i.Category))
                {
                    var t = XResources.LoadBackgroundImageThumbnail(i.Filename);
                    thumbnails[i] = t;
                }
            }
        });

        SuspendLayout();
        _imageList.Clear();

        string currentCategory = "";
        int row = 0;
        int col = 0;

        // Worked example: four items in category A then one in B give header A on row 0, three
        // tiles on row 1, the fourth tile on row 2, header B on row 3 and its tile on row 4.
        int colCount = 3;

        foreach (var i in imageItems)
        {
            if (!string.IsNullOrEmpty(i.Category))
            {
                try
                {
                    // A header is emitted whenever the category differs from the previous item's,
                    // so the sorted order is what keeps each category under a single heading.
                    if (currentCategory != i.Category)
                    {
                        currentCategory = i.Category;
                        // Only start a fresh row if the last row was partly filled; a full row has
                        // already advanced the row counter.
                        if (col > 0)
                            row++;
                        _imageList.SetCellView(row, 0, NewCategoryHeader(currentCategory));
                        _imageList.SetColSpan(row, 0, colCount);
                        row++;
                        col = 0;
                    }
                    var thumb = thumbnails[i];
                    _imageList.SetCellView(row, col, NewBackgroundImageItem(i, thumb));
                    if (++col == colCount)
                    {
                        row++;
                        col = 0;
                    }
                }
                catch (Exception ex)
                {
                    XLog.Error(ex);
                }
            }
        }

        // Reapplies the selection outline to the newly created tiles.
        OnBackgroundImageNameChanged();
        ResumeLayout();
    }

    private XView NewCategoryHeader(string text)
    {
        return new XTextView(text)
        {
            WidthFillParent = true,
            TextAlign = XContentAlignment.MiddleCenter,
            BoldFont = true
        };
    }

    /// <summary>
    /// Builds one tile: the thumbnail, or a red X on grey when no thumbnail was loaded, inside a
    /// bordered table that carries the resource item and selects it on click.
    /// </summary>
    private XView NewBackgroundImageItem(XResourceItem i, XBitmap thumb)
    {
        XBitmapView actualImageView = null;
        XTextView textView = null;
        if (thumb != null)
        {
            actualImageView = new XBitmapView();
            actualImageView.Image = thumb;
            // Caps the thumbnail at twenty times the font size in both directions, e.g. 320 by 320
            // pixels for a 16 pixel font.
            int imageSize = FontSizePixels * 20;
            actualImageView.MaximumImageSize = new Size(imageSize, imageSize);
            actualImageView.ImageAlign = XContentAlignment.MiddleCenter;
        }
        else
        {
            textView = new XTextView("X");
            textView.BackColor = Color.LightGray;
            textView.ForeColor = Color.Red;
            textView.BoldFont = true;
            textView.Padding = new XThickness(20, 5);
        }

        var tableLayout = new XTableLayoutView();
        tableLayout.SetCellView(0, 0, actualImageView ?? (XView)textView);

        // OnBackgroundImageNameChanged finds the tile's image through this key.
        tableLayout["ResourceItem"] = i;
        tableLayout.MarginsAll = 0;
        tableLayout.BordersAll = 5;
        tableLayout.PaddingAll = 3;
        tableLayout.Click += (s, e) =>
        {
            // Setting the name fires the binding, which moves the grey outline to this tile.
            BlindsModel.BackgroundImageName = i.Filename;
        };

        return tableLayout;
    }

    /// <summary>
    /// Gives the tile whose filename matches the selected name a grey border and every other tile a
    /// transparent one. Remove is enabled only when the selected image is an imported one, and it
    /// is shown when the import feature is available or any imported image is listed.
    /// </summary>
    private void OnBackgroundImageNameChanged()
    {
        var selectedImageName = BlindsModel.BackgroundImageName;
        var userHasImportedBGImages = false;
        var selectedImageIsImported = false;

        // Iterates a copy of the child list; header cells have no ResourceItem and are skipped
        // below.
        foreach (var listItem in _imageList.ChildViews.ToList())
        {
            var ri = listItem.GetProperty<XResourceItem>("ResourceItem", null);

            var listItemImageFileName = ri?.Filename;
            if (string.IsNullOrEmpty(listItemImageFileName))
                continue;

            var borderColor = Color.Transparent;
            var thisImageIsImported = XResources.IsImportedBackgroundImageFile(ri);
            if (thisImageIsImported)
            {
                userHasImportedBGImages = true;
            }
            if (listItemImageFileName == selectedImageName)
            {
                borderColor = Color.Gray;
                if (thisImageIsImported)
                    selectedImageIsImported = true;
            }

            // Each property is written only when its value changes, and the write is posted to the
            // UI thread.
            if (listItem.BorderColor != borderColor)
            {
                RunOnUIThread(() =>
                {
                    listItem.BorderColor = borderColor;
                });
            }
        }

        if (_btnRemoveImage.Enabled != selectedImageIsImported)
        {
            RunOnUIThread(() =>
            {
                _btnRemoveImage.Enabled = selectedImageIsImported;
            });
        }

        var showRemoveImageButton = AppConfig.UserHasFeatureImportBackgroundImages || userHasImportedBGImages;
        if (_btnRemoveImage.Visible != showRemoveImageButton)
        {
            RunOnUIThread(() =>
            {
                _btnRemoveImage.Visible = showRemoveImageButton;
            });
        }
    }

    protected override void InitButtonBarButtons()
    {
        // The newline puts each label on two lines.
        _btnAddImage = ButtonBar.AddButton("Import\nImage", OnImportImageClicked);
        _btnRemoveImage = ButtonBar.AddButton("Remove\nImage", OnRemoveImageClicked);
        ButtonBar.AddEmptyButtonSpace();
    }

    /// <summary>
    /// Shows both buttons only when the import feature is enabled. The call below can then show
    /// Remove again when imported images are already present.
    /// </summary>
    private void OnSubsLevelChanged()
    {
        _btnAddImage.Visible = AppConfig.UserHasFeatureImportBackgroundImages;
        _btnRemoveImage.Visible = AppConfig.UserHasFeatureImportBackgroundImages;

        OnBackgroundImageNameChanged();
    }

    /// <summary>
    /// Picks an image file and returns if the picker gave nothing. Otherwise it shows an Importing
    /// placeholder, imports on a background thread and rebuilds the grid whatever the result,
    /// selecting the new image only if the import succeeded.
    /// </summary>
    private async void OnImportImageClicked()
    {
        XFileData fileData = await XPlatform.Native.PickImageFile();
        if (fileData == null)
        {
            return;
        }

        // Waits until the placeholder is shown before the import is posted to a background thread.
        XObject.RunOnUIThreadAndWait(() =>
        {
            _imageList.Clear();
            _imageList.Add(NewCategoryHeader("Importing..."));
        });

        XObject.PostToBackgroundThread(async () =>
        {
            bool imported = await XResources.AddImportedBackgroundImage(fileData);
            XObject.RunOnUIThread(() => { _ = RefreshBackgroundImageListAsync(); });
            if (imported)
            {
                XObject.RunOnUIThread(() => { BlindsModel.BackgroundImageName = XResources.BackgroundImagesImportedSubPathAndFilename(fileData.FileName); });
            }
        });
    }

    /// <summary>
    /// Removes the currently selected image. When that succeeds, the selection falls back to the
    /// fixed default file clock01.jpg and the grid is rebuilt.
    /// </summary>
    private async void OnRemoveImageClicked()
    {
        if (await XResources.RemoveImportedBackgroundImage(BlindsModel.BackgroundImageName))
        {
            XObject.RunOnUIThread(() =>
            {
                BlindsModel.BackgroundImageName = "clock01.jpg";
                _ = RefreshBackgroundImageListAsync();
            });
        }
    }
}

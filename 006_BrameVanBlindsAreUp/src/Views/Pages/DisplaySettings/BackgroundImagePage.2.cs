/*
 * Runs the background-image settings page: a button bar to import or remove images, and a grid of
 * thumbnails grouped by category under header rows. Clicking a thumbnail sets the model's
 * background image name. Import picks a file, shows an "Importing..." placeholder, adds the image
 * on a background thread and then rebuilds the grid. The rebuild goes back to the UI thread before
 * it touches the grid. After a successful import or removal, the model's image name is set on the
 * UI thread.
 */
using System;
using System.Linq;
using System.Drawing;

using XLib;
using XLib.IO;
using XLib.Views;
using XLib.Drawing;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Resources;
using BrameVan.BlindsAreUp.ViewModels;


namespace BrameVan.BlindsAreUp.Views.Pages.DisplaySettings
{
    public partial class BackgroundImagePage : XPageBaseView
    {

        protected override void InitButtonBarButtons()
        {
            _btnAddImage = ButtonBar.AddButton("Import\nImage", OnImportImageClicked);
            _btnRemoveImage = ButtonBar.AddButton("Remove\nImage", OnRemoveImageClicked);
            ButtonBar.AddEmptyButtonSpace();
        }

        private void OnSubsLevelChanged()
        {
            // Import and remove are shown or hidden together, from the same feature flag.
            _btnAddImage.Visible = AppConfig.UserHasFeatureImportBackgroundImages;
            _btnRemoveImage.Visible = AppConfig.UserHasFeatureImportBackgroundImages;

            OnBackgroundImageNameChanged();
        }

        private void RefreshBackgroundImageList()
        {
            // When PostIfNotOnUIThread returns true, this call exits, which is how the call made
            // from the background import path gets deferred.
            if (PostIfNotOnUIThread(RefreshBackgroundImageList))
            {
                return;
            }

            SuspendLayout();
            _imageList.Clear();

            // The grid is three cells wide and rowNum/cellNum track the next free slot. Example:
            // category A with 4 images gives header row 0, images in row 1 (3 cells) and row 2 (1
            // cell). A new category B then starts a header at row 3.
            string currentCategory = "";
            int rowNum = 0;
            int cellNum = 0;
            int maxNumCellsPerRow = 3;

            foreach (XResourceItem resourceItem in XResources.GetAllBackgroundImageItemsSorted())
            {
                // Items with a null or empty category are skipped, so they never appear in the
                // grid.
                if (!String.IsNullOrEmpty(resourceItem.Category))
                {
                    try
                    {
                        if(currentCategory != resourceItem.Category)
                        {
                            currentCategory = resourceItem.Category;

                            // A half-filled row is closed before the header; a full row already
                            // advanced rowNum, so no blank row appears.
                            if(cellNum > 0)
                            {
                                rowNum++;
                            }

                            _imageList.SetCellView(rowNum, 0, NewCategoryHeader(currentCategory));
                            // The header spans all three columns.
                            _imageList.SetColSpan(rowNum, 0, maxNumCellsPerRow);
                            rowNum++;
                            cellNum = 0;
                        }

                        _imageList.SetCellView(rowNum, cellNum, NewBackgroundImageItem(resourceItem));

                        if(++cellNum == maxNumCellsPerRow)
                        {
                            rowNum++;
                            cellNum = 0;
                        }
                    }
                    catch (Exception e) { XLog.Error(e); }
                }
            }

            OnBackgroundImageNameChanged();
            ResumeLayout();
        }

        private XView NewBackgroundImageItem(XResourceItem resourceItem)
        {
            XBitmap bitmap = XResources.LoadBackgroundImageThumbnail(resourceItem.Filename);
            XBitmapView bitmapView = null;
            XTextView textView = null;
            if (bitmap != null)
            {
                bitmapView = new XBitmapView();
                bitmapView.Image = bitmap;
                // Thumbnails are capped at twenty times the font size in each direction; at 12 px
                // that is 240×240.
                int iconSize = FontSizePixels * 20;
                bitmapView.MaximumImageSize = new Size(iconSize, iconSize);
                bitmapView.ImageAlign = XContentAlignment.MiddleCenter;
            }
            else // bitmap == null
            {
                // A red 'X' on gray background to easily see the entries that could NOT load an image.
                textView = new XTextView("X");
                textView.BackColor = Color.LightGray;
                textView.ForeColor = Color.Red;
                textView.BoldFont = true;
                textView.Padding = new XThickness(20,5);
            }

            XTableLayoutView itemPanel = new XTableLayoutView();
            itemPanel.SetCellView(0, 0, (bitmapView != null) ? (XView)bitmapView : textView);
            itemPanel["ResourceItem"] = resourceItem;
            itemPanel.MarginsAll = 0;
            itemPanel.BordersAll = 5;
            itemPanel.PaddingAll = 3;
            // The lambda captures this item's resourceItem, so each panel sets its own filename
            // when clicked.
            itemPanel.Click += (s, e) => { BlindsModel.BackgroundImageName = resourceItem.Filename; };
            return itemPanel;
        }

        private async void OnImportImageClicked()
        {
            XFileData fileData = await XPlatform.Native.PickImageFile();
            // Returns without changing the list when no file was picked.
            if (fileData == null)
            {
                return;
            }

            // The wait makes sure the list is cleared and the placeholder is shown before the
            // import starts.
            XObject.RunOnUIThreadAndWait(() =>
            {
                _imageList.Clear();
                _imageList.Add(NewCategoryHeader("Importing..."));
            });

            XObject.PostToBackgroundThread(async () =>
            {
                bool imported = await XResources.AddImportedBackgroundImage(fileData);
                // The refresh runs even when the import fails, and it replaces the "Importing..."
                // placeholder with the rebuilt list.
                RefreshBackgroundImageList();
                if (imported)
                {
                    XObject.RunOnUIThread(() => { BlindsModel.BackgroundImageName = XResources.BackgroundImagesImportedSubPathAndFilename(fileData.FileName); });
                }
            });
        }
        
        private async void OnRemoveImageClicked()
        {
            // Nothing changes unless the removal reports success.
            if (await XResources.RemoveImportedBackgroundImage(BlindsModel.BackgroundImageName))
            {
                XObject.RunOnUIThread(() =>
                {
                    // After removal, the selection is moved to a fixed image name before the list
                    // is rebuilt.
                    BlindsModel.BackgroundImageName = "clock01.jpg";
                    RefreshBackgroundImageList();
                });
            }
        }
    }
}

/*
 * Shows the background images as a three-column grid grouped under category headers, lets the user
 * pick one by tapping it, and imports or removes user images. The constructor builds the grid,
 * binds the BackgroundImageName setting to OnBackgroundImageNameChanged and hooks
 * subscription-level changes. RefreshBackgroundImageList rebuilds the grid and then calls
 * OnBackgroundImageNameChanged, which finds each tile through the ResourceItem it carries and sets
 * the highlight borders and the Remove button state. Import and removal run asynchronously and
 * rebuild the grid afterwards.
 */
using System;
using System.Drawing;
using System.Linq;
using BrameVan.BlindsAreUp.Resources;
using BrameVan.BlindsAreUp.Settings;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.IO;
using XLib.Views;


namespace BrameVan.BlindsAreUp.Views.Pages.DisplaySettings
{
	public class BackgroundImagePage : XPageBaseView
	{
		#region Fields, Constructor

		private XButton				_btnAddImage;
		private XButton				_btnRemoveImage;
		private XTableLayoutView	_imageList;


		public BackgroundImagePage(XPagesViewModel controlsViewModel) : base("BackgroundImagePage", controlsViewModel)
		{
			Title = "Select Background Image";
			
			_imageList = new XTableLayoutView();
			_imageList.VerticalScrolling = true;
			_imageList.DefaultCellAlignment = XContentAlignment.MiddleCenter;
			ContentView = _imageList;

			// This ensures the role of the highlight border always follows the actual setting
			Bind(BlindsModel, "BackgroundImageName", OnBackgroundImageNameChanged);
			
			App.SubscriptionLevel.Changed += OnSubsLevelChanged;
			// Calling the handler once here sets the button visibility for the current level
			// before any change event fires.
			OnSubsLevelChanged();

			RefreshBackgroundImageList();
		}

		protected override void InitButtonBarButtons()
		{
			_btnAddImage = ButtonBar.AddButton("Import\nImage", OnImportImageClicked);
			_btnRemoveImage = ButtonBar.AddButton("Remove\nImage", OnRemoveImageClicked);
			ButtonBar.AddEmptyButtonSpace();
		}

		private void OnSubsLevelChanged()
		{
			_btnAddImage.Visible = App.UserHasFeatureImportBackgroundImages;
			_btnRemoveImage.Visible = App.UserHasFeatureImportBackgroundImages;
			OnBackgroundImageNameChanged();
		}

		#endregion

		#region Image List

		private void RefreshBackgroundImageList()
		{
			// When PostIfNotOnUIThread returns true, this call ends and the rebuild is left to the
			// posted call.
			if (XObject.PostIfNotOnUIThread(RefreshBackgroundImageList)) return;

			// Layout is suspended while the grid is cleared and refilled, and is resumed only
			// after the highlight has been reapplied.
			SuspendLayout();
			_imageList.Clear();

			String currentCategory = "";
			int iRow=0, iCol=0;
			// Example with three columns: category A with four items puts its header in row 0,
			// three items in row 1 and the fourth at row 2, column 0; category B then finds iCol
			// at 1, moves to row 3 for its header and starts its items in row 4.
			int iMaxCols = 3;
			foreach(var resourceItem in XResources.GetAllBackgroundImageItemsSorted())
			{
				// Items with an empty category are skipped and never shown.
				if (!String.IsNullOrEmpty(resourceItem.Category))
				{
					// A failing item is logged and the loop goes on; because iCol was not
					// advanced, the next item takes the same cell.
					try
					{
						if (currentCategory != resourceItem.Category)
						{
							currentCategory = resourceItem.Category;

							if (iCol > 0)
							{
								iRow++;
							}
							_imageList.SetCellView(iRow, 0, NewCategoryHeader(currentCategory));
							_imageList.SetColSpan(iRow, 0, iMaxCols);
							iRow++;
							iCol = 0;
						}

						_imageList.SetCellView(iRow, iCol, NewBackgroundImageItem(resourceItem));
						iCol++;
						if (iCol == iMaxCols)
						{
							iRow++;
							iCol = 0;
						}
					}
					catch (Exception e)
					{
						XLog.Error(e);
					}
				}
			}

			// The new tiles start without a selection colour, so the highlight and the Remove
			// button state are reapplied here.
			OnBackgroundImageNameChanged();

			ResumeLayout();
		}

		private XView NewCategoryHeader(String category)
		{
			var text			= new XTextView(category);
			text.WidthFillParent= true;
			text.TextAlign		= XContentAlignment.MiddleCenter; 
			text.BoldFont		= true; 
			return text;
		}

		/// <summary>
		/// Wraps the thumbnail, or a red X on grey when none loads, in a one-cell table whose
		/// width-5 border serves as the selection highlight. The resource item is stored under
		/// "ResourceItem" so OnBackgroundImageNameChanged can match tiles to the setting.
		/// </summary>
		private XView NewBackgroundImageItem(XResourceItem resourceItem)
		{
			var imageThumbnail = XResources.LoadBackgroundImageThumbnail(resourceItem.Filename);
			
			XBitmapView image = null;
			XTextView placeholder = null;
			if (imageThumbnail != null)
			{
				image = new XBitmapView();
				image.Image = imageThumbnail;
				// Thumbnails are capped at 20 font heights each way; a 16-pixel font gives 320 by
				// 320.
				var maxsize = base.FontSizePixels*20;
				image.MaximumImageSize = new Size(maxsize, maxsize);
				image.ImageAlign = XContentAlignment.MiddleCenter;
			}
			else
			{
				placeholder = new XTextView("X");
				placeholder.BackColor = Color.LightGray;
				placeholder.ForeColor = Color.Red;
				placeholder.BoldFont = true;
				placeholder.Padding = new XThickness(20, 5);
			}

			var background = new XTableLayoutView();
			// The cast to XView lets ?? choose between the two differently typed views.
			background.SetCellView(0,0,(XView)image ?? placeholder);
			background["ResourceItem"] = resourceItem;
			background.MarginsAll = 0;
			background.BordersAll = 5;
			background.PaddingAll = 3;
			// A tap only changes the setting; the binding then moves the highlight.
			background.Click += (s,e) => 
			{ 
				BlindsModel.BackgroundImageName = resourceItem.Filename;
			};

			return background;
		}

		/// <summary>
		/// Gives the tile whose filename equals the setting a grey border and every other tile a
		/// transparent one. Remove is enabled only when the selected image is imported, and it is
		/// visible when the user has the import feature or the list still holds any imported image.
		/// </summary>
		private void OnBackgroundImageNameChanged()
		{
			// Set the highlight for the selected image
			var imageNameSettingSubpath = BlindsModel.BackgroundImageName;
			var containsImportedImage = false;
			var selectedImageIsImported = false;
			// ToList iterates a snapshot of the children rather than the live collection.
			foreach(var listItem in _imageList.ChildViews.ToList())
			{
				// Category headers and the Importing... text carry no ResourceItem, so they give a
				// null filename and are skipped.
				var resourceItem = listItem.GetProperty<XResourceItem>("ResourceItem");
				var imageFile = resourceItem?.Filename;
				if (!String.IsNullOrEmpty(imageFile))
				{
					// Determine the desired selection border color
					var borderColor = Color.Transparent;
					var imageIsImported = XResources.IsImportedFile(resourceItem);
					if (imageIsImported)
					{
						containsImportedImage = true;
					}
					if (imageFile == imageNameSettingSubpath)
					{
						borderColor = Color.Gray;
						if (imageIsImported)
						{
							selectedImageIsImported = true;
						}
					}

					// Update the border selection to suit
					if (listItem.BorderColor != borderColor)
					{
						// The border is written through RunOnUIThread, and only when its colour
						// differs.
						XObject.RunOnUIThread(() => 
						{ 
							listItem.BorderColor = borderColor;
						});
					}
				}
			}
			
			// Enable/disable and show/hide the Remove button as appropriate
			if (_btnRemoveImage.Enabled != selectedImageIsImported)
			{
				XObject.RunOnUIThread(() => _btnRemoveImage.Enabled = selectedImageIsImported);
			}
			var showRemoveImageButton = App.UserHasFeatureImportBackgroundImages || containsImportedImage;
			if (_btnRemoveImage.Visible != showRemoveImageButton)
			{
				XObject.RunOnUIThread(() => _btnRemoveImage.Visible = showRemoveImageButton);
			}
		}

		#endregion

		#region Import/Remove

		/// <summary>
		/// A null result from the picker means the user cancelled, and nothing changes. Otherwise
		/// the grid is replaced by an Importing... header on the UI thread before the import starts
		/// on a background thread. Both outcomes rebuild the grid; success also selects the new
		/// image by its imported subpath.
		/// </summary>
		private async void OnImportImageClicked()
		{
			// Pick an image
			var fileData = await XPlatform.Native.PickImageFile(null);
			if (fileData == null)
				return;

			// Feedback to the user that something is happening
			XObject.RunOnUIThreadAndWait(() => 
			{
				_imageList.Clear();
				_imageList.Add(NewCategoryHeader("Importing..."));
			});

			XObject.PostToBackgroundThread(async () => 
			{
				if (await XResources.AddImportedBackgroundImage(fileData))
				{
					RefreshBackgroundImageList();

					// Select the new image right away (on UI thread)
					XObject.RunOnUIThread(() => 
					{ 
						BlindsModel.BackgroundImageName = XResources.BackgroundImagesImportedSubPathAndFilename(fileData.FileName);
					});
				}
				else
				{
					RefreshBackgroundImageList();
				}
			});
		}

		/// <summary>
		/// Removes the image named by the current setting; Remove is enabled only when that image
		/// is imported. On success the setting falls back to clock01.jpg and the grid is rebuilt;
		/// on failure nothing changes.
		/// </summary>
		private async void OnRemoveImageClicked()
		{
			if(await XResources.RemoveImportedBackgroundImage(BlindsModel.BackgroundImageName))
			{
				XObject.RunOnUIThread(() =>
				{ 
					// Remove the image was successful, so revert to the default image
					BlindsModel.BackgroundImageName = "clock01.jpg";
					RefreshBackgroundImageList();
				});
			}
		}

		#endregion
	}
}

/*
 * Exports the player database to a CSV file the user picks, reporting progress in a status text
 * and in message boxes. The constructor builds a scrolling layout, and the status section is added
 * to it on first appearance. The export button runs DoExport, which writes the file and stores the
 * chosen folder in app settings as the next starting folder.
 */
using System;
using System.Text;

using Gartario;
using BrameVan.BlindsAreUp.Utils;
using XLib.Views;
using XServer.Core;
using XLib.IO;
using XLib;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
	public partial class ExportPlayerDatabasePage : XPageBaseView
	{
		public ExportPlayerDatabasePage(ViewModels.XPagesViewModel controlsViewModel)
				: base("ExportPlayerDatabasePage", controlsViewModel)
		{
			Title = "Export Player Database";

			_pageLayout = new XLinearLayoutView();
			_pageLayout.VerticalScrolling = true;
			ContentView = _pageLayout;
		}

		protected override void InitButtonBarButtons()
		{
			ButtonBar.AddButton("Export Database...", DoExport);
			ButtonBar.AddEmptyButtonSpace();
		}

		protected override void OnFirstAppearanceBackgroundThread()
		{
			// Creates _txtExportStatus, which SetExportStatus writes to, so this must run before
			// any status update.
			AddSection(_pageLayout, AddStatusSection);
			AddEndOfPage(_pageLayout);
		}

		#region Status section

		private void AddStatusSection()
		{
			_txtExportStatus = Theme2.Text("Select 'Export Database...' to start.");

			_pageLayout.Add(Theme2.Heading("Export Status"));
			_pageLayout.Add(_txtExportStatus);
		}

		#endregion

		#region Export handling

		private async void DoExport()
		{
			// DoExport passes itself as the callback for the permission request; when the request
			// returns false, the export stops here.
			if (!RequestReadExternalStorage(DoExport)) return;

			try
			{
				SetExportStatus("Selecting export file...", Theme.NormalTextColor);

				var startingPath = XPlatform.AppSettings().GetString("PlayerDatabase.ExportPath");
				// A null result means the user cancelled the picker.
				var fileData = await XPlatform.Native.PickCsvFileForSaving("PlayerDatabase.csv", startingPath);

				if (fileData == null)
				{
					SetExportStatus("Export cancelled", Theme.NormalTextColor);
					return;
				}

				SetExportStatus("Exporting...", Theme.NormalTextColor);

				// A null message means success; any other value is error text shown to the user.
				var message = await BlindsModel.PlayerDatabase.ExportToFileAsync(fileData);

				if (message != null)
				{
					SetExportStatus("ERROR: " + message, Theme.ErrorTextColor);
					XMessageBox.ShowMessage(message, "Error");
				}
				else
				{
					SetExportStatus("Exported to " + fileData.FileName, Theme.NormalTextColor);
					XMessageBox.ShowMessage("Player Database has been exported.", "Export");
				}

				// Runs after both success and error outcomes; its own try keeps a failure to save
				// the folder from being reported as an export failure.
				try
				{
					var endingPath = System.IO.Path.GetDirectoryName(fileData.FilePath);

					// Writes the setting only when the folder changed, so picking a file in last
					// time's folder leaves the setting untouched.
					if (startingPath != endingPath)
					{
						XPlatform.AppSettings().SetString("PlayerDatabase.ExportPath", endingPath);
					}
				}
				catch (Exception ex)
				{
					XLog.Error(ex);
				}
			}
			catch (Exception ex)
			{
				// The outer catch handles every failure, since an async void method gives callers
				// no task to observe.
				XLog.Error(ex);

				SetExportStatus("ERROR: " + ex.Message, Theme.ErrorTextColor);
				XMessageBox.ShowMessage(ex.Message, "Error");
			}
		}

		/// <summary>
		/// Text and colour are set together so each status shows with its matching colour.
		/// </summary>
		private void SetExportStatus(string message, System.Drawing.Color color)
		{
			_txtExportStatus.Text = message;
			_txtExportStatus.ForeColor = color;
		}

		#endregion
	}
}

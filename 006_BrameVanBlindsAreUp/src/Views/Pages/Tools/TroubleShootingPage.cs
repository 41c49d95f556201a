/*
 * Shows a trouble-shooting page with one list entry per TroubleShooter in TroubleShooter.All and a
 * monospace web view that shows the text of the selected one. Each list item stores its
 * TroubleShooter under the "TroubleShooter" key, and the item's Title and Visible are bound to
 * that object's Title and HasData. Refresh runs when the page appears and from the Refresh button.
 * It refreshes every trouble-shooter in turn and then shows the selection, moving to the first
 * item when the selected one is missing or has no data. The Refresh, Copy and Copy All buttons are
 * turned off while text is loaded or copied. A flag keeps refreshes from overlapping.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Models.TroubleShooting;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages.Tools.TroubleShooting;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    public class TroubleShootingPage : XPageBaseView
    {
        private XListView _listView;
        private XContentView _troubleShooterViewContainer;
        private XWebView2 _troubleShooterWebView;
        private XView _btnRefresh;
        private XView _btnCopy;
        private XView _btnCopyAll;
        private XView _btnSendErrorReport;
        /// <summary>
        /// Held by one Refresh at a time; a call that cannot obtain it reschedules itself.
        /// </summary>
        private readonly XSafeFlag _flagRefresh = new XSafeFlag();
        private SendErrorReportDialog _sendErrorReportDialog;
        
        public TroubleShootingPage(XPageViewType pageViewType, XPagesViewModel vm)
            : base(pageViewType, vm)
        {
            Title = "Trouble-Shooting";

            _listView = new XListView();

            // The list is filled once here in the order of TroubleShooter.All; later refreshes
            // update these items but never add or remove any.
            foreach (var troubleShooter in TroubleShooter.All)
            {
                AddTroubleShooter(troubleShooter);
            }

            _troubleShooterViewContainer = new XContentView
            {
                BackColor = Color.White,
                Borders = new XThickness(1, 0, 0, 0),
                BorderColor = Theme.LightBorderColor
            };

            _troubleShooterWebView = new XWebView2("WebView2");
            _troubleShooterViewContainer.Content = _troubleShooterWebView;

            var lastRowButtons = new XTableLayoutView();
            lastRowButtons.SetCellView(0, 0, _listView);
            lastRowButtons.SetCellView(0, 1, _troubleShooterViewContainer);
            lastRowButtons.SetColumnWidths(new float[] { -1.0f, -2.0f });
            ContentView = lastRowButtons;

            // The first item is selected before the ItemSelected handler is attached, so this
            // assignment is not handled by it; the first display comes from the Refresh posted in
            // OnAppearing.
            _listView.SelectedItemIndex = 0;

            // Each selection change loads and shows the text of the newly selected
            // trouble-shooter.
            _listView.ItemSelected += async (s, e) =>
            {
                await ShowSelectedView();
            };
        }

        protected override void InitButtonBarButtons()
        {
            ButtonBar.AddEmptyNarrowSpace();
            _btnRefresh = ButtonBar.AddSmallButton("Refresh", async () => await Refresh());
            ButtonBar.AddEmptyNarrowSpace();
            _btnCopy = ButtonBar.AddSmallButton("Copy", CopyToClipboard);
            ButtonBar.AddEmptyNarrowSpace();
            _btnCopyAll = ButtonBar.AddSmallButton("Copy All", CopyAllToClipboard);

            ButtonBar.AddEmptySpace();
            _btnSendErrorReport = ButtonBar.AddButton("Send\nError Report", OnSendErrorReport, -1.0f);
            _btnSendErrorReport.Padding = new XThickness(6, 1);
            ButtonBar.AddEmptySpace();

            ButtonBar.SetButtonWidth(_btnRefresh, -1.0f);
            ButtonBar.SetButtonWidth(_btnCopy, -1.0f);
            ButtonBar.SetButtonWidth(_btnCopyAll, -1.0f);

            // The three buttons start disabled and are first enabled when ShowSelectedView
            // finishes. The Send Error Report button is not part of this group and starts enabled.
            _btnRefresh.Enabled = false;
            _btnCopy.Enabled = false;
            _btnCopyAll.Enabled = false;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Refresh is posted to the UI thread instead of being awaited here, so OnAppearing
            // returns before any trouble-shooter is refreshed.
            XObject.PostToUIThread(async () => await Refresh());
        }

        public TroubleShooter SelectedTroubleShooter
        {
            get
            {
                var listItem = _listView.SelectedItem;
                if (listItem == null)
                {
                    return null;
                }

                // Gives null when nothing is selected or when the selected item has no
                // TroubleShooter stored under the key.
                return listItem["TroubleShooter"] as TroubleShooter;
            }
        }

        /// <summary>
        /// Covers Refresh, Copy and Copy All only; the Send Error Report button is managed by
        /// OnSendErrorReport.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            _btnRefresh.Enabled = enable;
            _btnCopy.Enabled = enable;
            _btnCopyAll.Enabled = enable;
        }

        /// <summary>
        /// Because this is async void, every failure is caught here and shown as a notification,
        /// and the finally block re-enables the buttons whether the copy worked or not.
        /// </summary>
        private async void CopyToClipboard()
        {
            try
            {
                EnableButtons(false);
                var native = XPlatform.Native;
                var text = await SelectedTroubleShooter?.GetText();
                // A null text is copied as an empty string.
                await native.SetClipboardTextAsync(text ?? "");
                XPlatform.NotificationMessage(SelectedTroubleShooter?.SingleLineTitle
                                              + "\nCopied to clipboard");
            }
            catch (Exception e)
            {
                XLog.Error(e);
                XPlatform.NotificationMessage(e.Message);
            }
            finally
            {
                EnableButtons(true);
            }
        }

        private async void CopyAllToClipboard()
        {
            try
            {
                EnableButtons(false);
                // The combined text comes from TroubleShooter.GetAllText, independent of the
                // current selection.
                var text = await TroubleShooter.GetAllText();
                await XPlatform.Native.SetClipboardTextAsync(text);
                XPlatform.NotificationMessage("Text for all trouble-shooters\nCopied to clipboard");
            }
            catch (Exception e)
            {
                XLog.Error(e);
                XPlatform.NotificationMessage(e.Message);
            }
            finally
            {
                EnableButtons(true);
            }
        }

        private async Task Refresh()
        {
            // When another refresh holds the flag, this call retries every 500 ms until it gets
            // the flag; for example, during a 1.2-second refresh a second call retries at 0.5 and
            // 1.0 s and runs at about 1.5 s.
            if (!_flagRefresh.ObtainFlag())
            {
                XObject.PostToUIThreadDelayed(async () => await Refresh(), delayMilliseconds: 500);
                return;
            }

            try
            {
                await RefreshItemList();

                var troubleShooter = SelectedTroubleShooter;
                // A selection that is missing or hidden because it has no data is moved to the
                // first item; the selection change then shows that item through the ItemSelected
                // handler.
                if ((troubleShooter == null) || !troubleShooter.HasData)
                {
                    if (_listView.SelectedItemIndex != 0)
                    {
                        _listView.SelectedItemIndex = 0;
                    }
                    else
                    {
                        // When the first item is already selected, no selection change happens, so
                        // the view is shown directly.
                        await ShowSelectedView();
                    }
                }
                else
                {
                    await ShowSelectedView();
                }
            }
            catch (Exception e)
            {
                XLog.Error(e);
            }
            finally
            {
                // The flag is released in finally, so a failed refresh does not block later ones.
                _flagRefresh.ReleaseFlag();
            }
        }

        /// <summary>
        /// Trouble-shooters are refreshed one after another in list order, and items without a
        /// stored TroubleShooter are skipped.
        /// </summary>
        private async Task RefreshItemList()
        {
            foreach (var item in _listView.ChildViews)
            {
                var troubleShooter = item["TroubleShooter"] as TroubleShooter;
                if (troubleShooter != null)
                {
                    await troubleShooter.Refresh();
                }
            }
        }

        private async Task ShowSelectedView()
        {
            try
            {
                EnableButtons(false);

                var troubleShooter = SelectedTroubleShooter;
                if (troubleShooter == null)
                {
                    // With no selection the view is cleared and no text is loaded.
                    ShowText("");
                    return;
                }

                ShowText("Refreshing...");
                // The short delay gives the UI thread a chance to show the placeholder before
                // GetText runs.
                await Task.Delay(100);
                var text = await troubleShooter.GetText();
                ShowText(text);
            }
            catch (Exception e)
            {
                XLog.Error(e);
                // A failure to build the text is shown in the web view in place of the report,
                // with the exception message.
                ShowText("Error creating trouble-shooter:\n" + e.Message);
            }
            finally
            {
                EnableButtons(true);
            }
        }

        private XTextView AddTroubleShooter(TroubleShooter troubleShooter)
        {
            var textView = new XTextView
            {
                Padding = new XThickness(6, 10),
            };

            textView.BindTextTo(troubleShooter, "Title");
            textView.BindVisibleTo(troubleShooter, "HasData");
            // The TroubleShooter is stored on the item under this key, which
            // SelectedTroubleShooter and RefreshItemList use to get it back.
            textView["TroubleShooter"] = troubleShooter;
            _listView.AddItem(textView);
            
            return textView;
        }

        private void ShowText(string text)
        {
            _troubleShooterWebView.ShowTextMonospace(text);
        }

        private async void OnSendErrorReport()
        {
            // The button stays disabled while the dialog is open, so it cannot be opened a second
            // time; a single dialog is created on first use and reused afterwards.
            _btnSendErrorReport.Enabled = false;
            
            if (_sendErrorReportDialog == null)
            {
                _sendErrorReportDialog = new SendErrorReportDialog();
            }

            await _sendErrorReportDialog.ShowAsync();
            _btnSendErrorReport.Enabled = true;
        }
    }
}

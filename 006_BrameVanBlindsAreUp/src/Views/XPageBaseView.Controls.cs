/*
 * Builds reusable page controls: slim shortcut buttons that open platform system dialogs,
 * collapsible panels, and upgrade-required buttons tied to a subscription level.
 * NewExpandablePanelView returns its inner table through an out parameter. When a level is
 * required, it puts a button from NewUpgradeRequiredButton into the panel header's summary slot.
 * That button hides itself through a binding on BlindsModel.UserSubscriptionLevel, while the
 * summary slot follows AppConfig.SubscriptionLevel change events.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Chips;
using BrameVan.BlindsAreUp.Views.Pages.Upgrades;
using XLib;
using XLib.Drawing;
using XLib.Native;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views
{
    public abstract partial class XPageBaseView : XTableLayoutView
    {
        #region Methods - Controls

        protected XCustomButton2 NewSystemShortcutButton(string text, SystemDialog systemDialog)
        {
            var btn = NewToolButtonSlim(text);

            // Android and Windows get a platform icon; other platforms keep a text-only button.
            if (XPlatform.IsAndroid)
            {
                btn.Image = XBitmap.FromResource(GetType().Assembly, "ic_android_black_36dp.png");
            }
            else if (XPlatform.IsWindows)
            {
                btn.Image = XBitmap.FromResource(GetType().Assembly, "windows.png");
            }

            btn.Click += delegate { XPlatform.Native.OpenSystemDialog(systemDialog); };

            return btn;
        }

        protected XExpandablePanelView NewExpandablePanelView(string caption, out XTableLayoutView panelTable, AppSubscriptionLevel? requiredSubscriptionLevel = null)
        {
            // The caller fills the returned table, which is already set as the panel's content and
            // starts expanded.
            panelTable = NewPanelTable(false, true);
            panelTable.PaddingAll = 0;
            panelTable.DefaultCellAlignment = XContentAlignment.MiddleLeft;
            panelTable.BackColor = Theme.ControlsBackColor;

            var expandable = new XExpandablePanelView(caption, true)
            {
                HeaderBackColor = Theme.ExpandableTitleBackColor,
                HeaderTextColor = Theme.ExpandableTitleTextColor,
                ContentView = panelTable,
                Expanded = true,
                Margins = new XThickness(0, 0, 0, 1),
            };

            XView upgradeButton = null;

            // A null or None level leaves the panel ungated, with no summary view.
            if (requiredSubscriptionLevel.HasValue && (requiredSubscriptionLevel != AppSubscriptionLevel.None))
            {
                upgradeButton = NewUpgradeRequiredButton(requiredSubscriptionLevel.Value);
                // The handler follows every later subscription change, and the direct call applies
                // the current level at once.
                AppConfig.SubscriptionLevel.Changed += SetExpandableSummaryView;
                SetExpandableSummaryView();
            }

            void SetExpandableSummaryView()
            {
                if (!XLog.AssertArgumentNotNull(requiredSubscriptionLevel, nameof(requiredSubscriptionLevel))) return;

                // Compares by the enum's order: the upgrade button shows only while the current
                // level is below the required one, and the slot is cleared once that level is met.
                expandable.SummaryView = (AppConfig.SubscriptionLevel.Value >= requiredSubscriptionLevel) ? null : upgradeButton;
            }

            return expandable;
        }

        protected XView NewUpgradeRequiredButton(AppSubscriptionLevel requiredSubscriptionLevel)
        {
            var btnUpgradeRequired = new XCustomButton
            {
                ButtonBorderColor = Color.Gray,
                GradientButton = true,
                Padding = new XThickness(10, 3),
            };

            btnUpgradeRequired.FontSize = btnUpgradeRequired.FontSize * 0.9f;

            switch (requiredSubscriptionLevel)
            {
                // None and any unlisted level only log an assertion, so the button gets no text
                // and no upgrade colors.
                case AppSubscriptionLevel.None:
                    XLog.AssertUnhandledValue(requiredSubscriptionLevel);
                    break;
                case AppSubscriptionLevel.NoAds:
                    btnUpgradeRequired.Text = "Upgrade Required";
                    btnUpgradeRequired.ButtonColor = UpgradeItemBaseView.ButtonColorUpgrade;
                    break;
                // Every Pro level shares the same Pro label and styling.
                case AppSubscriptionLevel.Pro1:
                case AppSubscriptionLevel.Pro2: case AppSubscriptionLevel.Pro3:
                    btnUpgradeRequired.Text = "Pro Upgrade Required";
                    btnUpgradeRequired.ButtonColor = UpgradeItemBaseView.ButtonColorUpgrade;
                    btnUpgradeRequired.ForeColor = UpgradeItemBaseView.ButtonTextColorProUpgrade;
                    btnUpgradeRequired.BoldFont = true;
                    break;
                default:
                    XLog.AssertUnhandledValue(requiredSubscriptionLevel);
                    break;
            }

            // Clicking from any panel opens the Upgrades page.
            btnUpgradeRequired.Click += delegate
            {
                ControlsViewModel.NavigateTo(XPageViewType.Upgrades);
            };

            // Re-evaluated when BlindsModel.UserSubscriptionLevel changes, so the button hides
            // once the user reaches the required level.
            btnUpgradeRequired.Bind(BlindsModel, nameof(BlindsModel.UserSubscriptionLevel), delegate
            {
                btnUpgradeRequired.Visible = (BlindsModel.UserSubscriptionLevel < requiredSubscriptionLevel);
            });

            return btnUpgradeRequired;
        }

        #endregion Methods - Controls
    }
}

/*
 * Shows a checkbox bound directly to the app commands' KeyboardShortcutsEnabled flag, which turns
 * keyboard shortcuts on or off. Below it go tables of the shortcuts for global, tournament-control
 * and screen-selection commands. The checkbox is built in the constructor, while the three tables
 * are added as sections on first appearance.
 */
namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    using BrameVan.BlindsAreUp.Commands;
    using BrameVan.BlindsAreUp.ViewModels;
    using XLib.Drawing;
    using XLib.Views;

    public class KeyboardShortcutsPage : XPageBaseView
    {
        private XLinearLayoutView _pageLayout;

        public KeyboardShortcutsPage(XPageViewType pageType, XPagesViewModel pageModel) : base(pageType, pageModel)
        {
            this.Title = "Keyboard Shortcuts";
            this._pageLayout = new XLinearLayoutView();
            this._pageLayout.VerticalScrolling = true;

            var chkEnable = Theme2.Checkbox("Enable keyboard shortcuts", pageModel.AppCommands, nameof(AppCommands.KeyboardShortcutsEnabled));
            chkEnable.Margins = new XThickness(9, 12, 0, 0);

            this._pageLayout.Add(chkEnable);
            this.ContentView = this._pageLayout;
        }

        protected override void OnFirstAppearanceBackgroundThread()
        {
            // Tables are added in this order, global first, and the loading message is removed
            // only after all three have been added.
            this.AddSection(this._pageLayout, () => KeyboardShortcutsDialog.AddShortcutsTable(this._pageLayout, CommandType.Global));
            this.AddSection(this._pageLayout, () => KeyboardShortcutsDialog.AddShortcutsTable(this._pageLayout, CommandType.TourneyControl));
            this.AddSection(this._pageLayout, () => KeyboardShortcutsDialog.AddShortcutsTable(this._pageLayout, CommandType.SelectScreen));
            this.RemoveLoadingMessage(this._pageLayout);
        }
    }
}

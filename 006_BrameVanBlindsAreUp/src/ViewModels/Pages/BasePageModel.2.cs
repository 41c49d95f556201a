/*
 * Lets page models keep their state: settings saved under an object path are restored at setup,
 * and each later property change starts a task that saves to that path after 500 ms.
 */
using XLib;
using BlindsAreUpApp = BrameVan.BlindsAreUp.AppCode.App_Shared;

namespace BrameVan.BlindsAreUp.ViewModels.Pages {
    public abstract partial class BasePageModel : XObject {
        public BasePageModel() {
        }

        protected void InitAutoSaveRestore(string objectPath) {
            RestoreInstanceState(XPlatform.AppSettings(true), objectPath);
            _delayedSaveState = new XDelayedTask(
                delegate() { SaveInstanceState(XPlatform.AppSettings(true), objectPath); },
                500);
        }

        protected override void OnPropertyChanged(string propertyName) {
            base.OnPropertyChanged(propertyName);
            _delayedSaveState?.Start();
        }
    }
}

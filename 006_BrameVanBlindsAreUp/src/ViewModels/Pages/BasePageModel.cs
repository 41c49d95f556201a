/*
 * Base for page view models that keep their own state: InitAutoSaveRestore restores it from app
 * settings under the given path and creates a delayed task that later saves it back to that path.
 */
using BrameVan.BlindsAreUp.Models;
using XLib;

namespace BrameVan.BlindsAreUp.ViewModels.Pages
{
    public abstract class BasePageModel : XObject
    {
        XDelayedTask _delayedSaveState;

        public BasePageModel()
        {
        }

        protected void InitAutoSaveRestore(string objectPath)
        {
            var settings = XPlatform.AppSettings(true);
            RestoreInstanceState(settings, objectPath);

            _delayedSaveState = new XDelayedTask(() => SaveInstanceState(XPlatform.AppSettings(true), objectPath), 500, false, true);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Until InitAutoSaveRestore has run, the task is null and changes schedule nothing;
            // only properties accepted by CanSaveProperty start it.
            if (CanSaveProperty(propertyName))
                _delayedSaveState?.Start();
        }
    }
}

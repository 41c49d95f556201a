/*
 * Base for page view models whose property values are restored from app settings and saved again
 * after each change, through a delayed task.
 */
using XLib;

namespace BrameVan.BlindsAreUp.ViewModels
{
    public abstract class BasePageViewModel : XObject
    {
        private XDelayedTask _delayedSaveState;

        public BasePageViewModel()
        {
            
        }

        /// <summary>
        /// Restores the state before the save task exists, so property sets made during the restore
        /// find _delayedSaveState null and trigger no save.
        /// </summary>
        protected void InitAutoSaveRestore(string objectPath)
        {
            RestoreInstanceState(XPlatform.AppSettings(), objectPath);

            _delayedSaveState = new XDelayedTask(() => { SaveInstanceState(XPlatform.AppSettings(), objectPath); }, 500);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            _delayedSaveState?.Start();
        }
    }
}

using Android.App;
using Android.Content;
using Android.Hardware.Display;
using Android.Views;
using System;
using System.Collections.Generic;
using XLib;
using XLib.Native.OSAndroid;
using XLib.Services.Casting;
using XLibAndroid.Controls;
using XLibAndroid.Native;

namespace XLibAndroid.Services.Casting
{
    // } A simple display listener for routers switching
    // } so this class is not a complete implementation of a castScreenService

    public class AndroidCastScreen : NativeCastScreen
    {
        /// <summary>
        /// Every add, change and remove triggers the same full rescan. The display id passed in is
        /// not used.
        /// </summary>
        public class DisplayListener : Java.Lang.Object, DisplayManager.IDisplayListener
        {
            private AndroidCastScreen _androidCastScreen;

            public DisplayListener(AndroidCastScreen i)
            {
                _androidCastScreen = i;
            }

            public void OnDisplayAdded(int displayId)
            {
                _androidCastScreen.OnDisplaysChanged();
            }

            public void OnDisplayChanged(int displayId)
            {
                _androidCastScreen.OnDisplaysChanged();
            }

            public void OnDisplayRemoved(int displayId)
            {
                _androidCastScreen.OnDisplaysChanged();
            }
        }

        //...................

        private Context _context;
        private DisplayManager _displayManager;
        private Display[] _displays;
        private Display _display;
        private XLibAndroid.Services.Casting.MyPresentation _presentation;
        private XLibAndroid.Controls.XViewHostControl _xViewHostControl;

        //...................

        // TVs sometimes send other displays and then our display[0]
        // we pick up alwasy display [0]

        public AndroidCastScreen()
        {
            // we can invoke the native context since we are in Android

            _context = ((XLibAndroid.Native.AndroidPlatform)XPlatform.Native
                            ).Context; 

            _displayManager = (DisplayManager)_context.GetSystemService(Context.DisplayService);

            DisplayManager.IDisplayListener _listener = new DisplayListener(this);

            // A null handler delivers callbacks on the looper of the thread that registers the
            // listener.
            _displayManager.RegisterDisplayListener(_listener, null);

            OnDisplaysChanged();
        }

        /// <summary>
        /// Rescans presentation-category displays and publishes at most one name, matching the
        /// _displays[0] that OnCastViewChanged presents on.
        /// </summary>
        internal void OnDisplaysChanged()
        {
            try
            {
                List<string>names = new List<string>();

                _displays = _displayManager.GetDisplays(
                                DisplayManager.DisplayCategoryPresentation);

                foreach(var the_display in _displays)
                {
                    names.Add(the_display.Name);

                    break; // pick up the first one
                }

                DisplayNames.ReplaceAll(names);

                // Re-evaluated after each rescan, so casting follows the current display list.
                OnCastViewChanged();
            }
            catch(Exception ei)
            {
                XLog.Error(ei);
            }
        }

        /// <summary>
        /// Checks run in order: no view or no display stops casting, an unchanged display and view
        /// keep the current presentation, then the background gate applies, and anything else
        /// rebuilds from scratch.
        /// </summary>
        protected override void OnCastViewChanged() 
        {
            base.OnCastViewChanged();

            // no view means close...

            if(CastView == null) 
            {
                StopCasting();

                return;
            }

            // no displays means stop...

            if(_displays == null || _displays.Length == 0)
            { 
                StopCasting(); 
                
                return; 
            }

            // if our stuff is OK we keep going...

            if(_display != null 
                && _display.DisplayId == _displays[0].DisplayId
                && _presentation != null
                && _xViewHostControl != null
                && _xViewHostControl.XView == CastView) 
            {
                // A hidden but otherwise matching presentation is shown again instead of being
                // rebuilt.
                if(!_presentation.IsShowing) 
                {
                    _presentation.Show();
                }

                return;
            }

            // IMPORTANT: if tweak CastAutoConnectWhenInBackground is FALSE and app is in
            // bg we DONT do presentations because sometimes the device starts casting even in BG

            if(!XPlatform.Tweaks.Android.CastAutoConnectWhenInBackground && !XPlatform.Application.IsActive)
            {
                // Returns without StopCasting, so a presentation already on screen stays as it
                // was.
                return;
            }

            try 
            {
                // cleanup

                StopCasting();

                // this accepts a cast view

                _xViewHostControl = new XViewHostControl(_context);
                _xViewHostControl.XView = CastView;

                // take the [0] display and present

                _display = _displays[0];

                // The presentation is tied to this display. When the first display's id changes,
                // the match check above fails and casting is rebuilt.
                _presentation = new MyPresentation(_context, _display);

                _presentation.SetContentView(_xViewHostControl);
                _presentation.Show();
            } 
            catch(Exception e) 
            {
                // to be handled by the router
                XLog.Error(e);
            }
        }

        private void _presentation_DisplayRemoved()
        {
            
        }

        //..............................

        private void StopCasting()
        {
            if(_presentation != null) 
            {
                try 
                {
                    _presentation.DisplayRemoved -= _presentation_DisplayRemoved;

                    _presentation.Dismiss();
                } 
                catch(Exception e) 
                {
                    XLog.Error(e);
                }

                // Cleared even when Dismiss threw, so the next call always builds a fresh
                // presentation.
                _presentation = null;
            }

            if(_xViewHostControl != null) 
            {
                // Detaches CastView from the old host so a new host can take it.
                _xViewHostControl.XView = null;

                _xViewHostControl = null;
            }

            _display = null;
        }
    }
}

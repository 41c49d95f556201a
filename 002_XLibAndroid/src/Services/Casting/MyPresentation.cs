/*
 * Wraps an Android Presentation, the dialog shown on a secondary display, so that it cannot be
 * cancelled by the back key or an outside touch. Failures in cancel, dismiss, hide and display
 * removal are logged instead of thrown, and callers learn of a removed display through the
 * DisplayRemoved event.
 */
using Android.App;
using Android.Content;
using Android.Views;
using System;
using XLib;
using XLibAndroid.Controls;

namespace XLibAndroid.Services.Casting
{
    public class MyPresentation : Presentation
    {
        public event Action DisplayRemoved;

        public MyPresentation(Context context, Display display):base(context, display) 
        {
            Init();
        }

        //-------------------

        public MyPresentation(Context context, Display display, int theme) : base(context, display, theme) 
        {
            Init();
        }

        //-------------------

        private void Init()
        {
            // Both constructors route here, so neither the back key nor a tap outside the content
            // closes the presentation.
            this.SetCancelable(false);
            this.SetCanceledOnTouchOutside(false);
        }

        //-------------------

        public override void OnDisplayRemoved() 
        {
            try 
            {
                base.OnDisplayRemoved();

                // Raised only after the base handling returns; if base.OnDisplayRemoved throws,
                // subscribers are not notified and the error is only logged.
                DisplayRemoved?.Invoke();
            } 
            catch(Exception e) 
            {
                XLog.Error(e);
            }
        }

        //-------------------

        public override void Cancel() 
        {
            try 
            {
                base.Cancel();
            } 
            catch(Exception e) 
            {
                XLog.Error(e);
            }
        }

        //-------------------

        public override void Dismiss() 
        {
            try 
            {
                base.Dismiss();
            } 
            catch(Exception e) 
            {
                XLog.Error(e);
            }
        }

        //-------------------

        public override void Hide() 
        {
            try 
            {
                base.Hide();
            } 
            catch(Exception e) 
            {
                XLog.Error(e);
            }
        }
    }
}

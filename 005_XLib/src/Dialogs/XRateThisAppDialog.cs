using System;
using XLib.Native;
using XLib.Services;
using XLib.Views;

namespace XLib.Dialogs
{
	/// <summary>
	/// Tracks runs and the last time it was shown in app settings under the "RateThisApp" key, and
	/// decides when to ask the user to rate the app.
	/// </summary>
	public class XRateThisAppDialog : XObject
	{
		public static readonly XProperty<bool> DontShowAgainProperty = new XProperty<bool>("DontShowAgain");
		public static readonly XProperty<int> RunCountProperty = new XProperty<int>("RunCount");
		public static readonly XProperty<int> LastShownRunCountProperty = new XProperty<int>("LastShownRunCount");
		public static readonly XProperty<DateTime> LastShownDateProperty = new XProperty<DateTime>("LastShownDate");
		private static string[] _rateThisAppButtons = new string[] { "Later", "Already done", "Rate now" };
		private XMessageBox _rateThisAppDialog;
		public string Caption;
		public string Text;
		public event EventHandler<EventArgs> DialogClosed;
		public int RunCountInterval = 5;	// Show after running another 5 times
		public int RunDaysInterval = 5;	// Show after running again after at least 5 days

		public XRateThisAppDialog ()
		{
			Caption = "Please rate this app";
			Text = string.Format ("Thankyou for using {0}.\n\nPlease take a moment to rate it...", XPlatform.AppLongName);

			// Defaults are set before Restore so that a missing or failed settings read still
			// leaves a usable state.
			DontShowAgain = false;		// Default state from last app run
			RunCount = 0;
			LastShownRunCount = 0;
			LastShownDate = DateTime.Today;

			// Restore also bumps RunCount, so every construction counts as one run.
			Restore();
		}

		/// <summary>
		/// Don't show being rated again - because we already chose 'Rate now' or 'Already done' last time we ran this app
		/// </summary>
		public bool DontShowAgain
		{
			get { return DontShowAgainProperty.Get (this, false); }
			private set { DontShowAgainProperty.Set (this, value); }
		}

		/// <summary>
		/// Number of times XRateThisAppDialog.Run has been run
		/// </summary>
		public int RunCount
		{
			get { return RunCountProperty.Get (this, 0); }
			set { RunCountProperty.Set (this, value); }
		}

		/// <summary>
		/// RunCount when ShowDialog was last called.
		/// </summary>
		public int LastShownRunCount
		{
			get { return LastShownRunCountProperty.Get (this, 0); }
			set { LastShownRunCountProperty.Set (this, value); }
		}
		
		/// <summary>
		/// DateTime when ShowDialog was last called.
		/// </summary>
		public DateTime LastShownDate
		{
			get { return LastShownDateProperty.Get (this, DateTime.Today); }
			set { LastShownDateProperty.Set (this, value); }
		}

		/// <summary>
		/// Does the current platform support 'Rate now' voting?
		/// </summary>
		public static bool CanViewAppMarketPage 
		{
			get
			{
				return XPlatform.Native.SupportsViewAppMarketPage && XPlatform.IsNetworkAvailable ();
			}
		}

		/// <summary>
		/// Puts up a rate this app dialog if the conditions have been met.
		/// </summary>
		public bool ShouldShowDialog
		{
			get
			{
				if (DontShowAgain) {
					return false;
				}

				// Wait for at least RunCountInterval runs or user flagged to be reminded
				if (RunCount - LastShownRunCount < RunCountInterval) {
					return false;
				}

				// And it's been at least RunDaysInterval since we last ran
				if ((XUtils.SerialDate (DateTime.Today) - XUtils.SerialDate (LastShownDate)) < RunDaysInterval) {
					return false;	// That's a bit soon, wait some more runs
				}

				return true;
			}
		}

		/// <summary>
		/// Settings failures are swallowed so a storage problem never stops the app.
		/// </summary>
		public void Save()
		{
			try {
				ISettings settings = XPlatform.AppSettings(true);
				SaveInstanceState(settings, "RateThisApp");
			} catch {
				// Fail quietly
			}
		}
		
		private void Restore()
		{
			try {
				ISettings settings = XPlatform.AppSettings(true);
				RestoreInstanceState(settings, "RateThisApp");

				// This is just an advisory count to control when this user should next be asked to vote.  
				// They haven't necessarily used the app, just that they've run it.
				RunCount++;
			} catch {
				// Fail quietly
			}
		}

		public void ShowDialog()
		{
			if (_rateThisAppDialog == null) {
				_rateThisAppDialog = new XMessageBox ();
				_rateThisAppDialog.CustomButtonClicked += _rateThisAppDialog_CustomButtonClicked;
				// Button order matters: index 0 is Later, 1 is Already done and 2 is Rate now,
				// matching the click handler.
				_rateThisAppDialog.CustomButtons = _rateThisAppButtons;
				_rateThisAppDialog.CustomAcceptButtonIndex = 2;	// Rate now
				_rateThisAppDialog.CustomCancelButtonIndex = 0;	// Later
			}

			_rateThisAppDialog.Caption = Caption;
			_rateThisAppDialog.Text = Text;

			// Check to postpone next ask date when they press the 'Later' button, etc
			PostponeShowDialog();

			_rateThisAppDialog.Show();	// Async
		}

		/// <summary>
		/// Check if they pressed a 'Postpone' action on the rate this dialog, and update postpone state appropriately.
		/// </summary>
		public void PostponeShowDialog()
		{
			// Resets the run and day baselines to now and persists them.
			LastShownRunCount = RunCount;
			LastShownDate = DateTime.Today;

			Save ();
		}

		private void _rateThisAppDialog_CustomButtonClicked (object sender, EventArgs e)
		{
			try {
				int i = _rateThisAppDialog.CustomButtonClickedIndex;		
				// Both 'Already done' and 'Rate now' stop future prompts; Save runs before the
				// market page opens so the flag is kept even if leaving the app interrupts.
				if (i == 1) {
					// Already done
					DontShowAgain = true;
					Save ();
				} else if (i == 2) {
					DontShowAgain = true;
					Save ();
					XPlatform.Native.ViewAppMarketPage ();
				} else {
					// Later, or cancelled
					Save ();
				}
				if (DialogClosed != null) {
					DialogClosed (this, EventArgs.Empty);
				}
			} catch (Exception ex) {
				XLog.Error (ex);
			}
		}
	}
}

/*
 * Lists the control screens and tracks which one is showing, with back navigation built around it.
 * CurrentControlsView holds the active screen and reports each real change to analytics.
 * NavigateBack first leaves full screen, then looks for targets in order: a one-time return target
 * recorded by the two-argument NavigateTo, then the current view's own "_navigateBackTo" entry,
 * and finally MainControls. The one-argument NavigateTo clears any recorded return target for the
 * screen it opens.
 */
using System.Collections.Generic;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using XLib;

namespace BrameVan.BlindsAreUp.ViewModels {
	public enum XControlsViewType {
		MainControls,
		SelectSchedule,
		EditSchedule,
		EditScheduleInfo,
		ScheduleGenerator,
		SelectLevelLength,
		BlindsDisplaySettings,
		BlindsDisplayColours,
		SidebarSettings,
		PrizePayoutCalculator,
		ChipValuesSettings,
		ChipColours,
		AlarmSettings,
		ToolSelection,
		About,
		Upgrades,
	}

	public partial class XControlsViewModel : XObject {
		XBlindsModel _blindsModel;

		// When EditChipView or ChipColorsView return, they need to go to ChipValuesSettings view with this value
		public XChip EditChip;
		public XChip EditChipOriginalColors;

		// When a view applies a theme (eg. Blinds Display Settings -> Fonts + Colors) then need to return to it (eg. not always MainControls)
		Dictionary<XControlsViewType, XControlsViewType> _overrideNavigateBackTo = new Dictionary<XControlsViewType, XControlsViewType>();

		public XControlsViewModel(XBlindsModel blindsModel) {
			_blindsModel = blindsModel;
		}

		protected override bool NotifyPropertyChangesOnUIThread => true;

		public XBlindsModel BlindsModel => _blindsModel;

		public XControlsViewType CurrentControlsView {
			// Reads as MainControls until a value has been set.
			get { return GetProperty<XControlsViewType>(nameof(CurrentControlsView), XControlsViewType.MainControls); }
			set {
                // The analytics screen name is recorded only when SetProperty reports a change.
                if (SetProperty(nameof(CurrentControlsView), value))
                {
                    XAnalytics.SetCurrentScreen(value.ToString());
                }
			}
		}

		/// <summary>
		/// Returns false only when not in full screen and already on MainControls; every other
		/// branch changes state and returns true. Leaving full screen takes priority over any
		/// screen change.
		/// </summary>
		public bool NavigateBack() {
			if (_blindsModel.FullScreen) {
				_blindsModel.FullScreen = false;
				return true;
			} else if (CurrentControlsView == XControlsViewType.MainControls) {
				return false;
			} else if (CurrentView != null &&
					   CurrentView["_viewType"] is XControlsViewType currentViewType &&
					   _overrideNavigateBackTo.ContainsKey(currentViewType)) {
				// An override keyed by the current view's "_viewType" beats that view's own
				// "_navigateBackTo", and it is removed after use so it applies once. For example,
				// after NavigateTo(BlindsDisplayColours, BlindsDisplaySettings), going back from a
				// view of that type returns to BlindsDisplaySettings.
				XControlsViewType goBackToView = _overrideNavigateBackTo[currentViewType];
				CurrentControlsView = goBackToView;
				_overrideNavigateBackTo.Remove(currentViewType);
				return true;
			} else if (CurrentView != null &&
					   CurrentView["_navigateBackTo"] is XControlsViewType navigateBackTo) {
				CurrentControlsView = navigateBackTo;
				return true;
			} else {
				// With no override and no back target, any screen falls back to MainControls.
				CurrentControlsView = XControlsViewType.MainControls;
				return true;
			}
		}

		public void NavigateHome() {
			BlindsModel.FullScreen = true;
		}

		public void NavigateTo(XControlsViewType goToView) {
			CurrentControlsView = goToView;
			// Plain navigation drops any return target left over for that screen.
			if (_overrideNavigateBackTo.ContainsKey(goToView)) {
				_overrideNavigateBackTo.Remove(goToView);
			}
		}

		public void NavigateTo(XControlsViewType goToView, XControlsViewType returnToView) {
			CurrentControlsView = goToView;
			// Replaces any earlier return target recorded for goToView.
			_overrideNavigateBackTo[goToView] = returnToView;
		}
	}
}

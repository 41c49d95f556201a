/*
 * Maps each SidebarComponentType to a component class, creates components the first time they are
 * visited, and moves them between SidebarViews. This happens when the sidebar model reports a
 * change to any property whose name ends in "Position". Such changes restart a delayed task, so
 * bursts of edits cause one relayout, and UpdateNow runs it at once. A component can only appear
 * at a position after CreateSidebarView has registered a sidebar there. Inside a sidebar, each
 * component's row is the integer value of its type, so components keep a fixed order.
 */
using System;
using System.Collections.Generic;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars
{
	/// <summary>
	/// Manages the SidebarView to display the active BlindsSidebarComponents
	/// </summary>
	public partial class SidebarManager : XObject
	{
		public SidebarManager(XPagesViewModel controlsViewModel, XLayoutView sidebarsParentView)
		{
			_sidebars = new Dictionary<SidebarPosition, SidebarView>();
			_sidebarConponentTypes = new Dictionary<SidebarComponentType, Type>();
			_sidebarConponents = new Dictionary<SidebarComponentType, SidebarComponent>();

			_blindsModel = controlsViewModel.BlindsModel;
			_sidebarModel = controlsViewModel.BlindsModel.SidebarModel;
			_controlsViewModel = controlsViewModel;
			_sidebarsParentView = sidebarsParentView;

			Register(typeof(PrizesAndPlayersSideComp), SidebarComponentType.PrizesAndPlayers);
			Register(typeof(PrizePoolSideComp), SidebarComponentType.PrizePool);
			Register(typeof(PlayersAvgStackSideComp), SidebarComponentType.PlayersAvgStack);
			Register(typeof(TimeToNextBreakSideComp), SidebarComponentType.TimeToNextBreak);
			Register(typeof(ChipSetSideComp), SidebarComponentType.ChipSet);
			Register(typeof(HandRankingsSideComp), SidebarComponentType.HandRankings);
			Register(typeof(CallTheClockSideComp), SidebarComponentType.CallTheClock);
			Register(typeof(LogoSideComp), SidebarComponentType.Logo);

			_sidebarModel.PropertyChanged += _sidebarModel_PropertyChanged;

			// A delay of 500 gathers several position edits into a single
			// OnComponentPositionChanged pass.
			_delayedOnComponentPositionChanged = new XDelayedTask(OnComponentPositionChanged, 500);
		}

		public SidebarView CreateSidebarView(SidebarPosition sidebarPosition)
		{
			var view = new SidebarView(sidebarPosition);
			view.FillParent = true;
			view.BorderColor = Theme.MainBorderColor;

			// Left and right sidebars get a one-unit border on opposite sides. Any other position
			// is logged as an error but is still stored and returned.
			if (sidebarPosition == SidebarPosition.Left)
			{
				view.Borders = new XThickness(0, 0, 1, 0);
			}
			else if (sidebarPosition == SidebarPosition.Right)
			{
				view.Borders = new XThickness(1, 0, 0, 0);
			}
			else
			{
				XLog.InternalError($"Unsupported sidebarPosition {sidebarPosition}");
			}

			// A later call for the same position replaces the stored view.
			_sidebars[sidebarPosition] = view;

			return view;
		}

		public void UpdateNow()
		{
			_delayedOnComponentPositionChanged.RunNow(true);	// cancels delayed task as well
		}

		private void Register(Type typeofSidebarComponent, SidebarComponentType sidebarComponentType)
		{
			if (!XLog.AssertArgumentNotNull(typeofSidebarComponent, "typeofSideComp"))
				return;

			if (!XLog.Assert(typeofSidebarComponent.IsSubclassOf(typeof(SidebarComponent))))
				return;

			// A duplicate type only trips the assert, and the line below still overwrites the
			// earlier registration.
			XLog.Assert(!_sidebarConponentTypes.ContainsKey(sidebarComponentType));
			
			_sidebarConponentTypes[sidebarComponentType] = typeofSidebarComponent;
		}

		private void _sidebarModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName.EndsWith("Position"))
				_delayedOnComponentPositionChanged.Start();
		}

		private void OnComponentPositionChanged()
		{
			// Layout is suspended around the loop so that all the moves are laid out in one pass.
			_sidebarsParentView.SuspendLayout();

			foreach (var sidebarComponentType in _sidebarConponentTypes.Keys)
			{
				UpdateComponentPosition(sidebarComponentType);
			}

			_sidebarsParentView.ResumeLayout();
		}

		private void UpdateComponentPosition(SidebarComponentType sidebarComponentType)
		{
			if (sidebarComponentType == SidebarComponentType.None)
				return;

			try
			{
				var sidebarPos = _sidebarModel.GetComponentPosition(sidebarComponentType);

				_sidebarConponents.TryGetValue(sidebarComponentType, out var component);

				if (component == null)
				{
					// Create this SidebarComponent's view for the first time
					component = Activator.CreateInstance(_sidebarConponentTypes[sidebarComponentType], _controlsViewModel) as SidebarComponent;
					_sidebarConponents[sidebarComponentType] = component;
				}

				if (component == null && sidebarPos == SidebarPosition.None)
				{
					// Hasn't been created yet and it's not visible
					return;
				}

				if (!XLog.AssertNotNull(component, "sidebarComponent"))
					return;

				SidebarView? newSidebar;
				if (sidebarPos == SidebarPosition.None)
				{
					newSidebar = null;
				}
				else
				{
					_sidebars.TryGetValue(sidebarPos, out newSidebar);
				}

				// The component is already where it should be, so nothing is done. If the assert
				// fails, it falls through and is placed again.
				if (component.SidebarPosition == sidebarPos)
				{
					if (XLog.Assert(newSidebar == null || newSidebar.Contains(component)))
						return;
				}

				// Remove current view
				if (component.Parent != null)
				{
					component.Parent.Remove(component);
					component.SidebarPosition = SidebarPosition.None;
				}

				// For example, a type whose enum value is 3 is placed at row 3, column 0.
				int position = (int)sidebarComponentType;
				newSidebar?.SetCellView(position, 0, component);

				// The position is recorded even when no sidebar was registered for it, in which
				// case the component stays detached.
				component.SidebarPosition = sidebarPos;
			}
			catch(Exception e)
			{
				// Errors are logged rather than thrown, so one failing component doesn't stop the
				// loop over the rest.
				XLog.Error(e);
			}
		}
	}
}

/*
 * Maps each SidebarComponentType to a component class, creates one instance per type on demand,
 * and places it in the left or right SidebarView that the SidebarModel names. Sidebar views are
 * made with CreateSidebarView and remembered by position. A SidebarModel property change whose
 * name ends in "Position" schedules a re-placement pass 500 ms later on the UI thread, and
 * UpdateNow runs that pass at once. A component's row number equals its type's enum value, and its
 * SidebarPosition records where it was last placed, so placements that have not changed are
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using XLib;
using XLib.Drawing;
using XLib.Views;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.Resources;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.BlindsDisplay;

using BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components;


namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars
{
    public class SidebarManager : XObject
    {
        private readonly SidebarModel _sidebarModel;
        private readonly XPagesViewModel _controlsViewModel;
        private readonly XLayoutView _sidebarsParentView;

        /// <summary>
        /// One view per position; calling CreateSidebarView again for the same position replaces
        /// the stored view.
        /// </summary>
        private readonly Dictionary<SidebarPosition, SidebarView> _sidebars = new Dictionary<SidebarPosition, SidebarView>();

        private readonly Dictionary<SidebarComponentType, Type> _sidebarComponentTypes = new Dictionary<SidebarComponentType, Type>();
        /// <summary>
        /// Instances persist across position changes, so moving a component between sidebars reuses
        /// it.
        /// </summary>
        private readonly Dictionary<SidebarComponentType, SidebarComponent> _sidebarComponents = new Dictionary<SidebarComponentType, SidebarComponent>();

        private readonly XDelayedTask _delayedOnComponentPositionChanged;


        public SidebarManager (XPagesViewModel controlsViewModel, XLayoutView sidebarsParentView)
        {
            _sidebarModel = controlsViewModel.BlindsModel.SidebarModel;
            _controlsViewModel = controlsViewModel;
            _sidebarsParentView = sidebarsParentView;
            
            Register(typeof(PrizesAndPlayersSideComp), SidebarComponentType.PrizesAndPlayers);
            Register(typeof(PrizePoolSideComp), SidebarComponentType.PrizePool);
            // Custom1 and Custom2 share one class; UpdateComponentPosition constructs them with
            // their own type value.
            Register(typeof(CustomSideComp), SidebarComponentType.Custom1);
            Register(typeof(PlayersAvgStackSideComp), SidebarComponentType.PlayersAvgStack);
            Register(typeof(TimeToNextBreakSideComp), SidebarComponentType.TimeToNextBreak);
            Register(typeof(CustomSideComp), SidebarComponentType.Custom2);
            Register(typeof(ChipSetSideComp), SidebarComponentType.ChipSet);
            Register(typeof(HandRankingsSideComp), SidebarComponentType.HandRankings);
            Register(typeof(CallTheClockSideComp), SidebarComponentType.CallTheClock);
            Register(typeof(LogoSideComp), SidebarComponentType.Logo);

            _sidebarModel.PropertyChanged += _sidebarModel_PropertyChanged;

            _delayedOnComponentPositionChanged = new XDelayedTask(action: OnComponentPositionChanged, delay: 500, runOnUIThread: true);
        }
        

        public SidebarView CreateSidebarView (SidebarPosition sidebarPosition)
        {
            var sidebarView = new SidebarView(sidebarPosition);
            sidebarView.FillParent = true;
            sidebarView.BorderColor = Theme.MainBorderColor;
            
            // The left sidebar gets a border on its right edge and the right sidebar one on its
            // left edge. Any other position is logged, yet its view is still created and stored.
            if (sidebarPosition == SidebarPosition.Left)
            {
                sidebarView.Borders = new XThickness(0, 0, 1, 0);
            }
            else if (sidebarPosition == SidebarPosition.Right)
            {
                sidebarView.Borders = new XThickness(1, 0, 0, 0);
            }
            else
            {
                XLog.InternalError($"Unsupported sidebarPosition {sidebarPosition}");
            }

            _sidebars[sidebarPosition] = sidebarView;

            return sidebarView;
        }


        public void UpdateNow ()
        {
            // Runs the placement pass now instead of waiting for the 500 ms delay.
            _delayedOnComponentPositionChanged.RunNow();
        }
        
        private void Register ([DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors)] Type typeofSideComp, SidebarComponentType sideCompType)
        {
            if (!XLog.AssertArgumentNotNull(typeofSideComp, "typeofSideComp", "Register"))
                return;
            // A type that does not derive from SidebarComponent is not registered. A duplicate key
            // only trips the assertion; the later type still overwrites the earlier one.
            if (!XLog.Assert(typeofSideComp.IsSubclassOf(typeof(SidebarComponent)), "Register", "Register"))
                return;

            XLog.Assert(!_sidebarComponentTypes.ContainsKey(sideCompType), "Register", "Register");

            _sidebarComponentTypes[sideCompType] = typeofSideComp;
        }

        private void _sidebarModel_PropertyChanged (Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.EndsWith("Position"))
                _delayedOnComponentPositionChanged.Start();
        }

        private void OnComponentPositionChanged ()
        {
            // Suspending the shared parent lets every move in this pass lay out once.
            _sidebarsParentView.SuspendLayout();

            // Only registered types are visited.
            foreach (var sidebarCompType in _sidebarComponentTypes.Keys)
            {
                UpdateComponentPosition(sidebarCompType);
            }

            _sidebarsParentView.ResumeLayout();
        }

        private void UpdateComponentPosition (SidebarComponentType sideCompType)
        {
            if (sideCompType == SidebarComponentType.None)
                return;

            try
            {
                var sideCompPosition = _sidebarModel.GetComponentPosition(sideCompType);

                _sidebarComponents.TryGetValue(sideCompType, out var sidebarComponent);
                if (sidebarComponent == null)
                {
                    var sideCompTypeActual = _sidebarComponentTypes[sideCompType];
                    // Types whose enum name starts with "Custom" receive their own type value. All
                    // others go through Activator with the view model as the only constructor
                    // argument.
                    if (sideCompType.ToString().StartsWith("Custom"))
                    {
                        sidebarComponent = new CustomSideComp(sideCompType, _controlsViewModel);
                    }
                    else
                    {
                        sidebarComponent = (Activator.CreateInstance(sideCompTypeActual, _controlsViewModel) as SidebarComponent);
                    }
                    _sidebarComponents[sideCompType] = sidebarComponent;
                }

                // If no instance could be made and the component is not meant to be shown, the
                // method returns without logging. Otherwise the assertion below logs and returns.
                if (sidebarComponent == null)
                {
                    if (sideCompPosition == SidebarPosition.None)
                    {
                        return;
                    }
                }

                if (!XLog.AssertNotNull(sidebarComponent, "sidebarComponent", "UpdateComponentPosition"))
                    return;

                SidebarView newSidebar;
                if (sideCompPosition == SidebarPosition.None)
                {
                    newSidebar = null;
                }
                else
                {
                    _sidebars.TryGetValue(sideCompPosition, out newSidebar);
                }
                
                // If the recorded position is unchanged and the target sidebar already holds the
                // component, nothing is done. If the assertion fails, the code falls through and
                // reinserts the component.
                if (sidebarComponent.SidebarPosition == sideCompPosition)
                {
                    if (XLog.Assert((newSidebar == null) || newSidebar.Contains(sidebarComponent), "UpdateComponentPosition", "UpdateComponentPosition"))
                        return;
                }

                // The component is detached and marked None before it is inserted at the new
                // place.
                if (sidebarComponent.Parent != null)
                {
                    sidebarComponent.Parent.Remove(sidebarComponent);
                    sidebarComponent.SidebarPosition = SidebarPosition.None;
                }

                // The row is fixed by type, so an enum value of 3 always lands in row 3, whichever
                // other components are present.
                var rowNum = (Int32)sideCompType;
                if (newSidebar != null)
                {
                    // If no view exists for the target position, the component stays detached but
                    // still records that position.
                    newSidebar.SetCellView(rowNum, 0, sidebarComponent);
                }
                sidebarComponent.SidebarPosition = sideCompPosition;
            }
            catch (Exception exc)
            {
                // The try covers one type, so a failure is logged and the pass moves on to the
                // next type.
                XLog.Error(exc);
            }
        }
    }
}

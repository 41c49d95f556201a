using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.EditSchedule;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule;
using XLib;
using XLib.Services;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney
{
   /// <summary>
   /// Page that shows the blinds schedule; internal schedules are view-only, others can have levels
   /// and breaks added, deleted and moved.
   /// </summary>
   public partial class BlindsSchedulePage : XPageBaseView
   {
      private XBlindSchedule _schedule = null;
      private XBlindListView _blindListView = null;
      private XEditBlindView _editBlindView = null;
      private XEditBreakView _editBreakView = null;
      private XScheduleInfoView _scheduleInfoView = null;
      private XTableLayoutView _mainLayout = null;
      private XView _btnDeleteBlindLevel = null;
      private XView _btnAddBlindLevel = null;
      private XView _btnAddBreak = null;

      public BlindsSchedulePage( XPageViewType pageViewType, XPagesViewModel pagesViewModel )
         : base( pageViewType, pagesViewModel )
      {
         Title = "Blinds Schedule";
         BlindsModel.BlindUpdatedEvent += BlindsModel_BlindUpdatedEvent;
         BlindsModel.BlindAddedRemovedEvent += BlindsModel_BlindAddedRemovedEvent;

         // Re-syncs the list when the setting for using the schedule's level lengths changes; the
         // list may not exist yet.
         Bind( BlindsModel, nameof(BlindsModel.UseLevelLengthsFromSchedule), () =>
         {
            _blindListView?.SyncBlindsList();
         } );

         // Both cells show a loading message until the list and item views are built on first
         // appearance.
         _mainLayout = new XTableLayoutView( "MainLayout", 1, 2 );
         _mainLayout.SetCellView( 0, 0, Theme2.LoadingMessage() );
         _mainLayout.SetCellView( 0, 1, Theme2.LoadingMessage() );
         _mainLayout.SetColumnWidths( 2, 3 );

         _btnDeleteBlindLevel = ButtonBar.NewSmallImageButton("Delete", "TrashAlt.png", _btnDeleteBlindLevel_Click );
         _btnAddBlindLevel = ButtonBar.NewImageButton("#Add", "Level", true, _btnAddBlindLevel_Click, "ic_add_black_36dp.png");
         _btnAddBreak = ButtonBar.NewImageButton("#AddBreak", "Break", true, _btnAddBreak_Click, "ic_add_black_36dp.png");

         ContentView = _mainLayout;
      }

      protected override void OnFirstAppearanceBackgroundThread()
      {
         // Create the blind list view on the main thread
         XObject.RunOnUIThreadAndWait( CreateBlindsListView );

         // Pause to allow the rest of the UI to become visible.
         // Note: pausing on the UI thread is too long, instead pausing here in the background.
         Pause();

         // Create the rest of the item views on the main thread
         XObject.RunOnUIThreadAndWait( CreateItemViews );

         // Posted rather than run inline, so it runs after CreateItemViews; ShowSelectedSchedule
         // then finds _scheduleInfoView set and fills the item pane and button bar.
         XObject.PostToUIThread( () =>
         {
            ShowSelectedSchedule();
            EnsureBlindSelected();
         } );
      }

      // Called when a blind was changed from the UI or internally
      private void BlindsModel_BlindUpdatedEvent( object sender, XBlindEventArgs e )
      {
         if( !XLog.AssertNotNull( _blindListView, nameof(_blindListView), "BlindsModel_BlindUpdatedEvent" ) ) return;

         // Events that arrive before the first ShowSelectedSchedule are ignored.
         if( _schedule == null ) return;  // Not yet visible

         // Adding or removing a break changes the list items, so it gets the same full resync and
         // reselection as adding or deleting a level.
         if( e.BreakAddedRemoved )
         {
            OnBreakAddedRemoved( e.Level );
            return;
         }

         // Update the time remaining list items and the time remaining text for the selected item view
         _blindListView.SyncBlindsList();
      }

      // Called when a blind is added or deleted from the UI or internally
      private void BlindsModel_BlindAddedRemovedEvent( object sender, XBlindEventArgs e )
      {
         if( !XLog.AssertNotNull( _schedule, nameof(_schedule), "BlindsModel_BlindAddedRemovedEvent" ) ) return;

         // Update the time remaining list items and the time remaining text for the selected item view
         OnBreakAddedRemoved( e.Level );
      }

      private void OnBreakAddedRemoved(int level)
      {
         if( _blindListView == null ) return;

         // Suppress visual changes until all items are shown
         SuspendLayout();
         // The list is synced first so the level to select exists in it.
         _blindListView.SyncBlindsList();
         _blindListView.SelectBlindLevel( level, true );

         // Update the button hints
         UpdateButtonState();

         ResumeLayout();
      }

      private void _btnDeleteBlindLevel_Click()
      {
         if( _blindListView == null ) return;

         if( !XLog.AssertNotNull( _schedule, nameof(_schedule), "_btnDeleteBlindLevel_Click" ) ) return;
         if( _blindListView.SelectedBlindsItemType == BlindsItemType.Level )
         {
            // The last remaining level can never be deleted.
            if( !XLog.Assert( _schedule.BlindsCount > 1, nameof(_btnDeleteBlindLevel_Click), "_btnDeleteBlindLevel_Click" ) ) return;
         }

         XBlind selectedBlind = _blindListView.SelectedBlind;
         if( selectedBlind == null ) return;

         // Suppress visual changes until all items are shown
         SuspendLayout();

         if( _blindListView.SelectedBlindsItemType == BlindsItemType.Level )
         {
            // Level 1 has no level before it, so its deletion keeps the break flag off and level 1
            // stays selected, now holding the level that followed.
            if( selectedBlind.Level == 1 )
            {
               BlindsModel.DeleteBlind( selectedBlind.Level, false );
               _blindListView.SelectBlindLevel( 1, false );
            }
            else
            {
               // When the previous level has no break, the model is told so through the second
               // argument; afterwards the previous level is selected.
               bool deleteLevelForBreak = !BlindsModel.BlindSchedule.GetBlind( selectedBlind.Level-1 ).HasBreak;
               BlindsModel.DeleteBlind( selectedBlind.Level, deleteLevelForBreak );
               _blindListView.SelectBlindLevel( selectedBlind.Level-1, false );
            }
         }
         else if( _blindListView.SelectedBlindsItemType == BlindsItemType.Break )
         {
            // A break is removed by clearing the break flag on its blind, keeping its length.
            BlindsModel.UpdateBlindBreak( selectedBlind.Level, false, selectedBlind.BreakLength );
            _blindListView.SelectBlindLevel( selectedBlind.Level, false );
         }

         // Finished modifying the UI 
         ResumeLayout();
      }

      public override void OnNavigatingBack()
      {
         base.OnNavigatingBack();
         // Saves on leaving so edits made on this page are not lost.
         BlindsModel.SaveCurrentScheduleImmediately( false );
      }

      private void ShowSelectedSchedule()
      {
         if( _blindListView == null ) return;

         _schedule = BlindsModel.BlindSchedule;

         // Suppress visual changes until all items are shown
         SuspendLayout();

         _blindListView.Schedule = _schedule;
         _blindListView.EnableItemSelection = !InViewMode;
         _blindListView.DefaultLevelLength = BlindsModel.LevelMinutes;

         // Show the schedule view and selected item and update the button state
         if( _scheduleInfoView != null )
         {
            // Note: Must be done last, because selection causes sending of updated
            // tournament state to other devices, which causes this code to be run
            // again on the other device.

            InitButtonBar();

            ShowSelectedItemView();
            _scheduleInfoView.Schedule = _schedule;
         }

         // Finished modifying the UI 
         ResumeLayout();
      }

      private void ShowSelectedItemView()
      {
         if( _blindListView == null || _editBlindView == null || _editBreakView == null ) return;

         // Suppress visual changes until all items are shown
         SuspendLayout();

         XView itemView;
         if( InViewMode )
         {
            // Show the schedule view that accompanies the blinds view in view mode
            itemView = _scheduleInfoView;
         }
         else if( _blindListView.SelectedBlindsItemType == BlindsItemType.Level )
         {
            _editBlindView.ShowBlind( _schedule, _blindListView.SelectedBlind );
            itemView = _editBlindView;
         }
         else if( _blindListView.SelectedBlindsItemType == BlindsItemType.Break )
         {
            _editBreakView.ShowBreak( _blindListView.SelectedBlind );
            itemView = _editBreakView;
         }
         else
         {
            itemView = null;  // Nothing to show
         }

         _mainLayout.SetCellView( 0, 1, itemView );

         UpdateButtonState();

         // Finished modifying the UI 
         ResumeLayout();
      }

      #region Event handlers for UI actions

      private void _editBreakView_RequestMoveBreakUp()
      {
         // Suppress visual changes until all items are shown
         SuspendLayout();

         XBlind selectedBlind = _blindListView.SelectedBlind;

         BlindsModel.MoveBreakToPreviousLevel( selectedBlind );
         // The break now belongs to the previous level; the list is told to select it there.
         _blindListView.SelectBlindLevel( selectedBlind.Level-1, true );

         ResumeLayout();  // Finished modifying the UI 
      }

      private void _editBreakView_RequestMoveBreakDown()
      {
         // Suppress visual changes until all items are shown
         SuspendLayout();

         XBlind selectedBlind = _blindListView.SelectedBlind;

         BlindsModel.MoveBreakToNextLevel( selectedBlind );
         _blindListView.SelectBlindLevel( selectedBlind.Level+1, true );

         ResumeLayout();  // Finished modifying the UI 
      }

      #endregion Event handlers for UI actions
   }
}

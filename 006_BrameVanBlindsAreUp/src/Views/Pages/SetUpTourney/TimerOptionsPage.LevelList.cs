/*
 * Builds the hidden list of level lengths for the timer options page, and picking an entry sets
 * the model's level length in minutes.
 */
using System;
using System.ComponentModel;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney
{
  public partial class TimerOptionsPage : XPageBaseView
  {

    /// <summary>
    /// The list starts with two entries given in seconds and then adds each value from LevelLengths
    /// in minutes, starting hidden.
    /// </summary>
    void CreateLevelListView()
    {
      _listView = new XListView ();
      _listView.BackColor = BrameVan.BlindsAreUp.Theme.ControlsBackColorDark;
      _listView.Padding = new XThickness (0, 1);
      _listView.Visible = false;
      _listView.ItemSelected += _listView_ItemSelected;

      AddLevelLengthAsSeconds (5);
      AddLevelLengthAsSeconds (10);

      foreach (int minutes in Models.XBlindLists.LevelLengths)
      {
        AddLevelLength (minutes);
      }

      _pageLayout.SetCellView (0, 0, _listView);
    }

    /// <summary>
    /// Reads the item's LevelLength property and ignores selections made while the page is loading,
    /// as well as values of zero or less.
    /// </summary>
    private void _listView_ItemSelected(object sender, XViewUIEventArgs e)
    {
      if (_loading)
      {
        return;
      }
      if (!XLog.AssertNotNull (e.View, "e.View"))
      {
        return;
      }

      float levelMinutes = e.View.FloatProperty ("LevelLength", 0);
      if (!XLog.Assert (levelMinutes > 0))
      {
        return;
      }

      BlindsModel.LevelMinutes = levelMinutes;
    }
  }
}

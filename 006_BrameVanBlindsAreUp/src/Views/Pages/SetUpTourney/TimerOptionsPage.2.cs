using System;
using System.ComponentModel;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Timers;
using XLib;
using XLib.Drawing;
using XLib.Views;
using XLib.Views.GestureDetection;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney
{
  public partial class TimerOptionsPage : XPageBaseView
  {
    public TimerOptionsPage (ViewModels.XPagesViewModel controlsViewModel) : base ("TimerOptionsPage", controlsViewModel)
    {
      // Suppresses OnPropertyChanged while the constructor sets the override from the model, so
      // that initial value is not written back to it.
      _loading = true;
      Title = "Timer Options";      

      BlindsModel.PropertyChanged += BlindsModel_PropertyChanged;      
      // The page property is the inverse of the model flag; both directions are kept in step in
      // OnPropertyChanged and BlindsModel_PropertyChanged.
      OverrideScheduleLevelLength = !BlindsModel.UseLevelLengthsFromSchedule;

      _pageLayout = new XTableLayoutView ();

      _pageLayout.SetCellView (0, 0, Theme2.LoadingMessage());
      _pageLayout.SetCellView (0, 1, Theme2.LoadingMessage());

      _pageLayout.SetColumnWidths (new float[] { 4, 6 });
      ContentView = _pageLayout;
      _loading = false;

      UpdateViewState ();
    }    

    public override void OnAppearing ()
    {
      base.OnAppearing ();
      if (!IsFirstAppearance)
      {
        UpdateViewState ();
      }
    }

    protected override void OnFirstAppearanceBackgroundThread ()
    {
      XObject.RunOnUIThreadAndWait(CreateLevelListView);

      Pause ();
      XObject.RunOnUIThreadAndWait(CreateOptionsView);

      XObject.PostToUIThread (UpdateViewState);
    }

    void UpdateViewState()
    {
      SelectLevelLength ();
      UpdateOptionsView ();
    }

    void CreateLevelListView()
    {
      _listView = new XListView ();
      _listView.BackColor = BrameVan.BlindsAreUp.Theme.ControlsBackColorDark;
      _listView.Padding = new XThickness (0, 1);
      _listView.Visible = false;
      _listView.ItemSelected += _listView_ItemSelected;

      // 5 and 10 seconds are stored as fractions of a minute, for example 5 / 60 ≈ 0.0833.
      AddLevelLengthAsSeconds (5);
      AddLevelLengthAsSeconds (10);

      foreach (int minutes in Models.XBlindLists.LevelLengths)
      {
        AddLevelLength (minutes);
      }

      _pageLayout.SetCellView (0, 0, _listView);
    }

    private void _listView_ItemSelected(object sender, XViewUIEventArgs e)
    {
      // Ignores the selection that SelectLevelLength makes itself, so syncing the list from the
      // model never writes back to it.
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

    void AddLevelLengthAsSeconds(int seconds)
    {
      float minutes = (float)seconds / 60;
      AddLevelLength (minutes);
    }

    void AddLevelLength(float minutes)
    {
      var view = new XTextView (ItemText (minutes));
      view.MarginsAll = 1;
      view.WidthFillParent = true;
      view.FontSize = DefaultFontSize * 1.33f;
      int padding = (int)(FontSize / 2f);
      view.Padding = new XThickness (padding, padding, 0, padding);
      view.SetProperty ("LevelLength", minutes);
      _listView.Add (view);
    }

    string ItemText(float minutes)
    {
      return XLevelLength.FormatLength (minutes);
    }

    void SelectLevelLength()
    {
      if (_loading || _listView == null)
      {
        return;
      }

      SelectLevelLength (BlindsModel.LevelMinutes);
      _listView.ScrollSelectedItemIntoView ();
    }

    void SelectLevelLength(float minutes)
    {
      // Blocks the ItemSelected echo while the selection is set from code; finally restores the
      // flag even on the early return.
      _loading = true;
      try
      {
        foreach (XView view in _listView.ChildViews)
        {
          float levelMinutes = view.FloatProperty ("LevelLength", 0);
          // Tolerance match, because the second-based lengths are inexact floats.
          if (Math.Abs(minutes - levelMinutes) < 0.001)
          {
            _listView.SelectItem (view);
            return;
          }
        }

        // Reached only when no item matches; the previous selection is left as it was.
        XLog.InternalError ("Level Length {0} not found in list.", minutes);
      }
      finally
      {
        _loading = false;
      }
    }

    bool OverrideScheduleLevelLength
    {
      get { return GetBool (false, "OverrideScheduleLevelLength"); }
      set { Set (value, "OverrideScheduleLevelLength"); }
    }

    void CreateOptionsView()
    {
      XTextView textOverrideLevelLength = Theme2.Heading("Override Level Length");

      _chkOverrideScheduleLevelLength = Theme2.Checkbox("Override all Level Lengths");
      _chkOverrideScheduleLevelLength.Margins = _chkOverrideScheduleLevelLength.Margins.WithLeftSetTo(9);
      _chkOverrideScheduleLevelLength.BindToSource("Checked", this, "OverrideScheduleLevelLength");

      _txtOverrideLevelLengthsInfo = Theme2.Text();

      XView headingAdditionalOptions = Theme2.HeadingDivider("Additional Options");

      _chkPauseAfterEveryLevel = Theme2.Checkbox("Pause after every Level");
      _chkPauseAfterEveryLevel.Margins = _chkOverrideScheduleLevelLength.Margins.WithLeftSetTo(9);
      _chkPauseAfterEveryLevel.BindToSource("Checked", BlindsModel, "PauseAfterEveryLevel");

      XLinearLayoutView panel = new XLinearLayoutView ();
      panel.VerticalScrolling = true;
      panel.Borders = new XThickness(1, 0, 0, 0);
      panel.BorderColor = BrameVan.BlindsAreUp.Theme.LightBorderColor;

      panel.Add (textOverrideLevelLength);
      panel.Add (_chkOverrideScheduleLevelLength);
      panel.Add (_txtOverrideLevelLengthsInfo);

      panel.Add (headingAdditionalOptions);
      panel.Add (_chkPauseAfterEveryLevel);

      panel.Add (BrameVan.BlindsAreUp.Theme2.EndOfPageBorder());      

      UpdateOptionsView ();
      _pageLayout.SetCellView (0, 1, panel);
    }    

    void UpdateOptionsView()
    {
      if (_txtOverrideLevelLengthsInfo == null)
      {
        return;
      }

      bool overrideLevelLengths = OverrideScheduleLevelLength;
      bool hasLevelLengths = BlindsModel.BlindSchedule.HasLevelLengths;
      // The length list is shown only when a single page-wide length applies: override on, or the
      // schedule missing level lengths or a first-level length.
      bool visible = overrideLevelLengths || !BlindsModel.BlindSchedule.HasLevelLengths || !BlindsModel.BlindSchedule.HasFirstLevelLength;
      
      if (OverrideScheduleLevelLength || !BlindsModel.BlindSchedule.HasFirstLevelLength)
      {
        _txtOverrideLevelLengthsInfo.Text = "    From Level 1)  " + XLevelLength.FormatLength (BlindsModel.LevelMinutes);
        _txtOverrideLevelLengthsInfo.Visible = true;
      }
      else
      {
        _txtOverrideLevelLengthsInfo.Text = "";
        _txtOverrideLevelLengthsInfo.Visible = false;
      }

      _chkOverrideScheduleLevelLength.Visible = hasLevelLengths;
      _listView.Visible = visible;
    }

    protected override void OnPropertyChanged (string propertyName)
    {
      base.OnPropertyChanged (propertyName);
      if (_loading)
      {
        return;
      }

      if (propertyName == "OverrideScheduleLevelLength")
      {
        BlindsModel.UseLevelLengthsFromSchedule = !OverrideScheduleLevelLength;
        UpdateOptionsView ();
      }
    }

    private void BlindsModel_PropertyChanged (object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "UseLevelLengthsFromSchedule")
      {
        // Guarded so that mirroring the model value into the page property does not write it back
        // to the model again.
        _loading = true;
        OverrideScheduleLevelLength = !BlindsModel.UseLevelLengthsFromSchedule;
        UpdateOptionsView ();
        _loading = false;
      }
      else if (e.PropertyName == "LevelMinutes")
      {
        SelectLevelLength ();
        UpdateOptionsView ();
      }
    }

    bool _loading;
  }
}

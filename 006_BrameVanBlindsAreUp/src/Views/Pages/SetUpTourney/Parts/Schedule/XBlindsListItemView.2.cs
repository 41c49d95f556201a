/*
 * Shows one entry of the blinds list, either a blind level or a break, built from the assigned
 * XBlind, the item type and the level length. Changing ItemType rebuilds the second cell and the
 * back colour. Setting Blind or changing LevelLength re-runs UpdateBlindValues, which fills in the
 * texts and the length display. Both update paths are wrapped in SuspendLayout and ResumeLayout.
 */
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule
{
  //===========================================================================
  // Represents a single Item in the Schedule (Poker Blinds) list
  public partial class XBlindsListItemView : XTableLayoutView
  {
    public string InternalName()
    {
      return InternalName(ItemType, Blind.Level);
    }

    /// <summary>
    /// Builds a key from the item type and level, for example BlindsItemType.Level with level 3
    /// gives "#Level_3".
    /// </summary>
    public static string InternalName(BlindsItemType blindsItemType, int level)
    {
      return "#"+blindsItemType.ToString()+"_"+level.ToString();
    }

    protected override void OnPropertyChanged(string propertyName)
    {
      base.OnPropertyChanged(propertyName);
    }

    public XBlind Blind
    {
      get {
        // Blind is stored through the base property store rather than a field, and setting it
        // always refreshes the display, even when the value is unchanged.
        return GetProperty<XBlind>("Blind");
      }
      set {
        SetProperty("Blind", value);
        UpdateBlindValues();
      }
    }

    public BlindsItemType ItemType
    {
      get {
        return _blindsItemType;
      }
      set {
        if (_blindsItemType != value)
        {
          _blindsItemType = value;
          OnBlindsItemTypeChanged();
        }
      }
    }

    public float LevelLength
    {
      get {
        return _levelLength;
      }
      set {
        if (_levelLength != value)
        {
          _levelLength = value;
          UpdateBlindValues();
        }
      }
    }

    /// <summary>
    /// Level items show the blinds text and length, and break items show the break layout. Any
    /// other type clears the cell and hides both the level number and the length. The break branch
    /// leaves the level number and length visibility to UpdateBlindValues.
    /// </summary>
    public void OnBlindsItemTypeChanged()
    {
      SuspendLayout();

      if (ItemType == BlindsItemType.Level)
      {
        _txtLevel.Visible       = true;
        SetCellView(0, 1, _txtBlinds);
        _layoutLevelLength.Visible = true;
      }
      else if (ItemType == BlindsItemType.Break)
      {
        SetCellView(0, 1, _layoutBreak);
      }
      else
      {
        _txtLevel.Visible = false;
        SetCellView(0, 1, null);
        _layoutLevelLength.Visible = false;
      }

      UpdateItemBackColor();
      ResumeLayout();
    }

    public void UpdateItemBackColor()
    {
      if (ItemType == BlindsItemType.Break)
        BackColor = System.Drawing.Color.WhiteSmoke;
      else
        BackColor = System.Drawing.Color.White;
    }

    public void UpdateBlindValues()
    {
      var blind = Blind;
      // Nothing is shown until a blind is assigned, so the order in which Blind, ItemType and
      // LevelLength are set does not matter.
      if (blind == null) return;

      SuspendLayout();
      _txtLevel.Text = blind.Level.ToString()+")";

      if (ItemType == BlindsItemType.Level)
      {
        // When the blind has an ante, it goes on a second line below the small and big blinds.
        if (blind.HasAnte)
          _txtBlinds.Text = blind.FormattedSmallBigBlindsText+"\n"+blind.FormattedAnteText;
        else
          _txtBlinds.Text = blind.FormattedSmallBigBlindsText;

        _txtBlinds.RequiresLayout();
      }
      else if (ItemType == BlindsItemType.Break && XLog.Assert(blind.HasBreak))
      {
        // Indefinite breaks hide the length and collapse the level number. Custom breaks show
        // "Custom" plus a length. Plain breaks show only the length.
        if (blind.BreakLengthIsIndefinite)
        {
          _txtLevel.Visible = false;
          _txtLevel.GoneWhenNotVisible = true;
          _txtBreakType.Text = "Indefinite";
          _txtBreakType.Visible = true;
          _layoutLevelLength.Visible = false;
        }
        else if (blind.BreakLengthIsCustom)
        {
          _txtLevel.Visible = false;
          _txtLevel.GoneWhenNotVisible = false;
          _txtBreakType.Text = "Custom";
          _txtBreakType.Visible = true;
          _layoutLevelLength.Visible = true;
        }
        else
        {
          _txtLevel.Visible = false;
          _txtLevel.GoneWhenNotVisible = false;
          _txtBreakType.Text = "";
          _txtBreakType.Visible = false;
          _layoutLevelLength.Visible = true;
        }
      }
      else
      {
        XLog.InternalError("Unsupported: ItemType='{0}' HasBreak={1}", 
          ItemType, blind.HasBreak);

        SetCellView(0, 1, null);
      }

      // A LevelLength of -1 hides the length display altogether.
      if (LevelLength == -1)
      {
        _layoutLevelLength.Visible = false;
      }
      else
      {
        // This is true when the length comes from the blind itself (a level with its own length or
        // a custom break). That length is drawn bold and black, and any other length is drawn
        // normally in dim gray.
        var showGreyed = (ItemType == BlindsItemType.Level && blind.HasLevelLength) ||
                          (ItemType == BlindsItemType.Break && blind.BreakLengthIsCustom);

        _layoutLevelLength.Visible = true;
        // Lengths under one minute are shown in whole seconds; for example 0.5 gives (int)(0.5*60)
        // = "30" with "secs", and 0.25 gives "15".
        if (LevelLength < 1)
        {
          _txtLevelLength.Text = ((int) (LevelLength * 60)).ToString();
          _txtLabelMins.Text = "secs";
        }
        else
        {
          _txtLevelLength.Text = LevelLength.ToString();
          // Exactly 1 reads "1 min"; 2.5 reads "2.5 mins".
          _txtLabelMins.Text = (LevelLength == 1) ? "min" : "mins";
        }

        _txtLevelLength.Font.Bold = showGreyed;
        _txtLevelLength.ForeColor = showGreyed ? System.Drawing.Color.Black : System.Drawing.Color.DimGray;
        _txtLabelMins.ForeColor = showGreyed ? System.Drawing.Color.Black : System.Drawing.Color.DimGray;
      }

      ResumeLayout();
    }
  } // class XBlindsListItemView
} // namespace

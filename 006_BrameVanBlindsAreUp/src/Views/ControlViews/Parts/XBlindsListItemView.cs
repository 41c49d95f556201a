/*
 * One row of the blind list, showing either a level's blinds and ante or a break, plus a length
 * column. ItemType rearranges the row's cells through OnBlindsItemTypeChanged, while assigning
 * Blind or ShowLevelLengthAs refreshes the texts through UpdateBlindValues. UpdateBlindValues
 * reads the current ItemType, so the type has to be set before the blind.
 */
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Models;


namespace BrameVan.BlindsAreUp.Views.ControlViews.Parts
{
	public enum BlindsItemType { None, Level, Break }

	public partial class XBlindsListItemView : XTableLayoutView
	{

		public string InternalName()
		{
			return InternalName(ItemType, Blind.Level);
		}

		public static string InternalName(BlindsItemType blindsItemType, int level)
		{
			// Joins the enum name and the level, so the level row for level 3 is named "#Level_3"
			// and its break row "#Break_3".
			return "#" + blindsItemType + "_" + level;
		}

		//
		//	Properties
		//
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
		}

		public XBlind Blind
		{
			get
			{
				return GetProperty<XBlind>("Blind", null);
			}
			set
			{
				// There is no equality check, so every assignment redraws, even with the same
				// blind.
				SetProperty("Blind", value);
				UpdateBlindValues();
			}
		}

		public BlindsItemType ItemType
		{
			get
			{
				return _blindsItemType;
			}
			set
			{
				if(_blindsItemType != value)
				{
					_blindsItemType = value;
					OnBlindsItemTypeChanged();
				}
			}
		}

		public float ShowLevelLengthAs
		{
			get
			{
				return _showLevelLengthAs;
			}
			set
			{
				if(_showLevelLengthAs != value)
				{
					_showLevelLengthAs = value;
					UpdateBlindValues();
				}
			}
		}


		//
		//	Methods
		//
		public void OnBlindsItemTypeChanged()
		{
			SuspendLayout();

			if (ItemType == BlindsItemType.Level)
			{
				BackColor = System.Drawing.Color.White;
				_txtLevel.Visible = true;
				SetCellView(0, 1, _txtBlinds);
				_layoutLevelLength.Visible = true;
			}
			else if (ItemType == BlindsItemType.Break)
			{
				BackColor = System.Drawing.Color.WhiteSmoke;
				// Break rows only swap the cell view here; the visibility of the level text and
				// the length column is settled in UpdateBlindValues.
				SetCellView(0, 1, _layoutBreak);
			}
			else
			{
				BackColor = System.Drawing.Color.White;
				_txtLevel.Visible = false;
				SetCellView(0, 1, null);
				_layoutLevelLength.Visible = false;
			}

			ResumeLayout();
		}

		public void UpdateBlindValues()
		{
			XBlind blind = Blind;
			if (blind == null) { return; }

			SuspendLayout();

			_txtLevel.Text = blind.Level.ToString() + ")";

			//--
			if (ItemType == BlindsItemType.Level)
			{
				if(blind.HasAnte)
				{
					_txtBlinds.Text = blind.FormattedSmallBigBlindsText + "\n" + blind.FormattedAnteText;
				}
				else
				{
					_txtBlinds.Text = blind.FormattedSmallBigBlindsText;
				}
			}
			//--
			else if (ItemType == BlindsItemType.Break && XLog.Assert(blind.HasBreak))
			{
				if (blind.BreakLengthIsIndefinite)
				{
					_txtLevel.Visible = false;
					// Only indefinite breaks set GoneWhenNotVisible on the hidden level text; the
					// other break kinds reset it to false.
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
			//--
			else
			{
				XLog.InternalError("Unsupported: ItemType='{0}' HasBreak={1}", ItemType, blind.HasBreak);
				SetCellView(0, 1, null);
			}

			//--
			if (ShowLevelLengthAs == -1.0f)
			{
				_layoutLevelLength.Visible = false;
			}
			else
			{
				// Bold black is used only for a level row whose blind has its own length;
				// inherited lengths and break lengths are drawn in dim gray.
				bool useBoldFont = (blind.HasLevelLength && ItemType == BlindsItemType.Level);

				_layoutLevelLength.Visible = true;

				//--
				if (ShowLevelLengthAs < 1)
				{
					_txtLevelLength.Text = ((int)(ShowLevelLengthAs * 60)).ToString();
					_txtLabelMins.Text = "secs";
				}
				else
				{
					_txtLevelLength.Text = ShowLevelLengthAs.ToString();
					_txtLabelMins.Text = (ShowLevelLengthAs == 1) ? "min" : "mins";
				}

				_txtLevelLength.Font.Bold = useBoldFont;

				_txtLevelLength.ForeColor = useBoldFont ? System.Drawing.Color.Black : System.Drawing.Color.DimGray;
				_txtLabelMins.ForeColor = useBoldFont ? System.Drawing.Color.Black : System.Drawing.Color.DimGray;
			}

			ResumeLayout();
		}


	}
}

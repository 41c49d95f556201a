/*
 * Large readout of a single blind level, laid out as a one-column grid of auto-sized texts. The
 * public Update overloads store the blind, break flag and bottom message in fields and then call
 * the private Update, which rebuilds the rows from those fields; SingleLine does the same, reusing
 * the last stored values. Row weights share the height: level number 2, blinds 7 alone or 4 and 3
 * when the ante gets its own row, and message 2.
 */
using System;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Views;

namespace BrameVan.BlindsAreUp.Views.ControlViews.Parts
{
	public partial class XBlindsView : XTableLayoutView
	{

		//
		//	Construct and Initialize
		//
		public XBlindsView(string name = "XBlindsView")
			: base(name)
		{
			SuspendLayout();

			FillParent = true;

			_txtLevelNum = NewAutoSizeTextView();
			_txtBlinds = NewAutoSizeTextView();
			_txtAnte = NewAutoSizeTextView();
			_txtMessage = NewAutoSizeTextView();

			_txtMessage.TextAlign = XContentAlignment.MiddleCenter;

			// Runs before any blind is given, leaving an empty blinds text in the single cell.
			Update();
			ResumeLayout();
		}


		//
		//	Properties
		//
		public bool TextShadows
		{
			set
			{
				_txtBlinds.TextShadows = value;
				_txtAnte.TextShadows = value;
			}
		}

		public bool SingleLine
		{
			set
			{
				if(_singleLine != value)
				{
					_singleLine = value;
					Update();
				}
			}
		}


		//
		//	Overrides
		//
		protected override void OnFontChanged()
		{
			base.OnFontChanged();

			//--
			if (_txtBlinds != null)
			{
				_txtBlinds.Font.Bold = Font.Bold;
				_txtAnte.Font.Bold = Font.Bold;
			}
		}


		//
		//	Methods
		//
		private XAutoSizeTextView NewAutoSizeTextView()
		{
			return new XAutoSizeTextView();
		}

		public void Update(XBlind blind)
		{
			Update(blind, false, null);
		}

		public void Update(XBlind blind, bool showAsBreak)
		{
			Update(blind, showAsBreak, null);
		}

		public void Update(XBlind blind, string breakMessage)
		{
			Update(blind, false, breakMessage);
		}

		public void Update(XBlind blind, bool showAsBreak, string bottomMessage)
		{
			_blind = blind;
			_showAsBreak = showAsBreak;
			_bottomMessage = bottomMessage;

			Update();
		}

		private void Update()
		{
			SuspendLayout();
			try
			{

				// Resets to a single cell before each rebuild; rows are then filled from 0
				// downward.
				RowCount = 1;
				ColumnCount = 1;

				if (_blind == null)
				{
					_txtBlinds.Text = "";
					SetCellView(0, 0, _txtBlinds);
					this.SetRowWeight(0, 1);
					return;
				}

				//--
				string blindsText;
				// A break replaces the blinds text entirely, and single-line mode appends
				// FormattedAnteText to the same line whether or not the blind has an ante.
				if(_showAsBreak)
				{
					blindsText = "   BREAK   ";
				}
				else if(_singleLine)
				{
					blindsText = _blind.FormattedSmallBigBlindsText + " " + _blind.FormattedAnteText;
				}
				else
				{
					blindsText = _blind.FormattedSmallBigBlindsText;
				}

				_txtBlinds.Text = blindsText;
				_txtAnte.Text = _blind.FormattedAnteText;

				//
				//	Arrange the texts
				//
				int row = 0;

				if (_showLevelNum)
				{
					_txtLevelNum.Text = "Level " + _blind.Level;
					SetCellView(row, 0, _txtLevelNum);
					this.SetRowWeight(row, 2);
					row++;
				}

				//--------
				if (_showAsBreak || !_blind.HasAnte || _singleLine)
				{
					SetCellView(row, 0, _txtBlinds);
					this.SetRowWeight(row, 7);
					row++;
				}
				else
				{
					SetCellView(row, 0, _txtBlinds);
					this.SetRowWeight(row, 4);
					row++;

					SetCellView(row, 0, _txtAnte);
					this.SetRowWeight(row, 3);
					row++;
				}

				//--------
				if (! string.IsNullOrEmpty(_bottomMessage))
				{
					_txtMessage.Text = _bottomMessage;
					SetCellView(row, 0, _txtMessage);
					this.SetRowWeight(row, 2);
					row++;
				}
			}
			catch(Exception ex)
			{
				XLog.Error(ex);
			}
			finally
			{
				ResumeLayout();
			}
		}



		public void OnThemeColorsChanged()
		{
			_txtBlinds.ForeColor = Theme.BlindsDisplayTextColor;
			_txtAnte.ForeColor = Theme.BlindsDisplayTextColor;
			_txtMessage.ForeColor = Theme.BlindsDisplayLabelColor;
		}



	}
}

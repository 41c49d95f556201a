/*
 * Shows a schedule's name in bold and its description in a smaller font. Optionally, it also shows
 * a level-length and breaks summary followed by a divider. Assigning Schedule or calling
 * UpdateScheduleInfoView refreshes the texts, and a null schedule blanks them.
 */
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Models;

namespace BrameVan.BlindsAreUp.Views.ControlViews.Parts
{
	public partial class XScheduleInfoView : XLinearLayoutView
	{
		public XScheduleInfoView(bool showLevelLengthInfo = false)
		{
			_showLevelLengthInfo = showLevelLengthInfo;

			VerticalScrolling = true;
			Padding = new XThickness(6, 0);

			// The placeholder texts are replaced when the constructor ends by calling
			// UpdateScheduleInfoView.
			_txtScheduleName = new XTextView("[ScheduleName]");
			_txtScheduleName.Font.Bold = true;
			Add(_txtScheduleName);

			_txtScheduleDescription = new XTextView("[ScheduleDescription]");
			_txtScheduleDescription.FontSize = DefaultFontSize * 0.9f;
			Add(_txtScheduleDescription);

			Add(Theme.Divider());

			// The summary text and its divider exist only when this flag is set, so every later
			// use checks the flag first.
			if (_showLevelLengthInfo)
			{
				_txtLevelLengthInfo = new XTextView("");
				_txtLevelLengthInfo.FontSize = DefaultFontSize * 0.9f;

				_dividerLevelLengthInfo = Theme.Divider();

				Add(_txtLevelLengthInfo);
				Add(_dividerLevelLengthInfo);
			}

			// _schedule is still null here, so this call clears the placeholders.
			UpdateScheduleInfoView();
		}

		public XBlindSchedule Schedule
		{
			set
			{
				if (_schedule != value)
				{
					_schedule = value;
					UpdateScheduleInfoView();
				}
			}
		}

		public void UpdateScheduleInfoView()
		{
			if (_schedule == null)
			{
				_txtScheduleName.Text = "";
				_txtScheduleDescription.Text = "";

				if (_showLevelLengthInfo)
				{
					_txtLevelLengthInfo.Text = "";
					_txtLevelLengthInfo.Visible = false;
					_dividerLevelLengthInfo.Visible = false;
				}

				return;
			}

			_txtScheduleName.Text = _schedule.Name;
			_txtScheduleDescription.Text = _schedule.Description;

			if (_showLevelLengthInfo)
			{
				// The summary appears only if the schedule has its own level lengths or breaks;
				// the two info strings are joined by a blank line.
				if (_schedule.HasLevelLengths || _schedule.HasBreaks)
				{
					_txtLevelLengthInfo.Text = _schedule.GetLevelLengthsInfoString("This schedule")
						+ "\n\n" +
						_schedule.GetBreaksInfoString("This schedule");

					_txtLevelLengthInfo.Visible = true;
					_dividerLevelLengthInfo.Visible = true;
				}
				else
				{
					_txtLevelLengthInfo.Text = "";
					_txtLevelLengthInfo.Visible = false;
					_dividerLevelLengthInfo.Visible = false;
				}
			}
		}

	}
}

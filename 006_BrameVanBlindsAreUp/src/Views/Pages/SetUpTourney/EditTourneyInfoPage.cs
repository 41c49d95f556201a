/*
 * Shows the schedule's name and description in two edit boxes and writes user edits back.
 * UpdateScheduleInfo fills the boxes at start and on every schedule info change event from the
 * blinds model, with a guard flag set so the refill is not taken as an edit. An edit copies both
 * boxes into the schedule, sets its save flag and raises that same event, which then finds the
 * boxes already matching.
 */
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney;

/// <summary>
/// Edits the name and description of the current tournament settings (the blinds schedule). Each
/// edit goes straight into the schedule, which is then marked for saving.
/// </summary>
public class EditTourneyInfoPage : XPageBaseView
{
    readonly XBlindSchedule _schedule;
    readonly XTextEditView _txtName;
    readonly XTextEditView _txtDescription;
    /// <summary>
    /// True only while UpdateScheduleInfo writes into the boxes.
    /// </summary>
    bool _showingScheduleInfo;

    public EditTourneyInfoPage(XPageViewType pageType, XPagesViewModel pagesViewModel) : base(pageType, pagesViewModel)
    {
        Title = "Tournament Info";

        _schedule = BlindsModel.BlindSchedule;

        // Spacing scales with the platform font size; the gap below each box is twice this.
        int standardMargin = (int)XPlatform.DefaultFontSize;

        var layout = new XLinearLayoutView();
        layout.VerticalScrolling = true;
        layout.Padding = new XThickness(standardMargin, 0);

        layout.Add(new XTextView("Name:"));
        _txtName = NewTextEdit(standardMargin);
        layout.Add(_txtName);

        layout.Add(new XTextView("Description:"));
        _txtDescription = NewTextEdit(standardMargin);
        layout.Add(_txtDescription);

        ContentView = layout;

        // The boxes are filled before the TextChanged handlers are attached, so the first fill
        // cannot count as an edit.
        UpdateScheduleInfo();
        _txtName.TextChanged += (s, e) => OnTextChanged();
        _txtDescription.TextChanged += (s, e) => OnTextChanged();
        BlindsModel.ScheduleInfoChangedEvent += (s, e) => UpdateScheduleInfo();
    }

    static XTextEditView NewTextEdit(int standardMargin)
    {
        var edit = new XTextEditView();
        edit.WidthFillParent = true;
        edit.Margins = new XThickness(0, 0, 0, standardMargin * 2);
        edit.SingleLine = true;
        edit.WordWrap = true;
        return edit;
    }

    /// <summary>
    /// Only the user's real changes mark the schedule for saving; showing the saved values writes
    /// nothing back.
    /// </summary>
    void OnTextChanged()
    {
        // The equality test also ends the round trip when NotifyScheduleInfoChanged refills boxes
        // that already match.
        if (_showingScheduleInfo || (_schedule.Name == _txtName.Text && _schedule.Description == _txtDescription.Text))
            return;

        _schedule.Name = _txtName.Text;
        _schedule.Description = _txtDescription.Text;
        _schedule.SetNeedToSave(true);
        BlindsModel.NotifyScheduleInfoChanged();
    }

    void UpdateScheduleInfo()
    {
        _showingScheduleInfo = true;
        // Only differing text is written, so matching boxes raise no TextChanged.
        if (_txtName.Text != _schedule.Name)
            _txtName.Text = _schedule.Name;
        if (_txtDescription.Text != _schedule.Description)
            _txtDescription.Text = _schedule.Description;
        _showingScheduleInfo = false;
    }
}

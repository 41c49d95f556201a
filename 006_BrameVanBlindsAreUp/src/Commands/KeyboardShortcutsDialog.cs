/*
 * Builds a scrollable dialog that lists keyboard shortcuts, with one heading and a two-column
 * table per command category, by reading AppCommands.All. The dialog and its tables are built on
 * first show and reused afterwards, so later changes to commands or their keys do not appear.
 * Within a table, rows follow All's order, and some commands are merged into another command's
 * row.
 */
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Commands;

public class KeyboardShortcutsDialog
{
  private XDialogBox? _dlgShortcuts;

  public void ShowShortcutsDialog()
  {
    if (_dlgShortcuts is null) {
      _dlgShortcuts = new XDialogBox {
        Caption = "Keyboard Shortcuts",
      };
      var view = new XLinearLayoutView {
        VerticalScrolling = true,
      };
      AddShortcutsTables(view);
      _dlgShortcuts.DialogView = view;
    }
    _dlgShortcuts.Show();
  }

  public static void AddShortcutsTables(XLinearLayoutView view)
  {
    AddShortcutsTable(view, CommandType.Global);
    AddShortcutsTable(view, CommandType.TourneyControl);
    AddShortcutsTable(view, CommandType.SelectScreen);
  }

  public static void AddShortcutsTable(XLinearLayoutView view, CommandType commandType)
  {
    // Smaller, indented text placed under a category heading; only the TourneyControl section adds
    // one.
    XTextView SubHeading(string text) {
      var textView = new XTextView(text);
      textView.FontSize *= 0.9f;
      textView.Padding = new XThickness(12, 0, 3, 6);
      return textView;
    }

    // Header rows
    switch (commandType) {
    case CommandType.Global:
      view.Add(Theme2.Heading("Global"));
      break;
    case CommandType.TourneyControl:
      view.Add(Theme2.Heading("Run Tournament"));
      view.Add(SubHeading("Available when Blinds Display is in Full Screen mode, or when the Run Tournament screen is shown."));
      break;
    case CommandType.SelectScreen:
      view.Add(Theme2.Heading("Select Screen"));
      break;
    }

    // Setup Table
    var table = new XTableLayoutView {
      Margins = new XThickness(9, 0, 9, 9),
      Borders = new XThickness(1),
      BorderColor = Theme.LightBorderColor,
    };

    // A cell draws a left border only outside the first column and a top border only below the
    // first row, so neighbouring cells share single grid lines inside the table's outer border.
    // Bold cells must sit in column 0 and span both columns.
    void TableCell(int row, int col, string text, bool isBold = false) {
      var textView = new XTextView(text) {
        FillParent = true, TextAlign = XContentAlignment.MiddleLeft,
      };
      textView.FontSize *= 0.9f;
      textView.BoldFont = isBold;
      textView.Padding = new XThickness(12, 3);
      textView.Borders = new XThickness(col > 0 ? 1 : 0, row > 0 ? 1 : 0, 0, 0);
      textView.BorderColor = Theme.LightBorderColor;
      table.SetCellView(row, col, textView);
      if (isBold && XLog.Assert(col == 0)) {
        table.SetColSpan(row, col, 2);
      }
    }

    // Table is filled with rows
    foreach (var command in AppCommands.All.Where(c => c.CommandParam == commandType).ToList()) {
      // RowCount is read again for each command, so a subheading row inserted for an earlier
      // command pushes later rows down.
      var rowIndex = table.RowCount;
      var keysText = command.ShortcutKeys.ToString();
      var text = command.Text;

      // Add / Undo command
      if (commandType == CommandType.TourneyControl
       && command.ShortcutKeys.HasLetter
       && (!command.ShortcutKeys.HasModifiers
         || command.ShortcutKeys.Modifiers == 65536)
      ) {
        if (command.ShortcutKeys.HasShiftModifier) {
          continue;
        }
        text = text.Replace("Add ", "Add / Undo ");
        var c = command.ShortcutKeys.LetterUpper;
        keysText = $"{c}  /  Shift+{c}";
      }

      // Multiple command shortcut keys
      else if (command == AppCommands.ChangePrevNextLevelMode) {
        keysText = $"{command.ShortcutKeys}\n{AppCommands.ChangePrevNextLevelModeBack.ShortcutKeys}";
      }
      else if (command == AppCommands.ChangePrevNextLevelModeBack) {
        continue;
      }

      // ShortcutKeys2
      if (command.ShortcutKeys2.HasKeyCode) {
        keysText += $"\n{command.ShortcutKeys2}";
      }

      // Subheadings
      var subheading = (string?)null;
      // A bold, full-width subheading row goes just before the timer command and before the first
      // tracking command, which then moves to the following row.
      if (command == AppCommands.ToggleTimer) {
        subheading = "Timer";
      }
      else if (command == AppCommands.AddPlayer) {
        subheading = "Player Control";
      }
      if (subheading is not null) {
        TableCell(rowIndex, 0, subheading, true);
        ++rowIndex;
      }

      // Text row
      TableCell(rowIndex, 0, text);
      TableCell(rowIndex, 1, keysText);
    }

    table.SetColumnWidths([-2, -1]);
    view.Add(table);
  }
}

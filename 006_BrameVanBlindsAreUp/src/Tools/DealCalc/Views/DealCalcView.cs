/*
 * Builds the deal calculator screen as a table holding two panels. The input panel has player name
 * and stack edit boxes and six prize edit boxes. The output panel has the Calculate button, the
 * results table, a message line and the rounding picker. Every control binds by property name to
 * DealCalcViewModel or to its PlayerStack items, and the output cells use the indexed names from
 * OutputPropertyName. Each size change recomputes Orientation from ViewRect, and
 * OnOrientationChanged then moves the output panel and switches which views scroll.
 */
namespace BrameVan.BlindsAreUp.Tools.DealCalc.Views;

using System.Drawing;
using Models;
using ViewModels;
using Views;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Views;
using XLib.Drawing;

public class DealCalcView : XTableLayoutView
{
   private readonly DealCalcViewModel _dealCalcViewModel;
   private XLinearLayoutView _inputView;
   private XLinearLayoutView _outputView;

   /// <summary>
   /// Both panels must exist before the orientation binding, because its handler places
   /// _outputView.
   /// </summary>
   public DealCalcView(DealCalcViewModel viewModel)
   {
      _dealCalcViewModel = viewModel;
      CreateInputView();
      CreateOutputView();

      this.SetCellView(0, 0, _inputView);
      BindAndRunNow(nameof(Orientation), OnOrientationChanged);
   }

   protected override void OnUIEvent(XViewUIEventArgs e)
   {
      base.OnUIEvent(e);

      // A double-click anywhere other than a text edit box hides the soft keyboard.
      if (e.EventType == XViewUIEventType.DoubleClick && !(e.OriginatingView is XTextEditView))
      {
         XPlatform.Native.HideSoftKeyboard();
      }
   }

   /// <summary>
   /// Kept as a bindable property so that OnOrientationChanged is tied to its changes. It defaults
   /// to Vertical.
   /// </summary>
   private XOrientation Orientation
   {
      get => Get(XOrientation.Vertical, nameof(Orientation));
      set => Set(value, nameof(Orientation));
   }

   public override void OnSizeChanged()
   {
      base.OnSizeChanged();
      Orientation = this.ViewRect.Orientation();
   }

   /// <summary>
   /// The other cell is cleared first so the output panel never sits in two cells. For Vertical,
   /// output goes beside input in column 1 and each panel scrolls by itself. Otherwise, output goes
   /// below input in row 1, column 1 gets width 0, and the whole table scrolls instead. Layout is
   /// suspended so all of these changes apply at once.
   /// </summary>
   private void OnOrientationChanged()
   {
      SuspendLayout();
      if (Orientation == XOrientation.Vertical)
      {
         this.SetCellView(1, 0, null);
         this.SetCellView(0, 1, _outputView);
         this.SetColumnWidths(1.0f, 1.0f);

         _inputView.Borders = new XThickness(0, 0, 1, 0);
         _inputView.VerticalScrolling = true;
         _outputView.VerticalScrolling = true;
         VerticalScrolling = false;
      }
      else
      {
         this.SetCellView(0, 1, null);
         this.SetCellView(1, 0, _outputView);
         this.SetColumnWidths(1.0f, 0.0f);

         _inputView.Borders = new XThickness(0, 0, 0, 0);
         _inputView.VerticalScrolling = false;
         _outputView.VerticalScrolling = false;
         VerticalScrolling = true;
      }
      ResumeLayout();
   }

   private void CreateInputView()
   {
      _inputView = new XLinearLayoutView();
      _inputView.BorderColor = Color.Gray;

      var tableLayoutView = new XTableLayoutView{WidthFillParent = true};
      tableLayoutView.SetCellView(0, 0, CreatePlayerStackLayout(), XContentAlignment.TopCenter);
      tableLayoutView.SetCellView(0, 1, CreatePrizesLayout(), XContentAlignment.TopCenter);
      // Sizes the players table and the prizes table in an 8 to 5 ratio.
      tableLayoutView.SetColumnWidths(8.0f, 5.0f);
      _inputView.Add(tableLayoutView);
   }

   private void CreateOutputView()
   {
      _outputView = new XLinearLayoutView();
      _outputView.Add(CreateCalculateButton());
      _outputView.Add(CreateOutputTable());
      _outputView.Add(CreateOuputMessageRow());
      _outputView.Add(CreateRoundToNearestOption());
   }

   /// <summary>
   /// Row is taken from RowCount before a cell is added, so the header is row 0 and the first
   /// player is row 1, which NewEditBox relies on to drop the top margin.
   /// </summary>
   private XTableLayoutView CreatePlayerStackLayout()
   {
      var tableLayoutView = new XTableLayoutView{
         WidthFillParent = true,
         Padding = new XThickness(5, 0, 5, 10),
         Borders = new XThickness(0, 0, 0, 1),
         BorderColor = Color.LightGray,
      };
      tableLayoutView.SetCellView(0, 0, NewHeader("Players"));
      tableLayoutView.SetCellView(0, 1, NewHeader("Stacks", 1));
      tableLayoutView.SetColumnWidths(1.0f, 1.0f);

      foreach (var playerStack in _dealCalcViewModel.PlayerStacks)
      {
         int row = tableLayoutView.RowCount;
         var editName = NewEditBox(row);
         editName.MaxTextLength = 20;
         editName.InputType = XTextEditInputType.Text;
         editName.EmptyTextMessage = playerStack.DefaultName;
         editName.BindToSource(nameof(XTextEditView.Text), playerStack, nameof(PlayerStack.Name));

         var editStack = NewEditBox(row, 1);
         editStack.MaxTextLength = 9;
         editStack.InputType = XTextEditInputType.Number;
         editStack.EmptyTextMessage = "";
         // The stack text binds to StackEditString. The Focused binding reformats the text through
         // SetStackText once editing ends.
         editStack.BindToSource(nameof(XTextEditView.Text), playerStack, nameof(PlayerStack.StackEditString));
         editStack.Bind(nameof(XTextEditView.Focused), () => SetStackText(editStack, playerStack));

         tableLayoutView.SetCellView(row, 0, editName);
         tableLayoutView.SetCellView(row, 1, editStack);
      }

      return tableLayoutView;
   }

   private XTableLayoutView CreatePrizesLayout()
   {
      var tableLayoutView = new XTableLayoutView{
         WidthFillParent = true,
         Borders = new XThickness(1, 0, 0, 1),
         BorderColor = Color.LightGray,
         Padding = new XThickness(0, 0, 5, 10),
      };
      tableLayoutView.SetCellView(0, 1, NewHeader("Prizes", 0));
      tableLayoutView.SetColumnWidths(-1.0f, -2.0f);

      const int PrizeColumn = 1;
      for (int i = 1; i <= 6; i++)
      {
         int row = tableLayoutView.RowCount;
         var labelPrize = NewPrizeLabel(i);
         var editPrize = NewEditBox(row, PrizeColumn);
         // Stores the prize number on the edit box so SetPrizeText can recover which prize to
         // reformat.
         editPrize["PrizeNum"] = i;

         editPrize.MaxTextLength = 9;
         editPrize.InputType = XTextEditInputType.Number;
         editPrize.EmptyTextMessage = "";
         // Binds to the "InputPrizeEdit{i}" name that the view model splits back into a prefix and
         // a prize number.
         editPrize.BindToSource(nameof(XTextEditView.Text), _dealCalcViewModel, _dealCalcViewModel.InputPrizeEditStringPropertyName(i));
         editPrize.Bind(nameof(XTextEditView.Focused), () => SetPrizeText(editPrize));

         tableLayoutView.SetCellView(row, 0, labelPrize);
         tableLayoutView.SetCellView(row, PrizeColumn, editPrize);
      }
      return tableLayoutView;
   }

   private XTextView NewHeader(string text, int column = 0) => new XTextView(text)
   {
      Margins = new XThickness(column == 0 ? 5 : 0, 5, 5, 0),
   };

   /// <summary>
   /// The left margin is 5 only in column 0, and the top margin is 0 only on row 1, the first data
   /// row under a header.
   /// </summary>
   private XTextEditView NewEditBox(int row, int column = 0) => new XTextEditView
   {
      SingleLine = true,
      TextAlign = XContentAlignment.MiddleLeft,
      WordWrap = false,
      Margins = new XThickness(column == 0 ? 5 : 0, row == 1 ? 0 : 5, 5, 0),
      BordersAll = 1,
      PaddingAll = 5,
      BackColor = Color.White,
   };

   private XTextView NewPrizeLabel(int i) => new XTextView($"{i}")
   {
      TextAlign = XContentAlignment.MiddleCenter,
      Margins = new XThickness(5, i == 1 ? 0 : 5, 5, 0),
   };

   private XView CreateCalculateButton()
   {
      var btnCalculate = new XCustomButton("Calculate", _dealCalcViewModel.Calculate) { MarginsAll = 10 };
      var tableLayoutView = new XTableLayoutView() { WidthFillParent = true };
      tableLayoutView.SetCellView(0, 0, btnCalculate, XContentAlignment.MiddleCenter);

      // Disables and relabels the button while IsCalculating is true, alongside the view model's
      // own guard against repeated runs.
      Bind(_dealCalcViewModel, nameof(DealCalcViewModel.IsCalculating), () =>
      {
         if (_dealCalcViewModel.IsCalculating)
         {
            btnCalculate.Enabled = false;
            btnCalculate.Text = "Calculating...";
         }
         else
         {
            btnCalculate.Text = "Calculate";
            btnCalculate.Enabled = true;
         }
      });
      return tableLayoutView;
   }

   private XTableLayoutView CreateOutputTable()
   {

      XTextView NewOutputHeader(string text) => new XTextView(text)
      {
         TextAlign = XContentAlignment.MiddleCenter,
         BackColor = Color.WhiteSmoke,
         Borders = new XThickness(0, 0, 0, 1),
         BorderColor = Color.LightGray,
      };
      // Odd rows are white and even rows are WhiteSmoke. Every cell in row i binds its visibility
      // to OutputRowVisible{i}, so the four cells of a row show or hide together.
      XTextView NewOutputText(string propertyBaseNam, int i)
      {
         var textView = new XTextView() { TextAlign = XContentAlignment.MiddleCenter };
         textView.BackColor = i % 2 == 1 ? Color.White : Color.WhiteSmoke;
         textView.BindVisibleTo(_dealCalcViewModel, _dealCalcViewModel.OutputPropertyName("OutputRowVisible", i));
         textView.BindTextTo(_dealCalcViewModel, _dealCalcViewModel.OutputPropertyName(propertyBaseNam, i));
         return textView;
      };

      var tableLayoutView = new XTableLayoutView
      {
         WidthFillParent = true,
         BordersAll = 1,
         BorderColor = Color.LightGray,
         Margins = new XThickness(10, 0, 10, 0),
      };
      int col = 0;
      tableLayoutView.SetCellView(0, col++, NewOutputHeader("Player"));
      tableLayoutView.SetCellView(0, col++, NewOutputHeader("Prize"));
      tableLayoutView.SetCellView(0, col++, NewOutputHeader("ICM"));
      tableLayoutView.SetCellView(0, col++, NewOutputHeader("Chip-Chop"));
      tableLayoutView.SetAllColumnWidths(1.0f);

      // Six rows, matching the view model's output indices 1 to 6.
      for (int i = 1; i <= 6; ++i)
      {
         int row = tableLayoutView.RowCount;
         col = 0;

         tableLayoutView.SetCellView(row, col++, NewOutputText("OutputPlayerName", i));
         tableLayoutView.SetCellView(row, col++, NewOutputText("OutputPrizeFormatted", i));
         tableLayoutView.SetCellView(row, col++, NewOutputText("OutputICMFormatted", i));
         tableLayoutView.SetCellView(row, col++, NewOutputText("OutputChipChopFormatted", i));
      }

      return tableLayoutView;
   }

   private XView CreateOuputMessageRow()
   {
      var textView = new XTextView
      {
         WidthFillParent = true,
         TextAlign = XContentAlignment.MiddleCenter,
      };
      textView.BindTextTo(_dealCalcViewModel, nameof(DealCalcViewModel.OutputMessage));
      return textView;
   }

   private XView CreateRoundToNearestOption()
   {
      var textView = new XTextView("Round to nearest:");
      textView.Margins = new XThickness(10, 0);

      // The picker's minimum is 0.01. The view model also puts any value of zero or less back to
      // its last positive step.
      var numericUpDown = new XNumericUpDownDecimal2
      {
         WidthFillParent = true,
         MinValue = 0.01,
         MaxValue = 101000,
         Increment = 1,
         Value = 1,
         ValueList = PrizeMoneyUtils.RoundToNearestArray(),
         ValueTextAlign = XContentAlignment.MiddleCenter,
      };
      numericUpDown.BindToSource(nameof(XNumericUpDownDecimal2.Value), _dealCalcViewModel, nameof(DealCalcViewModel.RoundToNearest));

      var tableLayoutView = new XTableLayoutView();
      tableLayoutView.SetCellView(0, 0, textView, XContentAlignment.MiddleLeft);
      tableLayoutView.SetCellView(0, 1, numericUpDown, XContentAlignment.MiddleLeft);
      return tableLayoutView;
   }

   /// <summary>
   /// The text is reformatted only when the box is not focused, so values are never rewritten while
   /// the user is typing.
   /// </summary>
   internal static void SetStackText(XTextEditView editView, PlayerStack playerStack)
   {
      if (!editView.Focused)
      {
         playerStack.ReformatStackEditString();
      }
   }

   private void SetPrizeText(XTextEditView editView)
   {
      if (!editView.Focused)
      {
         // Reads the prize number stored on the box in CreatePrizesLayout.
         int i = editView.IntProperty("PrizeNum");
         _dealCalcViewModel.ReformatPrizeEditString(i);
      }
   }
}

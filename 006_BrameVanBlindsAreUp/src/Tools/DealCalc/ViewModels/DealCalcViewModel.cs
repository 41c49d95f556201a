/*
 * Holds the deal calculator's inputs (six player stacks, six prizes and a rounding step) and
 * mirrors them to app settings under keys that start with "DealCalc.". Prizes and per-row results
 * are dynamic properties named as a base plus an index, such as "InputPrize3" or
 * "OutputICMFormatted3", and the view binds to those same names. The constructor seeds defaults
 * and then restores saved values while _initialising blocks saving. OnPropertyChanged routes each
 * change by splitting the name into its text and its trailing number. CalculateAsync hands copies
 * of the inputs to DealCalcModel and writes its results into the output properties.
 */
namespace BrameVan.BlindsAreUp.Tools.DealCalc.ViewModels;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Tools.DealCalc.Models;
using XLib;
using XLib.Views;

public class DealCalcViewModel : XObject
{
   #region State
   private const string SaveStatePrefix = "DealCalc.";

   public readonly DealCalcModel DealCalc;
   /// <summary>
   /// Stays true until the constructor finishes, so the seeded defaults and restored values are not
   /// written back to settings, and RoundToNearest is neither checked nor sent to the model.
   /// </summary>
   private bool _initialising = true;
   /// <summary>
   /// The last positive RoundToNearest, restored when a non-positive value is entered.
   /// </summary>
   private XDecimal<DecimalParams2> _lastValidRoundToNearest = (XDecimal<DecimalParams2>)0.01;
   /// <summary>
   /// Lets OnPropertyChanged find where a property name's numeric suffix starts.
   /// </summary>
   private readonly char[] _digits = "1234567890".ToCharArray();

   /// <summary>
   /// CalculateAsync passes OwnSafeCopy of this collection to the model rather than the live items.
   /// </summary>
   public XCollection<PlayerStack> PlayerStacks = new XCollection<PlayerStack>(maintainSafeCopy: true);

   //--------------------------------
   public bool IsCalculating
   {
      get => GetBool(defaultValue: false);
      set => Set(value);
   }

   public XDecimal<DecimalParams2> RoundToNearest
   {
      get => Get(defaultValue: (XDecimal<DecimalParams2>)1);
      set => Set(value);
   }

   public string OutputMessage
   {
      get => GetString("");
      set => Set(value);
   }

   #region Outputs
   /// <summary>
   /// For example ("OutputICMFormatted", 3) gives "OutputICMFormatted3", and the view builds its
   /// bindings with this same method.
   /// </summary>
   public string OutputPropertyName(string propertyBaseName, int i)
   {
      return $"{propertyBaseName}{i}";
   }

   private void SetOutputValue(string propertyBaseName, int i, Object value)
   {
      Set(value, OutputPropertyName(propertyBaseName, i));
   }
   #endregion

   #region State Saving

   public void SaveIntProperty(string propertyName, int value)
   {
      if (_initialising) return;
      XLib.XPlatform.AppSettings(true).SetInt(SaveStatePrefix+propertyName, value);
   }

   /// <summary>
   /// When value is null, the current string property of the same name is saved instead.
   /// </summary>
   public void SaveStringProperty(string propertyName, string value = null)
   {
      if (_initialising) return;
      XLib.XPlatform.AppSettings(true).SetString(SaveStatePrefix+propertyName, value ?? StringProperty(propertyName, ""));
   }

   /// <summary>
   /// The money value goes through double to a float setting, and RestoreState reads it back the
   /// same way.
   /// </summary>
   public void SaveMoneyIntProperty(string propertyName, XDecimal<DecimalParams2> value)
   {
      if (_initialising) return;
      XLib.XPlatform.AppSettings(true).SetFloat(SaveStatePrefix+propertyName, (float)(double)value);
   }

   /// <summary>
   /// Missing names become "", and stacks and prizes are overwritten only when their key exists, so
   /// inputs that were never saved keep their seeded defaults. RoundToNearest falls back to 0.01
   /// when it was never saved.
   /// </summary>
   public void RestoreState()
   {
      var settings = XLib.XPlatform.AppSettings(true);

      foreach (var player in PlayerStacks)
      {
         player.Name = settings.GetString($"{SaveStatePrefix}PlayerName{player.PlayerNum}") ?? "";

         string propertyName = $"{SaveStatePrefix}PlayerStack{player.PlayerNum}";
         if (settings.Contains(propertyName))
         {
            // Stacks are saved as ints by PlayerStack_PropertyChanged, so they come back as whole
            // numbers.
            player.Stack = (XDecimal<DecimalParams2>)settings.GetInt(propertyName);
         }
      }
      for (int i = 1; i <= 6; i++)
      {
         string propertyName = SaveStatePrefix+InputPrizePropertyName(i);
         if (settings.Contains(propertyName))
         {
            SetInputPrize(i, (XDecimal<DecimalParams2>)(double)settings.GetFloat(propertyName));
         }
      }
      this.RoundToNearest = (XDecimal<DecimalParams2>)(double)settings.GetFloat(SaveStatePrefix+nameof(RoundToNearest), 0.01f);
   }
   #endregion

   #endregion

   #region Dependencies

   /// <summary>
   /// Order matters: handlers are attached before seeding, InitAsFirstInstall sets defaults, and
   /// RestoreState then overwrites them. Only after that is a positive rounding step recorded as
   /// the fallback and saving switched on.
   /// </summary>
   public DealCalcViewModel(DealCalcModel dealCalc)
   {
      this.DealCalc = dealCalc;
      this.RoundToNearest = (XDecimal<DecimalParams2>)(0.01);

      for (int i = 1; i <= 6; i++)
      {
         var playerStack = new PlayerStack(playerNum: i, null, stack: 0);
         PlayerStacks.Add(playerStack);
         playerStack.PropertyChanged += PlayerStack_PropertyChanged;
      }

      InitAsFirstInstall();
      RestoreState();

      if (RoundToNearest > 0)
      {
         _lastValidRoundToNearest = RoundToNearest;
      }

      _initialising = false;
   }
   #endregion

   #region Behind The Scenes

   /// <summary>
   /// Zeroing each prize also blanks its edit box through OnInputPrizeChanged.
   /// </summary>
   public void ClearAll()
   {
      foreach(var playerStack in PlayerStacks)
         {playerStack.Name = ""; playerStack.Stack = 0;}

      for (int i = 1; i <= 6; i++)
         SetInputPrize(i, 0);

      for (int i = 1; i <= 6; i++)
         SetOutputValue("OutputRowVisible", i, false);
   }

   /// <summary>
   /// Seeds three players with stacks of 2000, 1500 and 500 and prizes of 500, 300 and 200. The
   /// other three stacks and prizes stay at zero.
   /// </summary>
   public void InitAsFirstInstall()
   {
      ClearAll();

      PlayerStacks[0].Stack = 2000;
      PlayerStacks[1].Stack = 1500;
      PlayerStacks[2].Stack =  500;

      SetInputPrize(1, 500);
      SetInputPrize(2, 300);
      SetInputPrize(3, 200);
   }
   #endregion

   #region Properties

   /// <summary>
   /// The "InputPrize" text must match the suffix test in OnPropertyChanged and the settings key
   /// that RestoreState reads.
   /// </summary>
   private string InputPrizePropertyName(int i)
   {
      return $"{"InputPrize"}{i}";
   }

   public XDecimal<DecimalParams2> GetInputPrize(int i)
   {
      return Get(defaultValue: (XDecimal<DecimalParams2>)0, InputPrizePropertyName(i));
   }

   public void SetInputPrize(int i, XDecimal<DecimalParams2> value)
   {
      Set(value, InputPrizePropertyName(i));
   }

   #region Text Edits

   /// <summary>
   /// This is the text that each prize edit box binds to, such as "InputPrizeEdit4".
   /// </summary>
   public string InputPrizeEditStringPropertyName(int i)
   {
      return $"{"InputPrizeEdit"}{i}";
   }

   private string GetInputPrizeEditString(int i)
   {
      return StringProperty(InputPrizeEditStringPropertyName(i), "");
   }

   private void SetInputPrizeEditString(int i, string value)
   {
      Set(value, InputPrizeEditStringPropertyName(i));
   }
   #endregion

   #endregion

   #region Event Handling

   /// <summary>
   /// A stack is saved truncated by the int cast, so 1500.75 is stored as 1500.
   /// </summary>
   private void PlayerStack_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
   {
      var playerStack = sender as PlayerStack;
      if (!XLog.AssertNotNull(playerStack, nameof(playerStack), nameof(PlayerStack_PropertyChanged))) return;

      if (!_initialising)
      {
         if (e.PropertyName == nameof(PlayerStack.Name))
         {
            SaveStringProperty(propertyName: $"PlayerName{playerStack.PlayerNum}", value: playerStack.Name);
         }
         else if (e.PropertyName == nameof(PlayerStack.Stack))
         {
            SaveIntProperty(propertyName: $"PlayerStack{playerStack.PlayerNum}", value: (int)(double)playerStack.Stack);
         }
      }
   }

   protected override void OnPropertyChanged(string propertyName)
   {
      base.OnPropertyChanged(propertyName);

      // For "InputPrize3" the first digit is at index 10, so the prefix is "InputPrize" and the
      // number is 3. A name with no digits gives -1 and falls through to the RoundToNearest test.
      int i = propertyName.IndexOfAny(_digits);
      if (i > 0)
      {
         if (Int32.TryParse(propertyName.Substring(i), out int playerPrizeNum))
         {
            string suffix = propertyName.Substring(0, i);
            if (suffix == "InputPrize")
            {
               OnInputPrizeChanged(propertyName, playerPrizeNum);
            }
            else if (suffix == "InputPrizeEdit")
            {
               OnInputPrizeEditChanged(propertyName, playerPrizeNum);
            }
         }
      }
      else if (propertyName == nameof(RoundToNearest))
      {
         if (!_initialising)
         {
            // A rounding step of zero or less is put back to the last valid one before it is saved
            // or passed to the model.
            if (!XLog.Assert(RoundToNearest > 0, $"{nameof(RoundToNearest)} == {RoundToNearest}", nameof(OnPropertyChanged)))
            {
               // Assigning the fallback raises this method again with a positive value, and that
               // pass saves it and updates the model, so this invalid pass simply stops.
               RoundToNearest = _lastValidRoundToNearest;
               return;
            }

            _lastValidRoundToNearest = RoundToNearest;

            SaveMoneyIntProperty(nameof(RoundToNearest), RoundToNearest);

            this.DealCalc.UpdatePrizesRoundToNearest(RoundToNearest);
            UpdateOutputTable();
         }
      }
   }

   /// <summary>
   /// Shared by the prize and prize-edit handlers to stop each change from triggering the other
   /// again.
   /// </summary>
   bool _updating = false;
   #endregion

   #region Actions

   /// <summary>
   /// Reads the model's player list, not PlayerStacks. Rows past its count, and rows whose stack is
   /// zero, are hidden.
   /// </summary>
   private void UpdateOutputTable()
   {
      var playerStacks = this.DealCalc.PlayerStacks;
      for (var i = 1; i <= 6; ++i)
      {
         if (i > playerStacks.Count)
         {
            SetOutputValue("OutputRowVisible", i, false);
            continue;
         }
         var playerStack = playerStacks[i-1];
         SetOutputValue("OutputPlayerName", i, playerStack.DisplayName);
         SetOutputValue("OutputPrizeFormatted", i, playerStack.OriginalPrizeFormatted);
         SetOutputValue("OutputICMFormatted", i, playerStack.ICMPrizeFormatted);
         SetOutputValue("OutputChipChopFormatted", i, playerStack.ChipChopPrizeFormatted);

         SetOutputValue("OutputRowVisible", i, (playerStack.Stack > 0));
      }
   }

   /// <summary>
   /// The saved key is the prefix plus the property name, such as "DealCalc.InputPrize2", which is
   /// what RestoreState reads. The edit text is reformatted only when the change did not come from
   /// typing in the edit box.
   /// </summary>
   private void OnInputPrizeChanged(string propertyName, int playerPrizeNum)
   {
      var playerPrize = GetInputPrize(playerPrizeNum);
      if (!_initialising)
      {
         SaveMoneyIntProperty(propertyName: propertyName, value: playerPrize);
      }

      if (!_updating)
      {
         _updating = true;
         ReformatPrizeEditString(playerPrizeNum);
         _updating = false;
      }
   }

   /// <summary>
   /// Blank, unparseable or negative text all become a prize of 0, so "abc" and "-5" both give 0.
   /// _updating is set so the typed text is left as it is.
   /// </summary>
   private void OnInputPrizeEditChanged(string propertyName, int playerPrizeNum)
   {
      if (_updating) return;

      XDecimal<DecimalParams2> dollars = 0;
      string editString = GetInputPrizeEditString(playerPrizeNum);
      if (string.IsNullOrWhiteSpace(editString))
      {
         // NOTE: blank fields means a zero prize.
         dollars = 0;
      }
      else
      {
         if (!XDecimal<DecimalParams2>.TryParse(editString, out dollars) || dollars < 0)
         {
            dollars = 0;
         }
      }

      _updating = true;
      SetInputPrize(playerPrizeNum, dollars);
      _updating = false;
   }

   /// <summary>
   /// For example, 250 shows as "250", 12.5 as "12.50" and 0 as an empty box.
   /// </summary>
   public void ReformatPrizeEditString(int i)
   {
      var value = GetInputPrize(i);
      if (value == 0)
      {
         SetInputPrizeEditString(i, "");
      }
      else if (value.HasFraction)
      {
         SetInputPrizeEditString(i, value.ToString("F2"));
      }
      else
      {
         SetInputPrizeEditString(i, value.ToString("F0"));
      }
   }

   /// <summary>
   /// This async void wrapper lets the view's button callback start the calculation. CalculateAsync
   /// catches its own exceptions.
   /// </summary>
   public async void Calculate()
   {
      await CalculateAsync();
   }

   public async Task CalculateAsync()
   {
      // Extra clicks are ignored while a run is already in progress.
      if (IsCalculating) return;
      IsCalculating = true;

      try
      {
         // Give a slight delay so that the user notices the action,
         // i.e. so $0.00 in prizes doesn't just highlight the Calculate button
         // and make it look like it was useless.
         await Task.Delay(500);

         // All six prizes are passed, including the zeros.
         var allPrizes = new List<XDecimal<DecimalParams2>>();

         for (var i = 1; i <= 6; ++i)
         {
            allPrizes.Add(GetInputPrize(i));
         }

         var allPlayerStacks = PlayerStacks.OwnSafeCopy();

         await DealCalc.Calc(
            playerStacks: allPlayerStacks,
            prizes: allPrizes,
            roundToNearest: RoundToNearest);

         OutputMessage = "";

         UpdateOutputTable();
      }
      catch (Exception e)
      {
         XLog.Error(e);
         OutputMessage = e.Message;
      }
      finally
      {
         IsCalculating = false;
         // This runs after either the try or the catch branch, so OutputMessage ends as the
         // model's Error text.
         OutputMessage = DealCalc.Error;
      }
   }
   #endregion
}

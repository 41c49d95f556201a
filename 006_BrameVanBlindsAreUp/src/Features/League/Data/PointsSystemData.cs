/*
 * Holds a season's points rules and computes the points for a finish position, either by indexing
 * PointsList or by evaluating PointsFormula with NoStringEvaluating. The evaluator is created
 * lazily on first use. Every evaluation refills the shared _formulaArgs dictionary from a game
 * through GetFormulaArgs, all under _formulaLock. Edits to PointsList raise a PointsList property
 * change. The settings round-trip through name,value CSV rows, written by WriteCsvFields and read
 * back one row at a time by ReadCsvField.
 */
using System.Globalization;
using NoStringEvaluating;
using NoStringEvaluating.Extensions;
using NoStringEvaluating.Functions.Base;
using NoStringEvaluating.Models;
using NoStringEvaluating.Models.FormulaChecker;
using NoStringEvaluating.Models.Values;
using NoStringEvaluating.Services.Variables;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;
using XLib.IO;

namespace BrameVan.BlindsAreUp.Features.League.Data;

#pragma warning disable CA1416

public class PointsSystemData : XObject
{
	public readonly SeasonData ParentSeason;

	/// <summary>
	/// Points for one-based finish position p live at index p - 1; SetPoints and the CSV reader cap
	/// the list at 50 entries.
	/// </summary>
	public readonly List<float> PointsList = new();

	private NoStringEvaluator.Facade? _facade;

	private NoStringEvaluator? _evaluator;
	/// <summary>
	/// Guards creation of the evaluator and every use of _formulaArgs, which is reused across calls
	/// rather than allocated per evaluation.
	/// </summary>
	private object _formulaLock = new();
	private readonly Dictionary<string, EvaluatorValue> _formulaArgs = new();

	public PointsSystemData(SeasonData parentSeason)
	{
		ParentSeason = parentSeason;
		ResetToDefaults();
	}

	public PointsSystemType PointsSystemType
	{
		get => Get<PointsSystemType>(Data.PointsSystemType.PointsList);
		set => Set(value);
	}

	public string PointsFormula
	{
		get => GetString("");
		set => Set(value);
	}

	public int PointsDecimalPlaces
	{
		get => GetInt(0);
		set => Set(value);
	}

	public bool UsePlayersFirstKnockout
	{
		get => GetBool();
		set => Set(value);
	}

	public bool UsePlayersBestResults
	{
		get => GetBool();
		set => Set(value);
	}

	public int NumberOfPlayersBestResults
	{
		get => GetInt();
		set => Set(value);
	}

	public bool UsePointsTiebreaker
	{
		get => GetBool();
		set => Set(value);
	}

	public PointsTiebreakerType PointsTiebreakerType
	{
		get => Get<PointsTiebreakerType>(Data.PointsTiebreakerType.FinishPositions);
		set => Set(value);
	}

	public float GetPoints(GameHistoryData? game, int finishPosition)
	{
		if (!XLog.AssertArgumentNotNull(game, "game", "GetPoints"))
			return 0;
		if (!XLog.Assert(finishPosition > 0, "GetPoints", "GetPoints"))
			return 0;

		if (PointsSystemType == PointsSystemType.PointsFormula)
			return GetPointsForFormula(game, finishPosition, PointsFormula);

		// List lookup: with the default list, position 3 reads index 2 and gives 8, and any
		// position past the end gives 0.
		int index = finishPosition - 1;
		if (index < PointsList.Count)
			return PointsList[index];

		return 0;
	}
	
	public bool SetPoints(int position, float points)
	{
		if (!XLog.Assert(position is >= 1 and <= 50, "SetPoints", "SetPoints"))
			return false;
		int index = position - 1;
		if (!XLog.Assert(index is >= 0 and < 50, "SetPoints", "SetPoints"))
			return false;

		bool changed = false;
		// Pads with zeros up to the target index; for example, a 10-entry list and position 12
		// gain two zeros before index 11 is set. The change event fires only if something changed.
		while (PointsList.Count <= index)
		{
			changed = true;
			PointsList.Add(0f);
		}

		if (PointsList[index] != points)
		{
			PointsList[index] = points;
			changed = true;
		}

		if (changed)
			NotifyPointsListChanged();

		return changed;
	}

	public bool AddPointsAfterPosition(int position)
	{
		int insPos = position - 1;
		if (!XLog.Assert(insPos >= 0, "AddPointsAfterPosition", "AddPointsAfterPosition"))
			return false;

		// The new entry copies the value at the given position and goes right after it, so [10, 9,
		// 8] with position 2 becomes [10, 9, 9, 8]. A position past the end appends 0.
		float newPoints = 0f;
		if (insPos < PointsList.Count)
			newPoints = PointsList[insPos];

		// Are we adding to the end of the list or inserting into the middle?

		if (insPos >= PointsList.Count)
		{
			// Adding to the end of the list
			PointsList.Add(newPoints);
			NotifyPointsListChanged();
			return true;
		}

		// Inserting the new value somewhere in the middle of the list

		if (!XLog.Assert(position < 50, "AddPointsAfterPosition", "AddPointsAfterPosition"))
			return false;

		PointsList.Insert(insPos + 1, newPoints);
		NotifyPointsListChanged();
		return true;
	}

	public bool DeletePointsAtPosition(int position)
	{
		// Position 1 can never be deleted, so the first entry is never removed.
		if (!XLog.Assert(position > 1, "DeletePointsAtPosition", "DeletePointsAtPosition"))
			return false;

		int index = position - 1;
		if (!XLog.Assert(index >= 0 && index < PointsList.Count, "DeletePointsAtPosition", "DeletePointsAtPosition"))
			return false;

		PointsList.RemoveAt(index);
		NotifyPointsListChanged();
		return true;
	}

	/// <summary>
	/// For the specified one-based position, this returns the formatted points.
	/// </summary>
	/// <param name="position"></param>
	/// <param name="showZero"></param>
	/// <returns></returns>
	public string GetFormattedPointsForPosition(int position, bool showZero = false)
	{
		int index = position - 1;
		if (!XLog.Assert(index >= 0 && index < PointsList.Count, "GetFormattedPointsForPosition", "GetFormattedPointsForPosition"))
			return "";

		float points = PointsList[index];
		return FormatPoints(points, showZero);
	}

	private void NotifyPointsListChanged()
	{
		OnPropertyChanged(nameof(PointsList));
	}

	private bool FormulasAvailable()
	{
		// Double-checked: the unlocked test skips the lock once the evaluator exists, and the
		// second test under the lock keeps two threads from both creating it. On failure
		// _evaluator stays null, so the next call tries again.
		if (_evaluator != null)
			return true;

		lock (_formulaLock)
		{
			if (_evaluator != null)
				return true;

			try
			{
				// NoStringEvaluating knows a system constant "E", which would clash with the
				// local variable "e" (the entry count), so it is removed from its known variables.

				var type = typeof(NoStringEvaluator).Assembly.GetType("NoStringEvaluating.Services.Variables.KnownVariables");
				// The removal edits a static dictionary inside the library, so it affects every
				// evaluator in the process, not just this one.
				var field = type.GetField("_numberVariables", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
				var dict = field.GetValue(null) as Dictionary<string, double>;

				dict.Remove("E");

				_facade = NoStringEvaluator.CreateFacade(opt =>
				{
					opt.WithFunctions(new MyRoundFunction());

					// formula can contain: ROUND(1.23456, 3)
				});

				_evaluator = _facade.Evaluator;

				return true;
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
				return false;
			}
		}
	}

	public bool CheckPointsFormula(string formula, List<string>? messages, List<string>? args = null)
	{
		messages?.Clear();

		if (!FormulasAvailable())
		{
			messages?.Add("Failed to initialise Points Formula system");
			return false;
		}

		try
		{
			// A null game and position 1 leave every variable at 0 except f, so the check needs
			// only the names to be defined, not real game data.
			lock (_formulaLock)
			{
				// -- Build values for formula

				GetFormulaArgs(null, 1, _formulaArgs);

				// -- Evaluate

				CheckFormulaResult result = _facade.FormulaChecker.CheckSyntax(formula);
				if (!result.Ok)
				{
					if (messages != null)
					{
						messages.Clear();
						foreach (FormulaCheckerModel model in result.Mistakes)
							messages.Add(model.Message);
					}
					return false;
				}

				// Now actually evaluate the formula to ensure it runs (triggering any required runtime errors to be found)

				_evaluator.CalcNumber(formula, _formulaArgs);

				// args collects each numeric variable the formula reads, once per name.
				if (args != null)
				{
					args.Clear();

					foreach (var tup in _evaluator.VariableValuesUsedByFormula(formula, _formulaArgs))
					{
						if (tup.Value.TypeKey != ValueTypeKey.Number)
							continue;

						if (!args.Contains(tup.Name))
							args.Add(tup.Name);
					}
				}
			}

			return true;
		}
		catch (Exception ex)
		{
			// Exceptions from the real evaluation land here too, so a formula that passes the
			// syntax check but fails to run still returns false.
			messages?.Add(ex.Message);
			return false;
		}
	}

	/// <summary>
	/// Calculates the points for the one-based finish position using the formula.
	/// </summary>
	/// <param name="position"></param>
	/// <param name="formula"></param>
	/// <returns></returns>
	public float GetPointsForFormula(GameHistoryData game, int position, string? formula, Dictionary<string, double>? usedVars = null)
	{
		if (!XLog.AssertNotNull(formula, "formula", nameof(GetPointsForFormula)))
			return 0;

		float result = 0;

		if (!FormulasAvailable())
			return result;

		try
		{
			// The result is rounded to PointsDecimalPlaces with midpoints away from zero. For
			// example, the default formula if(f<=10,110-(f*10),0) gives 80 for f = 3 and 0 for f =
			// 11.
			lock (_formulaLock)
			{
				// -- Build values for formula

				GetFormulaArgs(game, position, _formulaArgs);

				// -- Evaluate

                result = (float)Math.Round(_evaluator.CalcNumber(formula, _formulaArgs), PointsDecimalPlaces, MidpointRounding.AwayFromZero);

				if (usedVars != null)
				{
					// We can't presume this is empty, caller may have recorded past values

					usedVars.Clear();

                    var uvTuples = _evaluator.VariableValuesUsedByFormula(formula, _formulaArgs);
					foreach (var tup in uvTuples)
					{
						if (tup.Value.TypeKey != ValueTypeKey.Number)
							continue;

						// Only numeric variables are recorded, keyed by name with the value used
						// in this evaluation.
						usedVars[tup.Name] = tup.Value.Number;
					}
				}
			}
		}
		catch (Exception ex)
		{
			// If evaluation throws before the result is assigned, result is still 0 and that is
			// returned.
			XLog.Error(ex);
		}

		return result;
	}

	/// <summary>
	/// Overwrites every variable key on each call, including the player ones in the else branch, so
	/// no value from an earlier game or position lingers in the shared dictionary.
	/// </summary>
	public void GetFormulaArgs(GameHistoryData? game, int position, Dictionary<string, EvaluatorValue> formulaArgs)
	{
		formulaArgs["f"] = position;

		XDecimal<DecimalParams2> me = 0;
		XDecimal<DecimalParams2> mr = 0;
		XDecimal<DecimalParams2> ma = 0;
		XDecimal<DecimalParams2> mb = 0;
		int ne = 0;
		int nr = 0;
		int na = 0;
		int nb = 0;
		XDecimal<DecimalParams2> te = 0;
		XDecimal<DecimalParams2> tr = 0;
		XDecimal<DecimalParams2> ta = 0;
		XDecimal<DecimalParams2> tb = 0;

		XDecimal<DecimalParams2> tz = 0;

		int np = 0;

		if (game != null)
		{
			me = game.BuyinAmount;
			mr = game.RebuyAmount;
			ma = game.AddOnAmount;
			mb = game.BountyAmount;
			ne = game.EntryCount;
			nr = game.RebuyCount;
			na = game.AddOnCount;
			nb = game.BountyCount;

			// Totals are amount times count; for example, a buy-in of 20 with 8 entries gives te =
			// 160.
			te = me * ne;
			tr = mr * nr;
			ta = ma * na;
			tb = mb * nb;
			tz = game.PrizePool;

			// Calc position count
			foreach (PlayerEntry status in game.PlayerEntries)
			{
				// np counts the player entries whose EntryIndex is 0.
				if (status.EntryIndex == 0)
					np++;
			}
		}

		formulaArgs["me"] = (double)me;
		formulaArgs["mr"] = (double)mr;
		formulaArgs["ma"] = (double)ma;
		formulaArgs["mb"] = (double)mb;
		formulaArgs["np"] = np;

		formulaArgs["ne"] = ne;
		formulaArgs["nr"] = nr;
		formulaArgs["na"] = na;
		formulaArgs["nb"] = nb;

		formulaArgs["tb"] = (double)tb;
		formulaArgs["te"] = (double)te;
		formulaArgs["tr"] = (double)tr;
		formulaArgs["ta"] = (double)ta;
		formulaArgs["tz"] = (double)tz;

		// The player for this points position is looked up using UsePlayersFirstKnockout. With no
		// game or no such player, all the player variables are 0.
		PlayerStatus? playerStatus = game?.GetPlayerStatusForPointsPosition(position, UsePlayersFirstKnockout);
		if (playerStatus != null)
		{
			int e = playerStatus.EntryCount;
			int r = playerStatus.RebuyCount;
			int a = playerStatus.AddOnCount;
			int b = playerStatus.BountyChipCount;

			int k = 0;
			foreach (PlayerEntry status in game.PlayerEntries)
			{
				if (status.EntryIndex == 0)
					np++;

				// k counts the entries knocked out by this player.
				if (status.KnockedOutByPlayerId == playerStatus.PlayerId)
					k++;
			}

			// For example, e = 2 at 20 plus r = 1 at 10 with no add-ons gives m = 50.
			XDecimal<DecimalParams2> m = ((XDecimal<DecimalParams2>)e * me) + ((XDecimal<DecimalParams2>)r * mr) + ((XDecimal<DecimalParams2>)a * ma); // don't recalculate prizes, just spend

			formulaArgs["e"] = e;
			formulaArgs["r"] = r;
			formulaArgs["a"] = a;
			formulaArgs["b"] = b;
			formulaArgs["k"] = k;
			formulaArgs["m"] = (double)m;

			// Allow formulas to access the prize won
			formulaArgs["z"] = (double)game.GetPrizeForPosition(position);
		}
		else
		{
			formulaArgs["e"] = 0;
			formulaArgs["r"] = 0;
			formulaArgs["a"] = 0;
			formulaArgs["b"] = 0;
			formulaArgs["k"] = 0;
			formulaArgs["m"] = 0;
			formulaArgs["z"] = 0;
		}
	}

	public string FormatPoints(float points, bool showZero = false)
	{
		// Zero shows as an empty string unless showZero is set. Otherwise the N format uses the
		// current culture with group separators, so 1234.5 at 1 place gives 1,234.5 under an
		// English culture.
		if (points == 0f && !showZero)
			return "";

		string formatStr = "N" + PointsDecimalPlaces.ToString();
		return points.ToString(formatStr);
	}

	private void ResetToDefaults()
	{
		Name = "10 to 1 Points";
		PointsSystemType = Data.PointsSystemType.PointsList;
		PointsFormula = "if(f<=10,110-(f*10),0)";
		PointsDecimalPlaces = 0;

		UsePlayersFirstKnockout = false;
		UsePlayersBestResults = false;
		NumberOfPlayersBestResults = 6;
		UsePointsTiebreaker = false;
		PointsTiebreakerType = Data.PointsTiebreakerType.FinishPositions;

		PointsList.Clear();
		// The default list gives 10 points for position 1 down to 1 point for position 10.
		for (int i = 1; i <= 10; i++)
			PointsList.Add(11 - i);
		NotifyPointsListChanged();
	}

	public void CopyFrom(PointsSystemData src)
	{
		Name = src.Name;
		PointsSystemType = src.PointsSystemType;
		PointsList.Clear();
		// Copies the list contents, so later edits to either list stay separate.
		PointsList.AddRange(src.PointsList);
		PointsFormula = src.PointsFormula;
		PointsDecimalPlaces = src.PointsDecimalPlaces;

		UsePlayersFirstKnockout = src.UsePlayersFirstKnockout;
		UsePlayersBestResults = src.UsePlayersBestResults;
		NumberOfPlayersBestResults = src.NumberOfPlayersBestResults;
		UsePointsTiebreaker = src.UsePointsTiebreaker;
		PointsTiebreakerType = src.PointsTiebreakerType;
	}

	public void WriteCsvFields(StreamWriter wtr)
	{
		wtr.WriteLine($"PointsSystemType,{PointsSystemType}");
		// Each point value is written in invariant culture in its own column after the field name,
		// matching what ReadPointsList parses.
		wtr.WriteLine($"PointsList," + string.Join(",", PointsList.Select(p => p.ToString(CultureInfo.InvariantCulture))));
		wtr.WriteLine($"PointsFormula," + XCsvFile.ToCsvFieldString(PointsFormula));
		wtr.WriteLine($"PointsDecimalPlaces,{PointsDecimalPlaces}");
		wtr.WriteLine($"UsePlayersFirstKnockout,{UsePlayersFirstKnockout}");
		wtr.WriteLine($"UsePlayersBestResults,{UsePlayersBestResults}");
		wtr.WriteLine($"NumberOfPlayersBestResults,{NumberOfPlayersBestResults}");
		wtr.WriteLine($"UsePointsTiebreaker,{UsePointsTiebreaker}");
		wtr.WriteLine($"PointsTiebreakerType,{PointsTiebreakerType}");
	}

	public static bool IsCsvFieldName(string fieldName)
	{
		// In case we remove support for this field, we use this list to avoid complaining about unknown fields
		return fieldName switch
		{
			"PointsSystemType" => true,
			"PointsList" => true,
			"PointsFormula" => true,
			"PointsDecimalPlaces" => true,
			"UsePointsTiebreaker" => true,
			"UsePlayersFirstKnockout" => true,
			"UsePlayersBestResults" => true,
			"NumberOfPlayersBestResults" => true,
			"PointsTiebreakerType" => true,
			_ => false
		};
	}

	public bool ReadCsvField(List<string>? row)
	{
		if (!XLog.Assert(row != null && row.Count >= 2, nameof(ReadCsvField), nameof(ReadCsvField)))
			return false;

		string fieldName = row[0];
		string valueString = row[1];

		switch (fieldName)
		{
			case "PointsSystemType":
				return ReadPointsSystemType(valueString);
			case "PointsList":
				// PointsList takes the whole row because its values span every column after the
				// name.
				return ReadPointsList(row);
			case "PointsFormula":
				PointsFormula = valueString;
				return true;
			case "PointsDecimalPlaces":
			// These fields are set by property name through SetProperty, so the case labels must
			// match the property names exactly.
			case "NumberOfPlayersBestResults":
				return ReadInt(fieldName, valueString);
			case "UsePointsTiebreaker":
			case "UsePlayersFirstKnockout":
			case "UsePlayersBestResults":
				return ReadBool(fieldName, valueString);
			case "PointsTiebreakerType":
				return ReadPointsTiebreakerType(fieldName, valueString);
		}

		// Unknown field names return false without changing anything.
		return false;
	}

	private bool ReadPointsSystemType(string valueString)
	{
		if (Enum.TryParse(valueString, out PointsSystemType val))
		{
			PointsSystemType = val;
			return true;
		}
		else
		{
			PointsSystemType = Data.PointsSystemType.PointsList;
			return false;
		}
	}

	private bool ReadPointsList(List<string> row)
	{
		bool ok = true;

		PointsList.Clear();
		// At most 50 values are read. An unparsable value is stored as 0 and makes the result
		// false, but the remaining values are still read.
		int maxVals = Math.Min(row.Count - 1, 50);
		for (int i = 1; i <= maxVals; i++)
		{
			if (!float.TryParse(row[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float val))
			{
				val = 0f;
				ok = false;
			}

			PointsList.Add(val);
		}

		return ok;
	}

	private bool ReadInt(string fieldName, string valueString)
	{
		if (int.TryParse(valueString, out int val))
		{
			SetProperty(fieldName, val);
			return true;
		}
		else
		{
			// On a parse failure the property is reset to 0 and false is returned; ReadBool and
			// both enum readers follow the same pattern with their own defaults.
			SetProperty(fieldName, 0);
			return false;
		}
	}

	private bool ReadBool(string fieldName, string valueString)
	{
		if (bool.TryParse(valueString, out bool val))
		{
			SetProperty(fieldName, val);
			return true;
		}
		else
		{
			SetProperty(fieldName, false);
			return false;
		}
	}

	private bool ReadPointsTiebreakerType(string fieldName, string valueString)
	{
		if (Enum.TryParse(valueString, out PointsTiebreakerType val))
		{
			SetProperty(fieldName, val);
			return true;
		}
		else
		{
			SetProperty(fieldName, PointsTiebreakerType.FinishPositions);
			return false;
		}
	}
}

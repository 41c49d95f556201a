/*
 * Adds a ROUND(value, digits) function to formulas that rounds midpoints away from zero.
 */
using NoStringEvaluating.Functions.Base;
using NoStringEvaluating.Models.Values;
using NoStringEvaluating.Factories;

namespace BrameVan.BlindsAreUp.Features.League.Data;

#pragma warning disable IDE0079
#pragma warning disable CA1416

public sealed class MyRoundFunction : IFunction
{
	public string Name => "ROUND";
	public bool CanHandleNullArguments { get; }

	/// <summary>
	/// ROUND(123.456, 2)
	/// </summary>
	/// <param name="arguments"></param>
	/// <param name="valueFactory"></param>
	/// <returns></returns>
	public InternalEvaluatorValue Execute(List<InternalEvaluatorValue> arguments, ValueFactory valueFactory)
	{
		// Needs two arguments. ROUND(2.5, 0) gives 3, where Math.Round's default would give 2.
		return Math.Round(arguments[0].Number, (int)arguments[1].Number, MidpointRounding.AwayFromZero);
	}
}

/*
 * Selects whether GetPoints reads the per-position list or evaluates the formula.
 */
namespace BrameVan.BlindsAreUp.Features.League.Data;

public enum PointsSystemType
{
	PointsList,
	PointsFormula
}

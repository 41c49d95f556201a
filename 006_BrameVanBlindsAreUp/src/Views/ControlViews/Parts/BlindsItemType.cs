/*
 * Classifies a blinds schedule item as a level, a break, or neither.
 */
namespace BrameVan.BlindsAreUp.Views.ControlViews.Parts {
	public enum BlindsItemType {
		None,
		Level,
		Break
	}
}

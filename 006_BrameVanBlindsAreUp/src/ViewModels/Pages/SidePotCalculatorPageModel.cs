/*
 * Page model that owns one side pot calculator model, created with the page.
 */
using XLib;
using BrameVan.BlindsAreUp.Models.Tools.SidePotCalculator;

namespace BrameVan.BlindsAreUp.ViewModels.Pages;

public class SidePotCalculatorPageModel : XObject
{
	public readonly SidePotCalculatorModel SidePotCalculatorModel = new();
}

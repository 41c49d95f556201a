// Names the app's files use for XLib's fixed-point decimals and for types that stand under
// another name.

// A percent or amount with one decimal place (prize percentages).
global using XDecimal1 = XLib.XDecimal<XLib.DecimalParams1>;
// An amount with two decimal places.
global using XDecimal2 = XLib.XDecimal<XLib.DecimalParams2>;
// A percent with four decimal places (deal calculator shares, 0 to 100).
global using XDecimalPercent4 = XLib.XDecimal<XLib.DecimalParams4>;
// Money as XMoney.GetMoneyInt/SetMoneyInt store it: two decimal places.
global using MoneyInt = XLib.XDecimal<XLib.DecimalParams2>;
// A parameterless handler; Theme.ColorsChanged (an Action) takes it, so it is Action.
global using XVoidMethod = System.Action;
// The payout model under the shorter name some views use.
global using PayoutCalculatorModel = BrameVan.BlindsAreUp.Models.XPayoutCalculatorModel;

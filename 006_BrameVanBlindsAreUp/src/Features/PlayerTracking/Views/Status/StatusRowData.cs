/*
 * Holds one status-table row: its label, the object and property its value is read from, an
 * optional object and property that decide whether it shows, and a converter that turns the raw
 * value into display text. The label and value views are attached once the row has been added to a
 * table.
 */
using System;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Views.Status;

public class StatusRowData
{                                                                             
	public readonly string   LabelText;
	public readonly XObject? ValueSourceObject, ShowSourceObject;
	public readonly string?  ValueSourceProperty, ShowSourceProperty;
	public readonly Func<object?, object?> ValueConverter;

	/// <summary>
	/// Left null by the constructor and set when the row is placed in a table, so they must be
	/// assigned before any refresh reads them.
	/// </summary>
	public  XTextView? LabelView, TextView;

	public StatusRowData(string labelText, XObject? valueSourceObject, string? valueSourceProperty, XObject? showSourceObject, string? showSourceProperty, Func<object?, object?>? valueConverter)
	{
		LabelText			   = labelText;
		ValueSourceObject	   = valueSourceObject;
		ValueSourceProperty	   = valueSourceProperty;
		ShowSourceObject	   = showSourceObject;
		ShowSourceProperty	   = showSourceProperty;
		// When no converter is given, the row falls back to XObject.ValueToString, so
		// ValueConverter is never null after construction.
		ValueConverter		   = valueConverter ?? XObject.ValueToString;
		LabelView			   = null;
		TextView			   = null;
	}
}

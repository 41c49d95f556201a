/*
 * Shows a two-column page where the left list holds the selectors from a RandomSelectorModel and
 * the right side shows details for the chosen one, or a hint text when nothing is chosen. Picking
 * a list item unbinds the shared detail controls from the old selector and rebinds them to the new
 * one, so a single details view serves every selector. The Select Random button runs the
 * selector's asynchronous Select and keeps itself disabled until it finishes. The selector's
 * Results list is drawn as a column of reused text cells, and the button bar can copy those
 * results to the clipboard.
 */
using System;
using System.Collections.Generic;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Tools.RandomSelector;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools;

public class RandomSelectorPage : XPageBaseView {

	private readonly RandomSelectorModel _randomSelectorModel;
	private readonly XTableLayoutView _pageLayout;
	/// <summary>
	/// Holds the selection state that decides which selector the details view is bound to.
	/// </summary>
	private XListViewAdapter<BaseSelector> _listViewAdapter;
	private XTextView _noSelectionView;
	private XView _detailsView;
	/// <summary>
	/// Shared controls created once in CreateDetailsView and rebound whenever the selection
	/// changes.
	/// </summary>
	private XNumericUpDownInt _numRequestCount;
	private XTextView _txtResultsInfo;
	private XTableLayoutView _layoutResults;
	private XView _btnCopyResults;
	private BaseSelector _currentSelector;
	private XView _randomNumberSelectorView;

	public RandomSelectorPage(XPageViewType a, XPagesViewModel b) : base(a, b) {

		Title = "Random Selector";

		_randomSelectorModel = new RandomSelectorModel(b.BlindsModel);

		_noSelectionView = new XTextView("Tools for randomly selecting one or more players or seats.") {
			PaddingAll = 10,
			TextAlign = XContentAlignment.TopCenter
		};

		// Must run before the selection handler below, because that handler uses _numRequestCount,
		// _txtResultsInfo and _layoutResults, which are created here.
		_detailsView = CreateDetailsView();

		_pageLayout = new XTableLayoutView();
		_pageLayout.SetCellView(0, 0, CreateListView());
		_pageLayout.SetCellView(0, 1, _noSelectionView);
		// Left column for the selector list and right column for details or the hint text.
		_pageLayout.SetColumnWidths(35, 65);

		// Runs the selection handler once so the titles, bindings and results cells match the
		// adapter's starting selection, which may be none.
		_listViewAdapter_SelectedItemChanged();

		ContentView = _pageLayout;

		EnableControls = true;
	}

	protected override void InitButtonBarButtons() {
		ButtonBar.AddEmptyButtonSpace();
		// Writes the results one per line and turns newlines inside a result into spaces, so a
		// multi-line result still takes one clipboard line. Errors are logged instead of escaping
		// the async lambda.
		_btnCopyResults = ButtonBar.AddSmallButton("Copy\nSelection", async () => {
			try {
				if (_currentSelector?.Results != null) {
					var sb = new System.Text.StringBuilder();
					foreach (var k in _currentSelector.Results) {
						sb.AppendLine(k.Replace('\n', ' '));
					}
					await XPlatform.Native.SetClipboardTextAsync(sb.ToString());
					// The message uses the selector's singular item name for exactly one result
					// and the plural name otherwise.
					XPlatform.NotificationMessage((_currentSelector.Results.Count == 1 ? _currentSelector.SelectedItemNameSingular : _currentSelector.SelectedItemNamePlural) + " copied to clipboard");
				}
			}
			catch (Exception e) {
				XLog.Error(e);
			}
		});
		ButtonBar.AddEmptyNarrowSpace();
		ButtonBar.SetButtonWidth(_btnCopyResults, -1);
	}

	private XView CreateListView() {

		XView CreateListItemView(BaseSelector selector) {
			return new XTextView(selector.TitleWithLineBreaks) {
				TextAlign = XContentAlignment.MiddleCenter,
				PaddingAll = 10
			};
		}

		var srLinearLayout = new XListView();
		srLinearLayout.Add(new XTextView("The List View"));
		srLinearLayout.BackColor = Theme.ControlsBackColorDark;
		srLinearLayout.Borders = new XThickness(0, 0, 1, 0);
		srLinearLayout.BorderColor = Theme.LightBorderColor;

		_listViewAdapter = new XListViewAdapter<BaseSelector>(_randomSelectorModel.Selectors, srLinearLayout, CreateListItemView);
		_listViewAdapter.SelectedItemChanged += _listViewAdapter_SelectedItemChanged;

		return srLinearLayout;
	}

	private void _listViewAdapter_SelectedItemChanged() {

		// Detaches the previous selector first so the shared controls stop following it and stop
		// writing RequestCount back to it.
		if (_currentSelector != null) {
			_numRequestCount.UnbindFromSource(_currentSelector, null);
			_txtResultsInfo.UnbindFromSource(_currentSelector, null);
			_layoutResults.UnbindFromSource(_currentSelector, null);
			_btnCopyResults.UnbindFromSource(_currentSelector, null);
		}

		_currentSelector = _listViewAdapter.SelectedItem;

		// With no selection the page falls back to the hint view and clears every bound text,
		// because nothing is left to supply them.
		if (_currentSelector == null) {
			SelectorTitle = "";
			SelectorDescription = "";
			_txtResultsInfo.Text = "";
			_layoutResults.BackColor = System.Drawing.Color.Transparent;
			_btnCopyResults.Enabled = false;
			_btnCopyResults.Text = "Copy Selected";
			SelectorView = null;
			_pageLayout.SetCellView(0, 1, _noSelectionView);
		}
		else {
			SelectorTitle = _currentSelector.TitleSingleLine;
			SelectorDescription = _currentSelector.Description;
			
			_numRequestCount.BindToSource("Value", _currentSelector, "RequestCount");
			_txtResultsInfo.BindTextTo(_currentSelector, "ResultsInfoString");
			// The results column is rebuilt through OnCurrentSelectorResultsChanged each time the
			// selector reports a new Results list.
			_layoutResults.Bind(_currentSelector, "Results", OnCurrentSelectorResultsChanged);
			_layoutResults.BindOneWayToSource("BackColor", _currentSelector, "ResultsBackColor");
			_btnCopyResults.BindEnabledTo(_currentSelector, "HasResults");
			_btnCopyResults.BindTextTo(_currentSelector, "CopyResultsText");

			SelectorView = GetSelectorView(_currentSelector);

			_pageLayout.SetCellView(0, 1, _detailsView);
		}

		// Refreshes the cells straight away, because binding alone may not fire the callback for
		// results the selector already has.
		OnCurrentSelectorResultsChanged();
	}

	/// <summary>
	/// Reuses one text cell per row of _layoutResults. For example, with 3 results rows 0 to 2 get
	/// the names with bottom borders 1, 1 and 0, then rows 3 to 19 are hidden. With no results a
	/// single "?" is shown.
	/// </summary>
	private void OnCurrentSelectorResultsChanged() {
		_layoutResults.SuspendLayout();
		var names = _currentSelector?.Results;
		if (names == null || names.Count == 0) {
			GetCell(0, true).Text = "?";
			MakeVisible(1);
		}
		else {
			for (int i = 0; i < names.Count; i++) {
				var cell = GetCell(i, true);
				cell.Text = names[i];
				cell.Borders = new XThickness(0, 0, 0, i < names.Count - 1 ? 1 : 0);
			}
			MakeVisible(names.Count);
		}
		_layoutResults.ResumeLayout();

		// Checks 20 rows, the upper limit of the count control. Rows to hide are looked up without
		// creating them, so hiding never adds new cells.
		void MakeVisible(int count) {
			for (int i = 0; i < 20; i++) {
				bool visible = (i < count);
				var cell = GetCell(i, visible);
				if (cell != null) {
					cell.Visible = visible;
				}
			}
		}
	}

	private XView CreateDetailsView() {
		var layout = new XTableLayoutView() {
			VerticalScrolling = true,
		};

		int row = 0;
		var title = new XTextView() {
			BoldFont = true,
			TextAlign = XContentAlignment.MiddleCenter,
			PaddingAll = 10,
		};
		// The title, description and selector-specific view bind to this page's own properties,
		// which the selection handler sets.
		title.BindTextTo(this, nameof(SelectorTitle));
		layout.SetCellView(row++, 0, title);

		var txt = new XTextView() {
			TextAlign = XContentAlignment.MiddleCenter,
			PaddingAll = 10,
		};
		txt.BindTextTo(this, nameof(SelectorDescription));
		layout.SetCellView(row++, 0, txt);

		var viewView = new XContentView();
		viewView.BindOneWayToSource(nameof(XContentView.Content), this, nameof(SelectorView));
		layout.SetCellView(row++, 0, viewView, XContentAlignment.TopCenter);

		_numRequestCount = Theme2.NumericUpDownInt(1, 20, 1);

		var tableSelectorOptions = new XTableLayoutView() {
			Margins = new XThickness(0, 5, 0, 0)
		};
		tableSelectorOptions.SetCellView(0, 0, Theme.Label("Count:"), XContentAlignment.MiddleLeft);
		tableSelectorOptions.SetCellView(0, 1, _numRequestCount, XContentAlignment.MiddleLeft);
		layout.SetCellView(row++, 0, tableSelectorOptions, XContentAlignment.TopCenter);

		var btnSelectRandom = new XCustomButton("Select Random") {
			Margins = new XThickness(10, 20, 10, 10),
		};
		btnSelectRandom.Click += (s, e) => {
			OnSelectRandomClicked();
		};
		btnSelectRandom.BindEnabledTo(this, nameof(EnableControls));
		layout.SetCellView(row++, 0, btnSelectRandom, XContentAlignment.TopCenter);

		_txtResultsInfo = new XTextView() {
			 TextAlign = XContentAlignment.MiddleCenter,
			 MarginsAll = 10,
		};
		layout.SetCellView(row++, 0, _txtResultsInfo, XContentAlignment.TopCenter);

		// The results box is at least as wide as ten characters of digits at the page font.
		_layoutResults = new XTableLayoutView() {
			MinimumContentWidth = XPlatform.MeasureText(Font, "1234567890", multiline: false).Width,
			MarginsAll = 10,
			Padding = new XThickness(10, 0),
			BordersAll = 1,
			BorderColor = System.Drawing.Color.Gray,
		};
		layout.SetCellView(row++, 0, _layoutResults, XContentAlignment.TopCenter);

		layout.SetAllRowHeights(-1);

		return layout;
	}
	
	/// <summary>
	/// Turning EnableControls off disables the bound Select Random button, so selection cannot
	/// start again while the await is pending. The finally block turns it back on even when Select
	/// throws.
	/// </summary>
	private async void OnSelectRandomClicked() {
		EnableControls = false;
		try {
			if (XLog.AssertNotNull(CurrentSelector, nameof(CurrentSelector))) { 
				await CurrentSelector.Select();
			}
		}
		catch (Exception e) {
			XLog.Error(e);
		}
		finally {
			EnableControls = true;
		}
	}

	private bool EnableControls {
		// These properties go through the base Get/Set store, and the views bind to them by
		// property name.
		get { return GetBool(false); }
		set { Set(value); }
	}

	private BaseSelector CurrentSelector { get { return _currentSelector; } }

	private string SelectorTitle {
		get { return GetString(""); }
		set { Set(value); }
	}

	private string SelectorDescription {
		get { return GetString(""); }
		set { Set(value); }
	}

	private XView SelectorView {
		get { return Get<XView>(null); }
		set { Set(value); }
	}

	/// <summary>
	/// Only RandomNumbersSelector has extra settings. Its view is built on the first call and then
	/// reused, so its From/To controls stay bound to the selector it was first built for. Any other
	/// selector gets null, and the content slot is left empty.
	/// </summary>
	private XView GetSelectorView(BaseSelector selector) {
		if (selector is RandomNumbersSelector s) {
			return (_randomNumberSelectorView ??= CreateRandomNumberSelectorView(s));
		}
		return null;
	}

	private XView CreateRandomNumberSelectorView(RandomNumbersSelector selector) {
		var layout = new XTableLayoutView();

		var nupFromNumber = Theme2.NumericUpDownInt(0, 10000, 1, selector, "FromNumber");
		var nupToNumber = Theme2.NumericUpDownInt(1, 10000, 1, selector, "ToNumber");

		layout.SetCellView(0, 0, Theme.Label("From:"), XContentAlignment.MiddleLeft);
		layout.SetCellView(0, 1, nupFromNumber, XContentAlignment.MiddleLeft);
		layout.SetCellView(1, 0, Theme.Label("To:"), XContentAlignment.MiddleLeft);
		layout.SetCellView(1, 1, nupToNumber, XContentAlignment.MiddleLeft);

		return layout;
	}

	/// <summary>
	/// Cells are created hidden, and the caller's MakeVisible shows them. With create false a
	/// missing row returns null.
	/// </summary>
	private XTextView GetCell(int row, bool create = true) {
		var v = (_layoutResults.GetCellView(row, 0) as XTextView);
		if (v == null && create) {
			v = new XTextView() {
				BorderColor = System.Drawing.Color.LightGray,
				TextAlign = XContentAlignment.Center,
				FontSize = FontSize * 1.25f,
				BoldFont = true,
				Visible = false,
			};
			_layoutResults.SetCellView(row, 0, v);
		}
		return v;
	}
}

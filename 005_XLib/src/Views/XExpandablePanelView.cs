using System.Drawing;
using XLib.Drawing;

namespace XLib.Views
{
	/// <summary>
	/// A view which displays a collapsible contents panel.
	/// </summary>
	/// <remarks>
	/// Features:
	/// <ul>
	/// <li>Builds a default "Section Header" containing an icon and a caption, where the icon depends on whether the <see cref="XExpandablePanelView"/> is expanded or collapsed. If the property <see cref="EnableExpandCollapse"/> is set to false, no icon is shown and the panel remains expanded.
	/// The rest of the header width holds an optional summary text given by <see cref="SummaryText"/>. The back color of the header can be changed via the property <see cref="HeaderBackColor"/>.
	/// The header foreground color can be changed via the property <see cref="HeaderTextColor"/>.
	/// Instead of the summary text a custom view can be provided via the <see cref="SummaryView"/> property. Often, this will be a <see cref="XTextView"/> with a custom summary of the sections expanded contents when collapsed.</li>
	/// <li>The <see cref="XExpandablePanelView.Expanded"/> property provides the current section state, and can be toggled with the <see cref="XExpandablePanelView.ToggleExpandCollapse"/> method. Expand / collapse state changes can be observed using the standard XObject mechanism for property changes.</li>
	/// </ul>
	/// </remarks>
	public class XExpandablePanelView : XTableLayoutView
	{
		/// <summary>
		/// The header is built before Text is set and the bindings are made, because the bound
		/// handlers write to the header views and need them to exist.
		/// </summary>
		public XExpandablePanelView(string caption="", bool enableExpandCollapse=true)
		{
			WidthFillParent = true;
			SetCellView(0, 0, CreateSectionHeaderView());
			Text = caption;
			EnableExpandCollapse = enableExpandCollapse;
			// Keeps the header caption in step with this view's Text.
			Bind(nameof(Text), _txtCaption, nameof(Text));
			BindAndRunNow(nameof(ContentView), OnContentViewChanged);
			// BindAndRunNow applies each handler once right away, so the initial ContentView,
			// summary and state are shown without a property change.
			BindAndRunNow(nameof(SummaryView), OnSummaryViewChanged);
			BindAndRunNow(nameof(SummaryText), OnSummaryViewChanged);
			// This handler runs before the Expanded binding, so a panel built with expand/collapse
			// disabled is already forced to expanded when the icon is first set.
			BindAndRunNow(nameof(EnableExpandCollapse), OnEnableExpandCollapseChanged);
			BindAndRunNow(nameof(Expanded), OnExpandedChanged);
		}

		public XView ContentView { get { return Get<XView>(null); } set { Set(value); } }
		public XView SummaryView { get { return Get<XView>(null); } set { Set(value); } }
		public string SummaryText { get { return GetString(""); } set { Set(value); } }
		public bool EnableExpandCollapse { get { return GetBool(false); } set { Set(value); } }
		public bool Expanded { get { return GetBool(false); } set { Set(value); } }

		public void ToggleExpandCollapse()
		{
			Expanded = !Expanded;
		}

		public Color HeaderBackColor
		{
			get { return _headerTable.BackColor; }
			// The caption and summary get the same back color as the header table so the whole
			// header reads as one band.
			set { _txtCaption.BackColor = _txtSummary.BackColor = _headerTable.BackColor = value; }
		}

		public Color HeaderTextColor
		{
			get { return _headerTable.ForeColor; }
			set { _txtSummary.ForeColor = _imgExpandCollapse.ForeColor = _txtCaption.ForeColor = _headerTable.ForeColor = value; }
		}

		private XView CreateSectionHeaderView()
		{
			_headerTable = new XTableLayoutView();
			// A click anywhere on the header toggles, but only while expand/collapse is enabled;
			// otherwise the panel stays as it is.
			_headerTable.Click += (s, e) =>
			{
				if (EnableExpandCollapse)
				{
					ToggleExpandCollapse();
				}
			};
			_imgExpandCollapse = new XImageView();
			_imgExpandCollapse.FontSize *= 1.1f;
			_imgExpandCollapse.Padding = new XThickness(6, 0);
			_txtCaption = new XTextView();
			_txtCaption.BoldFont = true;
			_txtCaption.FontSize *= 1.1f;
			_txtCaption.Padding = new XThickness(6, 6);
			_txtCaption.TextAlign = XContentAlignment.MiddleLeft;
			_txtCaption.WordWrap = false;
			_txtSummary = new XTextView();
			_txtSummary.FontSize *= 0.9f;
			_txtSummary.Padding = new XThickness(6, 6);
			_txtSummary.TextAlign = XContentAlignment.MiddleRight;

			_headerTable.SetCellView(0, 0, _imgExpandCollapse);
			_headerTable.SetCellView(0, 1, _txtCaption);
			// Column 2 is left empty here and filled by OnSummaryViewChanged below, once the
			// summary views exist.
			_headerTable.SetCellView(0, 2, null);
			// The first two columns take their own size and the summary takes the remaining width;
			// the exact meaning of the negative values is defined by XTableLayoutView.
			_headerTable.SetColumnWidths(-1, -1, -2);
			OnSummaryViewChanged();
			return _headerTable;
		}

		protected void OnContentViewChanged()
		{
			// Visibility is set before the view is put in the cell, so a collapsed panel never
			// shows new content for a moment.
			if (ContentView!=null) 
			{
				ContentView.Visible = Expanded;
			}
			SetCellView(1, 0, ContentView);
		}

		protected void OnSummaryViewChanged() 
		{
			if (SummaryView == null)
			{
				_txtSummary.Text = SummaryText;
				// A summary that is empty or whitespace only is hidden rather than shown as a
				// blank cell.
				_txtSummary.Visible = !string.IsNullOrWhiteSpace(SummaryText);
				_headerTable.SetCellView(0, 2, _txtSummary);
				_headerTable.SetColumnWidths(-1, -1, -2);
			}
			else 
			{
				_headerTable.SetCellView(0, 2, SummaryView);
				// A custom summary view gets a different column split than the default summary
				// text.
				_headerTable.SetColumnWidths(-1, -2, -1);
			}
		}

		protected void OnExpandedChanged() 
		{
			_imgExpandCollapse.ImageDrawMethod = (Expanded ? XIconDrawMethods.DrawIconExpanded : XIconDrawMethods.DrawIconCollapsed);
			if (ContentView != null) 
			{
				ContentView.Visible = Expanded;
			}
		}

		protected void OnEnableExpandCollapseChanged()
		{
			_imgExpandCollapse.Visible = EnableExpandCollapse;
			if (!EnableExpandCollapse)
			{
				// Turning expand/collapse off always expands the panel, so its content can't stay
				// hidden with no way to open it.
				Expanded = true;
			}
		}


		private XTableLayoutView _headerTable;
		private XImageView _imgExpandCollapse;
		private XTextView _txtCaption;
		private XTextView _txtSummary;
	}
}

/*
 * Stores the view model and its BlindsModel, prepares the loading message, and lays the page out
 * as one column of three rows with the button bar at the bottom.
 */
using System;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Chips;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views
{
    public abstract partial class XPageBaseView : XTableLayoutView
    {
        #region Constructors

        public XPageBaseView(string name, XPagesViewModel controlsViewModel)
            : base(name)
        {
            IsFirstAppearance = true;
            ControlsViewModel = controlsViewModel;
            BlindsModel = controlsViewModel.BlindsModel;

            _txtLoading = Theme2.LoadingMessage();
            _txtLoading.Borders = new XThickness(0, 1, 0, 0);
            _txtLoading.BorderColor = Theme.LightBorderColor;

            // ButtonBar must exist before InitButtonBar runs and before it is placed in row 2.
            ButtonBar = new XPageButtonBar();
            InitButtonBar();

            FillParent = true;
            RowCount = 3;
            ColumnCount = 1;
            // Row 0 sizes to its content and row 1 takes the remaining space; both rows start
            // empty.
            SetCellView(0, 0, null);
            SetRowHeight(0, XSize.HeightOfContent);
            SetCellView(1, 0, null);
            SetRowHeight(1, XProportionalSize.Expand2);
            SetCellView(2, 0, ButtonBar);
            SetRowHeight(2, XSize.HeightOfContent);

            // Subscribing and then calling once applies the current theme colors now and again on
            // every later change.
            Theme.ColorsChanged += OnThemeColorsChanged;
            OnThemeColorsChanged();
        }

        #endregion Constructors

        #region Methods

        #endregion Methods
    }
}

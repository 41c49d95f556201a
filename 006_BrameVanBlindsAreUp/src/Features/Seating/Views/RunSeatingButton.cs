/*
 * Builds a full-width Seating button whose icon switches to a warning image when seating warnings
 * are enabled in AppConfig and the seating model reports a warning. The constructor sizes the
 * button from the default font, can wire a click that navigates to the RunSeating page, and
 * registers OnShowSeatingWarningChanged for the model's ShowSeatingWarning property through
 * BindAndRunNow.
 */
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.Seating.Views
{
    public class RunSeatingButton : XCustomButton2
    {
        readonly SeatingModel _seatingModel;

        public RunSeatingButton(XPagesViewModel pagesViewModel, bool addClickHandler)
        {
            _seatingModel = pagesViewModel.BlindsModel.Seating;
            Text = "Seating";
            WidthFillParent = true;
            // Height is 1.8 times the default font height, truncated by the int cast; a 20-pixel
            // font gives 36.
            OverrideContentHeight = (int)(XFont.DefaultFont.Height*1.8f);
            MaxFontSize = XFont.DefaultFont.Size*1.2f;
            Margins = new XThickness(3, 0);
            Padding = new XThickness(3, 0, 6, 0);
            ImagePadding = new XThickness(0, 6, 0, 6);
            SetImageTextSizeRatios(20f, 40f);
            // When false, no click is wired here, and a press does nothing unless a handler is
            // added elsewhere.
            if (addClickHandler)
            {
                Click += (s, e) => pagesViewModel.NavigateTo(XPageViewType.RunSeating);
            }
            BindAndRunNow(_seatingModel, "ShowSeatingWarning", OnShowSeatingWarningChanged);
        }

        private void OnShowSeatingWarningChanged()
        {
            // Both conditions must hold; with warnings off in AppConfig the plain image shows even
            // while the model flags a warning.
            if (AppConfig.EnableSeatingWarnings && _seatingModel.ShowSeatingWarning)
            {
                Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.SeatingWarning.png");
            }
            else
            {
                Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.Seating.png");
            }
        }
    }
}

/*
 * Builds a vertically scrolling form for editing one player's result in a game. The form covers
 * finish position, knockouts, who knocked the player out, early bird chips, rebuy, add-on and
 * bounty chip counts, and prize. Each control is bound to a property of
 * EditPlayerResultsViewModel, so the view keeps no state of its own besides that view model. The
 * constructor builds the whole form once through CreateView. The one interactive path is the
 * "Knocked Out By" picker: a click awaits a player selection and writes the chosen player back to
 * the view model.
 */
using System;
using System.Drawing;

using BrameVan.BlindsAreUp.Features.League.ViewModels;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.TourneyPlayers;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Views;

using XLib;
using XLib.Drawing;
using XLib.Protocol;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.League.Views.Parts
{
    public class EditPlayerResultsView : XLinearLayoutView
    {
        /// <summary>
        /// Source for every binding and for the picker handler; it is set once in the constructor
        /// and never replaced.
        /// </summary>
        private readonly EditPlayerResultsViewModel _viewModel;

        public EditPlayerResultsView(EditPlayerResultsViewModel viewModel)
        {
            _viewModel = viewModel;
            // Scrolling is turned on before CreateView adds the children, which stack top to
            // bottom in this linear layout.
            VerticalScrolling = true;

            // The panel passed in is this view itself, so every control built below becomes a
            // direct child.
            CreateView(this);
        }


        private void CreateView(XLinearLayoutView panel)
        {
            XView heading;
            {
                // The heading text follows PlayerTitle, so it changes when the view model raises a
                // change for that property.
                heading = Theme2.NewColumnHeading(_viewModel, PropertyName.Of(() => _viewModel.PlayerTitle));
                panel.Add(heading);
            }


            XTextView subHeading;
            {
                subHeading = new XTextView();
                subHeading.WidthFillParent = true;
                subHeading.TextAlign = XContentAlignment.MiddleCenter;
                subHeading.PaddingAll = 0;
                subHeading.BindTextTo(_viewModel, PropertyName.Of(() => _viewModel.PlayerSubTitle));
                panel.Add(subHeading);
            }


            XView positionHeading;
            {
                positionHeading = Theme2.Heading("Finish Position");
                // Top margin and padding are zeroed so this heading sits tight under the centred
                // subheading.
                positionHeading.Margins = positionHeading.Margins.WithTopSetTo(0);
                positionHeading.Padding = positionHeading.Padding.WithTopSetTo(0);
                panel.Add(positionHeading);
            }


            XNumericUpDownInt position;
            {
                position = Theme2.NumericUpDownInt();
                // The literal 1 is only the starting minimum; the next bindings replace MinValue
                // and MaxValue with MinFinishPosition and MaxFinishPosition.
                position.MinValue = 1;
                // Reserves the width of five digits so the control keeps the same width as the
                // number grows.
                position.ValueMinimumContentWidth = XPlatform.MeasureText(Font, "00000").Width;
                position.BindToSource(PropertyName.Of(() => position.MinValue), _viewModel, PropertyName.Of(() => _viewModel.MinFinishPosition));
                position.BindToSource(PropertyName.Of(() => position.MaxValue), _viewModel, PropertyName.Of(() => _viewModel.MaxFinishPosition));
                position.BindToSource(PropertyName.Of(() => position.Value), _viewModel, PropertyName.Of(() => _viewModel.FinishPosition));
                panel.Add(position);
            }


            XView knockedOutHeading;
            {
                knockedOutHeading = Theme2.Heading("Knocked Out");
                panel.Add(knockedOutHeading);
            }


            XView knockedOutData;
            {
                knockedOutData = Theme2.TextLine();
                // Knockouts is shown as text only, indented 18 under its heading; there is no
                // editor for it on this form.
                knockedOutData.Margins = knockedOutData.Margins.WithLeftSetTo(18);
                knockedOutData.BindTextTo(_viewModel, PropertyName.Of(() => _viewModel.Knockouts));
                panel.Add(knockedOutData);
            }

            
            XView knockedOutByHeading;
            {
                knockedOutByHeading = Theme2.Heading("Knocked Out By");
                panel.Add(knockedOutByHeading);
            }


            KnockedOutBySelectionView knockedOutByPlayer;
            {
                // The "Knocked Out By" heading above names it, so the view adds no label of its
                // own; the picker opened on click offers only the tournament's players.
                knockedOutByPlayer = new KnockedOutBySelectionView(addHeader: false);
                knockedOutByPlayer.Enabled = true;
                // The lambda passes this same instance, so the handler can open the picker through
                // it.
                knockedOutByPlayer.SelectPlayerClicked += () => KnockedOutBySelectionView_SelectPlayerClicked(knockedOutByPlayer);
                knockedOutByPlayer.Margins = knockedOutByPlayer.Margins.WithLeftSetTo(9);
                // The picker shows the view model's KnockedOutByPlayer; the click handler assigns
                // that property, and the binding then updates the display.
                knockedOutByPlayer.BindToSource(PropertyName.Of(() => knockedOutByPlayer.KnockedOutByPlayer), _viewModel, PropertyName.Of(() => _viewModel.KnockedOutByPlayer));
                panel.Add(knockedOutByPlayer);
            }


            XView earlyBirdHeading;
            {
                earlyBirdHeading = Theme2.Heading("Early Bird");
                panel.Add(earlyBirdHeading);
            }


            XCheckboxView earlyBird;
            {
                earlyBird = Theme.Checkbox("Got Early Bird Chips", _viewModel, PropertyName.Of(() => _viewModel.EarlyBird));
                panel.Add(earlyBird);
            }


            XView rebuyCountHeading;
            {
                rebuyCountHeading = Theme2.Heading("Rebuy Count");
                // The heading and the rebuy control below are both bound to RebuyCountVisible, so
                // they show and hide together.
                rebuyCountHeading.BindVisibleTo(_viewModel, PropertyName.Of(() => _viewModel.RebuyCountVisible));
                panel.Add(rebuyCountHeading);
            }


            XNumericUpDownInt rebuyCount;
            {
                rebuyCount = Theme2.NumericUpDownInt();
                rebuyCount.MinValue = 0;
                // Rebuys are limited to 0–99, while add-ons and bounty chips below are limited to
                // 0–10.
                rebuyCount.MaxValue = 99;
                rebuyCount.BindToSource(PropertyName.Of(() => rebuyCount.Value), _viewModel, PropertyName.Of(() => _viewModel.RebuyCount));
                rebuyCount.BindVisibleTo(_viewModel, PropertyName.Of(() => _viewModel.RebuyCountVisible));
                panel.Add(rebuyCount);
            }


            XView addOnCountHeading;
            {
                addOnCountHeading = Theme2.Heading("Add-on Count");
                panel.Add(addOnCountHeading);
            }


            XNumericUpDownInt addOnCount;
            {
                addOnCount = Theme2.NumericUpDownInt();
                addOnCount.MinValue = 0;
                addOnCount.MaxValue = 10;
                addOnCount.BindToSource(PropertyName.Of(() => addOnCount.Value), _viewModel, PropertyName.Of(() => _viewModel.AddOnCount));
                panel.Add(addOnCount);
            }

            
            XView bountyChipCountHeading;
            {
                bountyChipCountHeading = Theme2.Heading("Bounty Chip Count");
                panel.Add(bountyChipCountHeading);
            }


            XNumericUpDownInt bountyChipCount;
            {
                bountyChipCount = Theme2.NumericUpDownInt();
                bountyChipCount.MinValue = 0;
                bountyChipCount.MaxValue = 10;
                bountyChipCount.BindToSource(PropertyName.Of(() => bountyChipCount.Value), _viewModel, PropertyName.Of(() => _viewModel.BountyChipCount));
                panel.Add(bountyChipCount);
            }


            XView sectionHeading;
            {
                // A second column heading, pushed down by a top margin of 12, separates the prize
                // section from the player's counts.
                sectionHeading = Theme2.NewColumnHeading(_viewModel, PropertyName.Of(() => _viewModel.FinishPositionTitle));
                sectionHeading.Margins = sectionHeading.Margins.WithTopSetTo(12);
                panel.Add(sectionHeading);
            }


            XView prizeHeading;
            {
                prizeHeading = Theme2.Heading("Prize");
                // The "Prize" text given to the factory is replaced by the bound PrizeLabel.
                prizeHeading.BindTextTo(_viewModel, PropertyName.Of(() => _viewModel.PrizeLabel));
                panel.Add(prizeHeading);
            }


            XNumericUpDownDecimal2 prizeAmount;
            {
                // The factory takes the list of money amounts from XPayoutCalculatorModel and
                // binds the control to PrizeAmount itself.
                prizeAmount = Theme2.NumericUpDownMoneyInt(XPayoutCalculatorModel.MoneyAmounts, _viewModel, PropertyName.Of(() => _viewModel.PrizeAmount));
                prizeAmount.ValueTextAlign = XContentAlignment.MiddleCenter;
                prizeAmount.ValueBackColor = BrameVan.BlindsAreUp.Features.League.Views.PageViews.EditGameResultsCommon.MoneyAllocatedBackColor;
                panel.Add(prizeAmount);
            }
        }


        /// <summary>
        /// First checks that SelectedPlayerEntry is set; if it is null, the assert logs it and
        /// nothing opens. The picker gets the current KnockedOutByPlayer as its starting choice and
        /// only the players in this tournament. The view model is written only when the picker
        /// reports a change, so cancelling leaves the value as it was.
        /// </summary>
        private async void KnockedOutBySelectionView_SelectPlayerClicked(KnockedOutBySelectionView knockedOutBySelectionView)
        {
            var playerEntry = _viewModel.SelectedPlayerEntry;
            if (!XLog.AssertNotNull(playerEntry, nameof(_viewModel.SelectedPlayerEntry), nameof(KnockedOutBySelectionView_SelectPlayerClicked)))
                return;

            var playerList = _viewModel.GetPlayersInTournament();
            (var changed, var knockedOutByPlayer) = await knockedOutBySelectionView.SelectKnockedOutByPlayer(playerEntry, _viewModel.KnockedOutByPlayer, playerList, showSaveButton: false);
            if (changed)
                _viewModel.KnockedOutByPlayer = knockedOutByPlayer;
        }        
    }
}

/*
 * Abstract base for the random pickers. The public Select() first clears the previous outcome and
 * shows "Generating...". It then clamps the request, waits briefly, and calls the protected Select
 * overload that each subclass overrides. The returned list and error text set the info string, the
 * background colour and HasResults. Subclasses build a full list of option strings and pass it to
 * SelectFromAllOptions, which draws without replacement. CopyResultsText depends on both
 * RequestCount and Results, so it is bound to RequestCount and refreshed again after every run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using XLib;

namespace BrameVan.BlindsAreUp.Models.Tools.RandomSelector
{
    public abstract class BaseSelector : XObject
    {
        protected readonly RandomSelectorModel _randomSelectorModel;
        
        public abstract string TitleWithLineBreaks { get; }
        public abstract string Description { get; }
        public abstract string SelectedItemNamePlural { get; }
        public string TitleSingleLine => TitleWithLineBreaks.Replace('\n', ' ');
        /// <summary>
        /// TrimEnd strips every trailing 's', so "Players" becomes "Player" and "Seats" becomes
        /// "Seat".
        /// </summary>
        public string SelectedItemNameSingular => SelectedItemNamePlural.TrimEnd('s'); 
        
        /// <summary>
        /// One generator per selector instance, reused by every SelectFromAllOptions call on it.
        /// </summary>
        protected readonly Random _random = new Random();

        public BaseSelector(RandomSelectorModel randomSelectorModel)
        {
            _randomSelectorModel = randomSelectorModel;
            
            RequestCount = 1;
            Results = null;
            AllOptionsCount = 0;
            ResultsBackColor = Color.Transparent;
            HasResults = false;
            
            // Ties the copy-button label to RequestCount; Results is still null here, so the label
            // is singular only while RequestCount is 1.
            BindAndRunNow(nameof(RequestCount), UpdateCopyResultsText);
        }

        public int RequestCount { get => GetInt(); set => Set(value); }
        public List<string> Results { get => Get<List<string>>(); private set => Set(value); }
        public int AllOptionsCount { get => GetInt(); set => Set(value); }
        public string ResultsInfoString { get => GetString(); private set => Set(value); }
        public Color ResultsBackColor { get => Get<Color>(); set => Set(value); }
        public bool HasResults { get => GetBool(); set => Set(value); }
        public string CopyResultsText { get => GetString(); private set => Set(value); }

        /// <summary>
        /// The previous results are cleared before the delay, so the UI shows the grey
        /// "Generating..." state and no stale results while waiting.
        /// </summary>
        public async Task Select()
        {
            Results = null;
            ResultsInfoString = "Generating...";
            ResultsBackColor = Color.LightGray;
            HasResults = false;

            var requestCount = RequestCount;
            // Negative counts become 1 and counts above 20 become 20. Zero passes through
            // unchanged: for example, the database selector then returns an empty list and the
            // pink "Couldn't select any options" branch is taken.
            if (requestCount < 0) requestCount = 1;
            if (requestCount > 20) requestCount = 20;
            
            await Task.Delay(600);
            
            Results = Select(requestCount, out var allOptionsCount, out var errorStr);
            AllOptionsCount = allOptionsCount;

            // An error string takes priority over any returned list, so a subclass reporting an
            // error always shows pink with that message.
            if (errorStr != null)
            {
                ResultsInfoString = errorStr;
                ResultsBackColor = Color.LightPink;
            }
            else if (Results == null || Results.Count == 0)
            {
                ResultsInfoString = "Couldn't select any options";
                ResultsBackColor = Color.LightPink;
            }
            else
            {
                ResultsInfoString = $"Selected {Results.Count} from {allOptionsCount} {SelectedItemNamePlural.ToLower()}:";
                ResultsBackColor = Color.Beige;
                HasResults = true;
            }

            // Refreshed here because exactly one result switches the label to singular even when
            // more were requested, for example asking for 5 from a list of 1.
            UpdateCopyResultsText();
        }

        /// <summary>
        /// Fallback for subclasses that do not override: returns no list and an error, which the
        /// caller shows in pink.
        /// </summary>
        protected virtual List<string> Select(int requestCount, out int allOptionsCount, out string errorStr)
        {
            allOptionsCount = 0;
            errorStr = "Not implemented!";
            return null;
        }

        protected XBlindsModel BlindsModel => _randomSelectorModel.BlindsModel;
        
        /// <summary>
        /// Removes each pick from the list passed in, so the caller's list is consumed and no item
        /// is chosen twice. Stops early when the list runs out: requesting 5 from 3 options returns
        /// all 3 in random order.
        /// </summary>
        protected List<string> SelectFromAllOptions(List<string> list, int requestCount)
        {
            var result = new List<string>();
            
            for (int i = 0; i < requestCount && list.Count > 0; i++)
            {
                var selectIndex = _random.Next(list.Count);
                var selection = list[selectIndex];
                list.RemoveAt(selectIndex);
                result.Add(selection);
            }
            
            return result;
        }
        
        private void UpdateCopyResultsText()
        {
            // Singular when exactly one result exists or exactly one was requested; otherwise
            // plural.
            if (Results?.Count == 1 || RequestCount == 1)
            {
                CopyResultsText = "Copy Selected\n" + SelectedItemNameSingular;
            }
            else
            {
                CopyResultsText = "Copy Selected\n" + SelectedItemNamePlural;
            }
        }
    }
}

// ============================================================================
//
// The RandomNumbersSelector class, defined in this file, provides the
// implementation of the "Selector" that allows the host to pick random
// numbers from a range.
//
// ============================================================================

namespace BrameVan.BlindsAreUp.Models.Tools.RandomSelector;

public class RandomNumbersSelector : BaseSelector
{

    public RandomNumbersSelector(RandomSelectorModel bt) : base(bt)
    {
        FromNumber = 1;
        ToNumber = 10;
    }

    #region Implement abstract members

    public override string TitleWithLineBreaks => "Random\nNumbers";
    public override string Description => "Select random numbers from a range of numbers.";
    public override string SelectedItemNamePlural => "Numbers";

    #endregion

    #region Custom properties

    public int FromNumber
    { get => GetInt(0); set => Set(value); }
    public int ToNumber
    { get => GetInt(0); set => Set(value); }
    #endregion

    #region Base class overrides

    /// <summary>
    /// The range is inclusive: From 1 and To 10 gives 10 options. A single-value or reversed range
    /// is rejected with totalOptions set to 0.
    /// </summary>
    protected override List<string> Select(int num, out int totalOptions, out string errorMsg)
    {
        // Integer subtraction here can overflow for extreme From/To values.
        totalOptions = ToNumber - FromNumber + 1;
        if (totalOptions <= 1)
        {
            totalOptions = 0;
            errorMsg = "'From' must be less than 'To'";
            return null;
        }

        // If there are fewer than 100 options, it's easy...
        if (totalOptions < 100)
        {
            errorMsg = null;
            var allOptions = new List<string>();
            for (var i = FromNumber; i <= ToNumber; i++)
                allOptions.Add(i.ToString("N0"));
            return SelectFromAllOptions(allOptions, num);
        }

        // If there are more than 100 options, we will do something a little
        // different because we don't want to create a list of all
        // options...that could be so very huge that there would be a pause 
        // with the dim screen up while waiting for the list to be needed.
        // Instead, we'll just compute a random number. The randomness is far-
        // from perfect but is perfectly adequate for this purpose.

        // If the 'number needed' is greater than the total number of options, 
        // quietly set it to the lesser of these
        if (num >= totalOptions)
            num = totalOptions;
        var options = new List<string>();
        // Each requested number gets at most 10 draws to find one not already picked; if all 10
        // collide, that slot is skipped, so fewer than num results can come back.
        for (var i = 0; i < num; i++)
        {
            for (var j = 0; j < 10; j++)
            {
                // Next(totalOptions) yields 0..totalOptions-1, so adding FromNumber keeps results
                // within From..To inclusive.
                var tryThis = (_random.Next(totalOptions) + FromNumber).ToString("N0");
                if (!options.Contains(tryThis))
                {
                    options.Add(tryThis);
                    break;
                }
            }
        }
        errorMsg = null;
        return options;
    }
    #endregion
}

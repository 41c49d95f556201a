/*
 * Base for season file generators: it records when a file was last generated and declares the
 * virtual Generate, whose non-null result callers treat as an error message.
 */
using BrameVan.BlindsAreUp.Features.League.Data;
using XLib;

namespace BrameVan.BlindsAreUp.Features.PublishLeague.Models;

public class GenerateBase
{
    protected DateTime _lastGenerated = DateTime.MinValue;

    public DateTime LastGenerated => _lastGenerated;

    public virtual Task<string?> Generate(PublishSeasonData publishSeasonData, string? saveTo = null)
    {
        return Task.FromResult("Not yet implemented: " + GetType().Name + ".Generate()");
    }
}

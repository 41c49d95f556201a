/*
 * Web-page generator that adds nothing beyond GenerateBase's behaviour.
 */
using BrameVan.BlindsAreUp.Features.League.Data;
using XLib;

namespace BrameVan.BlindsAreUp.Features.PublishLeague.Models;

public class GenerateWebPage : GenerateBase
{
    public GenerateWebPage() : base()
    {
    }
}

/*
 * Lists the formats a league season can be published in, with None as the zero default.
 */
using System.Xml.Serialization;
using BrameVan.BlindsAreUp.Features.Players.Models;

namespace BrameVan.BlindsAreUp.Features.League.Data;

public enum PublishSeasonFileType
{
    None,

    Pdf,
    WebPage,
    Csv,
}

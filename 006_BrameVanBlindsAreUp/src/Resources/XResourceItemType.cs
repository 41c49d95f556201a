/*
 * Separates resources bundled as app assets from those read from external files.
 */
using System.Text.Json.Serialization;

namespace BrameVan.BlindsAreUp.Resources;

public enum XResourceItemType
{
    Asset,
    ExternalFile,
}

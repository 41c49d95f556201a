using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;


namespace BrameVan.BlindsAreUp.Models;

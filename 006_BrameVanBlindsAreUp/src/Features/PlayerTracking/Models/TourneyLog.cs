/*
 * Keeps a list of tournament events and, on construction, subscribes to the given TourneyEvents
 * source so that its EventRaised notifications reach this log.
 */
using System.Collections.Generic;
using XLib;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Models
{
    public partial class TourneyLog : XObject
    {
        public TourneyLog(TourneyEvents tourneyEvents)
        {
            _logEntries = new List<TourneyEvent>();
            _tourneyEvents = tourneyEvents;
            _tourneyEvents.EventRaised += _tourneyEvents_EventRaised;
        }

        private void _tourneyEvents_EventRaised(TourneyEvent te)
        {
        }
    }
}

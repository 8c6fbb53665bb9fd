using System;
using System.Collections.Generic;

namespace Stat
{
    /** A factory convert event to SingleEvent and MergedEvent. */
    public interface EventFactory
    {
        SingleEvent createSingleEvent(String appId, String eventId, Dictionary<String, String> eventInfo, StatInfoProvider infoProvider);
        MergedEvent createMergedEvent(String appId, List<SingleEvent> eventList, StatInfoProvider infoProvider);
    }
}

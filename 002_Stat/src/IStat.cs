/*
 * Stat engine operations: queue an event, change the report URL, report network state.
 */
using System.Collections.Generic;

namespace Stat
{
    public interface IStat
    {
        void report(string eventId, Dictionary<string, string> eventMap, bool immediately);
        void setReportUrl(string newReportUrl);
        void onNetworkStateChanged(int state);
    }
}

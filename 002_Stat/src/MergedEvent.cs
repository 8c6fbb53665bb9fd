/*
 * Batch of single events sent as one request through toBytes.
 */
using System.Collections.Generic;

namespace Stat
{
    public interface MergedEvent
    {
        int uri();
        List<SingleEvent> getEventList();
        byte[] toBytes();
    }
}

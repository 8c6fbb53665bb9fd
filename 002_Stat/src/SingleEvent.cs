/*
 * One reported event: its id and its map of key-value fields.
 */
using System;
using System.Collections.Generic;

namespace Stat
{
    public interface SingleEvent
    {
        String getEventId();
        Dictionary<String, String> getEventMap();
    }
}

/*
 * Binds appId and the info provider so a batch of single events can be turned into one merged
 * event through the EventFactory. SendManager calls packData once per batch of up to 20.
 */
using System;
using System.Collections.Generic;
using Stat;

namespace Stat.src.packer
{
    internal class DataPacker
    {
        private String appId;
        private EventFactory eventFactory;
        private StatInfoProvider infoProvider;
        public DataPacker(String appId, EventFactory eventFactory, StatInfoProvider infoProvider)
        {
            this.appId = appId;
            this.eventFactory = eventFactory;
            this.infoProvider = infoProvider;
        }

        public MergedEvent packData(List<SingleEvent> eventList)
        {
            return eventFactory.createMergedEvent(appId, eventList, infoProvider);
        }

    }
}

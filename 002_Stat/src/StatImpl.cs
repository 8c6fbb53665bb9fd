/*
 * Implements IStat by building one started StatThread together with the logger, packer and
 * SendManager that share it, and then forwarding calls. report and onNetworkStateChanged are
 * posted to that thread, and SendManager posts its own work to it again, so events are handled in
 * the order the calls arrive. setReportUrl is applied directly on the caller's thread.
 */
using System;
using System.Collections.Generic;

using Stat;
using Stat.src.callback;
using Stat.src.log;
using Stat.src.packer;
using Stat.src.queue;

namespace Stat.src
{
    internal class StatImpl: IStat
    {
        private String appId;
        private StatThread thread;
        private SendManager sendManager;
        private DataPacker dataPacker;
        private StatLogger statLogger;

        public static IStat newInstance(String appId, String reportUrl, HttpSenderDelegate senderDelegate, StatInfoProvider infoProvider, EventFactory factory, Logger logger)
        {
            return new StatImpl(appId, reportUrl, senderDelegate, infoProvider, factory, logger);
        }
        
        /// <summary>
        /// The thread is started and the logger configured before SendManager is built, and
        /// SendManager receives this same thread, logger and packer.
        /// </summary>
        private StatImpl(String appId, String reportUrl, HttpSenderDelegate senderDelegate, StatInfoProvider infoProvider, EventFactory factory, Logger logger)
        {
            this.thread = new StatThread();
            this.thread.start();
            this.statLogger = new StatLogger();
            this.statLogger.setLogger(logger);
            this.dataPacker = new DataPacker(appId, factory, infoProvider);
            this.sendManager = new SendManager(appId, reportUrl, dataPacker, senderDelegate, this.statLogger, this.thread, factory, infoProvider);
        }

        void IStat.report(string eventId, Dictionary<string, string> eventMap, bool immediately)
        {
            this.thread.postOp(()=>{
                this.sendManager.report(eventId, eventMap, immediately);
            });
        }

        void IStat.setReportUrl(string newReportUrl)
        {
            this.sendManager.setReportUrl(newReportUrl);
        }

        void IStat.onNetworkStateChanged(int state)
        {   
            this.thread.postOp(()=>{
                this.sendManager.onNetworkStateChanged(state);
            });
        }
    }
}

/*
 * Buffers statistics events and sends them to the report URL in merged batches, and retries
 * batches that fail. Public calls queue their work on the shared StatThread, so queue handling and
 * triggerSend run there, and timer callbacks and send failures also post back to that thread. An
 * event enters sendQueue, and triggerSend then either flushes at once or arms a one-shot 10-second
 * timer. batchSend packs the events into MergedEvents for the HTTP delegate, and a failed batch
 * goes to sendRetryList with a higher retry count to be resent on a later flush.
 */
using System;
using System.Collections.Generic;
using Stat;
using Stat.src.callback;
using Stat.src.log;
using Stat.src.packer;
using Stat.src.queue;
using Stat.src.bean;
using System.Timers;

namespace Stat.src
{
    internal class SendManager
    {
        private String appId;
        private String reportUrl;
        private DataPacker dataPacker;
        private HttpSenderDelegate senderDelegate;
        private StatLogger logger;
        private StatThread thread;

        /// <summary>
        /// Holds events that have not yet been sent; sendRetryList below holds merged batches whose
        /// send failed, each with its retry count.
        /// </summary>
        private SendQueue<SingleEvent> sendQueue;
        private SendQueue<SendRetryBean> sendRetryList;
        private EventFactory eventFactory;
        private StatInfoProvider infoProvider;
        /// <summary>
        /// Size of one merged batch, and also the queue length that makes triggerSend flush at once
        /// instead of waiting for the timer; e.g. the 20th queued event sends all 20 right away.
        /// </summary>
        private const int SEND_BATCH_COUNT = 20;

        /// <summary>
        /// True while a flush timer is armed; it stops triggerSend from re-arming the timer, and so
        /// pushing the flush back, on every new report.
        /// </summary>
        private bool pendingTask;

        /// <summary>
        /// Starts at 0, which isNetworkAvailable treats as offline, so events only queue up until
        /// onNetworkStateChanged(1) arrives.
        /// </summary>
        private int networkState;

        private System.Timers.Timer timer;

        public SendManager(String appId, String reportUrl, DataPacker dataPacker, HttpSenderDelegate senderDelegate, 
            StatLogger logger, StatThread thread, EventFactory eventFactory, StatInfoProvider infoProvider)
        {
            this.appId = appId;
            this.reportUrl = reportUrl;
            this.dataPacker = dataPacker;
            this.senderDelegate = senderDelegate;
            this.logger = logger;
            this.thread = thread;
            this.eventFactory = eventFactory;
            this.infoProvider = infoProvider;

            this.sendQueue = new SendQueue<SingleEvent>();
            this.sendRetryList = new SendQueue<SendRetryBean>();
        }

        public void setReportUrl(String newReportUrl)
        {
            this.reportUrl = newReportUrl;
        }

        /// <summary>
        /// Runs on the worker thread so that creating the event, queueing it and deciding to send
        /// stay ordered with other queue work; immediately=true flushes everything queued, provided
        /// the network is up.
        /// </summary>
        public void report(string eventId, Dictionary<string, string> eventMap, bool immediately)
        {
            thread.postOp(() =>
            {
                sendQueue.addData(eventFactory.createSingleEvent(appId, eventId, eventMap, infoProvider));
                triggerSend(immediately);
            });
        }

        public void onNetworkStateChanged(int state)
        {
            networkState = state;
            handleNetworkStateChanged(state);
        }

        private void triggerSend(bool force = false)
        {
            // Offline, or nothing queued and no retry waiting: clear the pending flag so the next
            // report can schedule a fresh timer.
            if (!isNetworkAvailable(this.networkState) || (sendQueue.getSize() == 0 && sendRetryList.getSize() == 0))
            {
                pendingTask = false;
                return;
            }
            // A forced call or a full batch flushes every queue now, and clearing pendingTask lets
            // the next report arm a new timer; an armed timer is not stopped here, so it can still
            // fire later and run a forced flush.
            if (force || sendQueue.getSize() >= SEND_BATCH_COUNT)
            {
                batchSend();
                pendingTask = false;
                return;
            }
            // Otherwise the first event after a flush arms a 10-second timer whose callback posts
            // a forced flush to the worker thread; e.g. 5 events reported within those 10 seconds
            // go out together when it fires.
            if (pendingTask == false)
            {
                startTimer(() =>
                {
                    thread.postOp(() =>
                    {
                        triggerSend(true);
                    });
                }, 10 * 1000);
                pendingTask = true;
            }
        }

        /// <summary>
        /// Arms a single-shot timer (AutoReset is false) after stopping any previous one, with the
        /// delay in milliseconds; the Elapsed handler runs on a thread-pool thread, which is why
        /// the action posts back to the worker.
        /// </summary>
        private void startTimer(Action action, long delay)
        {
            stopTimer();
            timer = new System.Timers.Timer(delay);
            timer.Elapsed += new ElapsedEventHandler((object sender, ElapsedEventArgs e) =>
            {
                action();
                // Disposes only the timer that fired: by now the worker may have started the next
                // one, which must keep running.
                ((System.Timers.Timer)sender).Dispose();
            });
            timer.AutoReset = false;
            timer.Enabled = true;
            timer.Start();
        }
        private void stopTimer()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
        }

        private void batchSend()
        {
            // Drains the main queue in chunks of at most SEND_BATCH_COUNT, packing each chunk into
            // one MergedEvent that is sent as a first attempt with count 0; e.g. 45 queued events
            // make three requests of 20, 20 and 5.
            while (sendQueue.getSize() > 0)
            {
                List<SingleEvent> deSendList = sendQueue.getData(SEND_BATCH_COUNT);
                if (deSendList.Count == 0)
                {
                    continue;
                }

                MergedEvent multiEvent = dataPacker.packData(deSendList);
                send(multiEvent, 0);
            }

            // Then drains the retry list, resending a batch only while its count is between 0 and
            // 3; a batch queued with count 4 is dropped on this pass without another request.
            while (sendRetryList.getSize() > 0)
            {
                List<SendRetryBean> deSendList = sendRetryList.getData(SEND_BATCH_COUNT);
                if (deSendList.Count == 0)
                {
                    continue;
                }
                for (int i = 0; i < deSendList.Count; i++)
                {
                    SendRetryBean data = deSendList[i];
                    if (data.getCurrentRetryTime() >= 0 && data.getCurrentRetryTime() <= 3)
                    {
                        send(data.getMergedEvent(), data.getCurrentRetryTime());
                    }
                }
            }
        }
        
        /// <summary>
        /// Hands the packed bytes to the HTTP delegate; each failure re-queues the same MergedEvent
        /// with currentRetryTime + 1, so a batch is sent at most four times, with counts 0 to 3,
        /// before it is abandoned.
        /// </summary>
        private void send(MergedEvent mergedEvent, int currentRetryTime)
        {
            senderDelegate.report(reportUrl,
                mergedEvent,
                new SendData(mergedEvent.toBytes()),
                new StatSendCallback((int resCode) =>
                {
                    logger.LogD("stat", "send manager send suc");
                },
                (int resCode, int errCode, string errMsg) =>
                {
                    sendRetryList.addData(new SendRetryBean(mergedEvent, currentRetryTime + 1));
                    // Schedules the next flush, so the retry goes out even if nothing else is
                    // reported.
                    thread.postOp(() => triggerSend(false));
                    logger.LogD("stat", "send manager send fail, res = " + resCode + ", errCode = " + errCode + ", errMsg = " + errMsg + ", retryTime" + currentRetryTime);
                }));
        }

        private void handleNetworkStateChanged(int state)
        {
            if (isNetworkAvailable(state)) 
            {
                thread.postOp(() =>
                {
                    triggerSend(false);
                });
            }
        }
        
        /// <summary>
        /// Only state 1 counts as online; with any other value, events stay in the queues.
        /// </summary>
        private bool isNetworkAvailable(int state)
        {
            return state == 1;
        }
    }
}

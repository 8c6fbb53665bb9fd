/*
 * A failed merged event paired with the attempt number for its next send. SendManager creates it
 * with one more than the attempt that failed.
 */
using Stat;

namespace Stat.src.bean
{
    public class SendRetryBean
    {
        private MergedEvent mergedEvent;
        private int currentRetryTime;
        
        public SendRetryBean(MergedEvent mergedEvent, int currentRetryTime)
        {
            this.mergedEvent = mergedEvent;
            this.currentRetryTime = currentRetryTime;
        }
        
        public MergedEvent getMergedEvent()
        {
            return mergedEvent;
        }

        public int getCurrentRetryTime()
        {
            return currentRetryTime;
        }
    }
}

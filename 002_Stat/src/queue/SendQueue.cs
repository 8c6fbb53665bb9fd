/*
 * A first-in, first-out list bounded by maxSize (2000 by default) that drops its oldest item
 * rather than refusing new ones. getData removes and returns up to size items from the front.
 */
using System;
using System.Collections.Generic;

namespace Stat.src.queue
{
    public class SendQueue<T>
    {
        private long maxSize;
        private List<T> sendList;

        public SendQueue(Int64 maxSize = 2000)
        {
            this.maxSize = maxSize;
            this.sendList = new List<T>();
        }

        public void addData(T singleEvent)
        {
            if (sendList.Count > maxSize)
            {
                sendList.RemoveAt(0);
            }
            sendList.Add(singleEvent);
        }

        public List<T> getData(int size)
        {
            List<T> deList = new List<T>();
            // Returns fewer than size items, or an empty list, when the queue runs short.
            while (deList.Count < size && sendList.Count > 0)
            {
                T data = sendList[0];
                deList.Add(data);
                sendList.RemoveAt(0);
            }
            return deList;
        }

        public int getSize()
        {
            return sendList.Count;
        }
    }
}

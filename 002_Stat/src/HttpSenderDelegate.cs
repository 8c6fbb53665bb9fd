using Stat.src.callback;

namespace Stat
{
    /** Used to send data via http(s).*/
    public interface HttpSenderDelegate
    {
        void report(string url, MergedEvent mergedEvent, SendData data, IStatCallback senderCallback);
    }
}

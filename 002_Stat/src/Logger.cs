namespace Stat
{
    public interface Logger
    {
        /** The level of this logger, logs level lower than this level will get ignored. */
        int level();
        void logV(string tag, string msg);
        void logD(string tag, string msg);
        void logI(string tag, string msg);
        void logW(string tag, string msg);
        void logE(string tag, string msg);
    }
}

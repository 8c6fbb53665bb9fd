/*
 * Level filter over the host Logger. A message goes through only when a logger is set and the
 * message's level is at least the logger's level. Levels run verbose 0, debug 1, info 2, warn 3
 * and error 4.
 */
namespace Stat.src.log
{
    public class StatLogger
    {
        private const int LEVEL_VERBOSE = 0;
        private const int LEVEL_DEBUG = 1;
        private const int LEVEL_INFO = 2;
        private const int LEVEL_WARN = 3;
        private const int LEVEL_ERROR = 4;

        private Logger logger;

        public void setLogger(Logger logger)
        {
            this.logger = logger;
        }
        
        public int level()
        { 
            if (logger != null)
            { 
                return this.logger.level();
            }
            // Without a logger, level reports info, but every Log method still writes nothing.
            return LEVEL_INFO;
        }
        
        public void LogV(string tag, string msg)
        {
            if (isLoggable(LEVEL_VERBOSE) && logger!=null)
            {
                logger.logV(tag, msg);
            }
        }

        public void LogD(string tag, string msg)
        {
            if (isLoggable(LEVEL_DEBUG) && logger != null)
            {
                logger.logD(tag, msg);
            }
        }

        public void LogI(string tag, string msg)
        {
            if (isLoggable(LEVEL_INFO) && logger != null)
            {
                logger.logI(tag, msg);
            }
        }
        
        public void LogW(string tag, string msg)
        {
            if (isLoggable(LEVEL_WARN) && logger != null)
            {
                logger.logW(tag, msg);
            }
        }

        public void LogE(string tag, string msg)
        {
            if (isLoggable(LEVEL_ERROR) && logger != null)
            {
                logger.logE(tag, msg);
            }
        }
        
            
        private bool isLoggable(int lvl)
        {
            // Example: a logger returning 2 lets LogI, LogW and LogE through and drops LogV and
            // LogD, including SendManager's debug messages.
            return (lvl >= level());
        }
    }
}

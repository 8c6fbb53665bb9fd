/*
 * Checks that ExecptionExtend.HandleException logs an exception's message only the first time that
 * message is seen, by sending NLog output to an in-memory target.
 */
using System;
using NLog;
using NLog.Targets;
using Xunit;
using Zaldato.Main.Helper;

namespace Zaldato.Tests
{
    public class ExecptionExtendTests
    {
        /// <summary>
        /// Throws and catches, so the test passes a thrown exception that carries a stack trace.
        /// </summary>
        private static Exception Caught(string message)
        {
            try
            {
                throw new InvalidOperationException(message);
            }
            catch (Exception e)
            {
                return e;
            }
        }

        [Fact]
        public void AnUnhandledExceptionIsLoggedOnlyTheFirstTimeItIsSeen()
        {
            var memory = new MemoryTarget { Layout = "${exception:format=message}" };
            // Replaces the NLog configuration so that output from the logger named after
            // ExecptionExtend goes to the memory target.
            LogManager.Setup().LoadConfiguration(c => c.ForLogger(nameof(ExecptionExtend)).WriteTo(memory));
            // The Guid suffixes keep the messages apart from any seen earlier in the same process.
            string first = "disk full " + Guid.NewGuid(), second = "network down " + Guid.NewGuid();

            ExecptionExtend.HandleException(Caught(first));
            ExecptionExtend.HandleException(Caught(first));
            ExecptionExtend.HandleException(Caught(second));

            Assert.Equal(new[] { first, second }, memory.Logs);
        }
    }
}

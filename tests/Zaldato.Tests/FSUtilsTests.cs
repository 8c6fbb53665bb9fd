/*
 * Checks that FSUtils.WriteFileAsync writes the given bytes and then calls its onDone callback on
 * a thread other than the caller's.
 */
using System;
using System.IO;
using System.Threading;
using PellaRen.Helpers;
using Xunit;

namespace Zaldato.Tests
{
    public class FSUtilsTests
    {
        [Fact]
        public void ADownloadedFileIsWrittenOffTheCallingThreadBeforeOnDoneRuns()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            // Five bytes already on disk show that the write replaces the file: the result must be
            // exactly 1, 2, 3 and not 1, 2, 3, 9, 9.
            File.WriteAllBytes(path, new byte[] { 9, 9, 9, 9, 9 });
            byte[] data = { 1, 2, 3 };
            byte[] onDisk = null;
            int doneThread = 0;
            using (var done = new ManualResetEventSlim())
            {
                FSUtils.WriteFileAsync(path, data, () =>
                {
                    // The file is read inside the callback, so this checks the contents at the
                    // moment onDone runs.
                    onDisk = File.ReadAllBytes(path);
                    doneThread = Thread.CurrentThread.ManagedThreadId;
                    done.Set();
                });

                // Fails if onDone has not run within ten seconds.
                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            }
            File.Delete(path);

            Assert.Equal(data, onDisk);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, doneThread);
        }
    }
}

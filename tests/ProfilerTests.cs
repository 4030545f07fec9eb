/*
 * Checks the trace line SimpleProfiler writes for a profiled block, with and without a memory
 * figure.
 */
using System.Diagnostics;
using System.IO;
using Rendario.Stitching.Utility;
using Xunit;

namespace Rendario.Stitching.Utility.Tests
{
    public class ProfilerTests
    {
        private static string Profile(bool measureMemoryConsumption)
        {
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            // Trace.Listeners is shared by the whole process, so the listener is removed again
            // before its text is read.
            Trace.Listeners.Add(listener);
            using (SimpleProfiler.ProfileThis("load tiles", measureMemoryConsumption)) {
            }
            Trace.Listeners.Remove(listener);
            listener.Flush();
            return writer.ToString();
        }

        [Fact]
        public void ReportsElapsedTimeAndMemoryWhenAsked()
        {
            Assert.Matches(@"^Profiling 'load tiles': \d+ ms\r?\n$", Profile(false));
            // The memory figure may be negative, hence the optional minus sign.
            Assert.Matches(@"^Profiling 'load tiles': \d+ ms, -?\d+ bytes consumed\r?\n$", Profile(true));
            Assert.True(SimpleProfiler.GetSizeInMemory("some text") > 0);
        }
    }
}

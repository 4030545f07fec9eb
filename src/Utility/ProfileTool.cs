using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Rendario.Stitching.Utility
{
    /// <summary>
    /// Helping tool to measure execution-time/memory-consumption
    /// </summary>
    public class SimpleProfiler : IDisposable
    {
        private Stopwatch sw = new Stopwatch();
        private long? memStart = null;
        readonly string profilingText = string.Empty;
        private bool disposed = false;

        /// <summary>
        /// Meant for a using block. Timing stops and the result is written to Trace when disposed.
        /// </summary>
        public static SimpleProfiler ProfileThis(string profilingText)
        {
            return new SimpleProfiler(profilingText, false);
        }

        public static SimpleProfiler ProfileThis(string profilingText, bool measureMemoryConsumption)
        {
            return new SimpleProfiler(profilingText, measureMemoryConsumption);
        }        

        private SimpleProfiler(string profilingText, bool measureMemoryConsumption)
        {
            // A non-empty name is wrapped in single quotes; null or empty gives no name in the
            // output.
            this.profilingText = string.IsNullOrEmpty(profilingText) ? String.Empty : "'" + profilingText + "'";
            StartProfiling(measureMemoryConsumption);
        }

        private void StartProfiling(bool measureMemoryConsumption)
        {
            if (measureMemoryConsumption)
            {
                // Passing true forces a collection before taking the baseline.
                this.memStart = GC.GetTotalMemory(true);
            }
            this.sw.Start();
        }

        private void StopProfiling()
        {
            sw.Stop();
            string memoryText = string.Empty;
            
            if (memStart.HasValue)
            {
                // The end reading does not force a collection, so uncollected garbage is included.
                // The figure can be negative if a collection ran in between.
                var totalMemoryConsumed = GC.GetTotalMemory(false) - this.memStart.Value;
                memoryText = ", " + totalMemoryConsumed + " bytes consumed";
            }
            Trace.WriteLine(string.Format("Profiling {0}: {1} ms{2}", this.profilingText, this.sw.ElapsedMilliseconds, memoryText));
        }

        /// <summary>
        /// Returns the length of the BinaryFormatter serialization, not the heap footprint.
        /// Serialization throws for objects that are not serializable.
        /// </summary>
        public static long GetSizeInMemory(object obj)
        {
            var size = 0L;
            using (Stream s = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(s, obj);
                size = s.Length;
            }
            return size;
        }

        // Use C# destructor syntax for finalization code. 
        ~SimpleProfiler()
        {
           // If the profiler is never disposed, the report is written at finalization and the time
           // includes everything up to then.
           this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Suppress finalization. 
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed) {
                // The disposed flag ensures the report is written only once.
                this.StopProfiling();

                this.disposed = true;
            }            
        }
    }
}

/*
 * Times code with numbered stopwatches and forces garbage collection, reporting memory figures as
 * readable byte sizes. StartBenchmark hands out an id that EndBenchmark later consumes.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace ZendeVik.Utilities
{
    public static class Performance
    {
        /// <summary>
        /// Running stopwatches keyed by the id from StartBenchmark; each entry lives until
        /// EndBenchmark removes it.
        /// </summary>
        private static Dictionary<int, Stopwatch> Benchmarks { get; set; } = new Dictionary<int, Stopwatch>();
        private static int nextBenchmarkId;

        public static int StartBenchmark()
        {
            int index = nextBenchmarkId++;

            Stopwatch watch = new Stopwatch();
            Benchmarks.Add(index, watch);
            watch.Start();

            return index;
        }

        public static string EndBenchmark(int id)
        {
            // An id that was never issued, or has already been ended, throws here, since each
            // entry is removed after one use.
            Benchmarks[id].Stop();

            // ElapsedMilliseconds counts whole milliseconds, so 1234 ms reads as "1.234s" and
            // anything under 1 ms as "0s".
            float time = Benchmarks[id].ElapsedMilliseconds / 1000.0f;
            Benchmarks.Remove(id);

            return $"{time}s";
        }

        public static void GCCollect(int generation = 2, bool printDebugInfo = false)
        {
            if (printDebugInfo)
            {
                int benchmarkId = StartBenchmark();
                // Before is read without collecting, so it still holds the garbage; After is read
                // once finalizers have run, as a settled total.
                long total = GC.GetTotalMemory(false);
                GC.Collect(generation, GCCollectionMode.Forced, false);
                
                long newTotal = GC.GetTotalMemory(true);
                Debug.Log("Garbage Collected!\nBefore: " 
                    + FormatByteSize(total) 
                    + "\nAfter: " 
                    + FormatByteSize(newTotal) 
                    + "\nCleared: " 
                    + FormatByteSize(total - newTotal)
                    + "\nTime: "
                    + EndBenchmark(benchmarkId));
            }
            else
                GC.Collect(generation, GCCollectionMode.Forced, false);
        }

        public static string GetMemoryUsage()
        {
            return FormatByteSize(GC.GetTotalMemory(true));
        }

        public static string FormatByteSize(long bytes)
        {
            const int scale = 1024;
            if (bytes < scale) return $"{bytes} B";

            // The unit is the whole power of 1024 below the value. 1536 gives a log ratio of about
            // 1.06, so 1, and prints "1.50 KB". Values under 1024, negatives included, print as
            // plain bytes.
            int scaledSize = (int)(Math.Log(bytes) / Math.Log(scale));
            return $"{(bytes / Math.Pow(scale, scaledSize)):F2} {"KMGTPE"[scaledSize - 1]}B";
        }
    }
}

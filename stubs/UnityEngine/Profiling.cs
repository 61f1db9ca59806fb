// Stand-in for UnityEngine.Profiling.Profiler: the memory figures come from the .NET runtime.
using System;

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static long GetMonoUsedSizeLong() { return GC.GetTotalMemory(false); }

		public static long GetMonoHeapSizeLong() { return Math.Max(GC.GetTotalMemory(false), GC.GetGCMemoryInfo().TotalCommittedBytes); }

		public static long GetTotalAllocatedMemoryLong() { return Environment.WorkingSet; }

		public static long GetTotalReservedMemoryLong() { return GC.GetGCMemoryInfo().TotalCommittedBytes + Environment.WorkingSet; }
	}
}

// Stand-in for the Unity engine: Debug (to the console), UnityException and Profiler (figures from the .NET heap).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
		/// <summary>
		/// Both do nothing here, unlike Unity, where DrawLine draws in the Scene view and Break
		/// pauses the Editor.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void Break() { }
	}

	public class UnityException : Exception { }

	public static class Profiler
	{
		public static long GetMonoHeapSize() { return GC.GetGCMemoryInfo().HeapSizeBytes; }
		public static long GetMonoUsedSize() { return GC.GetTotalMemory(false); }
		public static long GetTotalAllocatedMemory() { return GC.GetTotalAllocatedBytes(); }
		public static long GetTotalReservedMemory() { return GC.GetGCMemoryInfo().TotalCommittedBytes; }
		public static long GetTotalUnusedReservedMemory() { return Math.Max(0, GC.GetGCMemoryInfo().TotalCommittedBytes - GC.GetTotalMemory(false)); }
	}
}

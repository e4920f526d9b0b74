/*
 * Returns milliseconds since the first call, kept on one static stopwatch; that first call starts
 * it and returns 0.
 */
using System.Diagnostics;
using UnityEngine;

namespace SOLVEREN
{
	public class TimeProfiling 
	{
		protected static Stopwatch stopwatch;
		protected static float frequency;

		public static float GetElapsedMilliseconds()
		{
			if(stopwatch == null)
			{
				stopwatch = new Stopwatch();
				stopwatch.Start();
				// Milliseconds per tick, e.g. 0.0001 when Frequency is 10,000,000.
				frequency = 1_000f / Stopwatch.Frequency;
				return 0;
			}
			return stopwatch.ElapsedTicks * frequency;
		}
	}
}

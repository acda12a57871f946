// Stand-in for the Unity engine: UnityEngine.Random (only what the game's scripts call), backed by System.Random.
namespace UnityEngine
{
	public static class Random
	{
		private static readonly System.Random _rng = new System.Random();

		/// min inclusive, max exclusive; max <= min gives min.
		public static int Range(int min, int max)
		{
			if (max <= min) return min;
			lock (_rng) return _rng.Next(min, max);
		}

		/// Both ends inclusive.
		public static float Range(float min, float max)
		{
			double t;
			lock (_rng) t = _rng.Next() / (double)(int.MaxValue - 1);
			return (float)(min + (max - (double)min) * t);
		}
	}
}

public static class MathUtils
{
	/// <summary>
	/// Wraps value periodically into [min, max), negative values included: Wrap(-0.5, 0, 3) is 2.5
	/// and Wrap(3, 0, 3) is 0. An empty range gives min.
	/// </summary>
	public static float Wrap(float value, float min, float max)
	{
		float range = max - min;
		if (range == 0f)
			return min;
		float offset = (value - min) % range;
		if (offset < 0f)
			offset += range;
		// Adding the range to a tiny negative remainder can round up to the range itself.
		if (offset == range)
			offset = 0f;
		return min + offset;
	}
}

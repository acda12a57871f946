/*
 * Internal float constants. cos30 equals sqrt_3 divided by two, about 0.866.
 */
using UnityEngine;

namespace MathBase
{
	internal struct Const
	{
		public const float sqrt_3 = 1.7320508f;
		public const float pi = 3.1415927f;
		public const float cos30 = 0.8660254f;
	}
}

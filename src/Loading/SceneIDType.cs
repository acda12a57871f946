/*
 * Distinguishes Int from String scene identifiers. Int is the zero default.
 */
using System;

namespace Loading
{
	public enum SceneIDType
	{
		Int,
		String
	}
}

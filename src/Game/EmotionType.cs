/*
 * Internal enum of four emotion kinds, where Total has the value zero.
 */
using UnityEngine;

namespace Game
{
	internal enum EmotionType
	{
		Total,
		Positive,
		Sarcastic,
		Bored
	}
}

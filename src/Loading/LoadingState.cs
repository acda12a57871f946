/*
 * Internal loading states, numbered from NotLoading (zero) to ErrorOccured (six).
 */
using UnityEngine;

namespace Loading
{
	internal enum LoadingState
	{
		NotLoading,
		DestroyObjects,
		UnloadAssets,
		LoadSceneAsync,
		Postprocess,
		Finished,
		ErrorOccured
	}
}

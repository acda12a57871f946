using UnityEngine;

/// <summary>
/// Helper script that makes it possible to easily change the shader quality of your application at runtime.
/// </summary>

[ExecuteInEditMode]
[AddComponentMenu("NGUI/Examples/Shader Quality")]
public class ShaderQuality : MonoBehaviour
{
	int mCurrent = 600;

	void Update ()
	{
		// Quality index 0 gives LOD 100 and index 2 gives 300; the global LOD is set only when
		// this changes.
		int level = (QualitySettings.GetQualityLevel() + 1) * 100;

		if (mCurrent != level)
		{
			mCurrent = level;
			Shader.globalMaximumLOD = mCurrent;
		}
	}
}

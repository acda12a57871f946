/*
 * Describes how quickly something fades up and down, either as a fixed speed or as a random speed
 * that is picked again on every read.
 */
using UnityEngine;

[System.Serializable]
public class FadeSpeedSettings
{
	[SerializeField]
	bool randomly=false;

	[SerializeField] 
	float   speed=0.2f;

	[SerializeField] 
	float 	randomSpeedFrom=0.1f;

    [SerializeField]
    float 	randomSpeedTo = 0.3f;

	/// <summary>
	/// UnityEngine.Random.Range with float arguments can return either bound. Each read of this
	/// property, and so of fadeUpSpeed or fadeDownSpeed, can give a different value.
	/// </summary>
	public float getSpeed
	{
		get
		{
			if(randomly)
				return Random.Range(randomSpeedFrom,randomSpeedTo);
			else
				return speed;
		}
	}
}

[System.Serializable]
public class FadeData
{
	public FadeSpeedSettings fadeUpSpeedSettings;	
	public FadeSpeedSettings fadeDownSpeedSettings;

	public float fadeUpSpeed
	{
		get { return fadeUpSpeedSettings.getSpeed; }
	}
	
	public float fadeDownSpeed
	{
		get { return fadeDownSpeedSettings.getSpeed; }
	}
}

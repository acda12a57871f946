/*
 * Coroutine that lights seven line segments one after another, 0.3 s apart, fading out each
 * previous one, then reports hit point and index n.
 */
using UnityEngine;
using System.Collections;
using System;

namespace Game {

[Serializable]
public class SeaFightLine {
	
	public GameObject[] lineObjs;
	public GameObject hitPoint;

	public IEnumerator Launch(Action<Vector3, int> onHit, int n) 
	{
		int numb = 0;
		int max = 7;

		while (numb < max)
		{
			if (numb > 0) 
			{
				lineObjs[numb-1].SetAlpha(1);
				lineObjs[numb-1].TweenAlpha(0, 0.2f, 0);
			}

			lineObjs[numb].SetAlpha(0);
			lineObjs[numb].TweenAlpha(1, 0.2f, 0);

			numb++;

			yield return new WaitForSeconds(0.3f);
		}

		lineObjs[numb-1].SetAlpha(1);
		lineObjs[numb-1].TweenAlpha(0, 0.2f, 0);

		onHit(hitPoint.transform.position, n);
	}
}
}

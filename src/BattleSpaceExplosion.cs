/*
 * Plays a frame-by-frame explosion by showing one child object at a time, then destroys itself; a
 * static factory spawns it from a resource prefab and groups it under a shared scene container.
 */
using UnityEngine;
using System.Collections;

public class BattleSpaceExplosion : MonoBehaviour {
	private IEnumerator Start ()
    {
        GameObject[] objs = new GameObject[transform.childCount];
        for (int i = 0; i < transform.childCount; i++)
        {
            objs[i] = transform.GetChild(i).gameObject;
            objs[i].SetActive(false);
        }
        // Each child stays visible for 0.2 s before the next replaces it, so five children last
        // one second.
        for (int i = 0; i < objs.Length; i++)
        {
            if (i > 0)
            {
                objs[i - 1].SetActive(false);
            }
            objs[i].SetActive(true);
            yield return new WaitForSeconds(0.2f);
        }
		Destroy(gameObject);
	}
	public static GameObject CreateExplosion(Vector3 position)
	{
        GameObject prefab = Resources.Load<GameObject>("Explosion");
        GameObject go = Instantiate(prefab) as GameObject;
		go.transform.position = position;
        GameObject store = GameObject.Find("Explosions");
        if (store == null)
        {
            store = new GameObject("Explosions");
        }
        go.transform.parent = store.transform;
		return go;
	}
}

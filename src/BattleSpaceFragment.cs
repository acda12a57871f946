/*
 * Scatters four child pieces outward in four perpendicular directions for about two seconds, then
 * destroys the helper object and itself.
 */
using UnityEngine;
using System.Collections;

public class BattleSpaceFragment : MonoBehaviour {
	private IEnumerator Start ()
    {
        GameObject[] objs = new GameObject[transform.childCount];
        for (int i = 0; i < transform.childCount; i++)
        {
            objs[i] = transform.GetChild(i).gameObject;
        }
        // A throwaway object supplies a randomly tilted up/right frame (0 to under 90 degrees), so
        // the cross of directions turns each time; the object needs at least four children.
        GameObject rotate = new GameObject();
        rotate.transform.localEulerAngles = new Vector3(0, 0, Random.Range(0, 89.9f));
        float time = 2f;
        float speed = 2;
        while (time > 0)
        {
            objs[0].transform.position += rotate.transform.up * Time.deltaTime * speed;
            objs[1].transform.position += rotate.transform.right * Time.deltaTime * speed;
            objs[2].transform.position += -rotate.transform.right * Time.deltaTime * speed;
            objs[3].transform.position += -rotate.transform.up * Time.deltaTime * speed;
            time -= Time.deltaTime;
            yield return new WaitForSeconds(Time.deltaTime);
        }
        Destroy(rotate);
        Destroy(gameObject);
	}
}

using UnityEngine;

namespace Game
{
/// <summary>
/// The player's shell: flies straight up and is destroyed on touching anything but another of the
/// player's shells. Instances are named "Shell" and kept under the "Shells" object, by which ships
/// and asteroids tell them apart.
/// </summary>
public class BattleSpaceShell : MonoBehaviour {

	float speed = 17f;

	void OnCollisionEnter (Collision collision) {
		if (collision.transform.parent != null && collision.transform.parent.name == "Shells")
			return;
		Destroy(gameObject);
	}

	void FixedUpdate () {
		if (Time.timeScale == 0)
			return;
		// Looks one step ahead, like the enemy shell, so a thin collider is not skipped.
		Ray ray = new Ray(transform.position, Vector3.up);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, Time.deltaTime * speed)) {
			transform.position = hit.point - Vector3.up * Time.deltaTime * speed;
		}
		transform.position += Vector3.up * Time.deltaTime * speed;
		if (transform.position.y > 40)
			Destroy(gameObject);
	}

	public static GameObject CreateShell (Vector3 position) {
		GameObject go = GameObject.Find("Shells");
		if (go == null)
			go = new GameObject("Shells");
		GameObject prefab = Resources.Load<GameObject>("Shell");
		GameObject instance = Instantiate(prefab);
		instance.name = "Shell";
		instance.transform.position = position;
		instance.transform.parent = go.transform;
		return instance;
	}
}
}

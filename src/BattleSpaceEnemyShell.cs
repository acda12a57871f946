/*
 * Enemy projectile that falls straight down each physics step and is destroyed on hitting anything
 * whose name lacks "Enemy", or once below y = -40; CreateShell places new ones under an
 * "EnemyShells" holder made on first use.
 */
using UnityEngine;

public class BattleSpaceEnemyShell : MonoBehaviour {

	float speed = 17f;

	void OnCollisionEnter (Collision collision) {
		if (collision.gameObject.name.Contains("Enemy"))
			return;
		Destroy(gameObject);
	}

	void FixedUpdate () {
		if (Time.timeScale == 0)
			return;
		Ray ray = new Ray(transform.position, Vector3.down);
		RaycastHit hit;
		// When the ray finds a surface within one step, the shell is set one step above the hit
		// point, so the next line lands it exactly there.
		if (Physics.Raycast(ray, out hit, Time.deltaTime * speed)) {
			transform.position = hit.point + Vector3.up * Time.deltaTime * speed;
		}
		transform.position += Vector3.down * Time.deltaTime * speed;
		if (transform.position.y < -40)
			Destroy(gameObject);
	}

	public static GameObject CreateShell (Vector3 position) {
		GameObject go = GameObject.Find("EnemyShells");
		if (go == null)
			go = new GameObject("EnemyShells");
		GameObject prefab = Resources.Load<GameObject>("EnemyShell");
		GameObject instance = Instantiate(prefab);
		instance.transform.position = position;
		instance.transform.parent = go.transform;
		return instance;
	}
}

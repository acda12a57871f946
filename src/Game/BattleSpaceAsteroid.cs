/*
 * Asteroid hazard whose kind, 1 or 2, comes from the first character of its instantiated name.
 * Start picks a random heading, speed, life and spawn point above sb.topPos, and Update moves it
 * until it falls below y = -40. Each collision not with another asteroid lowers Life; the setter
 * spawns fragments and destroys it at zero, adding 100 per kind to the score only when the last
 * hit came from a child of "Shells".
 */
using UnityEngine;

namespace Game
{
public class BattleSpaceAsteroid : MonoBehaviour {


	SceneManager_BattleSpace sb;
	Vector3 dir;
	int type;

	bool shipDamage;
	int life;
	public int Life {
		get {
			return life;
		}
		set {
			life = value;
			if (life <= 0) {
				GameObject go = Instantiate(Resources.Load<GameObject>("Fragments"));
				go.transform.position = transform.position;

				Destroy(gameObject);
				
				// Para que no salgan puntos si son asteroides y se destruyen al llegar al límite
				if (shipDamage) {
					SceneManager.Instance<SceneManager_BattleSpace>().Score += 100*type;
				}
			}
		}
	}

	void Start () {
		sb = SceneManager.Instance<SceneManager_BattleSpace>();

		// For example, "2Asteroids(Clone)" gives type 2 and is renamed "2Asteroid", which is the
		// name OnCollisionEnter checks to ignore other asteroids.
		type = int.Parse(name.Remove(1));
		name = type + "Asteroid";

		if (sb.eventType != BattleSpaceEvent.AsteroidRain)
			dir = new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-5, -2));
		else
			dir = new Vector3(Random.Range(-3.0f, -1.0f), Random.Range(-7, -4), 0);
		if (type == 1) {
			dir *= Random.Range(1.0f, 2.5f);
			life = 8;
		} else {
			dir *= Random.Range(2.5f, 4.5f);
			life = 5;
		}
		if (sb.eventType != BattleSpaceEvent.AsteroidRain)
			transform.position = sb.topPos.position + Vector3.up * 5 + Vector3.right * Random.Range(-15, 15);
		else
			transform.position = sb.topPos.position + Vector3.up * 5 + Vector3.right * Random.Range(-12, 20);
	}
	
	void Update () {
		transform.position += dir * Time.deltaTime;
		if (transform.position.y < -40)
			Destroy(gameObject);
	}

	void OnCollisionEnter (Collision collision) {
		if (collision.gameObject.name == "1Asteroid" || collision.gameObject.name == "2Asteroid")
			return;
		if (Life <= 0)
			return;
		shipDamage = false;
		if (collision.transform.parent != null && collision.transform.parent.name == "Shells") {
			shipDamage = true;
		}
		Life--;
	}

	public static void CreateAsteroid () {
		// Integer Random.Range excludes the upper bound, so this loads "1Asteroids" or
		// "2Asteroids".
		GameObject go = Instantiate(Resources.Load<GameObject>(Random.Range(1, 3).ToString() + "Asteroids"));
		GameObject o = GameObject.Find("Asteroids");
		if (o == null)
			o = new GameObject("Asteroids");
		go.transform.parent = o.transform;
	}
}
}

/*
 * Drives one enemy ship: it drifts sideways, bounces off obstacles and field edges, moves between
 * random heights, fires when lined up with the player and loses life on collisions. Start
 * registers it with the scene manager and sets life and speed from the level, and Update steers it
 * with raycasts each frame. A targetHeight of -100 marks the ship as leaving downward, which
 * Update and ChangeHeight both check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Game
{
public class BattleSpaceEnemyShip : MonoBehaviour
{
    public GameObject shipLeft;
	public GameObject shipRight;
	public GameObject shipForward;
	public GameObject ejectionLeft;
	public GameObject ejectionRight;
	public GameObject ejectionForward;
	public GameObject shellStartPos;
	private SceneManager_BattleSpace sb;
	private Vector3 dir;
	private float coolDown;
	private float targetHeight;
	private float time;
	private bool shipDamage;
	private int life;
	[AudioKeySelectorAttribute("")]
	public string onExplodeSfxKey = string.Empty;
	[AudioKeySelectorAttribute("")]
	public string onFireSfxKey = string.Empty;
	public float speed = 5;
	private static Dictionary<string, int> hv;
	/// <summary>
	/// Ship width in world units; half of it spaces the three probe rays and pads each ray's reach.
	/// </summary>
	private const float width = 2.7f;
	/// <summary>
	/// Exhaust flickers every 0.2 s while level, stays lit while descending and stays off while
	/// climbing.
	/// </summary>
	private IEnumerator Exhaust()
    {
        bool visible = false;
        while (true)
        {
            if (dir.y == 0)
            {
                ejectionForward.SetActive(visible);
                ejectionLeft.SetActive(visible);
                ejectionRight.SetActive(visible);
                visible = !visible;
                yield return new WaitForSeconds(0.2f);
            }
            else if (dir.y < 0)
            {
                ejectionForward.SetActive(true);
                ejectionLeft.SetActive(true);
                ejectionRight.SetActive(true);
                yield return new WaitForSeconds(0.05f);
            }
            else
            {
                ejectionForward.SetActive(false);
                ejectionLeft.SetActive(false);
                ejectionRight.SetActive(false);
                yield return new WaitForSeconds(0.05f);
            }
        }
    }
	/// <summary>
	/// Greys the first two tiled sprites of each hull part for 0.3 s; each part needs at least two
	/// such children.
	/// </summary>
	private IEnumerator Damage()
    {
        for (int i = 0; i < 2; i++)
        {
            shipForward.transform.GetChild(i).GetComponent<tk2dTiledSprite>().color = new Color(0.5f, 0.5f, 0.5f, 1);
        }
        for (int i = 0; i < 2; i++)
        {
            shipLeft.transform.GetChild(i).GetComponent<tk2dTiledSprite>().color = new Color(0.5f, 0.5f, 0.5f, 1);
        }
        for (int i = 0; i < 2; i++)
        {
            shipRight.transform.GetChild(i).GetComponent<tk2dTiledSprite>().color = new Color(0.5f, 0.5f, 0.5f, 1);
        }
        yield return new WaitForSeconds(0.3f);
        for (int i = 0; i < 2; i++)
        {
            shipForward.transform.GetChild(i).GetComponent<tk2dTiledSprite>().color = Color.white;
        }
        for (int i = 0; i < 2; i++)
        {
            shipLeft.transform.GetChild(i).GetComponent<tk2dTiledSprite>().color = Color.white;
        }
        for (int i = 0; i < 2; i++)
        {
            shipRight.transform.GetChild(i).GetComponent<tk2dTiledSprite>().color = Color.white;
        }
    }
	/// <summary>
	/// Once life reaches zero or below further writes are ignored, so an object already destroyed
	/// never explodes or scores twice.
	/// </summary>
	public int Life
	{
        get { return life; }
        set 
		{
			if (life <= 0)
			{
				return;
			}
			// At zero or below the ship explodes and is destroyed; only a shell hit, flagged by
			// OnCollisionEnter just before, adds 300 points.
			if (value <= 0)
			{
                AudioSourceExtended.Play(this.transform.position, onExplodeSfxKey);
				BattleSpaceExplosion.CreateExplosion(transform.position);
				Destroy(gameObject);
				if (shipDamage)
				{
					SceneManager.Instance<SceneManager_BattleSpace>().Score += 300;
				}
			}
            life = value; 
			StartCoroutine(Damage());
		}
	}
	void Start ()
    {
		sb = SceneManager.Instance<SceneManager_BattleSpace>();
		transform.position = new Vector3(Random.Range(sb.leftPos.position.x, sb.rightPos.position.x), 0, 0);
		dir = new Vector3(Random.Range(-1, 1f), 0, 0).normalized;
		SceneManager_BattleSpace.enemy.Add(this);
		// Life and speed share one formula: level 1 gives 5, level 2 gives 6.5 (life 6 after
		// truncation), and level 5 and up clamp to 10.
		life = (int)Mathf.Clamp(SceneManager_BattleSpace.level * 1.5f + 3.5f, 5, 10);
		speed = Mathf.Clamp(SceneManager_BattleSpace.level * 1.5f + 3.5f, 5, 10);
		targetHeight = -10;
		StartCoroutine(Exhaust());
		StartCoroutine(ChangeHeight());
	}
	void Update ()
    {
		// Within six units above the bottom bound the ship switches to exit mode and flies
		// straight down, then is destroyed once it is more than five units below that bound.
		if (transform.position.y - 6 < sb.downPos.position.y)
		{
			targetHeight = -100f;
		}
		if (transform.position.y + 5 < sb.downPos.position.y)
		{
			Destroy(gameObject);
			return;
		}
		if (targetHeight == -100f)
		{
			dir = Vector3.down;
			transform.position += dir * Time.deltaTime * speed;
			return;
		}
		time -= Time.deltaTime;
		coolDown -= Time.deltaTime;
		if (transform.position.y > sb.topPos.position.y)
		{
			transform.position += Vector3.down * Time.deltaTime * speed;
		}
		Ray ray = new Ray(transform.position, dir);
		// Weak sideways headings are pushed to full strength, those below 0.1 to the right, so the
		// ship keeps drifting sideways.
		if (Mathf.Abs(dir.x) < 0.1f)
		{
			dir.x = 1;
		}
		else
		if (Mathf.Abs(dir.x) < 0.5f)
		{
			if (dir.x > 0)
			{
				dir.x = 1;
			}
			else
			{
				dir.x = -1;
			}
		}
		RaycastHit hit;
		// The forward ray reaches one frame's travel plus half the width plus one unit; any hit
		// reverses the sideways heading.
		if (Physics.Raycast(ray, out hit, Time.deltaTime * speed + width / 2f + 1))
		{
			dir.x *= -1f;
		}
		if (transform.position.x + dir.x < sb.leftPos.position.x || (transform.position.x + dir.x > sb.rightPos.position.x))
		{
			dir.x *= -1;
		}
		bool col = false;
		// Three upward rays at the left edge, centre and right edge detect anything above; a hit
		// forces a descent and then holds level flight for two seconds afterwards.
		for (int i = 0; i < 3; i++)
		{
			ray = new Ray(transform.position + Vector3.right * (width/2 * (i - 1)), Vector3.up);
			if (Physics.Raycast(ray, out hit, Time.deltaTime * speed + width / 2 + 1))
			{
				col = true;
				dir.y = -1;
				time = 2;
			}
		}
		if (col == false)
		{
			if (time <= 0)
			{
				if (Mathf.Abs(transform.position.y - targetHeight) > 0.2f)
				{
					// Vertical speed toward the target is clamped to ±1 and stops within 0.2 units
					// of it.
					dir.y = Mathf.Clamp(targetHeight - transform.position.y, -1, 1);
				}
				else
				{
					dir.y = 0;
				}
			}
			else
			{
				dir.y = 0;
			}
		}
		// Descent is cancelled when any of the three downward rays finds something below.
		if (dir.y < 0)
		{
			for (int i = 0; i < 3; i++)
			{
				ray = new Ray(transform.position + Vector3.right * (width/2 * (i - 1)), Vector3.down);
				if (Physics.Raycast(ray, out hit, Time.deltaTime * speed + width / 2 + 1))
				{
					dir.y = 0;
				}
			}
		}
		dir.Normalize();
		transform.position += dir * Time.deltaTime * speed;
		// Firing is tried whenever the player is within one unit horizontally; Fire enforces the
		// five-second cooldown.
		if (Mathf.Abs(SceneManager_BattleSpace.ship.transform.position.x - transform.position.x) < 1)
		{
			Fire();
		}
	}
	void OnCollisionEnter (Collision collision)
	{
		// Hits while above the top bound are ignored, as are the enemy's own shells, found by
		// their container name.
		if (transform.position.y > sb.topPos.position.y)
		{
			return;
		}
		if (collision.transform.parent != null)
		{
			if (collision.transform.parent.name == "EnemyShells")
			{
				return;
			}
		}
		shipDamage = false;
		switch (collision.gameObject.name)
		{
		case "Asteroid":
			Life -= 10;
			break;
		case "1Asteroid":
			Life -= 4;
			break;
		case "2Asteroid":
			Life -= 2;
			break;
		case "Shell":
			shipDamage = true;
			Life -= 1;
			break;
		case "ship":
			Life -= 10;
			break;
		default:
			Debug.Log(collision.gameObject.name);
			break;
		}
	}
	private void Fire()
	{
		if (coolDown > 0)
		{
			return;
		}
        AudioSourceExtended.Play(this.transform.position, onFireSfxKey);
        BattleSpaceEnemyShell.CreateShell(shellStartPos.transform.position);
		coolDown = 5;
	}
	/// <summary>
	/// Every ten seconds this picks a new target within five units of the current height, rerolling
	/// until it lies at least two units away.
	/// </summary>
	private IEnumerator ChangeHeight()
    {
        while (true)
        {
            if (targetHeight == -100f)
            {
                yield break;
            }
            yield return new WaitForSeconds(10);
            float maxY = sb.topPos.position.y;
            float minY = sb.downPos.position.y;
            maxY = Mathf.Clamp(maxY, transform.position.y - 5, transform.position.y + 5);
            minY = Mathf.Clamp(minY, transform.position.y - 5, transform.position.y + 5);
            do
            {
                targetHeight = Random.Range(minY, maxY);
            } while (Mathf.Abs(targetHeight - transform.position.y) < 2);
        }
    }
	/// <summary>
	/// Spawns an enemy from the Enemy prefab under a shared EnemyShips container, creating that
	/// container on first use; Start then places the ship.
	/// </summary>
	public static void CreateEnemyShip()
    {
        GameObject prefab = Resources.Load<GameObject>("Enemy");
        GameObject go = Instantiate(prefab) as GameObject;
        GameObject store = GameObject.Find("EnemyShips");
        if (store == null)
        {
            store = new GameObject("EnemyShips");
        }
        go.transform.parent = store.transform;
    }
}
}

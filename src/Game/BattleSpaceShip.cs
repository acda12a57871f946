/*
 * Controls the player ship: each frame it reads mouse drag and keyboard input, moves within the
 * scene manager's bounds, shows the left, forward or right sprite for the heading, and fires
 * paired shells on a cooldown. A collision costs one life, hides the sprite, and starts an
 * explosion and a blinking invulnerability period; movement pauses until that explosion object is
 * gone. Start registers the ship in a static slot that enemies read, and the first ready Update
 * fetches the scene manager and starts the exhaust flicker.
 */
using UnityEngine;
using System.Collections;

namespace Game
{
public class BattleSpaceShip : MonoBehaviour
{
	public GameObject shipLeft;
	public GameObject shipForward;
	public GameObject shipRight;
	public GameObject ejectionLeft;
	public GameObject ejectionForward;
	public GameObject ejectionRight;
	public GameObject shellStartPosLeft1;
	public GameObject shellStartPosLeft2;
	public GameObject shellStartPosForward1;
	public GameObject shellStartPosForward2;
	public GameObject shellStartPosRight1;
	public GameObject shellStartPosRight2;
	public SceneManager_BattleSpace main;
	private BattleSpaceDir dir;
	private GameObject explosion;
	private Vector3 oldMousePosition;
	private float speed = 7;
	private Vector3 oldMove;
	private float coolDown;
	private bool shipExplosion;
	[AudioKeySelectorAttribute("")]
	public string onExplodeSfxKey = string.Empty;
	[AudioKeySelectorAttribute("")]
	public string onFireSfxKey = string.Empty;
	/// <summary>
	/// Turns off the hull collider and blinks the sprites every 0.2 s for the given time, so 2.4 s
	/// gives 12 toggles, then restores the collider and full alpha.
	/// </summary>
	private IEnumerator Invulnerability(float time)
	{
		BoxCollider col = shipForward.transform.parent.GetComponent<BoxCollider>();
		col.enabled = false;
		float timeInvulnerability = time;
		bool vis = true;
		while (timeInvulnerability > 0)
		{
			int alpha = vis ? 0 : 1;
			shipForward.SetAlpha(alpha);
			shipLeft.SetAlpha(alpha);
			shipRight.SetAlpha(alpha);
			vis = !vis;
			timeInvulnerability -= 0.2f;
			yield return new WaitForSeconds(0.2f);
		}
		col.enabled = true;
		shipForward.SetAlpha(1);
		shipLeft.SetAlpha(1);
		shipRight.SetAlpha(1);
	}
	/// <summary>
	/// Exhaust follows the last move's vertical part: it flickers while level, is on when moving up
	/// and off when moving down.
	/// </summary>
	private IEnumerator Exhaust()
    {
        bool visible = false;
        while (true)
        {
            if (oldMove.y == 0)
            {
                ejectionForward.SetActive(visible);
                ejectionLeft.SetActive(visible);
                ejectionRight.SetActive(visible);
                visible = !visible;
                yield return new WaitForSeconds(0.2f);
            }
            else if (oldMove.y > 0)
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
	private BattleSpaceDir Dir
	{
        get { return dir; }
        set 
		{
			// The old heading's sprite is hidden before the new one is shown, so only the new
			// heading's sprite stays active.
			switch(dir)
			{
			case BattleSpaceDir.Left:
				shipLeft.SetActive(false);
				break;
			case BattleSpaceDir.Forward:
				shipForward.SetActive(false);
				break;
			case BattleSpaceDir.Right:
				shipRight.SetActive(false);
				break;
			}
			switch(value)
			{
			case BattleSpaceDir.Left:
				shipLeft.SetActive(true);
				break;
			case BattleSpaceDir.Forward:
				shipForward.SetActive(true);
				break;
			case BattleSpaceDir.Right:
				shipRight.SetActive(true);
				break;
			}
            dir = value; 
		}
	}
	public GameObject Ship
	{
		get
		{
			switch(dir)
			{
			case BattleSpaceDir.Left:
				return shipLeft;
			case BattleSpaceDir.Forward:
				return shipForward;
			case BattleSpaceDir.Right:
				return shipRight;
			}
			return null;
		}
	}
	public GameObject ShellPos1
	{
		get
		{
			switch(dir)
			{
			case BattleSpaceDir.Left:
				return shellStartPosLeft1;
			case BattleSpaceDir.Forward:
				return shellStartPosForward1;
			case BattleSpaceDir.Right:
				return shellStartPosRight1;
			}
			return null;
		}
	}
	public GameObject ShellPos2
	{
		get
		{
			switch(dir)
			{
			case BattleSpaceDir.Left:
				return shellStartPosLeft2;
			case BattleSpaceDir.Forward:
				return shellStartPosForward2;
			case BattleSpaceDir.Right:
				return shellStartPosRight2;
			}
			return null;
		}
	}
	void Start()
    {
        dir = BattleSpaceDir.Forward;
        oldMousePosition = Vector3.zero;
		SceneManager_BattleSpace.ship = this;
    }
	void Update()
    {
		// Nothing moves while the game is paused or the scene manager is not ready.
		if (Time.timeScale == 0)
		{
			return;
		}
        if (!SceneManager.IsReady())
        {
            return;
        }
        // A null main doubles as a first-run flag; while an explosion is playing, control stays
        // off until that explosion object is destroyed.
        if (main == null)
        {
            main = SceneManager.Instance<SceneManager_BattleSpace>();
            StartCoroutine(Exhaust());
        }
		else
		{
			if (shipExplosion)
			{
				if (explosion == null)
				{
					shipExplosion = false;
				}
				else
				{
					return;
				}
			}
		}
	    Vector3 mov = Vector3.zero;
        {
            // Drag delta plus key input is built reversed and negated at the end so both give a
            // movement direction. A zero previous mouse position marks no valid drag this frame, so
            // the first frame after a reset never jumps; the keys move the ship either way.
            if (oldMousePosition != Vector3.zero)
                mov = oldMousePosition - Input.mousePosition;
			if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
			{
				mov += Vector3.up;
			}
			if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
			{
				mov += Vector3.down;
			}
			if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
			{
				mov += Vector3.right;
			}
			if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
			{
				mov += Vector3.left;
			}
			mov.Normalize();
			mov *= -1;
			// With no input this frame the previous move is used once and then cleared, so motion
			// coasts for one extra frame.
			if (mov == Vector3.zero)
			{
				mov = oldMove;
				oldMove = Vector3.zero;
			}
			else
			{
				oldMove = mov;
			}
			// The joystick display gets the unit direction before it is scaled to a distance.
			main.JoysticMove(mov);
            mov *= Time.deltaTime * speed;
			// The heading sprite comes from the horizontal sign: negative x shows Left, zero shows
			// Forward, positive shows Right.
			if (mov.x < 0)
			{
				Dir = BattleSpaceDir.Left;
			}
			else
			if (mov.x == 0)
	        {
        		Dir = BattleSpaceDir.Forward;
			}
			else
			{
				Dir = BattleSpaceDir.Right;
			}
			// Each axis is trimmed to stop exactly on the field bounds; for example, at x = 4.9
			// with a right bound of 5, a move of 0.3 becomes 0.1.
			if (gameObject.transform.position.x + mov.x < main.leftPos.position.x)
			{
                mov.x = main.leftPos.position.x - gameObject.transform.position.x;
			}
			if (gameObject.transform.position.x + mov.x > main.rightPos.position.x)
			{
				mov.x = main.rightPos.position.x - gameObject.transform.position.x;
			}
			if (gameObject.transform.position.y + mov.y < main.downPos.position.y)
			{
				mov.y = main.downPos.position.y - gameObject.transform.position.y;
			}
			if (gameObject.transform.position.y + mov.y > main.topPos.position.y)
			{
				mov.y = main.topPos.position.y - gameObject.transform.position.y;
			}
            gameObject.transform.position += mov;
        }
		// Holding fire shoots every 0.4 s; releasing takes 0.2 s off the remaining cooldown, so a
		// quick re-press fires sooner.
		coolDown -= Time.deltaTime;
        if (coolDown <= 0f)
        {
            if (Input.GetKey(KeyCode.Space) || Input.GetMouseButton(0))
            {
				Fire();
                coolDown = 0.4f;
            }
        }
		if (Input.GetKeyUp(KeyCode.Space) || Input.GetMouseButtonUp(0))
		{
			coolDown -= 0.2f;
		}
        oldMousePosition = Input.mousePosition;
        // When the pointer is within Screen.dpi pixels (one inch) of a screen edge, the drag
        // origin is cleared so the next frame reads no drag delta, and the current move is kept
        // for that frame.
        if (oldMousePosition.x < Screen.dpi || oldMousePosition.x > Screen.width - Screen.dpi ||
            oldMousePosition.y < Screen.dpi || oldMousePosition.y > Screen.height - Screen.dpi)
        {
            oldMove = mov;
            oldMousePosition = Vector3.zero;
        }
    }
	void OnCollisionEnter (Collision collision)
	{
		// Objects grouped under a container named Shells do not hurt the ship.
		if (collision.transform.parent != null)
		{
			if (collision.transform.parent.name == "Shells")
			{
				return;
			}
		}
	    main.Life--;
		Ship.SetActive(false);
		shipExplosion = true;
        AudioSourceExtended.Play(this.transform.position, onExplodeSfxKey);
		explosion = BattleSpaceExplosion.CreateExplosion(Ship.transform.position);
		StartCoroutine(Invulnerability(2.4f));
    }
    /// <summary>
    /// Fires two shells from the muzzle points of the current heading.
    /// </summary>
    private void Fire()
    {
        AudioSourceExtended.Play(this.transform.position, onFireSfxKey);
		BattleSpaceShell.CreateShell(ShellPos1.transform.position);
		BattleSpaceShell.CreateShell(ShellPos2.transform.position);
    }
}
}

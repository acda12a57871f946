/*
 * Runs one seat of the fastfood minigame. The constructor hides every face under the seat's
 * transform and reads the seat number from its name. CreateClient shows a random face and picks a
 * random mood ceiling, and Update, which the owner calls every frame, moves the client from Sit
 * through the waiting states, Eating and WaitOut back to Empty. Mood drains while the client
 * waits; crossing one third or two thirds of maxMood swaps the emotion prefab and sets star, and a
 * mood below zero sends the client away with star -1. Overlay prefabs come from Resources, are
 * placed by depth and fade in, then fade out and are destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Game {
public class FastfoodClient {

	public OnChangeEmotionDelegate onChangeEmotionCallback;
	public OnOpenMoodDelegate onOpenMoodCallback;

	private float timeTween = 0.5f;

	int depth = 1;

	private GameObject[] clientsFaces;
	private SceneManager_Fastfood sf;

	private FastfoodClientState state;
	private FastfoodOrder order;
	private GameObject currentClient;

	private GameObject moodObj;
	private GameObject eatingObj;
	private GameObject numbObj;

	private float maxMood;
	private float mood;
	private float timeSit;

	private int numb;

	private int star;

	private bool moodStop;
	private bool firstClient;

	public delegate void OnChangeEmotionDelegate(FastfoodClient client, Vector3 position, int id);
	public delegate void OnOpenMoodDelegate(FastfoodClient client, Vector3 position);

	public FastfoodClient(Transform parent)
	{
		clientsFaces = new GameObject[parent.childCount];
		for (int i = 0; i < parent.childCount; i++)
		{
			clientsFaces[i] = parent.GetChild(i).gameObject;
			clientsFaces[i].SetActive(false);
		}

		sf = SceneManager.Instance<SceneManager_Fastfood>();

		State = FastfoodClientState.Empty;

		// The seat number is the single character at index 6 of the parent's name, which must be a
		// digit or int.Parse throws. Depth is clamped to 1..3, so seat 1 and seat 2 get depth 1,
		// seat 3 gets 2, and seat 4 and above get 3.
		numb = int.Parse(parent.name[6].ToString());
		depth = Mathf.Clamp(numb-1, 1, 3);
	}

	public FastfoodClientState State {
		get
		{
			return state;
		}
		set 
		{
			// Only Eating and WaitOut have side effects here; other states are just stored. Both
			// of those states need currentClient to be set by CreateClient first.
			switch (value)
			{
				case FastfoodClientState.Eating:
					FadeObj(moodObj);
					FadeObj(numbObj);
					CreateState(ref eatingObj, "Eating");
					currentClient.transform.SetAsFirstSibling();
					
					currentClient.transform.parent.gameObject.GetComponent<Animation>().Play("Head");
					break;
				case FastfoodClientState.WaitOut:
					FadeObj(eatingObj);
					currentClient.transform.parent.gameObject.GetComponent<Animation>().Stop();

					CreateState(ref eatingObj, "Payment");

					// Payment stars use the final mood. With maxMood 60, a mood above 40 keeps
					// both score sprites and gives 2, above 20 hides Score and gives 1, and
					// anything else hides both and gives 0.
					if (mood > maxMood/3 *2)	{ star = 2; }
					else if (mood > maxMood/3)	{ eatingObj.transform.FindChild("Star/Score").gameObject.SetActive(false); star = 1;}
					else						{ eatingObj.transform.FindChild("Star/Score").gameObject.SetActive(false); eatingObj.transform.FindChild("Star/ScoreHalf").gameObject.SetActive(false); star = 0; }
					break;
			}

			this.state = value;
		}
	}

	public float Mood {
		get
		{
			return mood;
		}
		set 
		{
			// The comparisons use the old mood before it is overwritten below, so an emotion
			// changes only when a threshold is crossed. With maxMood 60, a drop from 40.1 to 39.9
			// calls ChangeEmotion(1), and for a first client it also stops further draining in
			// WaitOrder.
			if (mood < maxMood/3 * 2 && value >= maxMood/3 * 2)	{ ChangeEmotion(2); }
			else if (mood < maxMood/3 && value >= maxMood/3)	{ ChangeEmotion(1); }

			if (mood > maxMood/3 * 2 && value <= maxMood/3 * 2) { ChangeEmotion(1); if (firstClient) { StopMoodDown(); } }
			if (mood > maxMood/3 && value <= maxMood/3) { ChangeEmotion(0); }

			// A negative mood means the client leaves unserved. Every eat in the order is unlinked
			// from it, but the Order reference itself is kept.
			if (value < 0)
			{
				star = -1;

				State = FastfoodClientState.Empty;
				FadeObj(eatingObj);
				FadeObj(moodObj);
				FadeObj(numbObj);
				currentClient.SetActive(false);

				if (Order != null)
				{
					foreach(FastfoodEat eat in Order.eats) { eat.Order = null; }
				}
				timeSit = 0;
			}
			// Stored last so that the threshold checks above see the previous value.
			this.mood = value;
		}
	}

	public FastfoodOrder Order {
		get
		{
			return order;
		}
		set 
		{
			order = value;

			if (order != null)
			{
				order.SetClient(this, numb);

				CreateState(ref numbObj, "NumbOrder");
				// The order number floats higher and further left for shallower seats: depth 1
				// gives up 2.67 and left 0.4, and depth 3 gives up 2 and left 0.2.
				numbObj.transform.position += Vector3.up * (3-depth/3f) + Vector3.left * (0.5f-depth/10f);

				if (numb == 1)
				{
					numbObj.transform.GetChild(0).position += Vector3.left * 0.3f;
				}

				tk2dTextMesh text = numbObj.GetComponent<tk2dTextMesh>();
				text.text = numb.ToString();
			}
		}
	}

	public void CreateClient()
	{
		// The ceiling range shrinks as the player's star count grows, then grows 35% per replay.
		// With 0 stars and 2 replays, a value in 55..60 becomes 93.5..102.
		maxMood = Random.Range(55 - 1.8f*sf.GetStarNumb(), 60 - 1.5f*sf.GetStarNumb());
		maxMood *= 1 + SceneManager.Instance<SceneManager_MiniGames>().ReplaysCount * 0.35f;

		// Mood starts at 1 so that OpenMood's later jump from 0 to at least five sixths of maxMood
		// crosses the two-thirds threshold and creates moodObj through ChangeEmotion(2).
		mood = 1;
		star = -1;

		currentClient = clientsFaces[Random.Range(0, clientsFaces.Length)];
		currentClient.SetActive(true);

		currentClient.SetAlpha(0);
		currentClient.TweenAlpha(1, 1, 0);

		firstClient = false;
		moodStop = false;

		sf.StartCoroutine(OpenMood());

		State = FastfoodClientState.Sit;
	}

	public void Update()
	{
		switch (state)
		{
			case FastfoodClientState.Sit:
				// After one second of sitting, the client asks the scene manager for an order; a
				// null result means no order could be made yet, so it waits for one.
				timeSit += Time.deltaTime;
				if (timeSit >= 1)
				{
					if (Order == null) { Order = sf.AddOrder(numb); }
					if (Order != null)	{ State = FastfoodClientState.WaitOrder; }
					else				{ State = FastfoodClientState.WaitMakeOrder; }
				}
				break;
			case FastfoodClientState.WaitMakeOrder:
				// Mood drains by one unit per second both here and in WaitOrder.
				Mood -= Time.deltaTime;

				timeSit += Time.deltaTime;
				if (timeSit > 1)
				{
					if (Order == null) { Order = sf.AddOrder(numb); }
					if (Order != null)	{ State = FastfoodClientState.WaitOrder; }
					else				{ timeSit--; }
				}
				break;
			case FastfoodClientState.WaitOrder:
				// If the order is cleared elsewhere, the client goes back to waiting; timeSit is
				// already past 1, so the next frame asks again.
				if (Order == null) { State = FastfoodClientState.WaitMakeOrder; }
				if (!moodStop) { Mood -= Time.deltaTime; }
				break;
			case FastfoodClientState.Eating:
				timeSit += Time.deltaTime;
				// Eating lasts 5 seconds and WaitOut lasts 3 seconds, each timed with timeSit,
				// which is reset to zero on every exit.
				if (timeSit > 5)
				{
					State = FastfoodClientState.WaitOut;
					timeSit = 0;
				}
				break;
			case FastfoodClientState.WaitOut:
				timeSit += Time.deltaTime;
				if (timeSit > 3)
				{
					State = FastfoodClientState.Empty;
					FadeObj(eatingObj);
					currentClient.SetActive(false);

					timeSit = 0;
				}
				break;
		}
	}

	public void OrderMade() 
	{
		// Resetting timeSit makes the 5-second eating timer start now.
		State = FastfoodClientState.Eating;
		timeSit = 0;
	}

	public void StopMoodDown()
	{
		moodStop = true;
	}

	public void FirstClient()
	{
		firstClient = true;
	}

	public int GetStar()
	{
		return star;
	}

	public Vector3 GetPosition()
	{
		// The seat's position is the parent shared by all faces, not the current face.
		return clientsFaces[0].transform.parent.position;
	}

	public void Remove()
	{
		currentClient.SetActive(false);
		FadeObj(moodObj);
		FadeObj(numbObj);
		FadeObj(eatingObj);
	}

	private void FadeObj(GameObject obj)
	{
		if (obj != null)
		{
			// The object fades out over timeTween seconds and is destroyed at the same moment the
			// fade ends.
			obj.TweenAlpha(0, timeTween, 0);
		}
        UnityEngine.Object.Destroy(obj, timeTween);
	}

	private void ChangeEmotion(int typeEmotion)
	{
		if (moodObj != null)
		{
			FadeObj(moodObj);
		}

		CreateState(ref moodObj, "Emotion" + typeEmotion);

		// The star rating follows the current emotion level 0..2 until payment recomputes it.
		star = typeEmotion;

		if (onChangeEmotionCallback != null)
		{
			onChangeEmotionCallback(this, moodObj.transform.position, typeEmotion);
		}
	}

	private void CreateState(ref GameObject obj, string name)
	{
		// The prefab is loaded by name from Resources. Deeper seats place it lower and smaller:
		// depth 1 gives up 7.5 at scale 1, and depth 3 gives up 4.5 at scale 5/7.
		obj = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>(name));
		obj.transform.position = currentClient.transform.position + Vector3.up * (9-depth*1.5f);
		obj.transform.localScale = Vector3.one * (1 - (depth-1)/7f);

		obj.SetAlpha(0);
		obj.TweenAlpha(1, 0.5f, 0);
	}

	IEnumerator OpenMood()
	{
		// The first mood is shown only after the face's one-second fade-in is well under way.
		yield return new WaitForSeconds(0.85f);

		Mood = 0;

		Mood = Random.Range(maxMood - maxMood/6, maxMood);

		if (onOpenMoodCallback != null)
		{
			onOpenMoodCallback(this, moodObj.transform.position);
		}
	}
}

}

/*
 * Drives one clickable exchange button through Unity's collider mouse callbacks, swapping between
 * normal, focus and push visuals by alpha. A button with num -1 raises its own
 * onExchangeButtonClick on release. Numbered buttons raise the static onExchangeButtonClickNum
 * with num and the object's name on release, and also repeatedly, at a rising rate, while held
 * over the button. Every handler ignores input at game end, and numbered buttons also ignore it
 * during pause.
 */
using UnityEngine;

namespace Game
{
	public delegate void ExchangeButtonClick();
	public delegate void ExchangeButtonClickNum(int num, string name);
	
	public class ExchangeButton : MonoBehaviour 
	{
		public int num = -1;
		public event ExchangeButtonClick onExchangeButtonClick;
		public static event ExchangeButtonClickNum onExchangeButtonClickNum;
		private SceneManager_Exchange parent;
		public GameObject focus;
		public GameObject push;
		/// <summary>
		/// The repeat interval starts at 0.7 s and halves after each repeat, down to 0.07 s.
		/// </summary>
		float maxTimeDelayMouseDown;
		float currentTimeDelayMouseDown;
		
		bool mouseEnter;
		bool down;
		bool active = true;
	
		public bool Active
		{
			get
			{
				return active;
			}
			set
			{
			// Only a real change repaints: inactive buttons show at half alpha and hide their
			// focus and push overlays.
			if(value != active)
			{
					float alpha = 1;
					if(!value)
					{
						alpha = 0.5f;
					}
					active = value;
				
					this.gameObject.SetAlpha(alpha);
				
					if(push == null || focus == null)
						return;
					
					focus.SetAlpha(0);
					push.SetAlpha(0);
			}
			}
		}
		
		void Start()
		{
			// OnMouse callbacks need a collider, so one is added if missing.
			if(GetComponent<BoxCollider>() == null)
				gameObject.AddComponent<BoxCollider>();
			
			parent = GameObject.Find("Scene/SceneManager").GetComponent<SceneManager_Exchange>();
			
			currentTimeDelayMouseDown = maxTimeDelayMouseDown = 0.7f;
		}
		
		void OnMouseEnter()
		{
			if(parent.State == MiniGameState.EndGame ||
				parent.State == MiniGameState.Pause && num != -1)
				return;
			mouseEnter = true;
			// A press held while the pointer was away resumes on its return.
			down = down && Input.GetMouseButton(0);
			if(!active)
				return;
			if(push == null || focus == null)
				return;
			this.gameObject.SetAlpha(0);
			push.SetAlpha(0);
			focus.SetAlpha(1);
			// Re-entering while still holding shows the pressed state again and restarts the
			// repeat delay.
			if(down) OnMouseDown();
		}
		
		void OnMouseExit()
		{
			if(!active)
				return;
			
			if(parent.State == MiniGameState.EndGame ||
				parent.State == MiniGameState.Pause && num != -1)
				return;
			mouseEnter = false;
			if(push == null || focus == null)
				return;
			this.gameObject.SetAlpha(1);
			focus.SetAlpha(0);
			push.SetAlpha(0);
		}
		
		void OnMouseDown()
		{
			if(!active)
				return;
			if(parent.State == MiniGameState.EndGame ||
				parent.State == MiniGameState.Pause && num != -1)
				return;
			down = true;
			if(push == null || focus == null)
				return;
			this.gameObject.SetAlpha(0);
			focus.SetAlpha(0);
			push.SetAlpha(1);
			
			if(num != -1)
			{
				currentTimeDelayMouseDown = maxTimeDelayMouseDown = 0.7f;
			}
		}
		
		void OnMouseOver()
		{
			// Runs each frame the pointer is over the collider, but repeats only for an active
			// numbered button that is held down.
			if(!active || !down || num == -1)
				return;
			
			if(parent.State == MiniGameState.EndGame ||
				parent.State == MiniGameState.Pause && num != -1)
				return;
			
			currentTimeDelayMouseDown -= Time.deltaTime;
			
			if(currentTimeDelayMouseDown <= 0)
			{
				// After the first 0.7 s, repeats come every 0.35, 0.175 and 0.0875 s, then every
				// 0.07 s. Adding to the remaining time instead of resetting it keeps frame
				// overshoot from stretching the rhythm.
				maxTimeDelayMouseDown = Mathf.Clamp(maxTimeDelayMouseDown/2, 0.07f, 0.7f);
				currentTimeDelayMouseDown += maxTimeDelayMouseDown;
				onExchangeButtonClickNum(num, this.name);
			}
		}
		
		void OnMouseUp()
		{	
			if(!active)
				return;
			
			if(parent.State == MiniGameState.EndGame ||
				parent.State == MiniGameState.Pause && num != -1)
				return;
			
			down = false;
			// Releasing after the pointer has left ends the hold but fires no click.
			if(!mouseEnter)
				return;
			
			if(num != -1)
			{
				onExchangeButtonClickNum(num, this.name);
			}
			else
			{
				onExchangeButtonClick();
			}
			
			if(push == null || focus == null)
				return;
			push.SetAlpha(0);
			focus.SetAlpha(1);
		}
	}
}

/*
 * Represents one slot of a grid tied to the scene object "Layers/Grid/Cell" plus x and y.
 * Assigning Eat moves a FastfoodEat object into the slot, and assigning null detaches and hides
 * it.
 */
using UnityEngine;
namespace Game
{
	public class FastfoodCell 
	{
		public GameObject obj;
		int x, y;
		FastfoodEat eat;

		public int X
		{
			get { return x; }
		}
		
		public int Y
		{
			get { return y; }
		}
		
		public FastfoodEat Eat
		{
			get { return eat; }
			set
			{
				// Assigning null to an empty cell does nothing.
				if(value == null && eat != null)
				{
					eat.obj.transform.parent = null;
					eat.Cell = null;
					eat.obj.SetActive(false);
					eat = value;
				}
				else if(value != null)
				{
					eat = value;
					eat.obj.SetActive(true);
					eat.obj.transform.parent = obj.transform;
					eat.obj.transform.localPosition = Vector3.zero;
					eat.obj.transform.localScale = Vector3.one;
					eat.obj.transform.localEulerAngles = Vector3.zero;
					eat.Cell = this;
					// Cell (2,1) gets order -(2+3)-1 = -6, behind (0,0) at -1.
					eat.obj.GetComponent<tk2dTiledSprite>().SortingOrder = -(x+y*3) - 1;
				}
			}
		}
		
		public FastfoodCell(int x, int y)
		{
			this.x = x;
			this.y = y;
			
			obj = GameObject.Find("Layers/Grid/Cell"+x+""+y);
			// Each row shrinks by 11% per y (0.78 at y=2). Dividing collider size and center by
			// the same factor keeps its world size.
			obj.transform.localScale = Vector3.one * (1 - 0.11f * y);
			obj.GetComponent<BoxCollider>().size /= (1 - 0.11f * y);
			obj.GetComponent<BoxCollider>().center /= (1 - 0.11f * y);
			
			eat = null;
		}
	}
}

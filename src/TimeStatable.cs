/*
 * Base for components that re-check state on interval changes; it subscribes onTimeChanged in
 * Awake, then runs the subclass's onAwake.
 */
using UnityEngine;

public abstract class	TimeStatable : MonoBehaviour
{
	private void	Awake()
	{
		Messenger.AddListener(TM_Event.TM_ChangeInterval.ToString(), onTimeChanged);
		
		onAwake();
	}
	
	protected abstract void onTimeChanged();
	protected abstract void onAwake();
}

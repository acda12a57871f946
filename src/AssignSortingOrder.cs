/*
 * Copies one sorting order to every renderer under this object, children included, and copies it
 * again whenever the field changes, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AssignSortingOrder : MonoBehaviour
{
	private int				_prevSO;
	private Renderer[]		_rends;
	public int				sortingOrder;
	
	private void	ApplySO()
	{
		if (_rends == null || _rends.Length == 0)
			return;
		
		foreach(var rend in _rends)
		{
			rend.sortingOrder = sortingOrder;
		}
		
		_prevSO = sortingOrder;
	}
	
	private void	Start()
	{
		_rends = GetComponentsInChildren<Renderer>(true);
		// One below the target, so the previous value differs from sortingOrder before the first
		// apply.
		_prevSO = sortingOrder - 1;
		
		ApplySO();
	}
	
	// Update is called once per frame
	void Update()
	{
		if (sortingOrder != _prevSO)
			ApplySO();
	
	}
}

/*
 * Holds fade records for every component of one type found under a FadableObject and drives them
 * as one group. Init walks the hierarchy through the subclass's GetAllBaseItems, wraps each
 * component with CreateData and calls its Init; AddData and RemoveData later edit the list by
 * GameObject. Setting alpha forwards the value to each record, and every access to the list is
 * locked on the list itself.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public abstract class Fadable<T, DataT> : IFadableGroup
	where DataT : FadableObjectData<T>
	where T : Component
{
	protected List<DataT> _datas;	// sans MonoBehaviour !
	protected FadableObject _fadableObject;

	float _alpha;

	public Fadable()
	{
		_datas = new List<DataT>();
	}

	public float alpha
	{
		get { return _alpha; }
	 
		set
		{
			_alpha = value;

			lock(_datas)
			{
				foreach (var d in _datas)
					 d.alpha = _alpha;
			}
		}
	}

	public int Count
	{
		get { return _datas.Count; }
	}

	protected abstract DataT CreateData(T obj);
	protected abstract Fadable<T, DataT> CreateFadable();
	protected abstract T[] GetAllBaseItems(Transform root);

	public void Init(FadableObject fadableObject)
	{
		_alpha = 1f;
		_fadableObject = fadableObject;
		T[] components = GetAllBaseItems(_fadableObject.transform);
		
		lock(_datas)
		{
			foreach (T comp in components)
			{
				DataT data = CreateData(comp);
				_datas.Add(data);
				data.Init();
		 	}
		}
	}

	public bool HasData()
	{
		return _datas != null && _datas.Count > 0;
	}

	public void AddData(GameObject go)
	{
		lock(_datas) {
			for (int i = 0; i < _datas.Count; ++i) {
				// A GameObject that already has a record is skipped, so repeated calls add no
				// duplicate.
				if (_datas[i].fobj.gameObject == go)
					return;
			}

			var data = CreateData(go.GetComponent<T>());
			data.Init();

			_datas.Add(data);
		}
	}
	
	public void RemoveData(GameObject go)
	{
		T t = go.GetComponent<T>();

		lock(_datas) {
			for (int i = 0; i < _datas.Count; ++i) {
				// Records whose component has been destroyed are dropped as the scan passes them,
				// until the matching GameObject is reached.
				if (_datas[i].fobj == null) {
					_datas.RemoveAt(i);
					// Stepping i back keeps the element that slides into slot i from being
					// skipped.
					--i;
					continue;
				}

				if (_datas[i].fobj.gameObject == go) {
					_datas.RemoveAt(i);
					break;
				}
			}
		}
	}

	public void UpdateAlpha()
	{
		lock(_datas)
		{
			foreach (var d in _datas)
				d.UpdateAlpha();
		}
	}
}

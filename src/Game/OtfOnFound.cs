/*
 * When the object-to-find on this same GameObject is found, fades other listed objects in, or out
 * when deactivateOnFound is set. The All mode changes every listed object; the OneOf mode changes
 * a single object chosen at random. Either mode acts once, on the first matching found event.
 */
using UnityEngine;

namespace Game
{
	[RequireComponent(typeof(PI_Label))]
	[RequireComponent(typeof(ObjectToFind))]
	public class	OTFOnFound : MonoBehaviour
	{
		public enum ConditionType { OneOf, All }	
		public float fadeTime = 0.1f;
		
		public bool		deactivateOnFound;
		
		public GameObject[]	_objects = new GameObject[0];
		public ConditionType	conditionType = ConditionType.All;
		
		private ObjectToFind	_otfMain;
		private bool			_applied;
		
		private void	Awake()
		{
			_applied = false;
			_otfMain = gameObject.GetComponent<ObjectToFind>();
			
			Messenger.AddListener<ObjectToFind>(GameEvent.ObjectToFind_OnFoundObject.ToString(), 
									OnOTFClick);
		}
		
		private void	ProcessAll()
		{
			foreach(var obj in _objects)
				obj.TweenAlpha(deactivateOnFound ? 0.0f : 1.0f, fadeTime);
		}
		
		private void	ProcessOneOf()
		{
			if (_objects.Length == 0)
				return;
			
			// Only objects still in the starting state are candidates: alpha 1 when deactivating,
			// alpha 0 when activating.
			var searchValue = deactivateOnFound ? 1.0f : 0.0f;
			
			// Starts at a random index and walks cyclically, changing the first candidate; with 3
			// objects and start 2 it checks 2, 0, 1. If none matches, nothing changes.
			var index = Random.Range(0, _objects.Length);
			for(var i = 0; i < _objects.Length; ++i)
			{
				var checkIndex = (index + i) % _objects.Length;
				
				if (_objects[checkIndex].GetAlpha() == searchValue)
				{
					_objects[checkIndex].TweenAlpha(deactivateOnFound ? 0.0f : 1.0f, fadeTime);
					break;
				}
			}
		}
		
		private void	OnOTFClick(ObjectToFind otf)
		{
			if (_applied)
				return;
			
			// Found events for other objects are ignored.
			if (otf.gameObject.GetInstanceID() != _otfMain.gameObject.GetInstanceID())
				return;
		
			if (conditionType == ConditionType.All)
			{
				_applied = true;
				ProcessAll();
			}
			else if (conditionType == ConditionType.OneOf)
			{
				_applied = true;
				ProcessOneOf();
			}
		}
	}
}

using UnityEngine;

namespace Game
{
	/// <summary>
	/// Fades this object in or out once the named objects to find are found, either all of them or
	/// any one.
	/// </summary>
	[RequireComponent(typeof(PI_Label))]
	public class	OTFDependableObject : MonoBehaviour
	{
		/*
		 * use either one of them or all
		 * 
		 * if deactivateOnFound == true the gameobject will be deactivated
		 * on found for the specified objects
		 * 
		 * if deactivateOnFound == false the gameobject will be activated on found
		 * for the specified object
		 * */
		public enum ConditionType { OneOf, All }	
		
		public float fadeTime = 0.1f;
		
		public bool			deactivateOnFound;
		
		[OTFOnScene]
		public string[]		objectNames;
		
		public ConditionType	conditionType = ConditionType.All;
		
		private ObjectToFind[]	_objects;
		private bool	_applied;
		
		private void	Awake()
		{
			_applied = false;
			_objects = new ObjectToFind[0];
			
			Messenger.AddListener(GameEvent.QuestManager_OnChangeQuestState.ToString(),
									OnChangeQuest);
												
			Messenger.AddListener<ObjectToFind>(GameEvent.ObjectToFind_OnFoundObject.ToString(), 
									OnOTFClick);
									
			// Starting alpha is the opposite of the target, so the single tween on the condition
			// always makes a visible change.
			if (deactivateOnFound)
				gameObject.SetAlpha(1.0f);
			else
				gameObject.SetAlpha(0.0f);
		}
		
		private void	OnChangeQuest()
		{
			if(_applied)
				return;
			
			// The name lookup runs once, on the first quest change after Awake.
			if (_objects.Length > 0)
				return;
			
			_objects = new ObjectToFind[objectNames.Length];
			
			var index = 0;
			foreach(var otf in QuestManager.otfAll)
			{
				foreach(var name in objectNames)
				{
					if(otf.name == name)
					{
						_objects[index++] = otf;
						break;
					}
				}
				
				// Stops scanning once every name has a match; with duplicates in otfAll the
				// earlier match wins.
				if(index == objectNames.Length)
					break;
			}
			
			// Names that match no object are dropped, so the checks below see only objects.
			System.Array.Resize(ref _objects, index);
		}
		
		private bool	CheckAll()
		{
			foreach(var obj in _objects)
			{
				if (!obj.isFound)
					return false;
			}
			
			return true;
		}
		
		private bool	CheckOneOf()
		{
			foreach(var obj in _objects)
			{
				if(obj.isFound)
					return true;
			}
			
			return false;
		}
		
		private void	OnOTFClick(ObjectToFind otf)
		{
			// Applies at most once; later finds never reverse the fade.
			if (_applied)
				return;
			
			// With an empty list, All is true at once and OneOf is never true.
			if (conditionType == ConditionType.All && CheckAll())
			{
				_applied = true;
				
				gameObject.TweenAlpha(	deactivateOnFound ? 0.0f : 1.0f, fadeTime);
			}
			else if (conditionType == ConditionType.OneOf && CheckOneOf())
			{
				_applied = true;
				
				gameObject.TweenAlpha(	deactivateOnFound ? 0.0f : 1.0f, fadeTime);
			}
		}
	}
}

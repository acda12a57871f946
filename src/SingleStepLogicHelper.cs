using UnityEngine;

// Helper class 
// Useful when you has several methods invoke with interval or one time from some place. It will stop before each next call

#region Stopper_Repeat class
[System.Serializable]
public class Stopper_Repeat {
	float stopTime;
	bool invokeResult;

	float lastInvokeTime;

	public Stopper_Repeat (float _stopTime) {
		this.stopTime = _stopTime;
	}

	public bool invokeAvialable {
		get {
			// This is true once stopTime has passed since the last true result, and a true read
			// restarts the wait, so reading the property uses up the slot.
			invokeResult = (lastInvokeTime + stopTime) < GameplayTime.time;
			if(invokeResult)
				lastInvokeTime = GameplayTime.time;
			return invokeResult;
		}
	}

	public void reset() {
		lastInvokeTime = -1;
	}
}
#endregion

#region Stopper_CallOnce class
public class Stopper_CallOnce {
	bool calledOnce;
	
	public Stopper_CallOnce() {
		calledOnce = false;
	}
	
	public bool invokeAvialable {
		get {
			// Only the first read returns true, and nothing resets it.
			if(calledOnce == false) {
				calledOnce = true;
				return true;
			}
			
			return false;
		}
	}
}	
#endregion

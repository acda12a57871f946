/*
 * Base component that calls a subclass's onActivate when an object with objectTag, or objToTrigger
 * itself, enters, stays in or leaves its trigger collider, or when it starts, is destroyed or is
 * disabled, as activationType selects. Collider and start events go through onActivateHandler,
 * which records picker, checks validate, disables the collider and waits triggerDelay before
 * onActivate. About 0.1 s later, delayedDestroy either destroys the object or re-enables the
 * collider.
 */
using UnityEngine;
using System.Collections;

public abstract class TriggerScript : MonoBehaviour
{
	public enum TriggerActivationType{None, TriggerEnter, TriggerExit, StayInTrigger, Awake, ObjectDestroy, ObjectDisable}
	public TriggerActivationType activationType;
	public GameObject objToTrigger;
	public float triggerDelay = 0.3f;
	public string objectTag = "Player";
	public bool triggerOnce = true;
	public GameObject picker {get; protected set;}
		
	void Start ()
	{
		if(objectTag == string.Empty && objToTrigger ==null) {
			Debug.LogError("BREAK: "+gameObject + " this triggerScript will never trigger");
			Debug.Break();
		}
		if(activationType == TriggerActivationType.Awake){
			// picker is still null here, so the subclass receives null.
			activate(picker);
		}
	}
	
	void OnTriggerEnter(Collider col)
	{		
		if(activationType == TriggerActivationType.TriggerEnter)		
			if(col.gameObject.CompareTag(objectTag) || col.gameObject == objToTrigger)			
				activate(col.gameObject);	
	}
	
	void OnTriggerStay(Collider col)
	{
		// The collider is disabled on activation, so stay events pause until delayedDestroy
		// re-enables it.
		if(activationType == TriggerActivationType.StayInTrigger)
			if(col.gameObject.CompareTag(objectTag) || col.gameObject == objToTrigger)
				activate(col.gameObject);
	}
	
	void OnTriggerExit(Collider col)
	{
		if(activationType == TriggerActivationType.TriggerExit)		
			if(col.gameObject.CompareTag(objectTag) || col.gameObject == objToTrigger)			
				activate(col.gameObject);
	}
	
	void activate(GameObject _picker=null)
	{		
		if(_picker != null){
				onActivateHandler(_picker);
		}
		else{			
			onActivateHandler(null);
		}
	}
#region Remote Function Calls	
	private enum RFCID : int
	{ 
		OnActivate = 1
	}

	protected void onActivate_RFC(uint psUid) {}

#endregion

    private void onActivateHandler(GameObject ps = null){
		// picker is stored before validate runs, so a validate override can inspect it.
		picker = ps;
		//Disable trigger collider before proceeding to prevent unintended trigger stacking
		if(!validate) return;
		if(GetComponent<Collider>() != null && Application.isPlaying)
			GetComponent<Collider>().enabled = false;
		StartCoroutine(doActivate());
	}
	
	IEnumerator doActivate(){
		yield return new WaitForSeconds(triggerDelay);
		onActivate(picker);
		Invoke("delayedDestroy", 0.1f);
	}	
	

    protected abstract void onActivate(GameObject e_picker);
	

    protected virtual bool validate {get {return true;} }	

    void delayedDestroy()
    {
        // With triggerOnce, destroying the GameObject also runs OnDestroy.
        if (triggerOnce)
            Destroy(this.gameObject);
        else if (GetComponent<Collider>() != null)
            GetComponent<Collider>().enabled = true;
    }
    void OnDestroy() {
        // Skips validate, the delay and collider handling.
        if (activationType == TriggerActivationType.ObjectDestroy)
            onActivate(picker);
    }
    void OnDisable()
    {
        if (activationType == TriggerActivationType.ObjectDisable)
            onActivate(picker);
    }
}

/*
 * Routes an animation event string "object;function" to SendMessage on the scene object with that
 * name.
 */
using System;
using UnityEngine;

public class AnimationEventListner : MonoBehaviour {
    
    public void GetEvent(string specification) {
        
        var specifications = specification.Split(';');
        
        var objectName   = specifications[0];
        var functionName = specifications[1];
        
        GameObject.Find(objectName).SendMessage(functionName);
    }
}

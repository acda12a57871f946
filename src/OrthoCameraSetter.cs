/*
 * Configures the attached camera as orthographic, sized to a fixed targetWidth by targetHeight
 * area, and publishes that size through the static screenSize. OnEnable reruns the setup, and
 * ExecuteInEditMode applies it in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class OrthoCameraSetter : MonoBehaviour {

	private Camera camera;
	private Transform transform;
	private static Vector2 screenSize_;
	
	public static Vector2 screenSize
	{
		get
		{
			return screenSize_;
		}
	}
	
	public int targetWidth=1024;
	public int targetHeight=768;
	
	void Start() {
		screenSize_=new Vector2(targetWidth,targetHeight);
		Vector2 S=screenSize;
		
		camera = GetComponent<Camera>();
		camera.orthographic = true;
		camera.farClipPlane = 10000;
		// Half the height as orthographic size, with the camera at (width/2, height/2), makes the
		// view span 0 to height vertically; for 1024x768 the camera sits at (512, 384).
		camera.orthographicSize = S.y/2;
		transform = base.transform;
		transform.position = new Vector3(S.x/2,S.y/2,-1500);
	
	}
	
	void OnEnable() {
		Start ();	
	}
	
}

/*
 * Eases an orthographic camera between two sizes: a zoomed-in size of
 * UsedScreenHeight/(2*ZoomValue) and a zoomed-out size of UsedScreenHeight/2. While
 * PlayerControlsZoom is set, Update turns the "Zoom" axis and button into the zoom flag; two
 * listener methods let other code set that flag or turn off player control.
 */
using UnityEngine;

public class AdjustZoom : MonoBehaviour {
	public float UsedScreenHeight =720;
	[Range(1,2)]
	public int ZoomValue =2;
	public bool PlayerControlsZoom=true; //change zoom
	bool zoom =true; //by default zoom is active
	
	void Awake(){
		BaseBehavior.AddListener(gameObject,"CameraZoomPlayerControls");
		BaseBehavior.AddListener(gameObject,"CameraZoomSet");
	}
	
	
	void Start(){
		//start at a zoom level 
		camera.orthographicSize=UsedScreenHeight/(2*ZoomValue);
	}
	
	void CameraZoomPlayerControls(bool val){
		PlayerControlsZoom =val;
	}
	void CameraZoomSet(bool val){
		zoom =val;
	}
	void Update(){
	
		float inputZoom = cInput.GetAxis("Zoom");
		bool buttonZoom  =cInput.GetKeyDown("Zoom Button");
		if (PlayerControlsZoom){
			if (inputZoom >0){ //player can change zoom level i.e. Mouse wheel 
				zoom =true;
			}else if (inputZoom <0){
				zoom =false;
			}else if (buttonZoom){
				// The button only toggles when the axis reads exactly zero, so any wheel movement
				// in the same frame takes priority.
				zoom = !zoom;
			}
		}
		float Level1= UsedScreenHeight/(2*ZoomValue);
		float Level2 = UsedScreenHeight/2;
		
		if (zoom){ //zoom in
			camera.orthographicSize= Mathf.Lerp(camera.orthographicSize,Level1,0.1f);
			// Lerp with 0.1 only approaches the target, so it snaps once within one unit; from 360
			// toward 180 the size goes 342, 325.8, and so on.
			if(camera.orthographicSize < Level1+1){
				camera.orthographicSize= Level1;
			}
			
		}else{ //zoom out
			camera.orthographicSize= Mathf.Lerp(camera.orthographicSize,Level2,0.1f);
			if(camera.orthographicSize > Level2-1){
				camera.orthographicSize= Level2;
			}
		}
		
	}
}

/*
 * Registers listener names for a screen-effect switch and for the motion blur, blur and bloom
 * settings. Each handler takes either a bool flag or a float value.
 */
using UnityEngine;

public class CameraEffects : MonoBehaviour{

	PlatformController pc;
	
	void Awake(){
		// Each registered name matches a handler below with the same name.
		BaseBehavior.AddListener(gameObject,"EnableScreenEffects");
		BaseBehavior.AddListener(gameObject,"MotionBlurEnable");
		BaseBehavior.AddListener(gameObject,"MotionBlurValue");
		BaseBehavior.AddListener(gameObject,"BlurEnable");
		BaseBehavior.AddListener(gameObject,"BlurValue");
		BaseBehavior.AddListener(gameObject,"BloomEnable");
		BaseBehavior.AddListener(gameObject,"BloomValue");
		
	}


	void Update(){
	
	
	}
	void EnableScreenEffects(bool state){
	
	}
	void MotionBlurEnable(bool state){
	}
	void MotionBlurValue(float val){
	}
	
	void BlurEnable(bool state){
	}
	void BlurValue(float val){
	}
	void BloomEnable(bool state){
	}
	void BloomValue(float val){
	}

}

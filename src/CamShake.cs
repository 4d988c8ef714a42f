/*
 * Shakes the camera along one angle: DoShakeCamera copies the direction in degrees, force and
 * duration, then restarts DoShake. DoShake adds a random rounded offset along that axis to the
 * local position each frame, and while shaking is set Update pulls the position back toward x 0, y
 * 0 at 150 units per second.
 */
using UnityEngine;
using System.Collections;

public class CamShake : MonoBehaviour {

	bool shaking=false;
	Vector3 shakeOffset=new Vector3(0,0,0);
	float[] shakeParams=new float[3];
	void Awake(){
		BaseBehavior.AddListener(gameObject,"DoShakeCamera");
	}
	
	void Update () {
		if(shaking){
		transform.position=Vector3.MoveTowards(transform.position,new Vector3(0,0,transform.position.z),150*Time.deltaTime);
		}
	}
	
	/// <summary>
	/// angForca must hold at least three entries: direction in degrees, force and duration in
	/// seconds.
	/// </summary>
	void DoShakeCamera(float[] angForca){
		shakeParams[0]=angForca[0];
		shakeParams[1]=angForca[1];
		shakeParams[2]=angForca[2];
		// Stopping first lets a new shake replace one already running instead of running two at
		// once.
		StopCoroutine("DoShake");
		StartCoroutine("DoShake");
	}
	
	IEnumerator DoShake(){
		
		shakeOffset = Vector3.zero;
		float dir=shakeParams[0];
		float force=shakeParams[1];
		float duration=shakeParams[2];
		float offsetValueX = Mathf.Cos(dir*Mathf.Deg2Rad); 
		float offsetValueY = Mathf.Sin(dir*Mathf.Deg2Rad); 
		Vector3 dest= new Vector3 (0,0,0);
		dest.x=offsetValueX;
		dest.y=offsetValueY;
		shaking=true;
		float time = 0;
		while(time<duration){
			time += Time.deltaTime;
			// A random t picks a point on the segment from -dest to dest; dir 0 and force 5 give
			// an x between -5 and 5 after rounding, and y 0.
			shakeOffset=Vector3.Lerp(-dest,dest,Random.value);
			shakeOffset.x=  Mathf.Round(shakeOffset.x * force) ;
			shakeOffset.y =  Mathf.Round(shakeOffset.y * force) ;
			transform.localPosition+=shakeOffset;
			yield return null;
			
		}
		shaking=false;
		
	}
}

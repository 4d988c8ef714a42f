/*
 * Places this object as a look-ahead point for the player camera. Each LateUpdate sets a
 * destination MaxDistance ahead of the player's centre on the side it faces. Height tracks the
 * player on the ground, but leads along the vertical velocity after free fall passes freeFallTimer
 * or the height gap passes MaxHeightDifference. It then adds the influence gathered this frame,
 * clears it, and averages the last five results. Start must find the player through PlayerName
 * before LateUpdate runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraPlayerTarget : MonoBehaviour {

	public float MaxDistance=64;
	public float MaxHeightDifference=100;
	public float freeFallTimer = 1;
	public float camInfluenceFactor=64;
	public string PlayerName="Player";
	PlatformController pc;
	DPEntity dpe;
	
	Vector3 camInfluence = new Vector3(0,0);
	bool lastDirectionIsRight=true;
	Vector3 destino;
	float freeFallTime;
	LinkedList<Vector3> last = new LinkedList<Vector3>();
	
	/// <summary>
	/// Size of the averaging window used by Filter.
	/// </summary>
	int numFiltrar = 5;
	void Awake(){
		BaseBehavior.AddListener(gameObject,"AddCamInfluence");
		BaseBehavior.AddListener(gameObject,"AddCamInfluenceVec");
		BaseBehavior.AddListener(gameObject,"ResetCamFreeTime");
	}
	/// <summary>
	/// An angle of 90 adds (0,1); with the default factor of 64 the next LateUpdate shifts the
	/// point 64 up once.
	/// </summary>
	void AddCamInfluence(float dir){//direção em angulos!!!!!
		dir *=Mathf.Deg2Rad;
		camInfluence+=new Vector3(Mathf.Cos(dir),Mathf.Sin(dir),0);
	}
	void AddCamInfluenceVec(Vector3 dir){
		camInfluence+=dir;
	}
	void Start () {
		dpe = DPEngine.GetInstance(PlayerName);
		pc =dpe.GetComponent<PlatformController>();
		destino = transform.position;//position da cam;
		
		
	}
	
	void LateUpdate () {
		if (pc.OnGround){
			freeFallTime=0;//limpa o tempo de freefall
		}else{
			freeFallTime+=Time.deltaTime;
		}
		
		
		float distanciaHeight = Mathf.Abs(dpe.centerY-destino.y);
			
		
		
		if (freeFallTime>freeFallTimer || distanciaHeight> MaxHeightDifference){
			float percSubida =100;
			// Rising uses 100 per unit of velocity clamped to ±300, so a velocity of 2 puts the
			// point 200 above.
			float dirMaxSubida=Mathf.Clamp(percSubida*pc.Velocity.y,-300,300);//pixels em y da camera da cam max 
			
			float percQueda = 50;
			// Falling uses 50 per unit, so a velocity of -10 puts the point 500 below, with -3000
			// as the lowest offset.
			float dirMaxDescida=Mathf.Clamp(percQueda*pc.Velocity.y,-3000,30000);
			if (pc.Velocity.y<0){ // eh queda
				destino.y= dpe.centerY+dirMaxDescida;
			}else{
				destino.y= dpe.centerY+dirMaxSubida;
			}
			
			
		}else if (pc.OnGround){
				destino.y=dpe.centerY;
			
		}
		
		if (pc.FACING_DIR>0){//walkright
				destino.x= Mathf.RoundToInt(dpe.centerX+(MaxDistance));
				lastDirectionIsRight = true;
		}else if(pc.FACING_DIR<0){//walkleft
			destino.x= Mathf.RoundToInt(dpe.centerX-MaxDistance);
				lastDirectionIsRight = false;
		}else if (lastDirectionIsRight){
			destino.x= Mathf.RoundToInt(dpe.centerX+(MaxDistance));
		}else{
			destino.x= Mathf.RoundToInt(dpe.centerX-MaxDistance);
		}
		
		
		
		//influencia da cam
		destino.x = Mathf.RoundToInt(destino.x +camInfluence.x*camInfluenceFactor);
		destino.y = Mathf.RoundToInt(destino.y + camInfluence.y*camInfluenceFactor);
		
		// The averaged value is written back into destino, so in frames where no height branch
		// fires the next frame starts from it.
		destino = Filter(destino);
		
		transform.position=destino;
		//clean camInfluence
		camInfluence.x=camInfluence.y=0;
	}
	/// <summary>
	/// Until five positions have arrived, fewer are averaged; for inputs 0 then 10 the second call
	/// returns 5.
	/// </summary>
	Vector3 Filter(Vector3 p){
		Vector3 acm = new Vector3(0,0,0);
		last.AddLast(p);
		if (last.Count>numFiltrar){
			last.RemoveFirst();
		}
		foreach (Vector3 v in last){
			acm+=v;
		}
		
		return acm/last.Count;
	}
	
	void OnDrawGizmos(){
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(transform.position,4);
		
	}
	
	/// <summary>
	/// Starting free fall again from zero delays the vertical lead until freeFallTimer passes once
	/// more.
	/// </summary>
	void ResetCamFreeTime(){
		freeFallTime=0;
	}
	
}

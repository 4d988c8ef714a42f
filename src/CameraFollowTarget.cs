/*
 * Moves a 2D camera toward a target Transform plus Offset in FixedUpdate, with a step that grows
 * with the distance, capped at maxDistance. x and z come from a step at followRate, and y comes
 * from a separate step whose rate grows with the height gap. The result is held inside the Min/Max
 * bounds minus a half-view margin and rounded to whole units. Listener methods let other code
 * change the target, rate and bounds, and OnDrawGizmos shows the bounds in the editor.
 */
using UnityEngine;


[AddComponentMenu("DP2/Camera Follow Target")]
[RequireComponent (typeof(UnityEngine.Camera))]
public class CameraFollowTarget : MonoBehaviour {
	public Transform target;
	public float MinX=0;
	public float MinY=0;
	public float followRate = 10f;
	public float maxDistance=20;
	public Vector2 Offset =new Vector2(0,0);
	public bool limitBounds=true;
	public float MaxX =2048;
	public float MaxY= 1024;
	public float cameraScale=4;
	/// <summary>
	/// z is 0, so the bound math and the half-extents never shift the camera's depth.
	/// </summary>
	Vector3 ScreenSize = new Vector3(1280,720);

	
	/// <summary>
	/// The cast needs a real Transform; any other object throws InvalidCastException.
	/// </summary>
	void SetCameraTarget(object target){
		this.target=(Transform) target;
	}
	
	/// <summary>
	/// Unboxing needs a boxed float exactly, so a boxed int or double throws.
	/// </summary>
	void SetCameraFollowRate(object rate){
		followRate=(float) rate;
	}


	void Awake() {
		
		BaseBehavior.AddListener(gameObject,"SetCameraTarget");
		BaseBehavior.AddListener(gameObject,"SetCameraFollowRate");
		BaseBehavior.AddListener(gameObject,"SetCameraBoundsRect");
		
	}
	void FixedUpdate (){
		
		if (target!=null){
			Vector3 targetpos= new Vector3(target.position.x+Offset.x,target.position.y+Offset.y, transform.position.z);
			float distance =(transform.position-targetpos).magnitude;
			// Below the cap the step is followRate*distance*deltaTime, so 10 * 5 * 0.02 moves 1
			// unit, a fifth of the gap; at the cap the step is at most 4 units.
			if (distance>maxDistance){
				distance=maxDistance;
			}
			Vector3 cam = new Vector3(0,0,0);
			
			Vector3 translategeral = Vector3.MoveTowards(transform.position,targetpos,followRate*distance*Time.deltaTime);
			// A 150-unit height gap gives 15; gaps under 100 get the floor of 10 and gaps over 200
			// the cap of 20.
			float subidaRate = Mathf.Abs(targetpos.y-transform.position.y)/10;
			subidaRate = Mathf.Clamp(subidaRate,10,20);
			Vector3 translateVertical = Vector3.MoveTowards(transform.position,targetpos,subidaRate*distance*Time.deltaTime);
			
			// x and z come from the general step and only y from the vertical one.
			cam.x=translategeral.x;
			cam.y=translateVertical.y;
			cam.z=translategeral.z;
			
			if (limitBounds){
				LimitBounds(ref cam);
			}
			cam.x = Mathf.RoundToInt(cam.x);
			cam.y = Mathf.RoundToInt(cam.y);
			
			
			transform.position = cam;
			
			

		}
		
	}
	
	static void DebugPos(Vector3 camPos){
		Debug.DrawLine(camPos + new Vector3(-10,0,0),camPos + new Vector3(10,0,0),Color.cyan);
		Debug.DrawLine(camPos + new Vector3(0,-10,0),camPos + new Vector3(0,10,0),Color.cyan);				
	}
	
	/// <summary>
	/// Width and height are used as the maximum x and y coordinates themselves, not as sizes added
	/// to x and y.
	/// </summary>
	public void SetCameraBoundsRect(Rect bounds){
		MinX=bounds.x;
		MinY=bounds.y;
		MaxX=bounds.width;
		MaxY=bounds.height;
	}

	/// <summary>
	/// With the defaults the half-extent is 320 by 180, so x is held in [MinX+320, MaxX-320], which
	/// is [320, 1728] for MaxX 2048. Top and right run after bottom and left, so they decide the
	/// result when the bounds are narrower than the view.
	/// </summary>
	void LimitBounds (ref Vector3 camPos){
		
		Vector3 bottomLeft = camPos - ScreenSize/cameraScale;	
		Vector3 topRight = camPos + ScreenSize/cameraScale;	
		
		
		if (bottomLeft.y<MinY){// bottom
			camPos.y=MinY+ScreenSize.y/cameraScale;
		}
		if (bottomLeft.x<MinX){// left
			camPos.x=MinX+ScreenSize.x/cameraScale;
		}
		if (topRight.y>MaxY){//top
			camPos.y=MaxY-ScreenSize.y/cameraScale;
		}
		if (topRight.x>MaxX){//right
			camPos.x=MaxX-ScreenSize.x/cameraScale;
		}
	}
	
	/// <summary>
	/// The inner rectangle is the bounds and the outer one is the bounds grown by the half-extent.
	/// The spheres mark the view corners at ScreenSize/cameraScale and at twice that offset.
	/// </summary>
	void OnDrawGizmos() {
        Gizmos.color = new Color (0.5f,0.5f,1,1);
		
		Vector3 lb = new Vector3(MinX,MinY,0);
		Vector3 rb = new Vector3(MaxX,MinY,0);
		Vector3 tr = new Vector3(MaxX,MaxY,0);
		Vector3 tl = new Vector3(MinX,MaxY,0);
		
		Vector3 bottomLeft = transform.position - ScreenSize/cameraScale;	
		Vector3 topRight = transform.position + ScreenSize/cameraScale;
		
		Gizmos.DrawWireSphere(bottomLeft, 32f);
		Gizmos.DrawWireSphere(topRight, 32f);
		Gizmos.DrawWireSphere(transform.position, 32f);
		
		Gizmos.DrawLine(lb,rb);
		Gizmos.DrawLine(rb,tr);
		Gizmos.DrawLine(tr,tl);
		Gizmos.DrawLine(tl,lb);
		
		Gizmos.color = new Color (0.5f,0.5f,0.8f,1);
		float screenscale = cameraScale/2;
		
		lb = new Vector3(MinX-ScreenSize.x/cameraScale,MinY-ScreenSize.y/cameraScale,0);
		rb = new Vector3(MaxX+ScreenSize.x/cameraScale,MinY-ScreenSize.y/cameraScale,0);
		tr = new Vector3(MaxX+ScreenSize.x/cameraScale,MaxY+ScreenSize.y/cameraScale,0);
		tl = new Vector3(MinX-ScreenSize.x/cameraScale,MaxY+ScreenSize.y/cameraScale,0);
		
		Gizmos.DrawLine(lb,rb);
		Gizmos.DrawLine(rb,tr);
		Gizmos.DrawLine(tr,tl);
		Gizmos.DrawLine(tl,lb);
		
		bottomLeft = transform.position - ScreenSize/screenscale;	
		topRight = transform.position + ScreenSize/screenscale;
		
		Gizmos.DrawWireSphere(bottomLeft, 32f);
		Gizmos.DrawWireSphere(topRight, 32f);
		
    }
	
	
}

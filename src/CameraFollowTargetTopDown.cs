/*
 * Runs a 2D camera in one of two modes chosen by mode. Follow moves toward the target plus Offset
 * with a distance-scaled step on all axes, then holds it inside the bounds and rounds it. Grid
 * glides at a fixed speed to the centre of the grid cell that holds the target. Listener methods
 * change the target, rate and bounds, and gizmos are drawn in Follow mode only.
 */
using UnityEngine;

[RequireComponent (typeof (UnityEngine.Camera))]
[AddComponentMenu("DP2/Camera Follow Target Top Down")]
public class CameraFollowTargetTopDown : MonoBehaviour {
	/// <summary>
	/// FixedUpdate reads mode on every step, so changing it at run time switches behaviour on the
	/// next step.
	/// </summary>
	public CameraMode mode;
	public Transform target;
	public float MinX=0;
	public float MinY=0;
	public float followRate = 10f;
	public float maxDistance=20;
	public Vector2 Offset =new Vector2(0,0);
	//grid mode
	public int GridSizeX = 160;
	/// <summary>
	/// Cell height; with the default width of 160 the cells keep a 16:9 shape.
	/// </summary>
	public int GridSizeY =90;
	public float GridCamSpeed = 100;
	
	
	
	public bool limitBounds=true;
	public float MaxX =2048;
	public float MaxY= 1024;
	public float cameraScale=4;
	
	
	
	/// <summary>
	/// z is 0, so the bound checks never change the camera's depth.
	/// </summary>
	Vector3 ScreenSize= new Vector3(1280,720);

	
	void SetCameraTarget(object target){
		this.target=(Transform) target;
	}
	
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
			switch(mode){
			case CameraMode.Follow: FollowCamera();break;
			case CameraMode.Grid:GridCamera();break;
			}
		}
		
	}
	/// <summary>
	/// Grid mode ignores limitBounds, followRate, maxDistance and the rounding that Follow mode
	/// applies.
	/// </summary>
	void GridCamera(){
		
		// Flooring picks the cell, below zero too: x 350 with size 160 gives cell 2, origin 320,
		// centre 400; x -10 gives cell -1, origin -160.
		int gridX = Mathf.FloorToInt(Mathf.RoundToInt(target.position.x +Offset.x)/(float)GridSizeX);
		gridX*=GridSizeX;
		int gridY= Mathf.FloorToInt(Mathf.RoundToInt(target.position.y+Offset.y)/(float)GridSizeY);
		gridY*=GridSizeY;
		
		Vector3 targetpos= new Vector3(gridX,gridY,transform.position.z);
		// Integer halves: 160 by 90 puts the centre 80, 45 from the cell origin, and an odd size
		// such as 91 gives 45.
		Vector3 targetCentral = targetpos + new Vector3(GridSizeX/2,GridSizeY/2);
		
		// At 100 units per second, crossing one 160-wide cell takes 1.6 seconds.
		transform.position = Vector3.MoveTowards(transform.position,targetCentral,GridCamSpeed*Time.deltaTime);
		
		// A red cross marks the cell centre and blue lines outline the cell; Debug lines show in
		// the Scene view only.
		Debug.DrawLine(targetCentral - 32*Vector3.right, targetCentral + 32*Vector3.right, Color.red);
		Debug.DrawLine(targetCentral - 32*Vector3.up, targetCentral + 32*Vector3.up, Color.red);
		Debug.DrawLine(targetpos, targetpos+Vector3.up*GridSizeY, Color.blue);
		Debug.DrawLine(targetpos+GridSizeX*Vector3.right, targetpos+ GridSizeX*Vector3.right + Vector3.up*GridSizeY, Color.blue);
		Debug.DrawLine(targetpos, targetpos + GridSizeX*Vector3.right, Color.blue);
		Debug.DrawLine(targetpos + Vector3.up*GridSizeY, targetpos + GridSizeX*Vector3.right+ Vector3.up*GridSizeY, Color.blue);
		
	}
	/// <summary>
	/// Unlike CameraFollowTarget, one MoveTowards step covers both axes. A distance of 5 at rate 10
	/// and a 0.02 step moves 1 unit.
	/// </summary>
	void FollowCamera(){
		Vector3 targetpos= new Vector3(target.position.x+Offset.x,target.position.y+Offset.y, transform.position.z);
		float distance =(transform.position-targetpos).magnitude;
		if (distance>maxDistance){
			distance=maxDistance;
		}
		Vector3 cam = new Vector3(0,0,0);
		
		Vector3 translategeral = Vector3.MoveTowards(transform.position,targetpos,followRate*distance*Time.deltaTime);

		cam.x=translategeral.x;
		cam.y=translategeral.y;
		cam.z=translategeral.z;
		
		if (limitBounds){
			LimitBounds(ref cam);
		}
		// Rounding runs after clamping, so the final position sits on whole units.
		cam.x = Mathf.RoundToInt(cam.x);
		cam.y = Mathf.RoundToInt(cam.y);
		
		
		transform.position = cam;
		
	}
	
	static void DebugPos(Vector3 camPos){
		Debug.DrawLine(camPos + new Vector3(-10,0,0),camPos + new Vector3(10,0,0),Color.cyan);
		Debug.DrawLine(camPos + new Vector3(0,-10,0),camPos + new Vector3(0,10,0),Color.cyan);				
	}
	
	/// <summary>
	/// Width and height become the maximum coordinates themselves, not sizes added to x and y.
	/// </summary>
	public void SetCameraBoundsRect(Rect bounds){
		MinX=bounds.x;
		MinY=bounds.y;
		MaxX=bounds.width;
		MaxY=bounds.height;
	}
	//ISSO FUNCIONA EM RELAÇÃO A POSICAO DA CAMERA
	void LimitBounds (ref Vector3 camPos){
		
		// Defaults give a half-extent of 320 by 180; the later top and right checks win when the
		// bounds are narrower than the view.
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
	
	
	void OnDrawGizmos() {
		// Grid mode draws only the Debug lines from GridCamera, not gizmos.
		if (mode == CameraMode.Follow){
			GizmoFollow();
		
		}
		
    }
	/// <summary>
	/// The inner rectangle is the bounds and the outer one is the bounds grown by the half-extent;
	/// the last two spheres sit at twice the corner offset.
	/// </summary>
	void GizmoFollow(){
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

/// <summary>
/// Selects the behaviour run by CameraFollowTargetTopDown.FixedUpdate.
/// </summary>
public enum CameraMode {
	Follow,
	Grid
}

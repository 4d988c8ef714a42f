/*
 * Draws a background texture on a generated quad through its own material. Awake snaps the object
 * to whole units and builds the material and mesh. Before each render, OnWillRenderObject sends
 * the shader the camera position in texture widths, the scroll factors and the clamp flags. In
 * edit mode Update rebuilds the mesh and sends the same values so the editor view follows.
 * OnDestroy frees both objects.
 */
using UnityEngine;

[AddComponentMenu("DP/DP Backdrop")]
[RequireComponent(typeof(MeshFilter),typeof(MeshRenderer))]
[ExecuteInEditMode]
public class DPBackdrop : MonoBehaviour {
	
	
	public float scrollX =0f;
	public float scrollY =0f;
	public int depth = 0;
	public bool clampX=false;
	public bool clampY=true;
	
	public float RectWidth=1.0f;
	public float RectHeight=1.0f;
	public Texture2D Image;
	private Mesh mesh;
	private Material mat;
	
	// Use this for initialization
	void Awake () {
		//play on integer coordenates, to avoid subpixel render gaps
		Vector3 t = transform.position;
		// Floor rounds down, below zero too: -0.5 becomes -1.
		transform.position = new Vector3(Mathf.Floor(t.x),Mathf.Floor(t.y),Mathf.Floor(t.z));
		MeshRenderer meshRenderer= GetComponent<MeshRenderer>();
		// Each instance gets its own material, so values set through sharedMaterial affect only
		// this backdrop.
		meshRenderer.sharedMaterial = mat = new Material(Shader.Find("DP/BackdropTexture"));
		// Greater depth gives a lower queue, which is drawn earlier: depth 0 is 1000 and depth 10
		// is 990.
		meshRenderer.sharedMaterial.renderQueue = 1000-depth;
		meshRenderer.sharedMaterial.mainTexture = Image;
		
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		mesh = new Mesh();
		meshFilter.sharedMesh = mesh;
		
		SetupMesh();
		
	}
	
	/// <summary>
	/// DestroyImmediate also works in edit mode, where this component runs too.
	/// </summary>
	void OnDestroy () {
		DestroyImmediate(mat);
		DestroyImmediate(mesh);
	}
	
	// Update is called once per frame
	void Update () {
		
		
		if (!Application.isPlaying){
			SetupMesh();
			// The mesh is rebuilt even with no Image, but the shader values need its size.
			if (Image==null){
				return;
			}
			// This is the camera's position minus half the screen, in image widths: camera x 1000,
			// screen 1280 and image 512 give 0.703.
			renderer.sharedMaterial.SetFloat("_CamPosX",(Camera.main.transform.position.x-Screen.width*0.5f)/Image.width);
			renderer.sharedMaterial.SetFloat("_CamPosY",(Camera.main.transform.position.y-Screen.height*0.5f)/Image.height);
			renderer.sharedMaterial.SetFloat("_ScrollFactorX",scrollX);
			renderer.sharedMaterial.SetFloat("_ScrollFactorY",scrollY);
			if (clampX){
				renderer.sharedMaterial.SetFloat("_ClampX",1);
			}else{
				renderer.sharedMaterial.SetFloat("_ClampX",0);
			}
			
			if (clampY){
				renderer.sharedMaterial.SetFloat("_ClampY",1);
			}else{
				renderer.sharedMaterial.SetFloat("_ClampY",0);
			}
		}
	}
	void OnWillRenderObject(){
		if (Image==null){
			return;
		}
		// The queue is set again each render, so depth changes take effect without rebuilding the
		// material.
		renderer.sharedMaterial.renderQueue = 1000-depth;
		renderer.sharedMaterial.SetFloat("_CamPosX",(Camera.main.transform.position.x-Screen.width*0.5f)/Image.width);
		renderer.sharedMaterial.SetFloat("_CamPosY",(Camera.main.transform.position.y-Screen.height*0.5f)/Image.height);
		renderer.sharedMaterial.SetFloat("_ScrollFactorX",scrollX);
		renderer.sharedMaterial.SetFloat("_ScrollFactorY",scrollY);
		if (clampX){
			renderer.sharedMaterial.SetFloat("_ClampX",1);
		}else{
			renderer.sharedMaterial.SetFloat("_ClampX",0);
		}
		
		if (clampY){
			renderer.sharedMaterial.SetFloat("_ClampY",1);
		}else{
			renderer.sharedMaterial.SetFloat("_ClampY",0);
		}
	}
	
	/// <summary>
	/// Builds a quad from -1 to 1 whose normals face -z, with triangles 0,2,1 and 2,3,1 wound
	/// clockwise as seen from -z. The UVs span RectWidth by RectHeight.
	/// </summary>
	void SetupMesh(){
		
		Vector3[] vertices = new Vector3[4];
		float s = 1f;
		vertices[0] = new Vector3(-s, -s, 0);
		vertices[1] = new Vector3( s, -s, 0);
		vertices[2] = new Vector3(-s,  s, 0);
		vertices[3] = new Vector3( s,  s, 0);
		
		int[] triangles = new int[6];
		triangles[0] = 0;
		triangles[1] = 2;
		triangles[2] = 1;
		triangles[3] = 2;
		triangles[4] = 3;
		triangles[5] = 1;
		
		Vector3[] normals =new Vector3[4];
		normals[0] = -Vector3.forward;
		normals[1] = -Vector3.forward;
		normals[2] = -Vector3.forward;
		normals[3] = -Vector3.forward;
		
		Vector2[] uv = new Vector2[4];
		uv[0] = new Vector2(0,0);
		uv[1] = new Vector2(RectWidth,0);
		uv[2] = new Vector2(0,RectHeight);
		uv[3] = new Vector2(RectWidth,RectHeight);
		
		mesh.Clear();
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.uv = uv;
		mesh.triangles = triangles;
		// Huge bounds make culling treat the quad as visible wherever the camera is.
		mesh.bounds = new Bounds(Vector3.zero, Vector3.one*float.MaxValue);
		
	}
}

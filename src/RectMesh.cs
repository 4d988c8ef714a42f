using UnityEngine;

/// <summary>
/// Quad from (0,0) to (width,height) in local units with tiled texture coordinates.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class RectMesh : MonoBehaviour
{
	// used to identify mesh
	Mesh mesh;
	
	// base dimentions for mesh surface
	int width = 641;
	int height = 360;
	
	// tex coord scale
	public float texScaleX = 1;
	public float texScaleY = 1;

	/// <summary>
	/// Runs in edit mode as well, so each Start builds a new mesh.
	/// </summary>
	void Start()
	{
		// fetch meshFilter object
		var mf = GetComponent<MeshFilter>();
		
		// initialize a new mesh
		mesh = new Mesh();
		
		// set mesh as meshFilter's shared mesh
		mf.sharedMesh = mesh;
		
		// call to setup mesh
		SetupMesh();
	}
	
	protected void SetupMesh()
	{
		var dP = new Vector3[4];
		dP[0] = new Vector3(0, 0, 0);
		dP[1] = new Vector3(width, 0, 0);
		dP[2] = new Vector3(0, height, 0);
		dP[3] = new Vector3(width, height, 0);

		var dT = new int[6];
		
		// Triangle 1
		dT[0] = 0;
		dT[1] = 2;
		dT[2] = 1;
		
		// Triangle 2
		dT[3] = 2;
		dT[4] = 3;
		dT[5] = 1;
		
		var n = new Vector3[4];
		n[0] = -Vector3.forward;
		n[1] = -Vector3.forward;
		n[2] = -Vector3.forward;
		n[3] = -Vector3.forward;
		
		var uv = new Vector2[4];
		// A scale of 2 repeats the texture twice across the quad when the texture wraps.
		uv[0] = new Vector2(0, 0);
		uv[1] = new Vector2(texScaleX, 0);
		uv[2] = new Vector2(0, texScaleY);
		uv[3] = new Vector2(texScaleX, texScaleY);

		mesh.vertices = dP;
		mesh.normals = n;
		mesh.uv = uv;
		mesh.triangles = dT;
		mesh.Optimize();
	}
}

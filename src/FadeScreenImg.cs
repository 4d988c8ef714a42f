using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Fade where the shader blends by the _Perc value, using ImageFademap as its map and ImageBg or
/// black behind it.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
[ExecuteInEditMode]
public class FadeScreenImg : MonoBehaviour
{
	public Texture2D ImageFademap;
	public Texture2D ImageBg;
		
	// tex coord scale
	public float texScaleX = 1;
	public float texScaleY = 1;

	public string Layer = "Fade";

	private Mesh mesh;
	protected Material mat;
	
	public EasingType easingType;
	private Tools.EaseFunction easeFunc = Tools.linear;
	
	private float timer;

	public bool autoUpdate = true;

	public Color32 StartColor = new Color32(0, 0, 0, 255); 
	public Color32 EndColor = new Color32 (0, 0, 0, 0);
	public float Duration = 2f;
	
	public float EndStayTime = 0.1f;	// Time to stay on screen before texture is destroyed

	public Action onFadeEnd;

	void Awake()
	{
		// get me renderer
		var mr = GetComponent<MeshRenderer>();
		
		// assign shared material as a new material using shader
		mr.sharedMaterial = mat = new Material(Shader.Find("DP/ScreenTexture2"));
		
		// assign the texture as sharedMaterial's texture
		mr.sharedMaterial.mainTexture = ImageFademap;

		// Setup extra properies
		mat.SetColor("_ColorA", StartColor);
		mat.SetColor("_ColorB", EndColor);
		if ( ImageBg != null )
			mat.SetTexture("_ImgTex", ImageBg);
		else
		{
			// Create solid black texture for background
			var t = new Texture2D(1, 1, TextureFormat.ARGB32, false);
			t.SetPixel(0, 0, Color.black);
			t.Apply(false, true);
			mat.SetTexture("_ImgTex", t);
		}

		// fetch meshFilter object
		var mf = GetComponent<MeshFilter>();
		
		// initialize a new mesh
		mesh = new Mesh();

		// set mesh as meshFilter's shared mesh
		mf.sharedMesh = mesh;
			
		// call to setup mesh
		SetupMesh();

		if( !Application.isPlaying )	// Editor mode?
			mr.enabled = false;
		else
			mr.enabled = true;

		mr.sortingLayerName = Layer;

		// Setup easing type
		easeFunc = Tools.getEase(easingType);
	}

	void OnDestroy()
	{
		if ( ImageBg == null )
			DestroyImmediate(mat.GetTexture("_ImgTex"));
		DestroyImmediate(mat);
		DestroyImmediate(mesh);
	}

	void Update()
	{
		if( !autoUpdate )
			return;
		
		UpdateTexture();
	}

	/// <summary>
	/// Setups the generic plane mesh.
	/// </summary>
	protected void SetupMesh()
	{
		float half = 1f;
		
		// set plane vertices
		var dP = new Vector3[4];
		dP[0] = new Vector3(-half, -half, 0);
		dP[1] = new Vector3(half, -half, 0);
		dP[2] = new Vector3(-half, half, 0);
		dP[3] = new Vector3(half, half, 0);
		
		// set triangles
		var dT = new int[6];
		
		// Triangle 1
		dT[0] = 0;
		dT[1] = 2;
		dT[2] = 1;
			
		// Triangle 2
		dT[3] = 2;
		dT[4] = 3;
		dT[5] = 1;

		// normals
		var n = new Vector3[4];
		n[0] = -Vector3.forward;
		n[1] = -Vector3.forward;
		n[2] = -Vector3.forward;
		n[3] = -Vector3.forward;
		
		// texture percentage (?)
		var uv = new Vector2[4];
		// V runs opposite to FadeScreen's mesh, so the two quads sample textures in opposite
		// vertical order.
		uv[0] = new Vector2(0, 0);
		uv[1] = new Vector2(texScaleX, 0);
		uv[2] = new Vector2(0, texScaleY);
		uv[3] = new Vector2(texScaleX, texScaleY);
		
		// update mesh
		mesh.vertices = dP;
		mesh.normals = n;
		mesh.uv = uv;
		mesh.triangles = dT;
		mesh.Optimize();

		mesh.bounds = new Bounds(Vector3.zero, Vector3.one * float.MaxValue);
	}
		
	public void UpdateTexture()
	{
		float timeperc = Tools.linear( timer / Duration );
		// Clamped to 0..1 because timer passes Duration on the final frame.
		mat.SetFloat("_Perc", Mathf.Clamp01(easeFunc(timeperc)) );

		if (timer > Duration)
		{
			// Runs once, since autoUpdate is cleared just after.
			StartCoroutine(destroy());
			autoUpdate = false;
		}
		
		timer += Time.deltaTime;
	}

	private IEnumerator destroy()
	{
		if (onFadeEnd != null)
			onFadeEnd();

		yield return new WaitForSeconds(EndStayTime);
		Destroy(this.gameObject);
	}
}

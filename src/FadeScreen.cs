using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
[ExecuteInEditMode]
public class FadeScreen : MonoBehaviour
{
	// base dimentions for mesh surface
	public int texWidth = 16;
	public int texHeight = 16;
		
	// tex coord scale
	public float texScaleX = 1;
	public float texScaleY = 1;

	public string Layer = "Fade";
	
	protected Color32[] texData;
	private Texture2D tex;
	private Mesh mesh;
	protected Material mat;
	
	public EasingType easingType;
	/// <summary>
	/// Replaced in Awake, so easingType changed after Awake has no effect.
	/// </summary>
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
		// create the Texture
		tex = new Texture2D(texWidth, texHeight, TextureFormat.RGBA32, false, true);
		tex.filterMode = FilterMode.Point;
		tex.wrapMode = TextureWrapMode.Repeat;
			
		// initialie data buffer for texture
		texData = new Color32[texWidth * texHeight];
		
		// update buffer and texture to be dynamically generated
		UpdateTexture();
		
		// get me renderer
		var mr = GetComponent<MeshRenderer>();
		
		// assign shared material as a new material using shader
		mr.sharedMaterial = mat = new Material(Shader.Find("DP/ScreenTexture"));
		
		// assign the texture as sharedMaterial's texture
		mr.sharedMaterial.mainTexture = tex;
			
		// fetch meshFilter object
		var mf = GetComponent<MeshFilter>();
		
		// initialize a new mesh
		mesh = new Mesh();

		// set mesh as meshFilter's shared mesh
		mf.sharedMesh = mesh;
			
		// call to setup mesh
		SetupMesh();

		// Hidden in the editor so the fade does not cover the scene view.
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
		DestroyImmediate(tex);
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
		// Vertices span -1..1, so the quad covers the whole view, given that the shader places it
		// in screen space.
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
		// V runs opposite to RectMesh so the texture is not flipped upside down.
		uv[2] = new Vector2(0, 0);
		uv[3] = new Vector2(texScaleX, 0);
		uv[0] = new Vector2(0, texScaleY);
		uv[1] = new Vector2(texScaleX, texScaleY);
		
		// update mesh
		mesh.vertices = dP;
		mesh.normals = n;
		mesh.uv = uv;
		mesh.triangles = dT;
		mesh.Optimize();

		// Very large bounds keep the quad from ever being culled.
		mesh.bounds = new Bounds(Vector3.zero, Vector3.one * float.MaxValue);
	}
		
	public void UpdateTexture()
	{
		int numOfPixels = (tex.width * tex.height);
		// Duration 2 and timer 1 give perc = ease(0.5); perc is not clamped here, unlike
		// FadeScreenImg.
		float perc = easeFunc( timer / Duration );
		for(int i=0; i < numOfPixels; ++i)
			texData[i] = Color32.Lerp(StartColor, EndColor, perc);
		
		tex.SetPixels32(texData);
		tex.Apply(false);

		// autoUpdate is cleared so the coroutine starts only once.
		if (timer > Duration)
		{
			StartCoroutine(destroy());
			autoUpdate = false;
		}
		
		// Advanced after the draw, so the first frame shows the start colour.
		timer += Time.deltaTime;
	}

	private IEnumerator destroy()
	{
		// onFadeEnd runs before the wait, so the last colour stays visible for EndStayTime.
		if (onFadeEnd != null)
			onFadeEnd();

		yield return new WaitForSeconds(EndStayTime);
		Destroy(this.gameObject);
	}
}

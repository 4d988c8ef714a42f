/*
 * Shows a procedurally filled texture on a quad spanning -1 to 1 in local space. Awake creates the
 * point-filtered RGBA32 texture, a material from one of two DP shaders and the mesh, then fills
 * the texture once. Update refills it every updateSpeed seconds through the virtual UpdateTexture,
 * which is empty here, so subclasses supply the pixels, with texData as a buffer of
 * texWidth*texHeight. OnDestroy destroys the texture, material and mesh it created.
 */
using UnityEngine;

[RequireComponent (typeof (MeshFilter), typeof (MeshRenderer))]
[ExecuteInEditMode]
public class DPScreenTexture : MonoBehaviour
{
    public int texWidth = 128;
    public int texHeight = 128;
    public float texScaleX = 1;
    public float texScaleY = 1;
	
    public bool autoUpdate = true;
    public float updateSpeed = 0.4f;

    protected Color32[] texData;
    private Texture2D tex;
    private Mesh mesh;
    protected Material mat;

    public bool AltMat = false;
    public Texture2D TextureAlpha;
    
    private float timer;


	void Awake()
    {
		// The final true makes the texture linear, so colors are not sRGB-converted; Repeat wrap
		// lets texScale values above 1 tile it.
		tex = new Texture2D(texWidth, texHeight, TextureFormat.RGBA32, false, true);
		tex.filterMode = FilterMode.Point;
		tex.wrapMode = TextureWrapMode.Repeat;

        texData = new Color32[texWidth*texHeight];

        BuildTexture();
		
        MeshRenderer _ren = gameObject.GetComponent<MeshRenderer>();
		
        if( AltMat )
        {
            // The alternate shader also receives TextureAlpha as _TexMask below.
            mat = _ren.sharedMaterial = new Material(Shader.Find("DP/ScreenTexture2"));
        }
        else
        {
            mat = _ren.sharedMaterial = new Material(Shader.Find("DP/ScreenTexture"));
        }
        
        _ren.sharedMaterial.mainTexture = tex;
        
        if( AltMat )
        {
            _ren.sharedMaterial.SetTexture("_TexMask", TextureAlpha);
        }
        
        MeshFilter _filt = gameObject.GetComponent<MeshFilter>();
        mesh = new Mesh();
        _filt.sharedMesh = mesh;

        SetupMesh();
		
		// Because of ExecuteInEditMode, Awake also runs in the editor, where the renderer is kept
		// hidden.
		if(!Application.isPlaying)
		{
			_ren.enabled = false;
		}
		else
		{
			_ren.enabled = true;
		}        
        
        _ren.sortingLayerName = "Fade";
    }

    void OnDestroy()
    {
        DestroyImmediate(tex);
        DestroyImmediate(mat);
        DestroyImmediate(mesh);
    }

    void Update()
    {
        if(!autoUpdate)
        {
            return;
        }

        // Subtracting keeps the leftover time; with updateSpeed 0.4 the texture rebuilds about 2.5
        // times per second.
        if ((timer += Time.deltaTime) > updateSpeed)
        {
            timer -= updateSpeed;

            BuildTexture();
        }
    }
    
    public virtual void UpdateTexture(Texture2D tex)
    {
    }

    void BuildTexture()
    {
        UpdateTexture( tex );
    }
    
    protected void SetupMesh()
    {
        float tsx = 1.0f;
        float tsy = 1.0f;

        Vector3[] vertices = new[]
        {
			new Vector3(-tsx, -tsy, 0),
            new Vector3(tsx, -tsy, 0), 
            new Vector3(-tsx, tsy, 0),
            new Vector3(tsx, tsy, 0), 
        };

        // Clockwise winding when viewed looking along +z, matching the -forward normals.
        int[] triangles = new[]
        {
			0, 2, 1, 
            2, 3, 1
        };

        Vector3[] normals = new[]
        {
			-Vector3.forward,
            -Vector3.forward,
            -Vector3.forward,
            -Vector3.forward
        };
        
        // Bottom vertices get v = texScaleY and top ones v = 0, so the image appears flipped
        // vertically; texScaleX 2 repeats it twice across.
        Vector2[] uv = new[]
        {
            new Vector2(0, texScaleY),
            new Vector2(texScaleX, texScaleY),
            new Vector2(0, 0),
            new Vector2(texScaleX, 0)
        };


        mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.uv = uv;
        mesh.triangles = triangles;
        mesh.Optimize();

		// Enormous bounds keep the quad from being culled by the camera.
		mesh.bounds = new Bounds(Vector3.zero, Vector3.one * float.MaxValue);
	}
}

/*
 * Builds one dynamic Unity mesh of textured quads drawn from JSON-described sprite atlases. Awake
 * creates the mesh and picks a material from shaderMode. It then parses each descriptor into named
 * frames held by spriteMan and binds the atlas textures to the material. Finally it registers this
 * batch with a BuildBatches component on every camera. The draw methods (DrawRect, DrawSprite,
 * DrawPolygon and Render) each append four vertices and six indices to spriteMesh, using either
 * growable lists or fixed arrays with counters, as RenderList selects. SetupBatch asks matching
 * entities to draw, then uploads everything gathered since the last ClearBatch into the mesh.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

using MiniJSON;

/// <summary>
/// Awake calls GetComponent for the MeshFilter and the Renderer, so it relies on the two
/// RequireComponent attributes below to guarantee both exist.
/// </summary>
[AddComponentMenu("DP/Sprite Batch")]

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class SpriteBatch : MonoBehaviour 
{
    //DRAWING VARS
    const int maxNumVerts = 9000;// Max number of verts (per channel) you want the mesh to have.

    private Vector3[] ver = new Vector3[maxNumVerts];
    private Vector4[] tan = new Vector4[maxNumVerts];
    private Vector3[] nor = new Vector3[maxNumVerts];
    private Color[] cor = new Color[maxNumVerts];
    private Vector2[] uver = new Vector2[maxNumVerts];

    private int[] idx = new int[18000];
    /// <summary>
    /// Scratch quad shared by every draw method. Each call overwrites all four entries and then
    /// copies them into spriteMesh, so two draw calls on one instance must not overlap.
    /// </summary>
    private Vector3[] v = new Vector3[4];
    private Color[] color = new Color[4];
    /// <summary>
    /// Six indices that split one quad into two triangles, (0,2,1) and (2,3,1), offset by the
    /// quad's first vertex index.
    /// </summary>
    private int[] tri = new int[6];
    /// <summary>
    /// Reset to -Vector3.forward on every draw call, so every quad faces negative Z.
    /// </summary>
    private Vector3[] normals = new Vector3[4]{
        new Vector3(0,0,0), 
        new Vector3(0,0,0), 
        new Vector3(0,0,0),  
        new Vector3(0,0,0)  
    };
    private Vector2[] uv = new Vector2[4] {
        new Vector2(0f, 0f), 
        new Vector2(0f, 0f), 
        new Vector2(0f, 0f), 
        new Vector2(0f, 0f)
    };
    /// <summary>
    /// Carries the tint. xyz take the red, green and blue of the colour argument. In DrawRect,
    /// DrawSprite and DrawPolygon the w component is overwritten with fog; Render keeps the tint's
    /// alpha in w.
    /// </summary>
    private Vector4[] tangents = new Vector4[4]{
        new Vector4(1f,1f,1f,1f),
        new Vector4(1f,1f,1f,1f),
        new Vector4(1f,1f,1f,1f),
        new Vector4(1f,1f,1f,1f)
    }; // 'w' stores Fog


    /// <summary>
    /// Index i in this list becomes the frames' AtlasID and the material slot "_Atlas" + (i + 1).
    /// For example, the second descriptor binds to _Atlas2.
    /// </summary>
    public List<TextAsset> SpriteAtlasDescriptor;
    /// <summary>
    /// Read only during Awake, to choose the shader and to decide whether LoadNormalmaps does any
    /// work. Changing it later does not rebuild the material.
    /// </summary>
    public ShaderMode shaderMode;
    private MeshFilter mf;
    private Mesh mesh;
    private Material matDefault;
    /// <summary>
    /// Render places a quad at z = layer * 0.001, so layer 5 gives z = 0.005.
    /// </summary>
    private float ZLayerOffset = 0.001f;
    /// <summary>
    /// True stores quads in spriteMesh's lists; false stores them in its arrays and tracks fill
    /// with currentVert and currentIndex. It must not change between a ClearBatch and the following
    /// SetupBatch, because list mode derives indices from vertices.Count while array mode uses
    /// currentVert.
    /// </summary>
    public bool RenderList = true;

    SpriteMesh spriteMesh = new SpriteMesh();
    SpriteManager spriteMan = new SpriteManager();

    /// <summary>
    /// Atlas image names in descriptor order. LoadNormalmaps uses position i here to pick the
    /// normal-map slot "_Atlas" + (i + 3).
    /// </summary>
    List<string> textList = new List<string>();

    /// <summary>
    /// The order matters: SetupMaterial must create matDefault before LoadSpriteData calls
    /// SetTexture on it.
    /// </summary>
    void Awake() 
    {
        mf = GetComponent<MeshFilter>();
		// Each batch gets its own Mesh, so batches never overwrite each other's geometry.
		mesh = new Mesh();
		mf.mesh = mesh;

        SetupMaterial();
        LoadSpriteData();

        BuildBatches build = null;
        // Only cameras present when Awake runs are found. A BuildBatches component is added to any
        // camera that lacks one before this batch is handed to it.
        UnityEngine.Camera[] cams = (UnityEngine.Camera[])GameObject.FindObjectsOfType(typeof(UnityEngine.Camera));
        foreach (UnityEngine.Camera cam in cams)
        {
            build = cam.GetComponent<BuildBatches>();
            if (build == null)
            {
                build = cam.gameObject.AddComponent<BuildBatches>();
            }

            if (build != null)
            {
                build.AddBatch(this);
            }
        }
    }


    /// <summary>
    /// Chooses a shader from shaderMode and wraps it in a new Material. In the default branch only
    /// a log line is written and matDefault stays unset.
    /// </summary>
    void SetupMaterial()
    {
        //DEFINE SHADER
        switch (shaderMode)
        {
            case ShaderMode.ShaderDefault:
                matDefault = new Material(Shader.Find("DP/AtlasCombine"));
                break;
            case ShaderMode.ShaderWindow:
                matDefault = new Material(Shader.Find("DP/SimpleShader"));
                break;
            case ShaderMode.ShaderTransparentShadow:
                matDefault = new Material(Shader.Find("DP/Cutout Diffuse"));
                break;
            case ShaderMode.ShaderTransparentShadowNormalmap:
                matDefault = new Material(Shader.Find("DP/Cutout Diffuse Normalmap"));
                break;
            default:
                Debug.Log("Sem shader");
                break;
        }

        // matDefault is the same object that LoadSpriteData and LoadNormalmaps later fill with
        // atlas textures.
        GetComponent<Renderer>().material = matDefault;
    }

    /// <summary>
    /// Runs only in normal-map mode. For each atlas image it loads "&lt;base&gt;_normal" and
    /// "&lt;base&gt;_spec" from Resources, packs the spec map's red channel into the normal map's
    /// alpha, and binds the result. With two atlases, the colour textures use _Atlas1 and _Atlas2
    /// and the normal maps use _Atlas3 and _Atlas4.
    /// </summary>
    void LoadNormalmaps()
    {
        //Normalmaps
        if (shaderMode == ShaderMode.ShaderTransparentShadowNormalmap)
        {
            for (int i = 0; i < textList.Count; i++)
            {
                // The base name is the text before the first '.', so both "chars.png" and
                // "chars.v2.png" look up "chars_normal".
                Texture2D t = (Resources.Load(textList[i].Split('.')[0] + "_normal", typeof(Texture2D))) as Texture2D;
                Texture2D s = (Resources.Load(textList[i].Split('.')[0] + "_spec", typeof(Texture2D))) as Texture2D;

                if (t == null)
                {
                    // A missing map is replaced by a 1x1 point-filtered texture of one fixed
                    // colour. Apply(false, false) uploads it without mipmaps and keeps it
                    // readable, so the GetPixels call below still works on it.
                    Texture2D tl = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                    tl.filterMode = FilterMode.Point;
                    tl.SetPixels32(new Color32[] { new Color32(127, 127, 255, 255) });
                    tl.Apply(false, false);
                    t = tl;

                    Debug.LogWarning("Normalmap não encontrado " + textList[i]);
                }

                if (s == null)
                {
                    Texture2D tl = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                    tl.filterMode = FilterMode.Point;
                    tl.SetPixels32(new Color32[] { new Color32(255, 255, 255, 255) });
                    tl.Apply(false, false);
                    s = tl;

                    Debug.LogWarning("Specularmap não encontrado " + textList[i]);
                }

                // s has already been replaced when null, so this branch always runs.
                if (s != null)
                {

                    // GetPixels needs a readable texture, so any imported _normal or _spec texture
                    // must allow CPU read access.
                    Color[] colors = t.GetPixels();
                    Color[] colors_s = s.GetPixels();

                    // Packing happens only when the pixel counts match. For example, a 1x1
                    // placeholder spec map beside a 512x512 normal map gives lengths 1 and 262144,
                    // so the normal map is bound unchanged.
                    if (colors.Length == colors_s.Length)
                    {
                        for (int p = 0; p < colors.Length; p++)
                        {
                            // The spec map's red channel becomes the normal map's alpha, so one
                            // texture slot carries both maps.
                            colors[p].a = colors_s[p].r;
                        }


                        // This modifies the texture loaded from Resources in memory, and Apply
                        // uploads the new pixels to the GPU.
                        t.SetPixels(colors);
                        t.Apply();


                    }
                }


                matDefault.SetTexture("_Atlas" + (i + 3), t);


            }
        }


    }

    //SPRITE MANAGER
    void LoadSpriteData() 
    {
        // Counts descriptors in list order, so every frame parsed from descriptor N gets AtlasID
        // N, matching slot _Atlas(N+1). The expected JSON shape is meta.size.w/h, meta.image and
        // frames.<name>.frame.x/y/w/h. MiniJSON returns integers as long, hence the long casts; a
        // value written with a decimal point would fail the cast.
        int atlasID = 0;
        foreach(TextAsset ta in SpriteAtlasDescriptor)
        {
            // If the text is not a JSON object, the 'as' cast yields null and the next line
            // throws.
            var serializedText = Json.Deserialize(ta.text) as Dictionary<string, object>;
            Dictionary<string, object> meta = (Dictionary<string, object>)serializedText["meta"];
            Dictionary<string, object> size = (Dictionary<string, object>)meta["size"];
            long sourceW_I = (long)size["w"];
            long sourceH_I = (long)size["h"];
            string fileAtlas = (string)meta["image"];
            textList.Add(fileAtlas);

            // Loads the image by its name without extension. If nothing matches, Resources.Load
            // gives null and that null is bound to the slot.
            Texture2D atlasTexture = (Resources.Load(fileAtlas.Split('.')[0], typeof(Texture2D))) as Texture2D;

            matDefault.SetTexture("_Atlas" + (atlasID + 1), atlasTexture);
            // The atlas pixel size, passed to every Frame built from this descriptor.
            Vector2 sourceSize = new Vector2(sourceW_I, sourceH_I);

            Dictionary<string, object> framesDic = (Dictionary<string, object>)serializedText["frames"];

            // Each key is the frame name that DrawSprite, Render and the custom-texture parameters
            // look up.
            foreach (KeyValuePair<string, object> p in framesDic)
            {
                Dictionary<string, object> frame = (Dictionary<string, object>)p.Value;
                // Only the inner "frame" rectangle is read; any other per-frame fields are
                // ignored.
                frame = (Dictionary<string,object>)frame["frame"];

                string name = p.Key;
                long x = (long)frame["x"];
                long y = (long)frame["y"];
                long w = (long)frame["w"];
                long h = (long)frame["h"];

                Frame f = new Frame(x, y, w, h, sourceSize, atlasID);
                f.name = name;
                spriteMan.AddFrame(f);
            }

            atlasID++;
        }

        // Runs after every descriptor, so textList is complete when the normal maps are matched to
        // atlases.
        LoadNormalmaps();
    }




    /// <summary>
    /// Empty; geometry is produced only when SetupBatch is called.
    /// </summary>
    void Update() 
    {
	}

    /// <summary>
    /// First lets each visible, active entity assigned to this batch draw itself. Setting
    /// graphic.spriteBatch before Render makes that graphic draw back into this batch. It then
    /// replaces the mesh contents with everything gathered since the last ClearBatch.
    /// </summary>
    public void SetupBatch()
    {
        foreach (DPEntity e in DPEngine.entities)
        {
            if (e.visible && e.isActiveAndEnabled && e.spriteBatch == this && e.graphic != null)
            {
                e.graphic.spriteBatch = this;
                e.graphic.Render(e.x, e.y, e.layer, e);
            }
        }

        // Clearing first, then setting vertices before triangles, keeps the triangle indices
        // within the vertex count at each assignment. With the default 16-bit index format a mesh
        // holds at most 65535 vertices, about 16383 quads.
        mesh.Clear();
        if (RenderList)
        {
            // ToArray copies each list on every upload; the lists themselves keep growing until
            // ClearBatch.
            mesh.vertices = spriteMesh.vertices.ToArray();
            mesh.tangents = spriteMesh.tangents.ToArray();
            mesh.colors = spriteMesh.colors.ToArray();
            mesh.normals = spriteMesh.normals.ToArray();
            mesh.uv = spriteMesh.uvs.ToArray();
            mesh.triangles = spriteMesh.indices.ToArray();
        }
        else
        {
            // Take trims the arrays to the filled part. For example, 10 quads give currentVert 40
            // and currentIndex 60, so slots past those counts, including stale data from earlier
            // frames, are ignored.
            mesh.vertices = spriteMesh.vertices2.Take(spriteMesh.currentVert).ToArray();
            mesh.tangents = spriteMesh.tangents2.Take(spriteMesh.currentVert).ToArray();
            mesh.colors = spriteMesh.colors2.Take(spriteMesh.currentVert).ToArray();
            mesh.normals = spriteMesh.normals2.Take(spriteMesh.currentVert).ToArray();
            mesh.uv = spriteMesh.uvs2.Take(spriteMesh.currentVert).ToArray();
            mesh.triangles = spriteMesh.indices2.Take(spriteMesh.currentIndex).ToArray();
        }
    }

    /// <summary>
    /// Empties the lists and resets the array counters without zeroing the array slots. The
    /// counters alone make older data invisible to SetupBatch. The uploaded mesh keeps its last
    /// contents until the next SetupBatch.
    /// </summary>
    public void ClearBatch()
    {
        spriteMesh.vertices.Clear();
        spriteMesh.tangents.Clear();
        spriteMesh.colors.Clear();
        spriteMesh.normals.Clear();
        spriteMesh.uvs.Clear();
        spriteMesh.indices.Clear();
        spriteMesh.currentVert = 0;
        spriteMesh.currentIndex = 0;
    }

    /// <summary>
    /// Appends an axis-aligned rectangle. The corners are v0 (x,y), v1 (x+w,y), v2 (x,y+h) and v3
    /// (x+w,y+h); for example, x=10, y=20, w=4, h=2 gives (10,20), (14,20), (10,22) and (14,22).
    /// Without customTexture it uses the "white.png" frame. If the frame is missing it logs and
    /// adds nothing.
    /// </summary>
    public void DrawRect(float x, float y, float width, float height, Color cor, float offset = 0, float fog = 1.0f, string customTexture = null, bool flipX = false, bool flipY = false)
    {
        Frame texObj = spriteMan.GetFrame(customTexture == null ?  "white.png": customTexture);

        if (texObj == null)
        {
            Debug.LogError("Textura Não Encontrada no Atlas: " + customTexture);
            return;
        }

        float x1 = x;
        float y1 = y;

        float x2 = x + width;
        float y2 = y;

        float x3 = x;
        float y3 = y + height;

        float x4 = x + width;
        float y4 = y + height;


        v[0].x = x1;
        v[0].y = y1;
        v[0].z = offset;
        v[1].x = x2;
        v[1].y = y2;
        v[1].z = offset;
        v[2].x = x3;
        v[2].y = y3;
        v[2].z = offset;
        v[3].x = x4;
        v[3].y = y4;
        v[3].z = offset;
        // The vertex colour comes from the frame's atlas, not from cor; cor reaches the shader
        // only through the tangents.
        color[0] = color[1] = color[2] = color[3] = texObj.GetAtlasColor(texObj.AtlasID);
		
        if (RenderList)
        {
            // The first index is the vertex count before this quad is appended. After three quads
            // the count is 12, so the indices are 12,14,13 and 14,15,13.
            tri[0] = spriteMesh.vertices.Count;
            tri[1] = spriteMesh.vertices.Count + 2;
            tri[2] = spriteMesh.vertices.Count + 1;

            tri[3] = spriteMesh.vertices.Count + 2;
            tri[4] = spriteMesh.vertices.Count + 3;
            tri[5] = spriteMesh.vertices.Count + 1;
        }
        else
        {
            tri[0] = spriteMesh.currentVert;
            tri[1] = spriteMesh.currentVert + 2;
            tri[2] = spriteMesh.currentVert + 1;

            tri[3] = spriteMesh.currentVert + 2;
            tri[4] = spriteMesh.currentVert + 3;
            tri[5] = spriteMesh.currentVert + 1;
        }


        normals[0] = -Vector3.forward;
        normals[1] = -Vector3.forward;
        normals[2] = -Vector3.forward;
        normals[3] = -Vector3.forward;
        
        // Each flip combination selects one of the Frame's four UV sets; with both flags false the
        // plain set is used.
        if (flipX && !flipY)
        {
            uv[0] = texObj.uv0FlipX; 
            uv[1] = texObj.uv1FlipX; 
            uv[2] = texObj.uv2FlipX; 
            uv[3] = texObj.uv3FlipX; 
        }
        else if (!flipX && flipY)
        {
            uv[0] = texObj.uv0FlipY; 
            uv[1] = texObj.uv1FlipY; 
            uv[2] = texObj.uv2FlipY; 
            uv[3] = texObj.uv3FlipY; 
        }
        else if (flipX && flipY)
        {
            uv[0] = texObj.uv0FlipXY; 
            uv[1] = texObj.uv1FlipXY; 
            uv[2] = texObj.uv2FlipXY; 
            uv[3] = texObj.uv3FlipXY;
        }
        else
        {
            uv[0] = texObj.uv0; 
            uv[1] = texObj.uv1; 
            uv[2] = texObj.uv2; 
            uv[3] = texObj.uv3; 
        }

        // The tint's alpha is discarded, because w is overwritten with fog on the next line.
        tangents[0] = tangents[1] = tangents[2] = tangents[3] = (Vector4)cor;
        tangents[0].w = tangents[1].w = tangents[2].w = tangents[3].w = fog;

        if (RenderList)
        {
            // List mode grows the lists and never advances currentVert or currentIndex.
            spriteMesh.vertices.AddRange(v);
            spriteMesh.tangents.AddRange(tangents);
            spriteMesh.indices.AddRange(tri);
            spriteMesh.colors.AddRange(color);
            spriteMesh.normals.AddRange(normals);
            spriteMesh.uvs.AddRange(uv);
        }
        else //Array
        {
            // Array mode writes at the current counters with no capacity check here, so writing
            // past the end of spriteMesh's arrays throws IndexOutOfRangeException.
            spriteMesh.vertices2[spriteMesh.currentVert] = v[0];
            spriteMesh.vertices2[spriteMesh.currentVert + 1] = v[1];
            spriteMesh.vertices2[spriteMesh.currentVert + 2] = v[2];
            spriteMesh.vertices2[spriteMesh.currentVert + 3] = v[3];

            spriteMesh.tangents2[spriteMesh.currentVert] = tangents[0];
            spriteMesh.tangents2[spriteMesh.currentVert + 1] = tangents[1];
            spriteMesh.tangents2[spriteMesh.currentVert + 2] = tangents[2];
            spriteMesh.tangents2[spriteMesh.currentVert + 3] = tangents[3];

            spriteMesh.colors2[spriteMesh.currentVert] = color[0];
            spriteMesh.colors2[spriteMesh.currentVert + 1] = color[1];
            spriteMesh.colors2[spriteMesh.currentVert + 2] = color[2];
            spriteMesh.colors2[spriteMesh.currentVert + 3] = color[3];

            spriteMesh.normals2[spriteMesh.currentVert] = normals[0];
            spriteMesh.normals2[spriteMesh.currentVert + 1] = normals[1];
            spriteMesh.normals2[spriteMesh.currentVert + 2] = normals[2];
            spriteMesh.normals2[spriteMesh.currentVert + 3] = normals[3];

            spriteMesh.uvs2[spriteMesh.currentVert] = uv[0];
            spriteMesh.uvs2[spriteMesh.currentVert + 1] = uv[1];
            spriteMesh.uvs2[spriteMesh.currentVert + 2] = uv[2];
            spriteMesh.uvs2[spriteMesh.currentVert + 3] = uv[3];

            spriteMesh.indices2[spriteMesh.currentIndex] = tri[0];
            spriteMesh.indices2[spriteMesh.currentIndex + 1] = tri[1];
            spriteMesh.indices2[spriteMesh.currentIndex + 2] = tri[2];
            spriteMesh.indices2[spriteMesh.currentIndex + 3] = tri[3];
            spriteMesh.indices2[spriteMesh.currentIndex + 4] = tri[4];
            spriteMesh.indices2[spriteMesh.currentIndex + 5] = tri[5];

            // Advances by one quad: 4 vertices and 6 indices.
            spriteMesh.currentVert += 4;
            spriteMesh.currentIndex += 6;
        }
    }

    /// <summary>
    /// Same layout as DrawRect, but the frame name is required and the vertex colour is cor itself,
    /// so cor reaches both the colours and the tangents.
    /// </summary>
    public void DrawSprite(float x, float y, float width, float height, Color cor, string name, float offset = 0, float fog = 1.0f, bool flipX = false, bool flipY = false)
    {
        Frame texObj = spriteMan.GetFrame(name);

        if (texObj == null)
        {
            Debug.LogError("Textura Não Encontrada no Atlas: " +name);
            return;
        }
        float x1 = x;
        float y1 = y;

        float x2 = x + width;
        float y2 = y;

        float x3 = x;
        float y3 = y + height;

        float x4 = x + width;
        float y4 = y + height;


        v[0].x = x1;
        v[0].y = y1;
        v[0].z = offset;
        v[1].x = x2;
        v[1].y = y2;
        v[1].z = offset;
        v[2].x = x3;
        v[2].y = y3;
        v[2].z = offset;
        v[3].x = x4;
        v[3].y = y4;
        v[3].z = offset;
        // Unlike DrawRect and Render, the vertex colour here is the caller's colour rather than
        // the atlas colour.
        color[0] = color[1] = color[2] = color[3] = cor;
        
        if (RenderList)
        {
            tri[0] = spriteMesh.vertices.Count;
            tri[1] = spriteMesh.vertices.Count + 2;
            tri[2] = spriteMesh.vertices.Count + 1;

            tri[3] = spriteMesh.vertices.Count + 2;
            tri[4] = spriteMesh.vertices.Count + 3;
            tri[5] = spriteMesh.vertices.Count + 1;
        }
        else
        {
            tri[0] = spriteMesh.currentVert;
            tri[1] = spriteMesh.currentVert + 2;
            tri[2] = spriteMesh.currentVert + 1;

            tri[3] = spriteMesh.currentVert + 2;
            tri[4] = spriteMesh.currentVert + 3;
            tri[5] = spriteMesh.currentVert + 1;
        }


        normals[0] = -Vector3.forward;
        normals[1] = -Vector3.forward;
        normals[2] = -Vector3.forward;
        normals[3] = -Vector3.forward;

        if (flipX && !flipY)
        {
            uv[0] = texObj.uv0FlipX;
            uv[1] = texObj.uv1FlipX;
            uv[2] = texObj.uv2FlipX;
            uv[3] = texObj.uv3FlipX;
        }
        else if (!flipX && flipY)
        {
            uv[0] = texObj.uv0FlipY;
            uv[1] = texObj.uv1FlipY;
            uv[2] = texObj.uv2FlipY;
            uv[3] = texObj.uv3FlipY;
        }
        else if (flipX && flipY)
        {
            uv[0] = texObj.uv0FlipXY;
            uv[1] = texObj.uv1FlipXY;
            uv[2] = texObj.uv2FlipXY;
            uv[3] = texObj.uv3FlipXY;
        }
        else
        {
            uv[0] = texObj.uv0;
            uv[1] = texObj.uv1;
            uv[2] = texObj.uv2;
            uv[3] = texObj.uv3;
        }

        tangents[0] = tangents[1] = tangents[2] = tangents[3] = (Vector4)cor;
        tangents[0].w = tangents[1].w = tangents[2].w = tangents[3].w = fog;

        if (RenderList)
        {
            spriteMesh.vertices.AddRange(v);
            spriteMesh.tangents.AddRange(tangents);
            spriteMesh.indices.AddRange(tri);
            spriteMesh.colors.AddRange(color);
            spriteMesh.normals.AddRange(normals);
            spriteMesh.uvs.AddRange(uv);
        }
        else //Array
        {
            spriteMesh.vertices2[spriteMesh.currentVert] = v[0];
            spriteMesh.vertices2[spriteMesh.currentVert + 1] = v[1];
            spriteMesh.vertices2[spriteMesh.currentVert + 2] = v[2];
            spriteMesh.vertices2[spriteMesh.currentVert + 3] = v[3];

            spriteMesh.tangents2[spriteMesh.currentVert] = tangents[0];
            spriteMesh.tangents2[spriteMesh.currentVert + 1] = tangents[1];
            spriteMesh.tangents2[spriteMesh.currentVert + 2] = tangents[2];
            spriteMesh.tangents2[spriteMesh.currentVert + 3] = tangents[3];

            spriteMesh.colors2[spriteMesh.currentVert] = color[0];
            spriteMesh.colors2[spriteMesh.currentVert + 1] = color[1];
            spriteMesh.colors2[spriteMesh.currentVert + 2] = color[2];
            spriteMesh.colors2[spriteMesh.currentVert + 3] = color[3];

            spriteMesh.normals2[spriteMesh.currentVert] = normals[0];
            spriteMesh.normals2[spriteMesh.currentVert + 1] = normals[1];
            spriteMesh.normals2[spriteMesh.currentVert + 2] = normals[2];
            spriteMesh.normals2[spriteMesh.currentVert + 3] = normals[3];

            spriteMesh.uvs2[spriteMesh.currentVert] = uv[0];
            spriteMesh.uvs2[spriteMesh.currentVert + 1] = uv[1];
            spriteMesh.uvs2[spriteMesh.currentVert + 2] = uv[2];
            spriteMesh.uvs2[spriteMesh.currentVert + 3] = uv[3];

            spriteMesh.indices2[spriteMesh.currentIndex] = tri[0];
            spriteMesh.indices2[spriteMesh.currentIndex + 1] = tri[1];
            spriteMesh.indices2[spriteMesh.currentIndex + 2] = tri[2];
            spriteMesh.indices2[spriteMesh.currentIndex + 3] = tri[3];
            spriteMesh.indices2[spriteMesh.currentIndex + 4] = tri[4];
            spriteMesh.indices2[spriteMesh.currentIndex + 5] = tri[5];

            spriteMesh.currentVert += 4;
            spriteMesh.currentIndex += 6;
        }
    }

    /// <summary>
    /// Appends a quad with arbitrary corners given in loop order p1→p2→p3→p4. They are stored as
    /// v0=p1, v1=p4, v2=p2 and v3=p3, so the triangles are (p1,p2,p4) and (p2,p3,p4), split along
    /// the p2–p4 diagonal. For example, (0,0), (0,1), (1,1), (1,0) yields the same vertex layout as
    /// DrawRect for a unit square.
    /// </summary>
    public void DrawPolygon(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, Color cor, float offset = 0, float fog = 1.0f, string customTexture = null, bool flipX = false, bool flipY = false)
    {
        Frame texObj = spriteMan.GetFrame(customTexture == null ?  "white.png": customTexture);

        if (texObj == null)
        {
            Debug.LogError("Textura Não Encontrada no Atlas: " + customTexture);
            return;
        }
        // The reordering also fixes the UV pairing: uv0 goes to p1, uv1 to p4, uv2 to p2 and uv3
        // to p3.
        v[0].x = x1;
        v[0].y = y1;
        v[0].z = offset;

        v[1].x = x4;
        v[1].y = y4;
        v[1].z = offset;

        v[2].x = x2;
        v[2].y = y2;
        v[2].z = offset;

        v[3].x = x3;
        v[3].y = y3;
        v[3].z = offset;

        color[0] = color[1] = color[2] = color[3] = cor;

        if (RenderList)
        {
            tri[0] = spriteMesh.vertices.Count;
            tri[1] = spriteMesh.vertices.Count + 2;
            tri[2] = spriteMesh.vertices.Count + 1;

            tri[3] = spriteMesh.vertices.Count + 2;
            tri[4] = spriteMesh.vertices.Count + 3;
            tri[5] = spriteMesh.vertices.Count + 1;
        }
        else
        {
            tri[0] = spriteMesh.currentVert;
            tri[1] = spriteMesh.currentVert + 2;
            tri[2] = spriteMesh.currentVert + 1;

            tri[3] = spriteMesh.currentVert + 2;
            tri[4] = spriteMesh.currentVert + 3;
            tri[5] = spriteMesh.currentVert + 1;
        }


        normals[0] = -Vector3.forward;
        normals[1] = -Vector3.forward;
        normals[2] = -Vector3.forward;
        normals[3] = -Vector3.forward;
        if (flipX && !flipY)
        {
            uv[0] = texObj.uv0FlipX;
            uv[1] = texObj.uv1FlipX;
            uv[2] = texObj.uv2FlipX;
            uv[3] = texObj.uv3FlipX;
        }
        else if (!flipX && flipY)
        {
            uv[0] = texObj.uv0FlipY;
            uv[1] = texObj.uv1FlipY;
            uv[2] = texObj.uv2FlipY;
            uv[3] = texObj.uv3FlipY;
        }
        else if (flipX && flipY)
        {
            uv[0] = texObj.uv0FlipXY;
            uv[1] = texObj.uv1FlipXY;
            uv[2] = texObj.uv2FlipXY;
            uv[3] = texObj.uv3FlipXY;
        }
        else
        {
            uv[0] = texObj.uv0;
            uv[1] = texObj.uv1;
            uv[2] = texObj.uv2;
            uv[3] = texObj.uv3;
        }

        tangents[0] = tangents[1] = tangents[2] = tangents[3] = (Vector4)cor;
        tangents[0].w = tangents[1].w = tangents[2].w = tangents[3].w = fog;

        if (RenderList)
        {
            spriteMesh.vertices.AddRange(v);
            spriteMesh.tangents.AddRange(tangents);
            spriteMesh.indices.AddRange(tri);
            spriteMesh.colors.AddRange(color);
            spriteMesh.normals.AddRange(normals);
            spriteMesh.uvs.AddRange(uv);
        }
        else //Array
        {
            spriteMesh.vertices2[spriteMesh.currentVert] = v[0];
            spriteMesh.vertices2[spriteMesh.currentVert + 1] = v[1];
            spriteMesh.vertices2[spriteMesh.currentVert + 2] = v[2];
            spriteMesh.vertices2[spriteMesh.currentVert + 3] = v[3];

            spriteMesh.tangents2[spriteMesh.currentVert] = tangents[0];
            spriteMesh.tangents2[spriteMesh.currentVert + 1] = tangents[1];
            spriteMesh.tangents2[spriteMesh.currentVert + 2] = tangents[2];
            spriteMesh.tangents2[spriteMesh.currentVert + 3] = tangents[3];

            spriteMesh.colors2[spriteMesh.currentVert] = color[0];
            spriteMesh.colors2[spriteMesh.currentVert + 1] = color[1];
            spriteMesh.colors2[spriteMesh.currentVert + 2] = color[2];
            spriteMesh.colors2[spriteMesh.currentVert + 3] = color[3];

            spriteMesh.normals2[spriteMesh.currentVert] = normals[0];
            spriteMesh.normals2[spriteMesh.currentVert + 1] = normals[1];
            spriteMesh.normals2[spriteMesh.currentVert + 2] = normals[2];
            spriteMesh.normals2[spriteMesh.currentVert + 3] = normals[3];

            spriteMesh.uvs2[spriteMesh.currentVert] = uv[0];
            spriteMesh.uvs2[spriteMesh.currentVert + 1] = uv[1];
            spriteMesh.uvs2[spriteMesh.currentVert + 2] = uv[2];
            spriteMesh.uvs2[spriteMesh.currentVert + 3] = uv[3];

            spriteMesh.indices2[spriteMesh.currentIndex] = tri[0];
            spriteMesh.indices2[spriteMesh.currentIndex + 1] = tri[1];
            spriteMesh.indices2[spriteMesh.currentIndex + 2] = tri[2];
            spriteMesh.indices2[spriteMesh.currentIndex + 3] = tri[3];
            spriteMesh.indices2[spriteMesh.currentIndex + 4] = tri[4];
            spriteMesh.indices2[spriteMesh.currentIndex + 5] = tri[5];

            spriteMesh.currentVert += 4;
            spriteMesh.currentIndex += 6;
        }
    }




    /// <summary>
    /// Draws a frame at its pixel size, rotated about the pivot (x, y) and then scaled. It places
    /// the result at worldX/worldY when relative is true, or at the pivot itself when it is false.
    /// Vertex colours come from the atlas, and colorTint, alpha included, goes into the tangents.
    /// Fog is not written here.
    /// </summary>
    public void Render(string name, float worldX, float worldY, float layer, float x, float y, float scaleX, float scaleY, float angle, Color colorTint, bool flipX = false, bool flipY = false, bool relative = true, bool centerOnX = false, bool centerOnY = false)
	{

        Frame frame = spriteMan.GetFrame(name);

        if (frame == null)
        {
            Debug.LogError("Textura Não Encontrada no Atlas: " + name);
            return;
        }

        
		// Centring replaces the caller's x rather than adding to it, so in non-relative mode the
		// half width also becomes the translation.
		if (centerOnX)
		{

			x = frame.width * 0.5f;
		}

		if (centerOnY)
		{
			y = frame.height * 0.5f;

		}

		// Depth comes from the layer, not from any offset argument.
		float z = layer * ZLayerOffset;
		
        // Mathf.Cos and Mathf.Sin take radians.
        float c = Mathf.Cos(angle);
        float s = Mathf.Sin(angle);

        // set remaining parameter defaults
        float dx1 = 0, dy1 = 0;

        float dx2 = frame.width, dy2 = 0;

        float dx3 = 0, dy3 = frame.height;

		float dx4 = frame.width, dy4 = frame.height;

		// Moves the corners so the pivot sits at the origin. For a 32x16 frame centred on both
		// axes, x=16 and y=8, so the corners become (-16,-8), (16,-8), (-16,8) and (16,8).
		dx1 -= x;
		dx2 -= x;
		dx3 -= x;
		dx4 -= x;

		dy1 -= y;
		dy2 -= y;
		dy3 -= y;
		dy4 -= y;


        // perform some math to establish rotation
        float tempdx = dx1;

        // Standard 2D rotation; tempdx keeps the original dx because dx is overwritten before dy
        // is computed. With angle π/2, c=0 and s=1, so (-16,-8) becomes (8,-16).
        dx1 = c * dx1 - s * dy1;
        dy1 = s * tempdx + c * dy1;

        tempdx = dx2;

        dx2 = c * dx2 - s * dy2;
        dy2 = s * tempdx + c * dy2;

        tempdx = dx3;

        dx3 = c * dx3 - s * dy3;
        dy3 = s * tempdx + c * dy3;

        tempdx = dx4;

        dx4 = c * dx4 - s * dy4;
        dy4 = s * tempdx + c * dy4;

		// Cache
        float sx1 = dx1, sy1 = dy1;
        float sx2 = dx2, sy2 = dy2;
        float sx3 = dx3, sy3 = dy3;
        float sx4 = dx4, sy4 = dy4;


		// Scaling comes after rotation and works along world axes. With unequal scaleX and scaleY,
		// a rotated sprite is stretched along X and Y rather than along its own sides. With scale
		// 2, (8,-16) becomes (16,-32), and worldX=100 then places it at x=116.
		sx1 *= scaleX;
		sx2 *= scaleX;
		sx3 *= scaleX;
		sx4 *= scaleX;

		sy1 *= scaleY;
		sy2 *= scaleY;
		sy3 *= scaleY;
		sy4 *= scaleY;

		if(relative)
		{
	        v[0].x = worldX + sx1;
	        v[0].y = worldY + sy1;
	        v[0].z = z;
	        v[1].x = worldX + sx2;
	        v[1].y = worldY + sy2;
	        v[1].z = z;
	        v[2].x = worldX + sx3;
	        v[2].y = worldY + sy3;
	        v[2].z = z;
	        v[3].x = worldX + sx4;
	        v[3].y = worldY + sy4;
			v[3].z = z;
		}
		else
		{

	        // Non-relative mode ignores worldX and worldY and translates by the pivot values,
	        // including any centring applied above.
	        v[0].x = x + sx1;
	        v[0].y = y + sy1;
	        v[0].z = z;
			
	        v[1].x = x + sx2;
	        v[1].y = y + sy2;
	        v[1].z = z;
			
	        v[2].x = x + sx3;
	        v[2].y = y + sy3;
	        v[2].z = z;
			
	        v[3].x = x + sx4;
	        v[3].y = y + sy4;
			v[3].z = z;

		}

        color[0] = color[1] = color[2] = color[3] = frame.GetAtlasColor(frame.AtlasID);


        if (RenderList)
        {
            tri[0] = spriteMesh.vertices.Count;
            tri[1] = spriteMesh.vertices.Count + 2;
            tri[2] = spriteMesh.vertices.Count + 1;

            tri[3] = spriteMesh.vertices.Count + 2;
            tri[4] = spriteMesh.vertices.Count + 3;
            tri[5] = spriteMesh.vertices.Count + 1;
        }
        else
        {
            tri[0] = spriteMesh.currentVert;
            tri[1] = spriteMesh.currentVert + 2;
            tri[2] = spriteMesh.currentVert + 1;

            tri[3] = spriteMesh.currentVert + 2;
            tri[4] = spriteMesh.currentVert + 3;
            tri[5] = spriteMesh.currentVert + 1;
        }


		
		normals[0] = -Vector3.forward;
		normals[1] = -Vector3.forward;
		normals[2] = -Vector3.forward;
		normals[3] = -Vector3.forward;
		
        if (flipX && !flipY)
        {
            uv[0] = frame.uv0FlipX;
            uv[1] = frame.uv1FlipX;
            uv[2] = frame.uv2FlipX;
            uv[3] = frame.uv3FlipX;
        }
        else if (!flipX && flipY)
        {
            uv[0] = frame.uv0FlipY;
            uv[1] = frame.uv1FlipY;
            uv[2] = frame.uv2FlipY;
            uv[3] = frame.uv3FlipY;
        }
        else if (flipX && flipY)
        {
            uv[0] = frame.uv0FlipXY;
            uv[1] = frame.uv1FlipXY;
            uv[2] = frame.uv2FlipXY;
            uv[3] = frame.uv3FlipXY;
        }
        else
        {
            uv[0] = frame.uv0;
            uv[1] = frame.uv1;
            uv[2] = frame.uv2;
            uv[3] = frame.uv3;
        }

        // The whole tint, alpha included, is stored, leaving the alpha in w.
        tangents[0] = tangents[1] = tangents[2] = tangents[3] = (Vector4)colorTint;

        if (RenderList)
        {
            spriteMesh.vertices.AddRange(v);
            spriteMesh.tangents.AddRange(tangents);
            spriteMesh.indices.AddRange(tri);
            spriteMesh.colors.AddRange(color);
            spriteMesh.normals.AddRange(normals);
            spriteMesh.uvs.AddRange(uv);
        }
        else //Array
        {
            spriteMesh.vertices2[spriteMesh.currentVert] = v[0];
            spriteMesh.vertices2[spriteMesh.currentVert + 1] = v[1];
            spriteMesh.vertices2[spriteMesh.currentVert + 2] = v[2];
            spriteMesh.vertices2[spriteMesh.currentVert + 3] = v[3];

            spriteMesh.tangents2[spriteMesh.currentVert] = tangents[0];
            spriteMesh.tangents2[spriteMesh.currentVert + 1] = tangents[1];
            spriteMesh.tangents2[spriteMesh.currentVert + 2] = tangents[2];
            spriteMesh.tangents2[spriteMesh.currentVert + 3] = tangents[3];

            spriteMesh.colors2[spriteMesh.currentVert] = color[0];
            spriteMesh.colors2[spriteMesh.currentVert + 1] = color[1];
            spriteMesh.colors2[spriteMesh.currentVert + 2] = color[2];
            spriteMesh.colors2[spriteMesh.currentVert + 3] = color[3];

            spriteMesh.normals2[spriteMesh.currentVert] = normals[0];
            spriteMesh.normals2[spriteMesh.currentVert + 1] = normals[1];
            spriteMesh.normals2[spriteMesh.currentVert + 2] = normals[2];
            spriteMesh.normals2[spriteMesh.currentVert + 3] = normals[3];

            spriteMesh.uvs2[spriteMesh.currentVert] = uv[0];
            spriteMesh.uvs2[spriteMesh.currentVert + 1] = uv[1];
            spriteMesh.uvs2[spriteMesh.currentVert + 2] = uv[2];
            spriteMesh.uvs2[spriteMesh.currentVert + 3] = uv[3];

            spriteMesh.indices2[spriteMesh.currentIndex] = tri[0];
            spriteMesh.indices2[spriteMesh.currentIndex + 1] = tri[1];
            spriteMesh.indices2[spriteMesh.currentIndex + 2] = tri[2];
            spriteMesh.indices2[spriteMesh.currentIndex + 3] = tri[3];
            spriteMesh.indices2[spriteMesh.currentIndex + 4] = tri[4];
            spriteMesh.indices2[spriteMesh.currentIndex + 5] = tri[5];

            spriteMesh.currentVert += 4;
            spriteMesh.currentIndex += 6;
        }
    }
}

/// <summary>
/// Read by SetupMaterial to pick the shader. Only ShaderTransparentShadowNormalmap makes
/// LoadNormalmaps load and bind normal maps.
/// </summary>
public enum ShaderMode
{
    ShaderDefault,
    ShaderWindow,
    ShaderTransparentShadow,
    ShaderTransparentShadowNormalmap
}

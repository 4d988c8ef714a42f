using UnityEngine;

/// <summary>
/// Draws the scene, then overlays cam's render texture through the blend material.
/// </summary>
[RequireComponent(typeof(Camera))]
public class BlitEffect : MonoBehaviour
{
	public Camera cam = null;
	Material mat;

	void OnPreRender()	// This is called before this MonoBehaviour's attached camera starts rendering.
	{
		// cam must be assigned in the inspector, or this throws every frame.
		cam.Render();	// Do a manual render of this camera since the camera that has this MonoBehaviour attached will not reset the targetTexture until after it finishes rendering
	}

	void Awake()	// Awake is called when the script instance is being loaded.
	{
		// Shader.Find returns null when the shader is absent from the build.
		mat = new Material(Shader.Find("DP/BlendPostProcess"));
	}

	/// <summary>
	/// OnRenderImage is called after all rendering is complete to render image.
	/// </summary>
	/// <param name="source">The source RenderTexture.</param>
	/// <param name="destination">The destination RenderTexture.</param>
	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		// The first blit copies the scene so the second one, through mat, can blend cam's texture
		// on top.
		Graphics.Blit( source, destination );
		Graphics.Blit(cam.targetTexture, destination, mat);
	}
}

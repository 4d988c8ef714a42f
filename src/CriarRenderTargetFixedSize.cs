using UnityEngine;

/// <summary>
/// Renders the camera into a fixed 320x180 texture.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CriarRenderTargetFixedSize : MonoBehaviour
{
	private RenderTexture rt;

	// Dimensions to scale the texture pixels to, do consider that it doesn't directly "upsample" the image, it'll simply cut off empty space if any
	private int TargetWidth = 320;
	private int TargetHeight = 180;

	void Start()
	{
		rt = new RenderTexture(TargetWidth, TargetHeight, 0, RenderTextureFormat.ARGB32);
		rt.isPowerOfTwo = false;
		rt.generateMips = false;
		rt.useMipMap = false;
		// Point filtering keeps pixels hard-edged when the small texture is drawn enlarged.
		rt.filterMode = FilterMode.Point;
		camera.targetTexture = rt;
	}
}

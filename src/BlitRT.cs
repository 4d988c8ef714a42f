using UnityEngine;
using System.IO;

/// <summary>
/// Feeds cam's render texture to the child "Cam1Mesh" and saves screenshots on F1 and F2.
/// </summary>
public class BlitRT : MonoBehaviour
{
	// Dimensions to scale the texture pixels to, do consider that it doesn't directly "upsample" the image, it'll simply cut off empty space if any
	private int TargetWidth = 320;
	private int TargetHeight = 180;

	public Camera cam = null;

	Material mat;
	MeshRenderer mr1;


	void OnPreRender()
	{
		cam.Render();
		// Reassigned every frame so the mesh follows a target texture swapped at runtime.
		mr1.sharedMaterial.mainTexture = cam.targetTexture;
	}

	// The screen can be read only while rendering, so F2 is taken once this camera has drawn.
	void OnPostRender()
	{
		if (Input.GetKeyDown(KeyCode.F2))
		{
			var screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			var imgAsPng = screenshot.EncodeToPNG();
			Destroy(screenshot);
			string path = "test2.png";
			File.WriteAllBytes(path, imgAsPng);
			Debug.Log(string.Format("Took screenshot to: {0}", path));
		}
	}


	void Update()
	{
		if (Input.GetKeyDown(KeyCode.F1))
		{
			// F1 captures cam's low-resolution 320x180 target; F2 captures the screen.
			var screenshot = new Texture2D(TargetWidth, TargetHeight, TextureFormat.RGB24, false);
			cam.Render();
			// ReadPixels reads from the active render texture, so the target is bound only while
			// reading.
			RenderTexture.active = cam.targetTexture;
			screenshot.ReadPixels(new Rect(0, 0, TargetWidth, TargetHeight), 0, 0);
			RenderTexture.active = null;
			var imgAsPng = screenshot.EncodeToPNG();
			Destroy(screenshot);
			string path = "test.png";
			File.WriteAllBytes(path, imgAsPng);
			Debug.Log(string.Format("Took screenshot to: {0}", path));
		}
	}

	void Awake()
	{
		// Throws unless a child named "Cam1Mesh" with a MeshRenderer exists.
		mr1 = transform.Find("Cam1Mesh").GetComponent<MeshRenderer>();
		mr1.sharedMaterial.mainTexture = cam.targetTexture;
	}

}

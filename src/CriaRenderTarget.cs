/*
 * Makes the camera render into a RenderTexture the size of the screen divided by Reduction, and
 * each frame replaces that texture when the screen size changes.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CriaRenderTarget : MonoBehaviour
{
	private RenderTexture rt;

	// Used for detecting size changes since screen.width/height is not an event based method
	private int lastWidth;
	private int lastHeight;

	/// <summary>
	/// Divisor for both sides: 2 would turn 1920x1080 into 960x540, integer division dropping any
	/// remainder.
	/// </summary>
	private int Reduction = 1;

	void Awake()
	{
		rt = new RenderTexture(Screen.width/Reduction, Screen.height/Reduction, 0);
		rt.isPowerOfTwo = false;
		camera.targetTexture = rt;


		lastWidth = Screen.width;
		lastHeight = Screen.height;
	}

	void Update()
	{
		int currWidth = Screen.width;
		int currHeight = Screen.height;

		if ( currWidth != lastWidth || currHeight != lastHeight )
		{
			// update RenderTexture
			Destroy(rt);
			rt = new RenderTexture(Screen.width / Reduction, Screen.height / Reduction, 0);
			rt.isPowerOfTwo = false;
			camera.targetTexture = rt;
		}

		lastWidth = currWidth;
		lastHeight = currHeight;
	}
}

/*
 * Around each render of this camera, calls SetupBatch before and ClearBatch after on every
 * registered SpriteBatch whose layer the camera's culling mask includes.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Camera))]
[AddComponentMenu("DP/Camera - Setup batches")]
public class BuildBatches : MonoBehaviour
{
	List<SpriteBatch> batch = new List<SpriteBatch>();

	public static bool IsInLayerMask(GameObject obj, LayerMask mask)
	{
		// Layer 5 checks bit 5, of value 32, of the mask.
		return ((mask.value & (1<<obj.layer)) > 0);
	}

	public void AddBatch(SpriteBatch sb)
	{
		// No duplicate check: a batch added twice is set up and cleared twice.
		batch.Add(sb);
	}

	void OnPreRender()
	{
		foreach (var b in batch)
		{
			if (IsInLayerMask(b.gameObject, gameObject.camera.cullingMask))
				b.SetupBatch();
		}
	}

	void OnPostRender()
	{
		foreach (var b in batch)
		{
			if (IsInLayerMask(b.gameObject, gameObject.camera.cullingMask))
				b.ClearBatch();
		}
	}
}

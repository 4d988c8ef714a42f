/*
 * At Start, gives the entity a PixelMask built from the texture and offsets; with no texture
 * assigned, the entity's mask is left unchanged.
 */
using UnityEngine;

[RequireComponent (typeof (DPEntity))]
public class SetMask : MonoBehaviour {

    private PixelMask mask;
    public Texture2D maskTexture;
    public int MaskOffsetX = 0;
    public int MaskOffsetY = 0;
	// Use this for initialization
	void Start () {
        DPEntity dPEntity = GetComponent<DPEntity>();
        if (dPEntity != null && maskTexture != null)
        {
            dPEntity.mask = mask = new PixelMask(maskTexture, MaskOffsetX,MaskOffsetY);
        }
	}
}

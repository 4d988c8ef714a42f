using UnityEngine;

public class PlayerInvertSprite : MonoBehaviour {
	
	private PlatformController pc;
	Vector3 sLeft = new Vector3(-1, 1, 1);
	Vector3 sRight = new Vector3(1, 1, 1);
	
	// Use this for initialization
	void Start () {
		pc = GetComponentInParent<PlatformController>();
	}
	
	// Update is called once per frame
	void Update () {

		// Any facing value other than FACING_EAST shows the sprite mirrored.
		if (pc.FACING_DIR == PlatformController.FACING_EAST)
			transform.localScale = sRight;
		else
			transform.localScale = sLeft;
		
	}
}

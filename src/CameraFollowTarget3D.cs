/*
 * In LateUpdate, moves toward Offset taken in the target's local space at Damping units per
 * second, and slerps the rotation to look at the target using the target's up. Target must be set
 * before the first frame.
 */
using UnityEngine;

public class CameraFollowTarget3D : MonoBehaviour {

	public Transform Target;
	public Vector3 Offset = new Vector3(0,2,-10);
	public float Damping = 5;
	public float RotationDamping = 10f;

	void LateUpdate() {
		
		var wantedPosition = Target.TransformPoint(Offset);
		transform.position = Vector3.MoveTowards (transform.position, wantedPosition,Time.deltaTime * Damping);

		var wantedRotation = Quaternion.LookRotation(Target.position - transform.position, Target.up);
		transform.rotation = Quaternion.Slerp (transform.rotation, wantedRotation, Time.deltaTime * RotationDamping);
		
	}
}

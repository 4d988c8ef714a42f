/*
 * Moves this entity toward a target along a waypoint list from DPEngine.pathFind, one waypoint at
 * a time. GoTo decides whether to ask for a new path, and GetNewPath stores it and drops its first
 * point. One of the UpdatePath overloads then has to run each frame to use up waypoints: the first
 * moves the entity itself, the second only reports a unit direction. Both set ReachedTarget and
 * clear the path once it is empty.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[RequireComponent(typeof(DPEntity))]
[AddComponentMenu("DP/DP Pathfinder")]
public class DPPathfinder : MonoBehaviour
{
	public Vector2 MovingSpeed = new Vector2(50, 50);
	/// <summary>
	/// Waypoints still to visit; null means no active path, which is what lets a plain GoTo call
	/// request one.
	/// </summary>
	private LinkedList<Vector3> path;

	public float Radius = 4f;
	public bool ReachedTarget;

	public float ResetInterval = 0.5f;
	float ResetTimer;

	public void GoTo(DPEntity e, bool resetCurrentPath = false, bool ResetNow = false)
	{
		if(e == null)
			return;
		
		GoTo(e.centerX, e.centerY, resetCurrentPath, ResetNow);
	}

	public void GoTo(float targetX, float targetY, bool resetCurrentPath = false, bool ResetNow = false)
	{
		if(DPEngine.pathFind == null)
			return;

		// The timer advances on every call. With resetCurrentPath, ResetInterval 0.5 and GoTo
		// called each frame, the path is rebuilt about twice a second, and subtracting the
		// interval keeps the leftover time.
		ResetTimer += Time.deltaTime;
		
		if(ResetNow)
		{
			GetNewPath( targetX, targetY );
		}
		else if(resetCurrentPath)
		{
			if(ResetTimer > ResetInterval)
			{
				ResetTimer -= ResetInterval;

				GetNewPath( targetX, targetY );
			}
		}
		else if(path == null)
		{
			GetNewPath( targetX, targetY );
		}
	}

	private void GetNewPath(float targetX, float targetY)
	{
		path = DPEngine.pathFind.GetPath( transform.position.x, transform.position.y, targetX, targetY, null, true );

		// The first waypoint is removed before following starts.
		if(path != null)
			path.RemoveFirst();

		ReachedTarget = false;
	}

	public void Stop()
	{
		ReachedTarget = false;
		path = null;
	}

	public void UpdatePath()
	{
		if(path != null && path.Count > 0)
		{
			ReachedTarget = false;

			Vector3 direction = path.First.Value - new Vector3( transform.position.x, transform.position.y, 0);

			// A waypoint closer than Radius counts as reached and is removed, but the direction
			// was already computed, so this frame still moves toward it.
			if(direction.magnitude < Radius)
			{
				path.RemoveFirst();
			}

			direction.Normalize();

			gameObject.GetComponent<DPEntity>().MoveBy( direction.x * MovingSpeed.x * Time.deltaTime, direction.y * MovingSpeed.y * Time.deltaTime, null, false );
		}

		if(path != null && path.Count < 1)
		{
			ReachedTarget = true;
			path = null;
		}
	}
	
	/// <summary>
	/// Uses the same waypoint handling as UpdatePath(), but writes the normalized direction into
	/// deslocamento (zero when there is no path) for the caller to apply, rather than moving the
	/// entity.
	/// </summary>
	public void UpdatePath(ref Vector3 deslocamento)
	{
		deslocamento.x = 0;
		deslocamento.y = 0;
		deslocamento.z = 0;

		if(path != null && path.Count > 0)
		{
			ReachedTarget = false;
			
			Vector3 direction = path.First.Value - new Vector3( transform.position.x, transform.position.y, 0);
			
			if(direction.magnitude < Radius)
			{
				path.RemoveFirst();
			}
			
			direction.Normalize();
			deslocamento.x = direction.x;
			deslocamento.y = direction.y;
			deslocamento.z = 0;
		}
		
		if(path != null && path.Count < 1)
		{
			ReachedTarget = true;
			path = null;
		}
	}
}

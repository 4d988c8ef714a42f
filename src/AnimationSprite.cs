using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Steps through frame names at rate frames per time unit; starts completed, so it stays still
/// until completed is cleared.
/// </summary>
public class AnimationSprite
{
	public string			name;
	public float			time;
	public float			rate;
	public bool				repeat;

	internal int			currentFrameIndex = 0;
	internal List<string>	frames = new List<string>();
	
	/// <summary>
	/// Carries any leftover time past a frame so playback speed does not drift.
	/// </summary>
	private float			timer = 0;

	public bool				completed = true;

	public AnimationSprite( string name, float time, bool repeat = true )
	{
		this.name = name;
		this.time = time;
		this.repeat = repeat;
	}
	
	public int NumOfFrames()
	{
		return frames.Count;
	}
	
	/// <summary>
	/// Add a frame to the AnimationSprite's frame list using the name of the frame
	/// </summary>
	internal void AddFrame( string frameName )
	{
		frames.Add(frameName);
	}

	/// <summary>
	/// Resets the timer.
	/// </summary>
	internal void ResetTimer()
	{
		timer = 0;
	}

	/// <summary>
	/// Update the AnimationSprite (changing frames)
	/// </summary>
	internal string Update()
	{
		// Both early returns throw when there are no frames.
		if( completed )
			return frames[currentFrameIndex];

		// A non-positive frame time would make the loop below endless, so it is caught here.
		if( time <= 0 )
			return frames[currentFrameIndex];

		// rate is never set in the constructor, so it stays 0 and time stops until it is set.
		timer += Time.deltaTime * rate;
		if( timer >= time )
		{
			// May step several frames when a long frame time covers more than one frame.
			while( timer > time )
			{
				timer -= time;
				currentFrameIndex ++;
				if ( currentFrameIndex == frames.Count )
				{
					if( repeat )
					{
						currentFrameIndex = 0;
					}
					else
					{
						// Non-repeating animations stop on their last frame.
						completed = true;
						currentFrameIndex = frames.Count-1;
						break;
					}
				}
			}
		}

		// return the frame name that the sprite should be using
		return frames[currentFrameIndex];
	}
}

/*
 * Holds one snapshot of a platform character's position, velocity, input flags, jump, wall-jump
 * and dash timers, and double-tap records as public fields, with no behavior of its own.
 */
using UnityEngine;



public class PlatformControllerState
{
    /// <summary>
    /// Only the constructor sets this.
    /// </summary>
    public float                TimeStamp;

        // Run 
    public int                  FACING_DIR;
    public Vector3              Position;
    public Vector2              Velocity;
    public Vector2              deltaMovement;
    public float _moveX;
    public float _moveY;
    public Vector3 lastPosition;
    // Controls

    public bool                 Crouched;
    public bool                 onGround;
    public bool                 onDash;
    public bool                 onJump;
    public bool                 onWallJump;
    public bool                 onStair;

    // Jumping

    public float                JumpTimer;
    public bool                 JumpCanAscent;
    public bool                 JumpAddImpulse;
    public int                  currentJump;
    public bool                 HitJumpButton;
    public bool                 HitDashButton;

    // Wall jumping

    public int                  walljumpDir;
    public float                wallJumpTimer;
    public bool                 walljumpCanAscent;

    // Dashing

    public float                dashTimer;
    public bool                 isAirDash;

    // Bugfix

    public bool                 pulou;
    public bool                 AtivaTolerancia;
    public float                TimerTolerancia;

    //Double Tap

    public bool tapped;

    public bool tapped2;

    public bool tapped3;

    public bool tapped4;

    public float lastPressedTime;

    public float lastPressedTime2;

    public float lastPressedTime3;

    public float lastPressedTime4;


    /// <summary>
    /// Only TimeStamp is set; every other field keeps its default. A new state is therefore not on
    /// the ground, has zero velocity and FACING_DIR 0, and starts all timers at zero.
    /// </summary>
    public PlatformControllerState( float time )
    {
        TimeStamp = time;
    }
}

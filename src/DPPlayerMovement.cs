/*
 * Keyboard-driven character controller that moves its DPEntity in whole units using collision-type
 * queries, in side view or, with useYMovement, top-down. Update only tracks double taps of left
 * and right. FixedUpdate turns held keys into a direction, then applies jump, wall jump, double
 * jump, dash, wall slide, stair and gravity rules to velocity. It integrates velocity into a
 * fractional displacement and walks the entity one unit at a time through CollideTypes checks,
 * climbing or descending small slopes and landing on solid or one-way ground. The flags it leaves
 * (onGround, jumped, onStair) drive the next step's choices.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[RequireComponent(typeof(DPEntity))]
[AddComponentMenu("DP/DP Player Movement")]
public class DPPlayerMovement : MonoBehaviour
{
	public bool useXMovement = true;
	public bool useYMovement = true;
	public bool useJump = true;
	public bool useDoubleJump = true;
	public bool useWallJump = true;
	public bool useStairJump = true;
	public bool useGravity = false;
	public bool useJumpAscentControl = true;
	public bool useDash = true;
	public bool useAirDash = true;
	public bool useWallSlide = true;

	public KeyCode UpKey = KeyCode.UpArrow;
	public KeyCode UpKeyAlt = KeyCode.W;
	public KeyCode DownKey = KeyCode.DownArrow;
	public KeyCode DownKeyAlt = KeyCode.S;
	public KeyCode LeftKey = KeyCode.LeftArrow;
	public KeyCode LeftKeyAlt = KeyCode.A;
	public KeyCode RightKey = KeyCode.RightArrow;
	public KeyCode RightKeyAlt = KeyCode.D;
	public KeyCode JumpKey = KeyCode.Space;
	public KeyCode JumpKeyAlt = KeyCode.X;
	public KeyCode DashKey = KeyCode.LeftShift;
	public KeyCode DashKeyAlt = KeyCode.C;

	/// <summary>
	/// West is -1 and east is 1, so FACING_DIR also serves as the horizontal sign in the dash push;
	/// north 0 and south 2 are only compared.
	/// </summary>
	public const int FACING_NORTH = 0;
	public const int FACING_EAST = 1;
	public const int FACING_SOUTH = 2;
	public const int FACING_WEST = -1;
	public int FACING_DIR = FACING_EAST;
	
	/// <summary>
	/// Collision type names passed to DPEntity.CollideTypes for each kind of test.
	/// </summary>
	public string[] collisionTypesWallJumpAndSlide = { "level" };
	public string[] collisionTypesStair = { "Stair" };
	public string[] collisionTypesSolid = { "level", "Slope0", "Slope1", "Slope2", "Slope3" };
	public string[] collisionTypesOneWayPlatform = { "OneWayPlatform" }; 
	/// <summary>
	/// Used only for the final check of what lies one unit below the entity.
	/// </summary>
	public string[] collisionTypesSolidPlusOneWay = { "level", "OneWayPlatform", "Slope0", "Slope1" };
	
	private bool onGround;
	public bool OnGround{ get{ return onGround; }}
    /// <summary>
    /// Largest drop, in units, that the entity follows down while walking; maxSlopeHeightToClimb is
    /// the largest rise it steps up.
    /// </summary>
    public int maxSlopeHeightToGround = 2;
	public int maxSlopeHeightToClimb = 2;
	
	[NonSerialized] private Vector2 velocity = new Vector2( 0, 0 );
	[NonSerialized] private Vector2 velocityLast = new Vector2( 0, 0 );
	/// <summary>
	/// Displacement for one step before it is rounded to whole units.
	/// </summary>
	[NonSerialized] private Vector2 deltaMovement = new Vector2( 0, 0 );
	/// <summary>
	/// Per-axis speed cap; during a dash the x cap is multiplied by dashMultiplier, e.g. 300 * 2.5
	/// = 750.
	/// </summary>
	public Vector2 maxVelocity = new Vector2( 300, 500 );							//always use x/y
	public Vector2 acceleration = new Vector2( 280, 280 );							//always use x/y 
	public Vector2 gravity = new Vector2( 0, -40 );									//always use x/y
	/// <summary>
	/// Fraction of velocity removed per physics step on an axis with no input: drag 0.1 turns 300
	/// into 270 on the ground, and dragAir applies in the air.
	/// </summary>
	public Vector2 drag = new Vector2( 0.1f, 0.1f );								//always use x/y 
	public Vector2 dragAir = new Vector2( 0.01f, 0.01f );							//always use x/y 
	/// <summary>
	/// Factor applied when input opposes the current velocity, e.g. 0.7 turns -200 into -140 before
	/// the new acceleration is added.
	/// </summary>
	public Vector2 directionChangeVelocity = new Vector2( 0.7f, 0.7f );				//always use x/y
	public float slopeVelocityReductionFactor = 0.9f;
    public Vector2 bounceCoefficient = new Vector2( 0.0f, 0.5f );					//always use x/y
	/// <summary>
	/// Any speed below this on an axis is snapped to 0.
	/// </summary>
	public float minSpeedToZero = 0.5f;

	// Jump
	public float jumpSpeed = 500;
	public float jumpImpulse = 4000;
	public float jumpImpulseTime = 0.5f;
	private bool onDash;
	public bool OnDash{ get{ return onDash; }}
	private bool onStair;
	public bool OnStair{ get{ return onStair; }}
	private bool jumped;
	public bool OnJump{ get{ return jumped; }}
	private bool doublejump;
	public bool OnDoubleJump{ get{ return doublejump; }}
	private float DoubleJumpTimer = 0;
	/// <summary>
	/// Time since a wall jump, gating the double jump the same way DoubleJumpTimer does after a
	/// normal jump.
	/// </summary>
	private float WallDoubleJumpTimer = 0;
	/// <summary>
	/// Set only on the step a ground jump starts, or by ResetJump; FixedUpdate's local of the same
	/// name is the jump-key press edge.
	/// </summary>
	internal bool startJump;
	/// <summary>
	/// 2 after jumping off a wall on the left, 1 off a wall on the right, 0 otherwise.
	/// </summary>
	private int walljump;
	public bool OnWallJump{ get{ return walljump != 0; }}
	private float holdJumpTimer;
	private float onDashTimer;
	private bool slidingWall;
	public bool OnWallSlide{ get{ return slidingWall; }}
	
	public float walljumpSpeed = 600;
	public float wallSideDrag = 0.5f;

	public float dashSpeed = 2000;
	public float dashTime = 0.5f;
	public float dashMultiplier = 2.5f;
	public float dashDoubleTapTime = 0.5f;
	/// <summary>
	/// Starts far in the past so the first press can never count as the second tap.
	/// </summary>
	private float lastPressedTime = -10000;
	private float lastPressedTime2 = -10000;
	private bool tapped = false;
	private bool tapped2 = false;
	private bool HitJumpButton = false;
	private bool HitDashButton = false;

	// Stair
	public float maxStairClimbSpeed = 50;
	public float maxStairJumpHorizontalFactor = 0.5f;
	public float maxStairJumpVerticalFactor = 1.0f;
	
	// Direction
	public int FacingDirection{ get{ return FACING_DIR; }}
	/// <summary>
	/// Sub-unit remainder carried between steps so that slow speeds still move the entity.
	/// </summary>
	private float _moveX = 0;
	private float _moveY = 0;

	DPEntity parent;

	/// <summary>
	/// Counter appended to the debug log messages.
	/// </summary>
	private static int num = 0;

	public Vector2 Velocity { get { return velocity; } set { velocity = value; } }
	public Vector2 VelocityLast { get { return velocityLast; } }

	/// <summary>
	/// Puts the controller into a just-jumped state without touching velocity, so a double jump
	/// opens after its 0.1 s delay.
	/// </summary>
	public void ResetJump()
	{
		holdJumpTimer = 0;
		jumped = true;
		doublejump = false;
		WallDoubleJumpTimer = 0;
		
		jumped = true;
		doublejump = false;
		walljump = 0;
		startJump = true;
		
		DoubleJumpTimer = 0;
	}

	bool CheckJumpKeyDown()
	{
		return Input.GetKeyDown(JumpKey) || Input.GetKeyDown(JumpKeyAlt);
	}

	bool CheckJumpKey()
	{
		return Input.GetKey(JumpKey) || Input.GetKey(JumpKeyAlt);
	}

	bool CheckJumpKeyUp()
	{
		return Input.GetKeyUp(JumpKey) || Input.GetKeyUp(JumpKeyAlt);
	}

	bool CheckDashKeyDown()
	{
		return Input.GetKeyDown(DashKey) || Input.GetKeyDown(DashKeyAlt);
	}

	bool CheckDashKey()
	{
		return Input.GetKey(DashKey) || Input.GetKey(DashKeyAlt);
	}

	bool CheckDashKeyUp()
	{
		return Input.GetKeyUp(DashKey) || Input.GetKeyUp(DashKeyAlt);
	}

	
	
	bool CheckUpKeyDown()
	{
		return Input.GetKeyDown(UpKey) || Input.GetKeyDown(UpKeyAlt);
	}
	
	bool CheckUpKey()
	{
		return Input.GetKey(UpKey) || Input.GetKey(UpKeyAlt);
	}
	
	bool CheckUpKeyUp()
	{
		return Input.GetKeyUp(UpKey) || Input.GetKeyUp(UpKeyAlt);
	}
	
	
	bool CheckDownKeyDown()
	{
		return Input.GetKeyDown(DownKey) || Input.GetKeyDown(DownKeyAlt);
	}
	
	bool CheckDownKey()
	{
		return Input.GetKey(DownKey) || Input.GetKey(DownKeyAlt);
	}
	
	bool CheckDownKeyUp()
	{
		return Input.GetKeyUp(DownKey) || Input.GetKeyUp(DownKeyAlt);
	}
	
	bool CheckLeftKeyDown()
	{
		return Input.GetKeyDown(LeftKey) || Input.GetKeyDown(LeftKeyAlt);
	}
	
	bool CheckLeftKey()
	{
		return Input.GetKey(LeftKey) || Input.GetKey(LeftKeyAlt);
	}
	
	bool CheckLeftKeyUp()
	{
		return Input.GetKeyUp(LeftKey) || Input.GetKeyUp(LeftKeyAlt);
	}
	
	
	bool CheckRightKeyDown()
	{
		return Input.GetKeyDown(RightKey) || Input.GetKeyDown(RightKeyAlt);
	}
	
	bool CheckRightKey()
	{
		return Input.GetKey(RightKey) || Input.GetKey(RightKeyAlt);
	}
	
	bool CheckRightKeyUp()
	{
		return Input.GetKeyUp(RightKey) || Input.GetKeyUp(RightKeyAlt);
	}
	
	/// <summary>
	/// Two presses of left within dashDoubleTapTime set tapped. For example, with 0.5 s, presses at
	/// 1.0 s and 1.3 s differ by 0.3 s. Releasing the key clears it, and so does a fixed step
	/// passing with no dash running.
	/// </summary>
	bool CheckDoubleTap(KeyCode key, KeyCode key2)
	{
		// A tap is kept until a physics step has had the chance to start its dash.
		if(!onDash && tapped && Time.time - lastPressedTime >= Time.fixedDeltaTime)
		{
			tapped = false;
		}
		
		bool press = Input.GetKeyDown(key) || Input.GetKeyDown(key2);
		
		if (press)
		{
			float timeSinceLastPress = Time.time - lastPressedTime;
			if (timeSinceLastPress < dashDoubleTapTime)
			{
				lastPressedTime = Time.time;
				tapped = true;
			}
			else
			{
				lastPressedTime = Time.time;
			}
		}
		
		bool up = Input.GetKeyUp(key) || Input.GetKeyUp(key2);

		if(up && tapped)
		{
			tapped = false;
		}
		
		return tapped;
	}

	/// <summary>
	/// Same logic as CheckDoubleTap for the right keys, with separate state so left and right taps
	/// do not interfere.
	/// </summary>
	bool CheckDoubleTap2(KeyCode key, KeyCode key2)
	{
		if(!onDash && tapped2 && Time.time - lastPressedTime2 >= Time.fixedDeltaTime)
		{
			tapped2 = false;
		}
		
		bool press = Input.GetKeyDown(key) || Input.GetKeyDown(key2);
		
		
		if (press)
		{
			float timeSinceLastPress = Time.time - lastPressedTime2;
			if (timeSinceLastPress < dashDoubleTapTime)
			{
				lastPressedTime2 = Time.time;
				tapped2 = true;
			}
			else
			{
				lastPressedTime2 = Time.time;
			}
		}
		
		bool up = Input.GetKeyUp(key) || Input.GetKeyUp(key2);

		if(up && tapped2)
		{
			tapped2 = false;
		}
		
		return tapped2;
	}

	/// <summary>
	/// Taps are read here because GetKeyDown is true only in the frame of the press, and a
	/// FixedUpdate may not run in that frame.
	/// </summary>
	void Update()
	{
		CheckDoubleTap(LeftKey, LeftKeyAlt);
		CheckDoubleTap2(RightKey, RightKeyAlt);
	}

	public void FixedUpdate()
	{
		if(parent == null)
		{
			parent = GetComponent<DPEntity>();
		}

		float directionX = 0;
		float directionY = 0;
		
		
		if(CheckLeftKey()){ directionX-=1; }
		if(CheckRightKey()){ directionX+=1; }
		if(CheckUpKey()){ directionY+=1; }
		if(CheckDownKey()){ directionY-=1; }
		// Press edge: true only on the first physics step the key is held, since HitDashButton
		// still holds the previous step's state.
		bool startDash = CheckDashKey()? HitDashButton == CheckDashKey()? false:true :false;
		HitDashButton = CheckDashKey();
		bool startJump = CheckJumpKey()? HitJumpButton == CheckJumpKey()? false:true :false;
		HitJumpButton = CheckJumpKey();
		
		if(useJump)
		{
			// Cleared every step so the field only reports a ground jump started in this step.
			this.startJump = false;
			
			if(useWallJump)
			{
				// Pressing toward a wall on the left as jump is pressed launches up and to the
				// right, away from it; the next block mirrors this for a wall on the right.
				if(directionX < 0 && startJump && parent.CollideTypes( collisionTypesWallJumpAndSlide, parent.x - 1, parent.y ) != null && walljump != 3)
				{
					Debug.Log( "wall jump L " + num++ );
					holdJumpTimer = 0;
					velocity.y = jumpSpeed;
					velocity.x = walljumpSpeed;
					walljump = 2;
					jumped = true;
					doublejump = false;
					WallDoubleJumpTimer = 0;
				}

				if(directionX > 0 && startJump && parent.CollideTypes( collisionTypesWallJumpAndSlide, parent.x + 1, parent.y ) != null && walljump != 3)
				{
					Debug.Log( "wall jump R " + num++ );
					holdJumpTimer = 0;
					velocity.y = jumpSpeed;
					velocity.x = -walljumpSpeed;
					walljump = 1;
					jumped = true;
					doublejump = false;
					WallDoubleJumpTimer = 0;
				}
			}
			
			if(useDoubleJump)
			{
				bool doublejumpExtra = false;
				// A double jump opens only after more than 0.1 s since the first jump or wall
				// jump. Inside FixedUpdate, Time.deltaTime is the fixed step.
				if(jumped)
				{
					if(walljump != 0)
					{
						WallDoubleJumpTimer += Time.deltaTime;
						
						if(WallDoubleJumpTimer > 0.1f)
						{
							doublejumpExtra = true;
						}
					}
					else
					{
						DoubleJumpTimer += Time.deltaTime;
						
						if(DoubleJumpTimer > 0.1f)
						{
							doublejumpExtra = true;
						}
					}
				}
				
				if(doublejumpExtra && startJump && !onGround && jumped && !doublejump)
				{
					Debug.Log( "pulo duplo " + num++ );
					holdJumpTimer = 0;
					velocity.y = jumpSpeed;
					jumped = false;
					doublejump = true;
					walljump = 0;
				}		
			}
			
			// Uses the held key, not the press edge, so holding jump jumps again on landing.
			if(CheckJumpKey() && onGround && !onStair)
			{
				Debug.Log( "pulo " + num++ );
				holdJumpTimer = 0;
				velocity.y = jumpSpeed;
				jumped = true;
				doublejump = false;
				walljump = 0;
				this.startJump = true;

				DoubleJumpTimer = 0;
			}

			if(useStairJump)
			{
				// Jumping on a stair with sideways input leaps off it, adding directionX * 0.5 *
				// 600 = 300 to velocity.x at default values; jumping while pressing down just lets
				// go of the stair.
				if(startJump && onGround && onStair)
				{
					if(directionX != 0)
					{
						holdJumpTimer = 0;
						velocity.y = maxStairJumpVerticalFactor * jumpSpeed;
						velocity.x = velocity.x + directionX * maxStairJumpHorizontalFactor * walljumpSpeed;
						jumped = true;
						doublejump = false;
						walljump = 0;
						onStair = false;
					}
					
					if(directionY < 0)
					{
						onStair = false;
					}
				}
			}
			
			// While rising with jump held, extra upward speed is added until jumpImpulseTime has
			// passed: with a 0.02 s step that is 4000 * 0.02 = 80 per step for 0.5 s.
			if(useJumpAscentControl && CheckJumpKey() && !onGround && velocity.y > 0)
			{
				holdJumpTimer += Time.deltaTime;
				
				if(holdJumpTimer < jumpImpulseTime)
				{
					velocity.y += jumpImpulse * Time.deltaTime;
				}
			}
		}

		
		
		// Dash
		if(useDash)
		{
			bool TapDash = false;
			
			// Double taps start a dash only in the facing direction: left taps when facing west,
			// right taps when facing east.
			if(FACING_DIR == FACING_WEST)
				TapDash = tapped;
			if(FACING_DIR == FACING_EAST)
				TapDash = tapped2;
			
			if(startDash || TapDash)
			{
				if(!onDash)
				{
					onDash = true;
					onDashTimer = 0;
				}
			}
			
			if(onDash)
			{
				onDashTimer+=Time.deltaTime;
				
				if(onDashTimer > dashTime)
				{
					onDash = false;
				}
				
				// An air dash keeps pushing while the key or a tap is held; without air dash, the
				// dash also ends as soon as the entity leaves the ground.
				if(useAirDash)
				{
					if(CheckDashKey() || tapped || tapped2)
					{
						if(FACING_DIR == FACING_WEST || FACING_DIR == FACING_EAST)
							velocity.x += dashSpeed * FACING_DIR * Time.deltaTime;
						if(FACING_DIR == FACING_NORTH || FACING_DIR == FACING_SOUTH)
							velocity.y += dashSpeed * (FACING_DIR == FACING_NORTH? 1: -1) * Time.deltaTime;
					}
					else
					{
						onDash = false;
					}
				}
				else
				{
					if((CheckDashKey() || tapped || tapped2) && onGround)
					{
						if(FACING_DIR == FACING_WEST || FACING_DIR == FACING_EAST)
							velocity.x += dashSpeed * FACING_DIR * Time.deltaTime;
						if(FACING_DIR == FACING_NORTH || FACING_DIR == FACING_SOUTH)
							velocity.y += dashSpeed * (FACING_DIR == FACING_NORTH? 1: -1) * Time.deltaTime;
					}
					else
					{
						onDash = false;
					}
				}
			}
		}
		
		
		// Slide on walls
		slidingWall = false;
		
		if(useWallSlide)
		{
			// A wall slide needs input pressing into a wall one unit to that side.
			if( directionX<0 && parent.CollideTypes( collisionTypesWallJumpAndSlide, parent.x-1, parent.y ) != null ) slidingWall = true;
			if( directionX>0 && parent.CollideTypes( collisionTypesWallJumpAndSlide, parent.x+1, parent.y ) != null ) slidingWall = true;
			
			if(onStair)
			{
				slidingWall = false;
			}
		}


		// Pressing up inside a stair grabs it. Pressing down while standing just above a stair
		// with nothing solid below moves down one unit onto it. Leaving the stair area lets go.
		if(!onStair && directionY > 0 && parent.CollideTypes( collisionTypesStair, parent.x, parent.y ) != null )
		{
			onStair = true;
		}
		else if(!onStair && directionY < 0 && 
			 parent.CollideTypes ( collisionTypesStair, parent.x, parent.y ) == null &&
            parent.CollideTypes ( collisionTypesStair, parent.x, parent.y - 1 ) != null &&
            parent.CollideTypes ( collisionTypesSolid, parent.x, parent.y - 1 ) == null)
		{
			parent.y--;
			onStair = true;
		}
		else if(onStair && parent.CollideTypes( collisionTypesStair, parent.x, parent.y ) == null )
		{
			onStair = false;
		}
		
		// Gravity   
		if( useGravity && !onStair )
		{
			// Gravity is added once per physics step and is not scaled by time: -40 per step at
			// default values.
			velocity.x += gravity.x;
			velocity.y += gravity.y;
		}
		
		float accelerationX = 0;
		float accelerationY = 0;
		
		float deslocX = 0;
		float deslocY = 0;

		
		// X movement
		if( useXMovement )
		{
			if( directionX > 0 )
			{
				FACING_DIR = FACING_EAST;
			}
			
			if( directionX < 0 )
			{
				FACING_DIR = FACING_WEST;
			}
			
			// Also true when velocity.x is 0, which leaves it 0.
			if( directionX != 0 && sign(directionX) != sign( velocity.x ) )
			{
				velocity.x *= directionChangeVelocity.x;
			}
			
			accelerationX = directionX * acceleration.x * Time.deltaTime;
		}

		if( Mathf.Abs( velocity.x ) > (onDash? dashMultiplier: 1) * maxVelocity.x )
		{
			velocity.x = (onDash? dashMultiplier: 1) * maxVelocity.x * sign( velocity.x );
		}
		
		if( directionX == 0 && onGround )
		{
			velocity.x -= drag.x * velocity.x;
		}

		if( directionX == 0 && !onGround )
		{
			velocity.x -= dragAir.x * velocity.x;
		}

		// On a stair, horizontal speed is zeroed when there is no sideways input.
		if( directionX == 0 && onStair )
		{
			velocity.x -= 1 * velocity.x;
		}
		
		if( Mathf.Abs( velocity.x ) < minSpeedToZero )
		{
			velocity.x = 0;
		}
		
		// accelerationX already includes deltaTime, so this is v*dt + a*dt²/2, the distance under
		// constant acceleration, taken before velocity is updated.
		deslocX = ( Time.deltaTime * ( velocity.x + accelerationX * 0.5f ) );
		velocity.x += accelerationX;		
		
		
		// Y movement
		if(!useYMovement && onStair)
		{
			if( directionY != 0 && sign(directionY) != sign( velocity.y ) )
			{
				velocity.y *= directionChangeVelocity.y;
			}
			
			accelerationY = directionY * acceleration.y * Time.deltaTime;
		}
		else if( useYMovement )
		{
			if( directionY < 0 )
			{
				FACING_DIR = FACING_SOUTH;
			}
			else if( directionY > 0 )
			{
				FACING_DIR = FACING_NORTH;
			}
			
			if( directionY != 0 && sign(directionY) != sign( velocity.y ) )
			{
				velocity.y *= directionChangeVelocity.y;
			}
			
			accelerationY = directionY * acceleration.y * Time.deltaTime;
		}
		
		if( Mathf.Abs( velocity.y ) > maxVelocity.y )
		{
			velocity.y = maxVelocity.y * sign( velocity.y );
		}
		
		if( directionY == 0 && onGround )
		{
			velocity.y -= drag.y * velocity.y;
		}
		
		if( directionY == 0 && !onGround )
		{
			velocity.y -= dragAir.y * velocity.y;
		}

		if( directionY == 0 && onStair )
		{
			velocity.y -= 1 * velocity.y;
		}

		if( directionY != 0 && onStair && Mathf.Abs( velocity.y ) > maxStairClimbSpeed )
		{
			velocity.y = maxStairClimbSpeed * sign( velocity.y );
		}
		
		// wallSideDrag 0.5 removes half the vertical speed each step, slowing a fall along the
		// wall.
		if( useWallSlide && slidingWall )
		{
			velocity.y -= wallSideDrag * velocity.y;
		}
		
		if( Mathf.Abs( velocity.y ) < minSpeedToZero )
		{
			velocity.y = 0;
		}
		
		deslocY = ( Time.deltaTime * ( velocity.y + accelerationY * 0.5f ) );
		velocity.y += accelerationY;
		
		deltaMovement.x = deslocX;
		deltaMovement.y = deslocY;
		
		// Accumulates fractions: at 0.3 per step, _moveX reaches 0.3 and rounds to 0; next it is
		// 0.6, rounds to 1 and leaves -0.4, so whole-unit moves keep the right average speed.
		_moveX += deltaMovement.x;
		_moveY += deltaMovement.y;
		
		deltaMovement.x = Mathf.Round( _moveX );
		deltaMovement.y = Mathf.Round( _moveY );
		
		_moveX -= deltaMovement.x;
		_moveY -= deltaMovement.y;

		float xa = deltaMovement.x;		        
		// Walks the horizontal distance one unit at a time, probing in the direction of
		// velocity.x. Each unit first tries a straight move, then a raised one, and if both are
		// blocked it zeroes velocity.x and stops.
		while( xa != 0 )
		{
			bool moveHorizontalCompleted = false;
			
			if( parent.CollideTypes( collisionTypesSolid, parent.x+sign( velocity.x ), parent.y ) == null )
			{
				float step = Mathf.Abs( xa ) >= 1 ? sign( xa ) : xa % 1;
				parent.x = parent.x + step;
				
				// Follows a downward slope: with maxSlopeHeightToGround 2 and ground at y-2, i=2
				// finds it solid, i=1 finds space and moves down one unit, and i=0 adds nothing.
				if( velocity.y <= 0 && parent.CollideTypes( collisionTypesSolid, parent.x, parent.y-maxSlopeHeightToGround ) != null )
				{
					for(int i = maxSlopeHeightToGround; i >= 0; i--)
					{
						if( parent.CollideTypes( collisionTypesSolid, parent.x, parent.y - i ) == null )
						{
							parent.y = parent.y - i;
						}
					}
				}
				
				xa = xa - step;
				moveHorizontalCompleted = true;
			}
			
			if(!moveHorizontalCompleted)
			{
				// Tries rising 0 to maxSlopeHeightToClimb units and takes the first free height.
				// Needing the full height slows velocity.x by slopeVelocityReductionFactor and may
				// use up one extra unit of the remaining distance.
				for( int i = 0; i <= maxSlopeHeightToClimb; i++ )
				{
					if( parent.CollideTypes( collisionTypesSolid, parent.x+sign( velocity.x ), parent.y + i ) == null )
					{
						float step = Mathf.Abs( xa ) >= 1 ? sign( xa ) : xa % 1;
						parent.x = parent.x + step;
						parent.y = parent.y + i;
						
						xa = xa - step;
						
						if( i == maxSlopeHeightToClimb )
						{
							velocity.x = slopeVelocityReductionFactor * velocity.x;
						}
						
						if( i == maxSlopeHeightToClimb && Mathf.Abs( xa ) > Mathf.Abs( step ) )
						{
							xa = xa - sign( xa );
						}
						
						moveHorizontalCompleted = true;
						break;
					}
				}
			}
			
			if( !moveHorizontalCompleted )
			{
				velocity.x =  0;
				break;
			}
		}

		float ya = deltaMovement.y;
		bool gnd;
		while( ya != 0 )
		{
			bool moveVerticalComplete = false;
			
			gnd = false;
				
			if( ya <= 0 )
			{
				// One-way platforms are checked only while moving down or not at all.
				List<DPEntity> hitOneWayPlatform = new List<DPEntity>();

				parent.CollideTypesInto( collisionTypesOneWayPlatform, parent.x, parent.y - 1, hitOneWayPlatform );
				
				foreach( DPEntity platform in hitOneWayPlatform )
				{
					// Counts as ground only when a platform is one unit below but not overlapping
					// now, so the entity rises through from beneath and lands only from above.
					if( parent.CollideWith( platform, parent.x, parent.y-1 ) != null && parent.CollideWith( platform, parent.x, parent.y ) == null )
						gnd = true;
				}
			}
			
			if(gnd)
			{
				onGround = true;
				velocity.y = 0;
				break;
			}
			
			if(parent.CollideTypes( collisionTypesSolid, parent.x, parent.y + sign( velocity.y ) ) == null)
			{
				float step = Mathf.Abs( ya ) >= 1 ? sign( ya ) : ya % 1;
				parent.y = parent.y + step;
				// Moving up clears onGround.
				if(sign( ya ) > 0)
					onGround = false;
				
				
				ya = ya - step;
				moveVerticalComplete = true;
			}
			
			// Blocked: it lands if falling or still, and velocity.y is zeroed either way, so
			// hitting a ceiling ends the ascent.
			if( !moveVerticalComplete )
			{
				if(velocity.y <= 0)
					onGround = true;
				
				velocity.y = 0;
				break;
			}
		}
		
		// Nothing solid or one-way directly below means airborne, whatever the loops above
		// decided.
		if( parent.CollideTypes( collisionTypesSolidPlusOneWay, parent.x, parent.y-1 ) == null )
		{
			onGround = false;
		}
		
		// Standing in a stair counts as ground, which resets the jump flags below.
		if( onStair && parent.CollideTypes( collisionTypesStair, parent.x, parent.y ) != null )
		{
			onGround = true;
		}
		
		// Landing clears the jump state so the next ground jump and its double jump become
		// available again.
		if(onGround && !onStair)
		{
			velocity.y = 0;
			jumped = false;
			doublejump = false;
		}
		
		if(onGround)
		{
			jumped = false;
			doublejump = false;
		}

		velocityLast.x = velocity.x;
		velocityLast.y = velocity.y;
	}

	/// <summary>
	/// Returns 0 for 0, unlike Mathf.Sign, which returns 1.
	/// </summary>
	static int sign( float value ) 
	{
        return value < 0 ? -1 : value > 0 ? 1 : 0;
    }
}

/*
 * Drives a player character each physics step: it reads direction, jump and dash keys, turns them
 * into a velocity, and moves the sibling DPEntity pixel by pixel against tagged colliders.
 * FixedUpdate builds that velocity in a fixed order (facing, dash, target speeds, wall jump, jump
 * and ground tolerance, ladder, gravity, wall slide, ladder motion) and then hands it to
 * doPixelWalk. doPixelWalk carries sub-pixel remainders in _moveX and _moveY and sets onGround for
 * the next step. Update only polls the double-tap detectors, and FixedUpdate reads their flags to
 * start a dash. In top-down grid mode FixedUpdate calls GridInput instead, which starts a GridMove
 * coroutine that steps one GridSize cell.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

[RequireComponent (typeof(DPEntity))]
[AddComponentMenu("DP2/DP Player Movement 2")]
public class PlatformController : MonoBehaviour
{
	
	/// <summary>
	/// Facing codes kept in FACING_DIR; east and west are 1 and -1, the same signs as horizontal
	/// input.
	/// </summary>
	public const int FACING_NORTH = 0;
	public const int FACING_EAST = 1;
	public const int FACING_SOUTH = 2;
	public const int FACING_WEST = -1;
	
	public delegate void OnPlayerAction();

	public event OnPlayerAction OnStartJump;
	/// <summary>
	/// Raised when a repeat jump press finds ground within JumpToleranceDistance below and snaps
	/// the player down onto it.
	/// </summary>
	public event OnPlayerAction OnJumpTolera;
	public event OnPlayerAction OnJumpAction;
	/// <summary>
	/// Direction argument: the wall side (-1 or 1) for wall jumps, the horizontal input for
	/// sliding, or FACING_DIR for grid moves.
	/// </summary>
	public delegate void OnPlayerAction2(int dir);
	public event OnPlayerAction2 OnWallJumpAction;
	public event OnPlayerAction OnEnterLadder;
	public event OnPlayerAction OnExitLadder;
	/// <summary>
	/// Raised by doPixelWalk only when onGround changes from false to true.
	/// </summary>
	public event OnPlayerAction OnHitGround;
	public event OnPlayerAction OnDashStart;
	public event OnPlayerAction OnDashing;
	public event OnPlayerAction2 OnSliding;
	public event OnPlayerAction OnCrouch;
	public event OnPlayerAction OnUnCrouch;

	public event OnPlayerAction2 OnGridMoveStart;
	public event OnPlayerAction2 OnGridMoving;
	public event OnPlayerAction2 OnGridMoveEnd;

	//Keys config
	public string UpKey = "Up";
	/// <summary>
	/// Like UpKey, each name is polled through cInput; Jump and Dash reads return false while Trava
	/// is set, but direction reads do not.
	/// </summary>
	public string DownKey = "Down";
	public string LeftKey = "Left";
	public string RightKey = "Right";
	public string JumpKey = "Jump";
	public string DashKey = "Dash";

	//Movement pre modifiers
	public bool useXMovement = true;
	/// <summary>
	/// When false, vertical input gives no target speed and never sets north or south facing;
	/// ladders still read inputY directly.
	/// </summary>
	public bool useYMovement = true;
	
	//Physics Modifiers
	public bool useGravity = true;
	public bool useJump = true;
	public bool useWalljump = true;
	public bool useDash = true;
	public bool useWallSlide = true;
	
	/// <summary>
	/// After each horizontal pixel while not rising, doPixelWalk looks for ground this many pixels
	/// below to follow down-slopes; maxSlopeHeightToClimb is how many pixels up it tries when a
	/// wall blocks the step.
	/// </summary>
	public int maxSlopeHeightToGround = 2;
	public int maxSlopeHeightToClimb = 2;
	/// <summary>
	/// Multiplies velocity.x when a step needs the full climb height, so the steepest climbs slow
	/// the player, e.g. 2 * 0.9 = 1.8.
	/// </summary>
	public float slopeVelocityReductionFactor = 0.9f;
	/// <summary>
	/// A second key-down within this many seconds of the previous one sets that key's tap flag.
	/// </summary>
	public float dashDoubleTapTime = 0.4f;
	
	//Physics Defaults
	public float AccelerationX = 0.5f;
	/// <summary>
	/// Lerp weights per physics step toward the target speed; with 0.5 the velocity closes half the
	/// remaining gap each step, e.g. 0, 1, 1.5, 1.75 toward 2.
	/// </summary>
	public float AccelerationY = 0.5f;
	public float maxSpeedX = 2f;
	public float maxSpeedY = 18f;
	/// <summary>
	/// Target vertical speed that gravity lerps toward by GravityAcceleration each step; while jump
	/// is held during the ascent the target is JumpAscentFactor * Gravity instead, e.g. 0.6 * -10 =
	/// -6.
	/// </summary>
	public float Gravity = -10f;
	public float GravityAcceleration = 0.2f;
	/// <summary>
	/// Pixels below the player that groundDetector probes on a repeat jump press.
	/// </summary>
	public int JumpToleranceDistance = 6;
	/// <summary>
	/// Ascent window: while it lasts, velocity.y lerps toward JumpSpeed with weight 1 -
	/// JumpTimer/JumpTime, full at take-off and fading to zero, e.g. 0.5 at 0.25 s of 0.5 s.
	/// </summary>
	public float JumpTime = 0.5f;
	public float JumpSpeed = 8;
	public float JumpAirFriction = 0.8f;
	public float JumpAscentFactor = .6f;
	public int MaxJumps = 1;
	/// <summary>
	/// Side distance checked for a wall on a wall jump; the player is first moved up to this far
	/// into contact.
	/// </summary>
	public int wallJumpTolerance = 6;
	public float wallJumpTime = 0.5f;
	public float wallJumpSpeed = 5;
	public float walljumpAscentFactor = 1f;
	/// <summary>
	/// Seconds a dash lasts, counted with Time.deltaTime; dashMultiplier scales the horizontal
	/// target speed during it.
	/// </summary>
	public float dashTime = 2;
	public float dashMultiplier = 2.5f;
	/// <summary>
	/// Falling speed is scaled by this each step while sliding on a wall.
	/// </summary>
	public float SlideReduction = 0.5f;
	/// <summary>
	/// Target ladder speeds; velocity.x is also multiplied by StairSpeedX after its lerp.
	/// </summary>
	public float StairSpeedX = 1f;
	public float StairSpeedY = 1f;
	
	/// <summary>
	/// Collision tag lists: walls, solids and wall slide use level, ladders use Stair, and one-way
	/// tiles count only as floors in the downward checks of doPixelWalk and in the ground probes.
	/// </summary>
	string[] collisionTypesWallJumpAndSlide = new string[]{"level"};
	string[] collisionTypesStair = new string[]{"Stair"};
	string[] collisionTypesSolid = new string[]{"level"};
	string[] collisionTypesOneWayPlatform = new string[]{"OneWayPlatform"};
	string[] collisionTypesSolidPlusOneWay = new string[]{"level", "OneWayPlatform"};
	
	//GRID Settings
	public int FACING_DIR = FACING_EAST;
	private bool _Crouched;
	/// <summary>
	/// Raises OnCrouch or OnUnCrouch only when the value changes, so setting the same value twice
	/// fires nothing; while true, FixedUpdate zeroes horizontal input.
	/// </summary>
	public bool Crouched {
		get{
			return _Crouched;
		}
		set {
			if (!_Crouched && value && OnCrouch!=null)
				OnCrouch();
			if (_Crouched && !value && OnUnCrouch!=null)
				OnUnCrouch();
			_Crouched = value;
		}
	}
	
	/// <summary>
	/// When true, Awake skips groundDetector and FixedUpdate skips all jump logic; together with
	/// isTopDownGrid, movement goes through GridInput.
	/// </summary>
	public bool isTopDown = false;
	public bool isTopDownGrid = false;
	public bool GridAllowDiagonals = false;
	
	/// <summary>
	/// Grid progress grows by deltaTime * GridMoveSpeed / GridSize per frame, so 60 and 10 move one
	/// cell in about 1/6 s, or about 0.236 s diagonally with the 0.7071 factor.
	/// </summary>
	public float GridMoveSpeed = 60;
	public float GridSize = 10; //grid size
	public bool GridCorrectDiagonalSpeed = true;

	//velocidades que nao vao fazer efeito topdown
	private Vector2 velocity = new Vector2(0,0);
	/// <summary>
	/// Whole-pixel movement for the current step, computed in doPixelWalk and zeroed at its end.
	/// </summary>
	private Vector2 deltaMovement = new Vector2(0,0);
	/// <summary>
	/// Position before the latest doPixelWalk.
	/// </summary>
	public Vector3 lastPosition = new Vector3(0,0,0);

	private bool onGround = false;
	private bool onDash = false;
	private bool onJump = false;
	private bool onWallJump = false;
	private bool onStair = false;
	private DPEntity parent;

	/// <summary>
	/// Set by groundDetector's vertical collision callback; cleared just before the tolerance
	/// probe, so true afterwards means the probe hit ground.
	/// </summary>
	private bool achouGround = false;
	private DPEntity groundDetector;
	
	/// <summary>
	/// JumpCanAscent keeps the ascent window open; JumpAddImpulse stays true while jump is held and
	/// selects the gentler gravity target.
	/// </summary>
	private float JumpTimer;
	private bool JumpCanAscent;
	private bool JumpAddImpulse;
	/// <summary>
	/// Jumps used since the player last touched ground.
	/// </summary>
	private int currentJump;
	/// <summary>
	/// Key states from the previous step, used to detect the first step of a press.
	/// </summary>
	private bool HitJumpButton;
	private bool HitDashButton;
	
	private int walljumpDir;
	private float wallJumpTimer;
	private bool walljumpCanAscent;
	
	private float dashTimer;
	private bool isAirDash;
	
	//grid variables
	private float _moveX;
	private float _moveY;
	
	private Vector2 inputGrid;
	private bool isGridMoving = false;
	private Vector3 startPositionGrid;
	private Vector3 endPositionGrid;
	/// <summary>
	/// tGrid runs from 0 to 1 across one cell; factorGrid scales its rate for diagonals.
	/// </summary>
	private float tGrid;
	private float factorGrid;
	private bool isGridRotating;
	
	public bool IsOnStair()
	{
		return onStair;
	}
	
	public bool IsCrouched()
	{
		return _Crouched;
	}

	/// <summary>
	/// Registers the four control messages, then, unless top-down, hooks the child named
	/// groundDetector, which must carry a DPEntity. isTopDown has to be set before Awake for this
	/// choice to hold.
	/// </summary>
	void Awake()
	{
		BaseBehavior.AddListener(gameObject, "TravaControle");
		BaseBehavior.AddListener(gameObject, "DestravaControle");
		BaseBehavior.AddListener(gameObject, "FreezePlayer");
		BaseBehavior.AddListener(gameObject, "UnfreezePlayer");
		parent = GetComponent<DPEntity>();
		
		if (isTopDown==false)
		{
			groundDetector = transform.FindChild("groundDetector").GetComponent<DPEntity>();
			groundDetector.onMoveCollideY += new DPEntity.MoveCollide(MoveCollideY);
		}
	}

	void Start()
	{ }
	
	void FreezePlayer()
	{
		TravaControle();
	}
	
	void UnfreezePlayer()
	{
		DestravaControle();
	}
	
	/// <summary>
	/// groundDetector's vertical collision callback: it sets result true and records the hit in
	/// achouGround.
	/// </summary>
	void MoveCollideY(DPEntity e, int sign, out bool result)
	{
		result = true;
		achouGround = true;
	}

	public bool OnGround {
		get{
			return onGround;
		}
	}
	
	/// <summary>
	/// Turns in place: grid moves are blocked for 0.1 s while isGridRotating is set, so
	/// IsGridMoving reports false during the turn.
	/// </summary>
	public IEnumerator GridRotate(int finaldir)
	{
		isGridMoving = true;
		isGridRotating = true;
		FACING_DIR = finaldir;
		yield return new WaitForSeconds(0.1f);
		isGridMoving = false;
		isGridRotating = false;
	}	
	
	/// <summary>
	/// Each frame the target point is Lerp(start, end, tGrid), and only its difference from the
	/// current position goes to MoveBy2, so rounding never drifts; at the end the position snaps to
	/// the target rounded to whole units.
	/// </summary>
	public IEnumerator GridMove(Transform transform)
	{	
		isGridMoving = true;
		
		startPositionGrid = transform.position;
		tGrid = 0f;
		
		// Math.Sign limits each axis to one cell, e.g. input (1,-1) with GridSize 10 from (20,30)
		// targets (30,20).
		endPositionGrid = new Vector3 (startPositionGrid.x + Math.Sign (inputGrid.x) * GridSize, startPositionGrid.y + Math.Sign (inputGrid.y) * GridSize, startPositionGrid.z);
		if (OnGridMoveStart!=null)
			OnGridMoveStart(FACING_DIR);
		
		if (this.GridAllowDiagonals)
		{
			if (GridCorrectDiagonalSpeed)
				if (inputGrid.x!=0 && inputGrid.y!=0)
				{
					// About 1/sqrt(2), so a diagonal cell, whose path is longer, is crossed at the
					// same speed as a straight one.
					factorGrid = 0.7071f;
				}	
				else
					factorGrid = 1;
			else
				factorGrid = 1;		
		}
			else 
				factorGrid = 1;
		while (tGrid < 1f) 
		{
			tGrid += Time.deltaTime * (GridMoveSpeed / GridSize) * factorGrid;
			// tGrid can pass 1 on the last frame; Vector3.Lerp clamps it, so the step never
			// overshoots the target.
			Vector3 deltaP = Vector3.Lerp (startPositionGrid, endPositionGrid, tGrid) - transform.position;
			MoveBy2 (deltaP.x, deltaP.y);
			if (OnGridMoving!=null)
				OnGridMoving(FACING_DIR);
			yield return null;
		}
		transform.position = endPositionGrid;
		transform.position = new Vector3(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y), Mathf.RoundToInt(transform.position.z));
		if (OnGridMoveEnd!=null)
			OnGridMoveEnd(FACING_DIR);
		isGridMoving = false;
	}
	
	public bool IsGridMoving2()
	{
		return isGridMoving;
	}
	
	/// <summary>
	/// Reports movement as soon as a direction key is held, even before a move starts, except
	/// during a turn; with no key held it follows isGridMoving.
	/// </summary>
	public bool IsGridMoving()
	{
		if (CheckRightKey() || CheckLeftKey() || CheckUpKey() || CheckDownKey())
		{
			if (isGridRotating) return false;
			return true;
		}
		else if (isGridMoving && !isGridRotating)
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Picks one of four unit directions with equal odds, one coin for the sign and one for the
	/// axis.
	/// </summary>
	public void MoveRandomDir()
	{
		if (isGridMoving) return;
		
		
		int modifier = (UnityEngine.Random.value<0.5f)?1:-1;
		
		if (UnityEngine.Random.value<0.5)
		{
			GridInput (modifier*1, 0);
		}
		else
		{
			GridInput (0, 1*modifier);
		}
	}
	
	/// <summary>
	/// Translates only whole units, e.g. three calls of 0.4 move 0, then 1 (0.8 rounds up, leaving
	/// -0.2), then 0 (0.2).
	/// </summary>
	private void MoveBy2(float x, float y)
    {
        _moveX += x;
        _moveY += y;
        x = Mathf.RoundToInt(_moveX);
        y = Mathf.RoundToInt(_moveY);
        _moveX -= x;
        _moveY -= y;
        transform.Translate(x, y, 0);
    }

	void GridInput (int mx, int my)
	{
		if (isGridMoving && !Trava) return;
		// Zero input returns before facing is written, so the last facing stays when no key is
		// held.
		if (mx==0 && my==0) return; 
		
		inputGrid = new Vector2(mx, my);
		
		if (!GridAllowDiagonals)
		{
			// Without diagonals the larger axis wins and ties go to vertical, e.g. (1,1) becomes
			// (0,1).
			if (Mathf.Abs (inputGrid.x) > Mathf.Abs (inputGrid.y)) {inputGrid.y = 0;} else {inputGrid.x = 0;}
		}
		
		// Facing is written before the collision check, so pressing toward a wall still turns the
		// player. A diagonal faces its horizontal side.
		int newDir = FACING_EAST;
		if (inputGrid.x > 0)
		{
			newDir = FACING_EAST;
		}
		if (inputGrid.x < 0)
		{
			newDir = FACING_WEST;
		}
		if (inputGrid.y > 0 && Mathf.Abs(inputGrid.x)<0.1f)
		{
			newDir = FACING_NORTH;
		}
		if (inputGrid.y < 0 && Mathf.Abs(inputGrid.x)<0.1f)
		{
			newDir = FACING_SOUTH;
		}
		FACING_DIR = newDir;
	
		// Holding Look lets the player turn without moving.
		if (cInput.GetKey("Look")) return;
		
		//collision here:

		if (parent.Collide("level", parent.x + (inputGrid.x*GridSize), parent.y + (inputGrid.y*GridSize)) != null)
		{
			return;
		}
	
		if (inputGrid != Vector2.zero)
			StartCoroutine( GridMove(transform));
		
	}

	/// <summary>
	/// Key-down and key-up events are per rendered frame, so the tap detectors run here and
	/// FixedUpdate reads only their flags; their return values go unused.
	/// </summary>
	void Update()
	{
		CheckDoubleTap(LeftKey);
		CheckDoubleTap2(RightKey);
		CheckDoubleTap3(UpKey);
		CheckDoubleTap4(DownKey);
	}
	
	/// <summary>
	/// While true, FixedUpdate zeroes direction input and jump and dash reads return false; the
	/// TravaControle and FreezePlayer messages set it, DestravaControle and UnfreezePlayer clear
	/// it.
	/// </summary>
	public bool Trava = false;
	void TravaControle()
	{
		Trava = true;
	}

	void DestravaControle()
	{
		Trava = false;
	}
	
	/// <summary>
	/// Later stages override velocity set by earlier ones, e.g. ladder motion replaces gravity and
	/// an air dash zeroes vertical speed just before the move, so reordering them changes the feel.
	/// </summary>
	void FixedUpdate()
	{
		// Cleared every step and set again only when onGround holds as the jump logic runs.
		pulou = false;
		int inputX = 0;
		int inputY = 0;
		
		// Opposite keys cancel, so left and right together give inputX 0.
		if (CheckLeftKey())
		{
			inputX--;
		}
		
		if (CheckRightKey())
		{
			inputX++;
		}
		
		if (CheckUpKey())
		{
			inputY++;
		}
		
		if (CheckDownKey())
		{
			inputY--;
		}
		
		if (Trava)
			inputX = inputY = 0;
		
		
		// Grid mode returns here, so velocity and doPixelWalk are not used there.
		if (isTopDown && isTopDownGrid)
		{
			
			GridInput (inputX, inputY);
			
			return;
		}

		if (useXMovement)
		{
			if (inputX>0) FACING_DIR = FACING_EAST;
			if (inputX<0) FACING_DIR = FACING_WEST;
		}	
		
		if (useYMovement)
		{
			if (inputY<0) FACING_DIR = FACING_SOUTH;
			if (inputY>0) FACING_DIR = FACING_NORTH;
		}			

		// Done after facing is set, so a crouched player can still turn.
		if (Crouched) inputX = 0;
		
		// True only on the first step the key is down, when the previous state stored in
		// HitDashButton differs.
		bool HitDashButtonNow = CheckDashKey()?(HitDashButton != CheckDashKey()):false;
		HitDashButton = CheckDashKey();
		
		// Target-speed multipliers, normally 1; a dash sets X to dashMultiplier and Y to 0.
		float tempMaxSpeedX = 1;
		float tempMaxSpeedY = 1;
		
		if (useDash)
		{
			bool dashKeyTapped = false;
			if (FACING_DIR==FACING_WEST) dashKeyTapped = tapped;
			if (FACING_DIR==FACING_EAST) dashKeyTapped = tapped2;
			if (FACING_DIR==FACING_NORTH) dashKeyTapped = tapped3;
			if (FACING_DIR==FACING_SOUTH) dashKeyTapped = tapped4;
			
			// Starts on a fresh dash press or a double tap in the facing direction, never on a
			// ladder or under Trava; starting in the air makes it an air dash, which holds
			// velocity.y at 0 later.
			if ((HitDashButtonNow || dashKeyTapped) && !onDash && !onStair && !Trava)
			{
				onDash = true;
				dashTimer = 0;
				isAirDash = false;
	
				if (!onGround) 
					isAirDash = true;
				if (OnDashStart!=null)
					OnDashStart();
			}

			if (onDash)
			{
				dashTimer += Time.deltaTime;
				if (OnDashing!=null)
					OnDashing();
				// The dash still applies for the step in which the timer passes dashTime.
				if (dashTimer > dashTime)
				{
					onDash = false;
				}
					
					tempMaxSpeedX = dashMultiplier;
					// North or south facing leaves inputX as pressed, so a vertical dash moves
					// sideways only with a held horizontal key.
					if (FACING_DIR==FACING_EAST) inputX = 1;
					if (FACING_DIR==FACING_WEST) inputX = -1;
					tempMaxSpeedY = 0;
			}
			
			if (onDash)
			{
				// A dash ends once neither the tap flag for its direction nor the dash key is
				// held, so a double-tap dash lasts while the second press is held.
				if (velocity.x < 0 && !tapped && CheckDashKey()==false)
				{
					onDash = false;
				}
				if (velocity.x > 0 && !tapped2 && CheckDashKey()==false)
				{
					onDash = false;
				}
			}
		}	
		
		// E.g. maxSpeedX 2, inputX 1 and a dash give a target of 2 * 1 * 2.5 = 5.
		float deltaX = useXMovement?maxSpeedX * inputX:0;
		float deltaY = useYMovement?maxSpeedY * inputY:0;		
		deltaX *= tempMaxSpeedX;
		deltaY *= tempMaxSpeedY;
		
		//Physics velocity
		velocity.x = Mathf.Lerp(velocity.x, deltaX, (onGround?1:JumpAirFriction) * AccelerationX);
		velocity.y = Mathf.Lerp(velocity.y, deltaY, AccelerationY);
		
		bool HitJumpButtonNow = CheckJumpKey()?(HitJumpButton != CheckJumpKey()):false;
		
		HitJumpButton = CheckJumpKey();
						
		//Walljump
		if (useJump && !isTopDown)
		{
			if (useWalljump)
			{
				// A wall jump needs a jump press in the air while holding toward a wall within
				// wallJumpTolerance; the player moves into contact, then a wall jump and a normal
				// jump both start.
				if (inputX<0 && HitJumpButtonNow && !onGround) 
				{
					if (parent.CollideTypes (collisionTypesWallJumpAndSlide, parent.x - wallJumpTolerance, parent.y) != null)
					{
						parent.MoveBy (-wallJumpTolerance, 0f, collisionTypesWallJumpAndSlide, true);
		
						onWallJump = true;
						wallJumpTimer = 0;
					
						walljumpDir = -1;
						walljumpCanAscent = true;
						if (OnWallJumpAction!=null)
							OnWallJumpAction(-1);
					
						if (onDash)
						{
							onDash = false;
						}
					
						//Jump
						currentJump = 0;
						onJump = true;
					
						JumpTimer = 0;
						JumpCanAscent = true;
						JumpAddImpulse = true;	
					}
				}
				
				if (inputX>0 && HitJumpButtonNow && !onGround) 
				{
					if (parent.CollideTypes (collisionTypesWallJumpAndSlide, parent.x + wallJumpTolerance, parent.y) != null)
					{
						parent.MoveBy (wallJumpTolerance, 0f, collisionTypesWallJumpAndSlide, true);
		
						onWallJump = true;
						wallJumpTimer = 0;
					
						walljumpDir = 1;
						walljumpCanAscent = true;
						if (OnWallJumpAction!=null)
							OnWallJumpAction(1);
					
						if (onDash)
						{
							onDash = false;
						}
					
						//Jump
						currentJump = 0;
						onJump = true;
					
						JumpTimer = 0;
						JumpCanAscent = true;
						JumpAddImpulse = true;
					}
				}
				
				if (onWallJump)
				{
					if (walljumpCanAscent)
					{
						// Pushes toward -walljumpDir, away from the wall, strongest at the start
						// and fading with the timer.
						velocity.x = Mathf.Lerp(velocity.x, -walljumpDir * wallJumpSpeed, 1-(wallJumpTimer/wallJumpTime));
					}
					wallJumpTimer += Time.deltaTime;
					if (wallJumpTimer > wallJumpTime)
					{
						wallJumpTimer = 0;
						walljumpCanAscent = false;
						onWallJump = false;
					}
				}

			}
			if (onJump && HitJumpButtonNow)
			{
				// A ground jump sets currentJump to 1, so with MaxJumps 1 a repeat press adds no
				// air jump.
				if (currentJump < MaxJumps)
				{					
					if (OnJumpAction!=null)
						OnJumpAction();
						currentJump++;
						onJump = true;
					
						JumpTimer = 0;
						JumpCanAscent = true;
						JumpAddImpulse = true;	
				}
	
						//ON GROUND
				 	if (HitJumpButtonNow && !onStair)
					{
						//move to first continuing gnd
						//OneWayPlatform/level
						groundDetector.transform.localPosition = Vector3.zero;
						// Probe: groundDetector is reset to the player's origin and moved down; on
						// a hit the player moves down by the same offset and is grounded, so the
						// block below resets the jump and the ground-jump branch can fire in this
						// step.
						achouGround = false;
						groundDetector.MoveBy(0, -JumpToleranceDistance, collisionTypesSolidPlusOneWay, true);
						if (achouGround)
						{
							Debug.Log("tolera");
							BaseBehavior.MySendMessage("ResetCamFreeTime", null, this);
							parent.MoveBy(0, groundDetector.transform.localPosition.y, collisionTypesSolidPlusOneWay, true);
							onGround = true;
							if (OnJumpTolera!=null)
								OnJumpTolera();
						}
					}
			}
		
		
			// onGround here comes from the previous doPixelWalk or the tolerance snap above.
			if (onGround)
			{
				onWallJump = false;
				onJump = false;
				JumpTimer = 0;
				JumpCanAscent = false;
				currentJump = 0;
				pulou = true;
				JumpAddImpulse = false;
			}	

		
			//ON GROUND
			if (!onJump && onGround && HitJumpButtonNow && !onStair)
			{
				// A ground jump counts as the first jump.
				currentJump = 1;
				onJump = true;
				JumpTimer = 0;
				JumpCanAscent = true;
				JumpAddImpulse = true;	
				if (OnJumpAction!=null)
					OnJumpAction();
				if (OnStartJump!=null)
					OnStartJump();
			}

			//add velocity
			if (onJump)
			{
				if (JumpCanAscent)
				{
					velocity.y = Mathf.Lerp(velocity.y, JumpSpeed, 1-(JumpTimer/JumpTime));
				}
				
				JumpTimer += Time.deltaTime;
				if (JumpTimer > JumpTime)
				{
					JumpTimer = 0;
					JumpCanAscent = false;
				}
			}
		}

		//ESCADA
		if (!onStair && inputY > 0 && parent.CollideTypes (collisionTypesStair, parent.x , parent.y ) != null)
		{
			// Reached by holding up while overlapping a Stair collider: the ladder is grabbed, any
			// jump ends and velocity stops.
			onStair = true;
			onJump = false;
			velocity.x = velocity.y = 0;
	
			if (OnEnterLadder!=null)
				OnEnterLadder();
		}
		else if (!onStair && inputY < 0 && parent.CollideTypes (collisionTypesStair, parent.x , parent.y ) == null && parent.CollideTypes (collisionTypesStair, parent.x, parent.y - 1) != null && parent.CollideTypes(collisionTypesSolid, parent.x, parent.y - 1) == null)
		{
			// Holding down above a ladder top (no Stair here, Stair one pixel below and no solid
			// there) steps one pixel down onto it.
			parent.y--;
			onStair = true;
			onGround = false;
			velocity.x = velocity.y = 0;
		
			if (OnEnterLadder!=null)
				OnEnterLadder();
		}
		else if (onStair && parent.CollideTypes(collisionTypesStair, parent.x, parent.y)==null)
		{
			onStair = false;
			if (OnExitLadder!=null)
				OnExitLadder();
		}

		
		//parar de subir no pulo se nao apertar
		if (onJump && JumpCanAscent && JumpAddImpulse && !CheckJumpKey())
		{
			// Releasing jump during the ascent drops JumpAddImpulse for the rest of the jump,
			// switching to full gravity for a shorter jump.
			JumpAddImpulse = false;
		}

		//gravity
		if (onJump && JumpAddImpulse && JumpCanAscent && !onStair)
		{
			if (useGravity)
			{
				velocity.y = Mathf.Lerp(velocity.y, JumpAscentFactor*Gravity, GravityAcceleration);
			}
		}
		else
		{
			if (useGravity && !onStair)
				velocity.y = Mathf.Lerp(velocity.y, Gravity, GravityAcceleration);
		}

		bool slide = false;
		if (useWallSlide)
		{
			// Sliding needs pressing into a level wall one pixel away and only slows a fall, e.g.
			// -10 * 0.5 = -5.
			if (inputX<0)
			{
				if (parent.CollideTypes(collisionTypesWallJumpAndSlide, parent.x - 1, parent.y)!=null)
					slide = true;
			}
		
			if (inputX>0)
			{
				if (parent.CollideTypes(collisionTypesWallJumpAndSlide, parent.x + 1, parent.y)!=null)
					slide = true;
			}
			
			if (onStair) slide = false;
		}
		
		if (slide && velocity.y<0)
		{
			if (OnSliding!=null)
				OnSliding(inputX);
			velocity.y = SlideReduction * velocity.y;
		}

		if (onStair)
		{
			// On a ladder velocity follows input at StairSpeed; gravity was skipped above.
			velocity.x = Mathf.Lerp(velocity.x, StairSpeedX * inputX, AccelerationX);
			velocity.y = Mathf.Lerp(velocity.y, StairSpeedY * inputY, AccelerationY);
			velocity.x *= StairSpeedX;
		
			// Pressing down with solid ground right below leaves the ladder.
			if (inputY<0 && parent.CollideTypes(collisionTypesSolid, parent.x, parent.y-1)!=null)
			{
				onStair = false;
				if (OnExitLadder!=null)
					OnExitLadder();
			}
		
			if (HitJumpButtonNow)
			{
				onStair = false;
				onWallJump = true;
				wallJumpTimer = 0;
				// The wall-jump push, when useWalljump is on, then drives toward the held
				// direction, since its target is -walljumpDir = inputX.
				walljumpDir = -inputX;
				
				walljumpCanAscent = true;
			
				// Down held jumps off without an upward jump; JumpAddImpulse is not set, so full
				// gravity applies.
				if (inputY>=0)
				{			
					//Jump
					currentJump = 0;
					onJump = true;
				
					JumpTimer = 0;
					JumpCanAscent = true;
				}
				
				if (OnExitLadder!=null)
					OnExitLadder();
			}
		}

		if (isAirDash && onDash) velocity.y = 0;
		
		//pixel perfect stuff
		if (Mathf.Abs(velocity.x)<0.001f) velocity.x = 0;
		if (Mathf.Abs(velocity.y)<0.001f) velocity.y = 0;
		
		lastPosition = transform.position;
		doPixelWalk(velocity.x, velocity.y);
		
	}

	/// <summary>
	/// Moves one pixel at a time so collision is tested at each pixel: horizontal first, then
	/// vertical, then a ground check with a grace time.
	/// </summary>
	private void doPixelWalk(float newvelx, float newvely)
	{
		deltaMovement.x = newvelx;
		deltaMovement.y = newvely;
		
		_moveX += deltaMovement.x;
        _moveY += deltaMovement.y;
        // Mathf.Round sends .5 to the even number, e.g. 2.5 becomes 2.
        deltaMovement.x = Mathf.Round(_moveX);
        deltaMovement.y = Mathf.Round(_moveY);
        _moveX -= deltaMovement.x;
        _moveY -= deltaMovement.y;
				
		float newVelocityX = deltaMovement.x;

		while (newVelocityX != 0)
		{
			bool success = false;
			// Each pass tests one pixel ahead, steps one pixel, then, when not rising, pulls the
			// player down onto ground within maxSlopeHeightToGround to follow down-slopes.
			if (parent.CollideTypes(collisionTypesSolid, parent.x + Tools.sign(velocity.x), parent.y) == null)
			{
				float move = Mathf.Abs(newVelocityX) >= 1 ? Tools.sign(newVelocityX) : newVelocityX%1;
				parent.x += move;
				
				if ((velocity.y <= 0) && (parent.CollideTypes(collisionTypesSolid, parent.x, parent.y - maxSlopeHeightToGround)!=null))
				{
					for (int n=maxSlopeHeightToGround; n>=0; n--)
					{
					if (parent.CollideTypes(collisionTypesSolid, parent.x, parent.y - n)==null)
					{
						parent.y -= n;
					}
					}
				}
				newVelocityX -= move;
				success = true;
			}
			if (!success)
			{
				// When blocked, tries rises from 0 up to maxSlopeHeightToClimb and takes the first
				// free one, so steps up to that height are climbed.
				for (int k = 0; k <= maxSlopeHeightToClimb; k++)
				{
					if (parent.CollideTypes(collisionTypesSolid, parent.x+Tools.sign(velocity.x), parent.y + k)==null)
					{
						float move = Mathf.Abs(newVelocityX) >= 1 ? Tools.sign(newVelocityX) : newVelocityX%1;
				
						parent.x += move;
						parent.y += k;
				
						newVelocityX -= move;
						if (k==maxSlopeHeightToClimb)
						{
							velocity.x *= slopeVelocityReductionFactor;
						}
						
						if (k==maxSlopeHeightToClimb)
						if (Mathf.Abs(newVelocityX) > Mathf.Abs(move))
						{
							newVelocityX -= move;
						}
						
						success = true;
						break;
	
					}
				}
			}
		
			if (!success)
			{
				// No free rise stops horizontal motion and its velocity.
				velocity.x = 0;
				break;
			}
		}
		
		float newVelocityY = deltaMovement.y; 
		
		while (newVelocityY != 0)
		{
			bool successDown = false;
			
			// Moving down first checks one-way tiles: one counts as floor only if it overlaps one
			// pixel below but not at the current position, so a tile the player is inside is
			// passed through.
			if (newVelocityY <= 0)
			{
				List<DPEntity> onewayTiles = new List<DPEntity>();
				parent.CollideTypesInto(collisionTypesOneWayPlatform, parent.x, parent.y-1, onewayTiles);
				
				foreach (DPEntity tile in onewayTiles)
					if (parent.CollideWith(tile, parent.x, parent.y-1)!=null && parent.CollideWith(tile, parent.x, parent.y)==null)
						successDown = true;
			}
			if (successDown)
            {
                //ground
				if (!onGround)
				if (OnHitGround!=null)
					OnHitGround();
                onGround = true;
                velocity.y = 0;
                break;
            }
			// Only solids are tested here, so one-way tiles never block upward motion.
			if (parent.CollideTypes(collisionTypesSolid, parent.x, parent.y + Tools.sign(velocity.y)) == null)
			{
				float move = Mathf.Abs(newVelocityY) >= 1 ? Tools.sign(newVelocityY) : newVelocityY%1;
				parent.y += move;
				// Any upward step clears onGround.
				if (Tools.sign(newVelocityY)>0) onGround = false;
				newVelocityY -= move;
			}
			else
			{
				if (velocity.y <= 0)
				{
					//landed on ground while moving down
					if (!onGround)
						if (OnHitGround!=null)
							OnHitGround();
					onGround = true;
				}
				if (velocity.y > 0)
				{
					//hit a ceiling, stop ascending
					JumpCanAscent = false;
				}
				velocity.y = 0;
				break;
			}
		}
		
		// onGround stays true for TempoTolerancia seconds after floor below disappears, roughly a
		// dozen 0.02 s steps with 0.2, so a jump just after leaving an edge still counts as a
		// ground jump.
		if (parent.CollideTypes(collisionTypesSolidPlusOneWay, parent.x, parent.y - 1)==null)
			{
				if (!AtivaTolerancia)
					{
						AtivaTolerancia = true;
						TimerTolerancia = 0;
					}
				else
					{
						TimerTolerancia+=Time.deltaTime;
						if (TimerTolerancia > TempoTolerancia)
							{
								onGround = false;
								AtivaTolerancia = false;
							}
					}
			}
		else
			AtivaTolerancia = false;
		
		deltaMovement.x = deltaMovement.y = 0;
	}
	
	public bool pulou = false;
	
	private bool AtivaTolerancia = false;
	private float TimerTolerancia = 0;
	public float TempoTolerancia = 0.2f;
	
	//DOUBLETAP
	private float lastPressedTime = -10000;
	private float lastPressedTime2 = -10000;
	private float lastPressedTime3 = -10000;
	private float lastPressedTime4 = -10000;
	private bool tapped = false; 
	private bool tapped2 = false; 
	private bool tapped3 = false; 
	private bool tapped4 = false; 
	
	/// <summary>
	/// Jump and dash readers report nothing under Trava; direction readers ignore it, and
	/// FixedUpdate zeroes their result itself.
	/// </summary>
	private bool CheckJumpKeyDown()
	{
		if (Trava) return false;
		return cInput.GetKeyDown(JumpKey);
	}
	
	private bool CheckJumpKey()
	{
		if (Trava) return false;
		return cInput.GetKey(JumpKey);
	}
	
	private bool CheckJumpKeyUp()
	{
		if (Trava) return false;
		return cInput.GetKeyUp(JumpKey);
	}
	
	private bool CheckDashKeyDown()
	{
		if (Trava) return false;
		return cInput.GetKeyDown(DashKey);
	}
	
	private bool CheckDashKey()
	{
		if (Trava) return false;
		return cInput.GetKey(DashKey);
	}
	
	private bool CheckDashKeyUp()
	{
		if (Trava) return false;
		return cInput.GetKeyUp(DashKey);
	}
	
	private bool CheckUpKeyDown()
	{
		return cInput.GetKeyDown(UpKey);
	}
	
	private bool CheckUpKey()
	{
		return cInput.GetKey(UpKey);
	}
	
	private bool CheckUpKeyUp()
	{
		return cInput.GetKeyUp(UpKey);
	}
	
	private bool CheckDownKeyDown()
	{
		return cInput.GetKeyDown(DownKey);
	}
	
	private bool CheckDownKey()
	{
		return cInput.GetKey(DownKey);
	}
	
	private bool CheckDownKeyUp()
	{
		return cInput.GetKeyUp(DownKey);
	}
	
	private bool CheckLeftKeyDown()
	{
		return cInput.GetKeyDown(LeftKey);
	}
	
	private bool CheckLeftKey()
	{
		return cInput.GetKey(LeftKey);
	}
	
	private bool CheckLeftKeyUp()
	{
		return cInput.GetKeyUp(LeftKey);
	}
	
	private bool CheckRightKeyDown()
	{
		return cInput.GetKeyDown(RightKey);
	}
	
	private bool CheckRightKey()
	{
		return cInput.GetKey(RightKey);
	}
	
	private bool CheckRightKeyUp()
	{
		return cInput.GetKeyUp(RightKey);
	}
	
	/// <summary>
	/// Registers a double tap when the key is pressed again within dashDoubleTapTime; the flag
	/// clears on key release, or when no dash is active once a physics step has passed since the
	/// tap. Called from Update because key-down events are per frame.
	/// </summary>
	private bool CheckDoubleTap(string key) //left
	{
		if ((!onDash) && tapped==true && Time.time - lastPressedTime >= Time.fixedDeltaTime)
		{
			tapped = false;
		}
		
	  if (cInput.GetKeyDown(key))
	  {
	    // E.g. presses at 1.0 s and 1.3 s with a 0.4 s window give 0.3 < 0.4 and set tapped;
	    // presses at 1.0 s and 1.5 s do not.
	    float timeSinceLastPress = Time.time - lastPressedTime;
	    if (timeSinceLastPress < dashDoubleTapTime)
	    {
			lastPressedTime = Time.time;
			tapped = true;
	    }
	    lastPressedTime = Time.time;
	  }
	
		if (cInput.GetKeyUp(key))
		{
			if (tapped)
			{
				tapped = false;
			}
		}
	  return tapped;
	}
	
	/// <summary>
	/// Same logic with its own timestamp and flag; FixedUpdate reads tapped2 when facing east.
	/// </summary>
	private bool CheckDoubleTap2(string key) //right
	{
		if ((!onDash) && tapped2==true && Time.time - lastPressedTime2 >= Time.fixedDeltaTime)
		{
			tapped2 = false;
		}
		
	  if (cInput.GetKeyDown(key))
	  {
	    float timeSinceLastPress = Time.time - lastPressedTime2;
	    if (timeSinceLastPress < dashDoubleTapTime)
	    {
			lastPressedTime2 = Time.time;
			tapped2 = true;
	    }
	    lastPressedTime2 = Time.time;
	  }
	
		if (cInput.GetKeyUp(key))
		{
			if (tapped2)
			{
				tapped2 = false;
			}
		}
	  return tapped2;
	}
	
	/// <summary>
	/// Same logic; tapped3 is read when facing north.
	/// </summary>
	private bool CheckDoubleTap3(string key) //up
	{
		if ((!onDash) && tapped3==true && Time.time - lastPressedTime3 >= Time.fixedDeltaTime)
		{
			tapped3 = false;
		}
		
	  if (cInput.GetKeyDown(key))
	  {
	    float timeSinceLastPress = Time.time - lastPressedTime3;
	    if (timeSinceLastPress < dashDoubleTapTime)
	    {
			lastPressedTime3 = Time.time;
			tapped3 = true;
	    }
	    lastPressedTime3 = Time.time;
	  }
	
		if (cInput.GetKeyUp(key))
		{
			if (tapped3)
			{
				tapped3 = false;
			}
		}
	  return tapped3;
	}

	/// <summary>
	/// Same logic; tapped4 is read when facing south.
	/// </summary>
	private bool CheckDoubleTap4(string key) //down
	{
		if ((!onDash) && tapped4==true && Time.time - lastPressedTime4 >= Time.fixedDeltaTime)
		{
			tapped4 = false;
		}
		
	  if (cInput.GetKeyDown(key))
	  {
	    float timeSinceLastPress = Time.time - lastPressedTime4;
	    if (timeSinceLastPress < dashDoubleTapTime)
	    {
			lastPressedTime4 = Time.time;
			tapped4 = true;
	    }
	    lastPressedTime4 = Time.time;
	  }
	
		if (cInput.GetKeyUp(key))
		{
			if (tapped4)
			{
				tapped4 = false;
			}
		}
	  return tapped4;
	}
	
	
	/// <summary>
	/// Copies the same field list that RestoreState reads back, plus the transform position; grid
	/// fields, achouGround and Trava are not part of it.
	/// </summary>
	public void SaveState(PlatformControllerState state)
	{
		state.AtivaTolerancia = AtivaTolerancia;
		state.Crouched = Crouched;
		state.currentJump = currentJump;
		state.dashTimer = dashTimer;
		state.deltaMovement = deltaMovement;
		state.FACING_DIR = FACING_DIR;
		state.HitDashButton = HitDashButton;
		state.HitJumpButton = HitJumpButton;
		state.isAirDash = isAirDash;
		state.JumpAddImpulse = JumpAddImpulse;
		state.JumpCanAscent = JumpCanAscent;
		state.JumpTimer = JumpTimer;
		state.lastPosition = lastPosition;
		state.lastPressedTime = lastPressedTime;
		state.lastPressedTime2 = lastPressedTime2;
		state.lastPressedTime3 = lastPressedTime3;
		state.lastPressedTime4 = lastPressedTime4;
		state.onDash = onDash;
		state.onGround = onGround;
		state.onJump = onJump;
		state.onStair = onStair;
		state.onWallJump = onWallJump;
		state.Position = transform.position;
		state.pulou = pulou;
		state.tapped = tapped;
		state.tapped2 = tapped2;
		state.tapped3 = tapped3;
		state.tapped4 = tapped4;
		state.TimerTolerancia = TimerTolerancia;
		state.Velocity = Velocity;
		state.walljumpCanAscent = walljumpCanAscent;
		state.walljumpDir = walljumpDir;
		state.wallJumpTimer = wallJumpTimer;
		state._moveX = _moveX;
		state._moveY = _moveY;
	}
	
	/// <summary>
	/// Crouched is assigned through its property, so restoring can raise OnCrouch or OnUnCrouch.
	/// </summary>
	public void RestoreState(PlatformControllerState state)
	{
		AtivaTolerancia = state.AtivaTolerancia;
		Crouched = state.Crouched;
		currentJump = state.currentJump;
		dashTimer = state.dashTimer;
		deltaMovement = state.deltaMovement;
		FACING_DIR = state.FACING_DIR;
		HitDashButton = state.HitDashButton;
		HitJumpButton = state.HitJumpButton;
		isAirDash = state.isAirDash;
		JumpAddImpulse = state.JumpAddImpulse;
		JumpCanAscent = state.JumpCanAscent;
		JumpTimer = state.JumpTimer;
		lastPosition = state.lastPosition;
		lastPressedTime = state.lastPressedTime;
		lastPressedTime2 = state.lastPressedTime2;
		lastPressedTime3 = state.lastPressedTime3;
		lastPressedTime4 = state.lastPressedTime4;
		onDash = state.onDash;
		onGround = state.onGround;
		onJump = state.onJump;
		onStair = state.onStair;
		onWallJump = state.onWallJump;
		transform.position = state.Position;
		pulou = state.pulou;
		tapped = state.tapped;
		tapped2 = state.tapped2;
		tapped3 = state.tapped3;
		tapped4 = state.tapped4;
		TimerTolerancia = state.TimerTolerancia;
		Velocity = state.Velocity;
		walljumpCanAscent = state.walljumpCanAscent;
		walljumpDir = state.walljumpDir;
		wallJumpTimer = state.wallJumpTimer;
		_moveX = state._moveX;
		_moveY = state._moveY;
	}
	
	/// <summary>
	/// A value set here is the starting point for the next step's lerps.
	/// </summary>
	public Vector2 Velocity
	{
		get
		{
			return velocity;
		}
		set
		{
			velocity = value;
		}
	}
}

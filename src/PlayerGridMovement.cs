using System.Collections;
using UnityEngine;
using System;


/// <summary>
/// Steps one grid cell per move, interpolated over several frames.
/// </summary>
public class PlayerGridMovement : MonoBehaviour {

    #region Public Variables
    public string UpKey = "Up";
    public string DownKey = "Down";
    public string LeftKey = "Left";
    public string RightKey = "Right";
    public bool allowDiagonals = false;
    public float moveSpeed = 30.0f;             // The speed at which the unit should move. Make sure that the speed is smaller than the length of the object. If not making diagonal movements it is strongly recommended to set the speed to like 5 or lower as the motion will seem more smooth in that fashion.
    public float gridSize = 10f;                 // The size of the grid this unit will operate on.
    public bool correctDiagonalSpeed = true;    // Whether or not to correct the speed of the diagonal movement.
    
    #endregion
    #region Private Variables
    Vector2 input;
    bool isMoving = false;
    Vector3 startPosition;
    Vector3 endPosition;
    float t;
    float factor;
    public bool Trava;
    private float _moveX;
    private float _moveY;


    #endregion

void Awake()
{

    // Each message name matches a handler below; the Freeze pair only forwards to the Trava pair.
    BaseBehavior.AddListener(gameObject, "TravaControle");
    BaseBehavior.AddListener(gameObject,"DestravaControle");

    BaseBehavior.AddListener(gameObject,"FreezePlayer");
    BaseBehavior.AddListener(gameObject,"UnfreezePlayer");

}

void FreezePlayer()
{
    TravaControle();
}

void UnfreezePlayer()
{
    DestravaControle();
}

void TravaControle()
{
    Trava = true;
}
void DestravaControle()
{
    Trava = false;
}

    public void Update () {
        // A step already under way still finishes, because move never reads Trava.
        if (Trava != true)
        {
            // Input is read only between steps. Opposite keys cancel: left plus right gives 0.
            if (isMoving == false)
            {
                var mx = 0;
                var my = 0;
                if (CheckLeftKey())
                {
                    mx -= 1;
                }
                if (CheckRightKey())
                {
                    mx += 1;
                }

                if (CheckUpKey())
                {
                    my += 1;
                }
                if (CheckDownKey())
                {
                    my -= 1;
                }



                GridInput(mx, my);

            }
        }
    }

    // Handles grid input. mx is horizontal movement, my is vertical.
    // Only the sign of each input is used.
    void GridInput (int mx, int my) {
        input = new Vector2(mx, my);
        // The larger axis wins; on a tie such as (1, 1) x is dropped, so vertical wins.
        if (!allowDiagonals) {
            if (Mathf.Abs(input.x) > Mathf.Abs(input.y)) {
                input.y = 0;
            }
            else {
                input.x = 0;
            }
        }
        if (input != Vector2.zero) {
                StartCoroutine(move(transform));
        }
    }

    // This co-routine moves the unit on a grid over more than one frame. This is called once per grid movement, and continues until the destination is reached
    public IEnumerator move(Transform transform) {
        isMoving = true;
        startPosition = transform.position;
        t = 0;

        endPosition = new Vector3(startPosition.x + System.Math.Sign(input.x) * gridSize, startPosition.y + System.Math.Sign(input.y) * gridSize, startPosition.z);
      
        if (allowDiagonals && correctDiagonalSpeed && input.x != 0 && input.y != 0) {
            // About 1/√2, so a diagonal step keeps the straight-line speed.
            factor = 0.7071f;
        }
        else {
            factor = 1f;
        }
        while (t < 1f) {
            // moveSpeed 30 and gridSize 10 advance t by 3 per second, a third of a second per
            // step; Lerp clamps t above 1 to the end point.
            t += Time.deltaTime * (moveSpeed / gridSize) * factor;

            Vector3 deltaP = Vector3.Lerp(startPosition, endPosition, t) - transform.position;

            MoveBy2(deltaP.x, deltaP.y);

            yield return null;
        }

        // Snap to the exact target, then round to whole units.
        transform.position = endPosition;
        transform.position = new Vector3(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y), Mathf.RoundToInt(transform.position.z));
        isMoving = false;
        yield return 0;
    }

    /// <summary>
    /// Moves whole units only and carries the fraction: 0.4 then 0.4 moves 0, then 1, keeping -0.2.
    /// Translate works in local space.
    /// </summary>
    void MoveBy2(float x, float y) {
        _moveX += x;
        _moveY += y;

        x = Mathf.RoundToInt(_moveX);
        y = Mathf.RoundToInt(_moveY);

        _moveX -= x;
        _moveY -= y;

        this.transform.Translate(x, y, 0);
    }

    /// <summary>
    /// Wrappers over cInput by rebindable action name; the Down and Up forms hold only on the press
    /// or release frame.
    /// </summary>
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
}

/*
 * Circular hitbox that tests overlap against entity boxes, rectangular hitboxes and other circles.
 * _x and _y place the top-left corner of the bounding square relative to the parent entity, so
 * each test finds the center as parent position plus offset plus radius. Mask.Collide picks a test
 * by the other mask's runtime type. A Hitbox checked against a Circle falls back to this table,
 * because Hitbox registers no Circle entry.
 */
using UnityEngine;


public class Circle : Hitbox
{
    /* Variables */
    private uint _radius;

    /* This stores the squared radius of the hitbox, so that the squared distance can be compared directly, instead of calculating an additional square root. */
    private uint _radiusSq;


    /*
     * CIRCLE HITBOX
     */
    public Circle(uint radius = 1, int x = 0, int y = 0)
        : base(1, 1, 0, 0)
    {
        // The setter also sets width and height to the diameter; parent and list are still null
        // here, so no update runs. A radius of 0 equals the initial field value, so the setter
        // returns early and the size stays 1 by 1.
        this.radius = radius;
        _x = x; _y = y;

        // Replaces the Mask and Hitbox entries that the base constructors registered.
        _check[typeof(Mask)] = CollideMask;
        _check[typeof(Hitbox)] = CollideHitbox;
        _check[typeof(Circle)] = CollideCircle;
    }

    // Radius of the circle hitbox.
    public uint radius
    {
        get { return _radius; }
        set
        {
            if (_radius == value) return;
            _radius = value;
            // Squared here so the tests can compare squared distances without a square root; a
            // radius of 3 stores 9.
            _radiusSq = value * value;

            // use the diameter to determine the width and height
            width = height = _radius + _radius;

            // update the lists and parent
            if (list != null) list.Update();
            else if (parent != null) Update();
        }
    }


    public override int x
    {
        // Only the getter is overridden; Hitbox's setter writes _x directly, so setting x to 10
        // with radius 4 reads back 6.
        get { return _x - (int)_radius; }
    }


    public override int y
    {
        get { return _y - (int)_radius; }
    }

    private bool CollideMask(Mask other)
    {

        // Distance from the circle's center to the center of the other entity's box, whose left
        // edge is its position minus its origin.
        var distanceX = Mathf.Abs(parent.x + _x + _radius - (other.parent.x - other.parent.originX) -
        other.parent.width * 0.5f);
        var distanceY = Mathf.Abs(parent.y + _y + _radius - (other.parent.y - other.parent.originY) -
        other.parent.height * 0.5f);

        if (distanceX > (other.parent.width * 0.5f + radius) || distanceY > (other
        .parent.height * 0.5f + radius)) { return false; }

        // Reached only when the center lies within half the box plus the radius on both axes;
        // being inside the half-extent on one axis means the circle crosses an edge.
        if (distanceX <= (other.parent.width * 0.5f) || distanceY <= (other.parent
        .height * 0.5f)) { return true; }

        // Otherwise only the nearest corner can touch. With half-extents 5, radius 3 and distances
        // 7 and 7, this gives 4 + 4 = 8, which is within 9, so they collide.
        var cornerDistance_sq = (distanceX - other.parent.width * 0.5f) * (distanceX -
        other.parent.width * 0.5f) + (distanceY - other.parent.height * 0.5f) * (distanceY
        - other.parent.height * 0.5f);

        return (cornerDistance_sq <= (_radiusSq));
    }

    private bool CollideHitbox(Mask otherMask)
    {
        UnityEngine.Debug.Log("caso2");
        if (otherMask is Hitbox == false) { return false; }

        var other = otherMask as Hitbox;

        float halfWidth = other._width * 0.5f;
        float halfHeight = other._height * 0.5f;

        float thisCircleX = _x + parent.x + _radius;
        float thisCircleY = _y + parent.y + _radius;
        float otherBBX = other._x;
        float otherBBY = other._y;

        if (other.parent != null)
        {
            otherBBX += other.parent.x;
            otherBBY += other.parent.y;
        }

        var distanceX = Mathf.Abs(thisCircleX - otherBBX - halfWidth);
        var distanceY = Mathf.Abs(thisCircleY - otherBBY - halfHeight);

        if (distanceX > (halfWidth + radius) || distanceY > (halfHeight + radius))
        { return false; }

        if (distanceX <= (halfWidth) || distanceY <= (halfHeight)) { return true; }

        var cornerDistance_sq = (distanceX - halfWidth) * (distanceX - halfWidth) + (distanceY - halfHeight) * (distanceY - halfHeight);

        return (cornerDistance_sq <= (_radiusSq));

    }

    private bool CollideCircle(Mask otherMask)
    {
        if (otherMask is Circle == false) { return false; }

        var other = otherMask as Circle;

        var distX = this.parent.x + _x + _radius - (other.parent.x + other._x + other._radius);
        var distY = this.parent.y + _y + _radius - (other.parent.y + other._y + other._radius);

        // The test is strict: radii 3 and 2 with centers 5 apart give 25 < 25, which is false, so
        // touching circles do not collide.
        return (distX * distX) + (distY * distY) < Mathf.Pow(_radius + other._radius, 2);
    }

    public override void Update()
    {
        if (list != null) list.Update();
        else if (parent != null)
        {
            // Negative offsets make parent.x - originX the bounding square's left edge, which
            // matches the Mask-based box tests on other masks.
            parent.originX = -_x;
            parent.originY = -_y;
            parent.width = parent.height = (int)(radius + radius);
        }

        base.Update();
    }

    internal override void DebugDraw()
    {
        UnityEngine.Debug.DrawLine(new Vector3(parent.x - 10, parent.y, 0), new Vector3(parent.x + 10, parent.y, 0), Color.red);
        UnityEngine.Debug.DrawLine(new Vector3(parent.x, parent.y - 10, 0), new Vector3(parent.x, parent.y + 10, 0), Color.red);
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(new Vector3(parent.x + _x + _radius, parent.y + _y + _radius, 0), _radius);
        UnityEngine.Debug.DrawLine(new Vector3(parent.x + _x, parent.y + _y, 0), new Vector3(parent.x + _x + _width, parent.y + _y, 0), Color.white);
        UnityEngine.Debug.DrawLine(new Vector3(parent.x + _x, parent.y + _y + _height, 0), new Vector3(parent.x + _x + _width, parent.y + _y + _height, 0), Color.white);
        UnityEngine.Debug.DrawLine(new Vector3(parent.x + _x, parent.y + _y, 0), new Vector3(parent.x + _x, parent.y + _y + _height, 0), Color.white);
        UnityEngine.Debug.DrawLine(new Vector3(parent.x + _x + _width, parent.y + _y, 0), new Vector3(parent.x + _x + _width, parent.y + _y + _height, 0), Color.white);
    }


}

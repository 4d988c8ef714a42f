/*
 * Axis-aligned rectangle mask placed by _x and _y relative to its parent entity, sized _width by
 * _height. It registers two overlap tests in the inherited _check table. One test is against
 * another entity's box, built from that entity's origin and size. The other is against another
 * Hitbox's own offset and size. Each property setter ignores unchanged values. It then either
 * refreshes the mask list holding this hitbox or, when the hitbox has a parent, copies its box
 * onto that parent through Update.
 */
using UnityEngine;


public class Hitbox : Mask
{
    internal uint _width;
    internal uint _height;
    internal int _x;
    internal int _y;


    public Hitbox(uint width = 1, uint height = 1, int x = 0, int y = 0)
    {
        _width = width;
        _height = height;
        _x = x;
        _y = y;

        _check[typeof(Mask)] = CollideMask;
        _check[typeof(Hitbox)] = CollideHitbox;
    }

    private bool CollideMask(Mask other)
    {

        // Strict inequalities mean boxes that only share an edge do not collide: a box from 0 to
        // 10 against one starting at 10 fails 10 > 10.
        return parent.x + _x + _width > other.parent.x - other.parent.originX &&
        parent.y + _y + _height > other.parent.y - other.parent.originY &&
        parent.x + _x < other.parent.x - other.parent.originX + other.parent.width &&
        parent.y + _y < other.parent.y - other.parent.originY + other.parent.height;
    }

    private bool CollideHitbox(Mask otherMask)
    {
        if (otherMask is Hitbox == false) { return false; }

        var other = otherMask as Hitbox;


        // Reads both parents without a null check, so both hitboxes need an assigned parent.
        return parent.x + _x + _width > other.parent.x + other._x &&
        parent.y + _y + _height > other.parent.y + other._y &&
        parent.x + _x < other.parent.x + other._x + other._width &&
        parent.y + _y < other.parent.y + other._y + other._height;
    }


    public virtual int x
    {
        get { return _x; }
        set
        {
            // Returning on an unchanged value avoids refreshing the list or parent for nothing.
            if (_x == value) return;
            _x = value;

            // A hitbox in a list leaves the parent to the list; a standalone one writes itself to
            // its parent, and one with neither only stores the value.
            if (list != null) list.Update();
            else if (parent != null) Update();
        }
    }


    public virtual int y
    {
        get { return _y; }
        set
        {
            if (_y == value) return;
            _y = value;

            if (list != null) list.Update();
            else if (parent != null) Update();
        }
    }


    public uint width
    {
        get { return _width; }
        set
        {
            if (_width == value) return;
            _width = value;

            if (list != null) list.Update();
            else if (parent != null) Update();
        }
    }


    public uint height
    {
        get { return _height; }
        set
        {
            if (_height == value) return;
            _height = value;

            if (list != null) list.Update();
            else if (parent != null) Update();
        }
    }



    public override void Update()
    {
        // update the parent and mask lists if this is a part of one
        if (list != null) list.Update();
        else if (parent != null)
        {
            // Negating the offset makes parent.x - originX equal parent.x + _x, so the base Mask
            // box test sees the same rectangle as this hitbox.
            parent.originX = -_x;
            parent.originY = -_y;
            parent.width = (int)_width;
            parent.height = (int)_height;
        }

        base.Update();
    }


    internal override void DebugDraw()
    {
        UnityEngine.Debug.DrawLine(new Vector3(parent.x - 10, parent.y, 0), new Vector3(parent.x + 10, parent.y, 0), Color.red);
        UnityEngine.Debug.DrawLine(new Vector3(parent.x, parent.y - 10, 0), new Vector3(parent.x, parent.y + 10, 0), Color.red);
        UnityEngine.Debug.DrawLine(new Vector3(parent.x + _x, parent.y + _y, 0), new Vector3(parent.x + _x + _width, parent.y + _y, 0), Color.white);
        UnityEngine.Debug.DrawLine(new Vector3(parent.x + _x, parent.y + _y + _height, 0), new Vector3(parent.x + _x + _width, parent.y + _y + _height, 0), Color.white);
        UnityEngine.Debug.DrawLine(new Vector3(parent.x + _x, parent.y + _y, 0), new Vector3(parent.x + _x, parent.y + _y + _height, 0), Color.white);
        UnityEngine.Debug.DrawLine(new Vector3(parent.x + _x + _width, parent.y + _y, 0), new Vector3(parent.x + _x + _width, parent.y + _y + _height, 0), Color.white);
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;


public class Mask
{
    public delegate bool CollideDelegate(Mask other);
    
    /*  This is the entity this mask has been assigned to, or null if none has. */
    public DPEntity parent;

    /* This is the list pointer, for collision lists. */
    public MaskList list;

    /* This stores the class used to collide this mask with others. */
    protected Type _class;

    /* This is the collision delegate check array. */
    protected Dictionary<Type, CollideDelegate> _check = new Dictionary<Type, CollideDelegate>();



    /*
     * MASK
     * Base constructor for the Mask class, it should never be called directly.
     */
    public Mask()
    {
        // The runtime type captured here is the key other masks look up in Collide.
        _class = GetType();
        // The base constructor runs first, so subclass constructors overwrite these entries.
        _check[typeof(Mask)] = CollideMask;
        _check[typeof(MaskList)] = CollideMaskList;
    }



    /*
     * COLLIDE
     * Checks for collisions against another Mask.
     * other: The mask to check against.
     * returns: If the Masks are intersecting.
     */
    public virtual bool Collide(Mask mask)
    {
        // Lookup is by exact runtime type: this mask's table first, then the other's with the
        // arguments reversed. A type in neither table never collides.
        if (_check.ContainsKey(mask._class)) return _check[mask._class](mask);
        if (mask._check.ContainsKey(_class)) return mask._check[_class](this);
        return false;
    }



    /*
     * COLLIDE MASK
     * Checks for collision with the base Mask.
     * other: The other Mask to check against.
     * return: If the Masks are intersecting.
     */
    private bool CollideMask(Mask other)
    {
        // Entity bounds overlap, strict on every edge, so touching rectangles do not collide.
        return parent.x - parent.originX + parent.width > other.parent.x - other.parent.originX &&
        parent.y - parent.originY + parent.height > other.parent.y - other.parent.originY &&
        parent.x - parent.originX < other.parent.x - other.parent.originX + other.parent.width &&
        parent.y - parent.originY < other.parent.y - other.parent.originY + other.parent.height;
    }



    /*
     * COLLIDE MASK LIST
     * Checks for collision with another MaskList.
     * other: The Array to check against.
     * return: If this mask overlaps the list.
     */
    protected virtual bool CollideMaskList(Mask other)
    {
        // The list decides, with this mask as the argument.
        if (other is MaskList) return (other as MaskList).Collide(this);
        return false;
    }



    /*
     * ASSIGN TO
     * Assigns this mask to do collision checks with a parent;
     * parent: The DPEntity that this mask belongs to.
     */
    public virtual void AssignTo(DPEntity parent)
    {
        this.parent = parent;
        // Pushes the geometry to the new parent only when not in a list; a null parent skips it.
        if (list == null && parent != null) Update();
    }



    /*
     * UPDATE
     * Method called when Mask data changes, empty by default.
     * May be used my inherited Mask classes.
     */
    public virtual void Update()
    { 
    }


    /*
     * DEBUG DRAW
     * This make the masks visible in the Debug Draw Instruction or OnDrawGizmos functions.
     */
    internal virtual void DebugDraw()
    {
        // Red cross at the entity position, white rectangle for its bounds.
        UnityEngine.Debug.DrawLine(new Vector3(parent.x - 10, parent.y, 0), new Vector3(parent.x + 10, parent.y, 0), Color.red);
        UnityEngine.Debug.DrawLine(new Vector3(parent.x, parent.y - 10, 0), new Vector3(parent.x, parent.y + 10, 0), Color.red);
        UnityEngine.Debug.DrawLine(new Vector3(parent.x - parent.originX, parent.y - parent.originY, 0), new Vector3(parent.x - parent.originX + parent.width, parent.y - parent.originY, 0), Color.white);
        UnityEngine.Debug.DrawLine(new Vector3(parent.x - parent.originX, parent.y - parent.originY + parent.height, 0), new Vector3(parent.x - parent.originX + parent.width, parent.y - parent.originY + parent.height, 0), Color.white);
        UnityEngine.Debug.DrawLine(new Vector3(parent.x - parent.originX, parent.y - parent.originY, 0), new Vector3(parent.x - parent.originX, parent.y - parent.originY + parent.height, 0), Color.white);
        UnityEngine.Debug.DrawLine(new Vector3(parent.x - parent.originX + parent.width, parent.y - parent.originY, 0), new Vector3(parent.x - parent.originX + parent.width, parent.y - parent.originY + parent.height, 0), Color.white);
    }


}

using UnityEngine;

/// <summary>
/// Collision mask built from a texture's pixels: a pixel counts as solid when its alpha passes the
/// threshold test, and each Mask subtype is tested by its own routine registered in _check.
/// </summary>
public class PixelMask : Hitbox
{
	/// <summary>
	/// Row-major, as returned by GetPixels32: index = y * MaskWidth + x, so a 10x4 texture puts
	/// pixel (3,2) at 23.
	/// </summary>
	protected Color32[] pixelData;
	/// <summary>
	/// The point test needs alpha above this value, while the rect, circle and mask-pair tests
	/// accept alpha equal to it.
	/// </summary>
	public int threshold = 1;
	
	protected int MaskWidth;
	protected int MaskHeight;
	
	/// <summary>
	/// Leaves pixelData null, so a subtype using this constructor must fill it before any hit test
	/// runs.
	/// </summary>
	protected PixelMask() : base(1, 1) { }
	
	public PixelMask( Texture2D source, int x = 0, int y = 0) : base(1, 1)
	{
		pixelData = source.GetPixels32();
		_x = x;
		_y = y;
		_width = (uint)source.width;
		_height = (uint)source.height;
		MaskWidth = (int)_width;
		MaskHeight = (int)_height;
		
		// Maps the other collider's type to the routine used against it; a type missing from this
		// table has no pixel routine here.
		_check[typeof(Mask)] = CollideMask;
		_check[typeof(PixelMask)] = CollidePixelmask;
		_check[typeof(Hitbox)] = CollideHitbox;
		_check[typeof(Circle)] = CollideCircle;
	}
	
	/// <summary>
	/// Shared scratch values reused by every instance to avoid allocating per test, so the tests
	/// are not reentrant across threads.
	/// </summary>
	protected static Rect _rect = new Rect(0,0,0,0);
	protected static Vector2 _point = new Vector2(0,0);
	protected static Vector2 _point2 = new Vector2(0,0);
	
	/// <summary>
	/// Replaces the pixels and resizes the mask to the new texture; the offset is reassigned from
	/// the x and y properties.
	/// </summary>
	public void SetData( Texture2D source )
	{
		pixelData = source.GetPixels32();
		_x = x;
		_y = y;
		_width = (uint)source.width;
		_height = (uint)source.height;
		MaskWidth = (int)_width;
		MaskHeight = (int)_height;
	}
	
	/// <summary>
	/// No bounds check: x must be in [0, MaskWidth) and y in [0, MaskHeight), or a neighbouring row
	/// is written or the index throws.
	/// </summary>
	public void SetPixel(int x, int y, Color32 color)
	{
		pixelData[y*MaskWidth + x] = color;
	}
	
	/// <summary>
	/// Treats the other collider's origin-adjusted position as one point and samples the single
	/// pixel under it.
	/// </summary>
	private bool CollidePoint(Mask other)
	{
		Vector2 p1 = new Vector2(parent.x + _x, parent.y + _y);
		Vector2 p2 = new Vector2(other.parent.x - other.parent.originX, other.parent.y - other.parent.originY);
		
		return HitTest(p1, threshold, p2);
	}
	
	public bool CollidePoint(Vector2 p2)
	{
		Vector2 p1 = new Vector2(parent.x + _x, parent.y + _y);
		return HitTest(p1, threshold, p2);
	}
	
	/// <summary>
	/// The other Mask is reduced to its parent's bounding box, so its own shape is ignored.
	/// </summary>
	private bool CollideMask(Mask other)
	{
		_point.x = parent.x + _x;
		_point.y = parent.y + _y;
		
		_rect.x = other.parent.x - other.parent.originX;
		_rect.y = other.parent.y - other.parent.originY;
		_rect.width = other.parent.width;
		_rect.height = other.parent.height;

		return HitTest(_point, threshold, _rect);
	}
	
	private bool CollideHitbox(Mask otherMask)
	{
		if (!(otherMask is Hitbox)) return false;
		Hitbox other = otherMask as Hitbox;
		
		_point.x = parent.x + _x;
		_point.y = parent.y + _y;
		
		_rect.x = other.parent.x + other._x;
		_rect.y = other.parent.y + other._y;
		_rect.width = other._width;
		_rect.height = other._height;
		
		return HitTest( _point, threshold, _rect );
	}
	
	private bool CollidePixelmask( Mask otherMask )
	{
		if (!(otherMask is PixelMask)) return false;
		PixelMask other = otherMask as PixelMask;
		
		_point.x = parent.x + _x;
		_point.y = parent.y + _y;
		
		_point2.x = other.parent.x + other._x;
		_point2.y = other.parent.y + other._y;
		
		return HitTest( _point, threshold, other, _point2, other.threshold);
	}

	
	/// <summary>
	/// Converts the point into mask space and rounds to the nearest pixel; points outside the mask
	/// never hit.
	/// </summary>
	internal bool HitTest( Vector2 firstPoint, int firstAlphaThreshold, Vector2 point )
	{
		int px = Mathf.RoundToInt(point.x - firstPoint.x);
		int py = Mathf.RoundToInt(point.y - firstPoint.y);

		if( px >= 0 && py >= 0 && px < MaskWidth && py < MaskHeight )
		{
			var index = py * MaskWidth + px;
			
			if( pixelData[index].a - firstAlphaThreshold > 0 )
				return true;
		}
		
		return false;
	}
	
	private bool CollideCircle( Mask otherMask)
	{
		if ( !(otherMask is Circle)) return false;
		Circle other = otherMask as Circle;
		
		_point.x = parent.x + _x;
		_point.y = parent.y + _y;
		
		_rect.x = other.parent.x + other._x;
		_rect.y = other.parent.y + other._y;
		_rect.width = other._width;
		_rect.height = other._height;
		
		return HitTestCircle( _point, threshold, _rect, (int)other.radius);
	}
	
	/// <summary>
	/// Tests pixels that lie both inside the rect and within radius of the circle centre, which is
	/// taken as the rect's corner plus radius, in mask-local pixels.
	/// </summary>
	internal bool HitTestCircle( Vector2 firstPoint, int firstAlphaThreshold, Rect rect, int radius )
	{
		// Shift into this mask's local space, where (0,0) is the mask's top-left pixel.
		rect.x -= firstPoint.x;
		rect.y -= firstPoint.y;

		var centerX = Mathf.RoundToInt(rect.x + radius);
		var centerY = Mathf.RoundToInt(rect.y + radius);
		
		// Compared against squared distances so no square root is needed; radius 3 gives 9.
		var radiusSquared = radius * radius;
		
		// Clipping first rejects rects lying wholly outside the mask before any pixel is read.
		var tmpRect = clipRect( new Rectangle(rect.x, rect.y, rect.width, rect.height) );
		if( tmpRect == null )
			return false;
		
		rect.x = tmpRect.x;
		rect.y = tmpRect.y;
		rect.width = tmpRect.width;
		rect.height = tmpRect.height;
		
		// _width and _height are uint and widen to float here.
		var maskRect = new Rectangle( 0, 0, _width, _height );
		
		if( !tmpRect.intersects( maskRect ) )
			return false;

		// we know that the bounds of other intersect the points of this Mask so lets find that intersection
		var intersectionRegion = tmpRect.intersection( maskRect );
		
		rect.x = intersectionRegion.x;
		rect.y = intersectionRegion.y;
		rect.width = intersectionRegion.width;
		rect.height = intersectionRegion.height;

		// Okay, so unlike FashPixelCollider we are using Rect here, so we need to get the bounds of the intersection box, so we can go through every pixel
		int intersectionStartX = (int)System.Math.Round(rect.x);
		int intersectionStartY = (int)System.Math.Round(rect.y);
		int intersectionEndX = (int)System.Math.Round(rect.x + rect.width);
		int intersectionEndY = (int)System.Math.Round(rect.y + rect.height);
		
		int testX = 0;
		int testY = 0;
		
		for (int testRegionX=intersectionStartX; testRegionX<intersectionEndX; testRegionX++)
		{
			//for each Y coordinate...
			for (int testRegionY=intersectionStartY; testRegionY<intersectionEndY; testRegionY++) 
			{ 
				// get Collider Index
				var index = testRegionY*MaskWidth+testRegionX;
				
				// Distance from center
				testX = testRegionX - centerX;
				testY = testRegionY - centerY;
				if( (testX*testX) + (testY*testY) > radiusSquared )
					continue;

				// The length check guards indices past the end of the pixel array.
				if ( index < pixelData.Length && pixelData[index].a - firstAlphaThreshold >= 0 ) 
				{
					// then the two bitmaps are colliding
					return true;
				} 
			} 
		} 
		
		// if we found nothing, then the two bitmaps are not colliding
		return false;
	}
	
	/// <summary>
	/// Reports a hit when any pixel of this mask inside the rect passes the threshold.
	/// </summary>
	internal bool HitTest( Vector2 firstPoint, int firstAlphaThreshold, Rect rect)
	{
		// After this shift, rect coordinates are pixel coordinates in this mask.
		rect.x -= firstPoint.x;
		rect.y -= firstPoint.y;

		var tmpRect = clipRect( new Rectangle(rect.x, rect.y, rect.width, rect.height) );
		if( tmpRect == null )
			return false;
		
		rect.x = tmpRect.x;
		rect.y = tmpRect.y;
		rect.width = tmpRect.width;
		rect.height = tmpRect.height;
		
		var maskRect = new Rectangle( 0, 0, _width, _height );
		
		if( !tmpRect.intersects( maskRect ) )
			return false;


		// we know that the bounds of other intersect the points of this Mask so lets find that intersection
		var intersectionRegion = tmpRect.intersection( maskRect );
		
		rect.x = intersectionRegion.x;
		rect.y = intersectionRegion.y;
		rect.width = intersectionRegion.width;
		rect.height = intersectionRegion.height;

		// Okay, so unlike FashPixelCollider we are using Rect here, so we need to get the bounds of the intersection box, so we can go through every pixel
		int intersectionStartX = (int)System.Math.Round(rect.x);
		int intersectionStartY = (int)System.Math.Round(rect.y);
		int intersectionEndX = (int)System.Math.Round(rect.x + rect.width);
		int intersectionEndY = (int)System.Math.Round(rect.y + rect.height);

		
		for (int testRegionX=intersectionStartX; testRegionX<intersectionEndX; testRegionX++)
		{
			//for each Y coordinate...
			for (int testRegionY=intersectionStartY; testRegionY<intersectionEndY; testRegionY++) 
			{ 
				// get Collider Index
				var index = testRegionY*MaskWidth+testRegionX;
				if ( index < pixelData.Length && pixelData[index].a - firstAlphaThreshold >= 0 ) 
				{
					// then the two bitmaps are colliding so we return true

					return true;
				} 
			} 
		} 
		
		// if we found nothing, then the two bitmaps are not colliding
		return false;
	}
	
	/// <summary>
	/// Overlap of two masks: each rect is clipped in the other's space, then both clipped regions
	/// are walked in step, so a hit needs both pixels at the same world spot to be solid.
	/// </summary>
	internal bool HitTest( Vector2 firstPoint, int firstAlphaThreshold, PixelMask other, Vector2 secondBitmapDataPoint, int secondAlphaThreshold = 1)
	{
		var firstRect = new Rectangle(firstPoint.x, firstPoint.y, _width, _height);
		var secondRect = new Rectangle(secondBitmapDataPoint.x, secondBitmapDataPoint.y, other._width, other._height);
		
		// get secondRect relative to firstRect
		secondRect.x -= firstPoint.x;
		secondRect.y -= firstPoint.y;
		
		// get firstRect relative to secondRect
		firstRect.x -= secondBitmapDataPoint.x;
		firstRect.y -= secondBitmapDataPoint.y;
		
		// fixup rects and see if they intersect
		var collisionRect = clipRect( new Rectangle(secondRect.x, secondRect.y, secondRect.width, secondRect.height) );
		var rect2 = other.clipRect( new Rectangle(firstRect.x, firstRect.y, firstRect.width, firstRect.height) );
		
		// A null from either clip means the rects do not overlap, so there is no collision.
		if( collisionRect == null || rect2 == null )
			return false;

		// Both clips describe the same overlap, so their sizes should match; a mismatch pauses the
		// editor through Debug.Break.
		bool rectsEqual = (collisionRect.width == rect2.width && collisionRect.height == rect2.height);
		
		if ( !rectsEqual )
		{
			Debug.Break();
		}
		
		// Okay, so unlike FashPixelCollider we are using Rect here, so we need to get the bounds of the intersection box, so we can go through every pixel
		int intersectionStartX = (int)System.Math.Round(rect2.x);
		int intersectionStartY = (int)System.Math.Round(rect2.y);
		int intersectionEndX = (int)System.Math.Round(collisionRect.x);
		int intersectionEndY = (int)System.Math.Round(collisionRect.y);
		
		int testWidth = (int)System.Math.Round(collisionRect.width);
		int testHeight = (int)System.Math.Round(collisionRect.height);

		var thisCollider = pixelData;
		var otherCollider = other.pixelData;
		
		var thisDataSize = pixelData.Length;
		var otherDataSize = other.pixelData.Length;
		
		for (int testRegionX=0; testRegionX<testWidth; testRegionX++)
		{
			//for each Y coordinate...
			for (int testRegionY=0; testRegionY<testHeight; testRegionY++) 
			{ 
				var otherIndex = ((intersectionStartY + testRegionY)*other.MaskWidth) + (testRegionX+intersectionStartX);
				var thisIndex = ((intersectionEndY+testRegionY)*MaskWidth) + (testRegionX+intersectionEndX);
				
				if ( otherIndex >= otherDataSize || thisIndex >= thisDataSize )
					continue;
				
				bool otherSolid = otherCollider[otherIndex].a - secondAlphaThreshold >= 0;
				bool thisSolid = thisCollider[thisIndex].a - firstAlphaThreshold >= 0;
				
				if ( otherSolid && thisSolid ) 
				{
					// then the two bitmaps are colliding so we return true
					return true;
				} 
			} 
		} 
		
		// if we found nothing, then the two bitmaps are not colliding
		return false;
	}



	
	/// <summary>
	/// Trims r to the 0..width by 0..height bounds and returns null once nothing remains; r is
	/// changed in place and returned.
	/// </summary>
	private Rectangle clipRect( Rectangle r )
	{
		// start with x
		if( r.x < 0 )
		{
			r.width -= -r.x;
			r.x = 0;
			if( r.x + r.width <= 0 )
				return null;
		}
		
		// then y
		if( r.y < 0 )
		{
			r.height -= -r.y;
			r.y = 0;
			if( r.y + r.height <= 0 )
				return null;
		}
		
		// width and height are the inherited properties, not MaskWidth and MaskHeight.
		if( r.x + r.width >= width )
		{
			r.width -= ( r.x + r.width ) - width;
			if( r.width <= 0 )
				return null;
		}
		
		if( r.y + r.height >= height )
		{
			r.height -= ( r.y + r.height ) - height;
			if( r.height <= 0 )
				return null;
		}
		
		return r;
	}
}


/// <summary>
/// Reference type, so clipRect and the callers share and change the same instance.
/// </summary>
internal class Rectangle
{
	public float x;
	public float y;
	public float width;
	public float height;
	
	public Rectangle(float x=0, float y=0, float width=0, float height=0)
	{
		this.x = x;
		this.y = y;
		this.width = width;
		this.height = height;
	}
	
	public float top { get { return y; } }
	public float bottom { get { return y+height; } }
	public float left { get { return x; } }
	public float right { get { return x+width; } }
	
	/// <summary>
	/// Edges that only touch do not count as intersecting, because the comparisons are strict.
	/// </summary>
	public bool intersects(Rectangle toIntersect)
	{
		var ix = x < toIntersect.x ? toIntersect.x : x;
		var ax = right > toIntersect.right ? toIntersect.right : right;
		if (ax <= ix)
			return false;
		
		var iy = y < toIntersect.y ? toIntersect.y : y;
		var ay = bottom > toIntersect.bottom ? toIntersect.bottom : bottom;
		return ay > iy;
	}

	/// <summary>
	/// Returns a zero-sized rectangle, not null, when there is no overlap.
	/// </summary>
	public Rectangle intersection(Rectangle toIntersect)
	{
		var ix = x < toIntersect.x ? toIntersect.x : x;
		var ax = right > toIntersect.right ? toIntersect.right : right;
		if ( ax <= ix )
			return new Rectangle();
		
		var iy = y < toIntersect.y ? toIntersect.y : y;
		var ay = bottom > toIntersect.bottom ? toIntersect.bottom : bottom;
		if ( ay <= iy )
			return new Rectangle();
		
		return new Rectangle( ix, iy, ax - ix, ay - iy );
	}
}

/*
 * Tracks whether any of a set of screen rectangles is being pressed by a touch or the left mouse
 * button, and turns that into per-frame down and up edges. Update must run once per frame before
 * GetTouchDown or GetTouchUp are read, because both compare the current frame with the previous
 * one.
 */
using UnityEngine;

public class TouchRegion
{
    Rect[] hitRects;
    bool isDownThisFrame;
    bool isDownLastFrame;

    public TouchRegion( Rect _region )
    {
        hitRects = new Rect[2];

        // The normalized values are multiplied by the screen size at construction time, so a later
        // change of resolution is not reflected.
        hitRects[0] = new Rect( _region.xMin*Screen.width,
                                _region.yMin*Screen.height, 
                                _region.xMax*Screen.width,
                                _region.yMax*Screen.height );

        isDownThisFrame = isDownLastFrame = false;


    }

    public TouchRegion( Rect[] _regions )
    {
        hitRects = new Rect[ _regions.Length ];
        for ( int i=0; i!=_regions.Length; ++i )
        {
            hitRects[i] = new Rect( _regions[i].xMin*Screen.width,
                                    _regions[i].yMin*Screen.height, 
                                    _regions[i].xMax*Screen.width,
                                    _regions[i].yMax*Screen.height );
        }
        isDownThisFrame = isDownLastFrame = false;
    }



    public void Update()
    {
        isDownLastFrame = isDownThisFrame;
        isDownThisFrame = false;

        for ( int i=0; i < Input.touchCount; ++i )
        {
            Touch touch = Input.GetTouch( i );
            // Ended and canceled touches no longer count as held, so lifting a finger reads as a
            // release on this frame.
            if ( touch.phase != TouchPhase.Canceled && touch.phase != TouchPhase.Ended )
            {
                // Check for a touch in our region...
                for ( int j = 0; j != hitRects.Length; ++j )
                {
                    if ( hitRects[j].Contains( touch.position ) )
                    {
                        isDownThisFrame = true;
                        break;
                    }
                }
            }
        }

        // For debugging, if there's a mouse, then use it...
        if ( Input.GetMouseButton( 0 ) )
        {
            for ( int j = 0; j != hitRects.Length; ++j )
            {
                if ( hitRects[j].Contains( Input.mousePosition ) )
                {
                    isDownThisFrame = true;
                    break;
                }
            }
        }
    }

    public bool GetTouchDown()
    {
        // True only on the first frame the region becomes pressed; a held press returns false
        // after that.
        return isDownThisFrame && !isDownLastFrame;
    }

    public bool GetTouchUp()
    {
        return !isDownThisFrame && isDownLastFrame;
    }
}

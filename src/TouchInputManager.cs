using UnityEngine;

// Mask tells us which players are human and what corners they will use...

public class TouchInputManager : MonoBehaviour
{
    public enum Corner
    {
        BottomLeft = 0,
        BottomRight = 1,
        TopLeft = 2,
        TopRight = 3
    }
    public enum CornerMask
    {
        None = 0x0,
        BottomLeft = 0x1,
        BottomRight = 0x2,
        TopLeft = 0x4,
        TopRight = 0x8,
        All = 0xf
        
    }
    public enum SinglePlayerMode
    {
        Screen,
        Edges
    }

    CornerMask[] m_playerCorners;
    TouchRegion[] m_playerTouchRegions;
    int m_numHumanPlayers;

    public float m_widescreenTouchScale = 4.0f/3.0f;
    public float m_touchButtonSize = 0.25f;
    public float m_visibleButtonSize = 0.125f;

    /// <summary>
    /// Each bit of the mask is a human player's corner (see Corner); players are indexed in bit
    /// order, BottomLeft first.
    /// </summary>
    public void Event_ConfigureForHumanPlayers( int _humanPlayerMask )
    {
        // You can calculate the size you want as a percentage of the screen height, but you can't
        // guarantee it will be the right proportion of the screen's width - unless you do it
        // manually, like so...
        float widthPercentage = m_touchButtonSize * ( (float)Screen.height / (float)Screen.width );
        // Example: 1920x1080 with a size of 0.25 gives width 0.25*1080/1920 = 0.1406 of the
        // screen, so the button is square in pixels.
        float heightPercentage = m_touchButtonSize;

        // Certain screens are so wide that there needs to be some adjustments and recalculations
        // just to get the required effect.
        if ( (float)Screen.width / (float)Screen.height >= 1.499f )
        {
            widthPercentage *= m_widescreenTouchScale;
            heightPercentage *= m_widescreenTouchScale;
        }

        // The screen is divided into 4 corners that are vertical stretches of the screen where
        // the top two halves are vertically split diagonals and the bottom halves are horizontally
        // split diagonals.  The flow is then buttom left, bottom right, top left and finally top
        // right.  Human players then use these to define their touch regions, if bitIndex represents
        // the corner as defined by the enum Corner...
        // mask 0x1, bitIndex = 0, BottomLeft = 0
        // mask 0x2, bitIndex = 1, BottomRight = 1
        // mask 0x4, bitIndex = 2, TopLeft = 2
        // mask 0x8, bitIndex = 3, TopRight = 3
        
        m_numHumanPlayers = BitUtils.BitCount( _humanPlayerMask );
        m_playerTouchRegions = new TouchRegion[ m_numHumanPlayers ];
        m_playerCorners = new CornerMask[ m_numHumanPlayers ];
        // These two flags choose the split: two players only share halves when one is on each
        // side.
        bool leftCorners = (_humanPlayerMask & (int)( CornerMask.BottomLeft | CornerMask.TopLeft )) != 0;
        bool rightCorners = (_humanPlayerMask & (int)( CornerMask.BottomRight | CornerMask.TopRight )) != 0;
        if ( m_numHumanPlayers == 1 )
        {
           // Find the corner of the one human player and that's all you need to know...

            switch ( Settings.SinglePlayerInputMode )
            {
            case SinglePlayerMode.Screen:
            default:
                // Screen mode, and any unknown setting, makes the whole screen the one touch
                // region.
                m_playerTouchRegions[0] = new TouchRegion( new Rect( 0f, 0f, 1f, 1f ) ); // entire screen
                m_playerCorners[0] = CornerMask.All;
                break;

            case SinglePlayerMode.Edges:
                // Edges mode gives bottom, right and left strips; the top edge is left out.
                Rect[] regions = 
                {
                    new Rect( 0f, 0f, 1f, heightPercentage ), // bottom
                    new Rect( 1f - widthPercentage, 0f, widthPercentage, 1f ), // right
                    new Rect( 0f, 0f,  widthPercentage, 1f ) // left
                };

                m_playerTouchRegions[0] = new TouchRegion( regions );
                m_playerCorners[0] = CornerMask.All;
                break;
            }
        }
        else if ( m_numHumanPlayers == 2 && leftCorners && rightCorners ) // player1left, player2right
        {
            // Find the left or right option taken and then divide the entire
            // screen in half.  If they're both left or right then...

            int index = 0;
            for ( int bitIndex=0; bitIndex!=4; ++bitIndex )
            {
                if ( (_humanPlayerMask & 1<<bitIndex) != 0 )
                {
                    float x = 0.0f;
                    CornerMask mask = CornerMask.None;
                    switch ( (Corner)bitIndex )
                    {
                    case Corner.BottomLeft: 
                    case Corner.TopLeft: 
                        x = 0.0f; 
                        mask = CornerMask.BottomLeft | CornerMask.TopLeft;
                        break;
                    case Corner.BottomRight: 
                    case Corner.TopRight: 
                        // Each side is a full-height half of the screen.
                        x = 0.5f;
                        mask = CornerMask.BottomRight | CornerMask.TopRight;
                        break;
                    }

                    m_playerTouchRegions[index] = new TouchRegion( new Rect( x, 0f, 0.5f, 1f ));
                    m_playerCorners[index] = mask;
                    ++index;
                }
            }
                
        }
        else // any combination
        {
            // Find all the human player's corners and give them a button
            // region that's equal to the touchButtonSize...

            int index=0;
            for ( int bitIndex=0; bitIndex!=4; ++bitIndex )
            {
                if ( (_humanPlayerMask & (1<<bitIndex)) != 0 )
                {
                    float x = 0.0f;
                    float y = 0.0f;
                    switch ( (Corner)bitIndex )
                    {
                    case Corner.BottomLeft: 
                        x = 0f; 
                        y = 0f; 
                        break;
                    case Corner.BottomRight: 
                        x = 1-widthPercentage; 
                        y = 0;
                        break;

                    case Corner.TopLeft: 
                        x = 0f; 
                        y = 1-heightPercentage; 
                        break;
                    case Corner.TopRight: 
                        x = 1-widthPercentage; 
                        y =  1-heightPercentage;
                        break;
                    }

                    // Every other count, including three or four players, gets one corner button
                    // per set bit.
                    m_playerTouchRegions[index] = new TouchRegion( new Rect( x, y, widthPercentage, heightPercentage ));
                    m_playerCorners[index] = (CornerMask)(1<<bitIndex);
                    ++index;
                }
            }
        }

    }



    public CornerMask GetCornerMask( int _playerIndex )
    {
        return m_playerCorners[_playerIndex];
    }

    public TouchRegion GetTouchRegion( int _playerIndex )
    {
        return m_playerTouchRegions[ _playerIndex ];
    }

    public int NumHumans { get { return m_numHumanPlayers; } }
}

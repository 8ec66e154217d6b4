/*
 * In races with more than one human, places a grapple button sprite in each screen corner assigned
 * to each player and colours it by that player's vehicle. Configure does nothing for one or no
 * humans. For each set bit of a player's corner mask, it creates a button, plays the animation
 * matching the colour index, turns it to suit that corner and parents it under this object.
 */
using UnityEngine;

[AddComponentMenu("GUI/In Race Grapple Buttons")]
public class InRaceGrappleButtons : MonoBehaviour
{
    public GameObject m_grappleButton;
    
    public void Configure(RaceManager raceManager, TouchInputManager inputManager)
    {
        int numHumans = inputManager.NumHumans;

        if(numHumans > 1)
        {
            for(int p = 0; p != numHumans; ++p)
            {
                TouchInputManager.CornerMask mask = inputManager.GetCornerMask(p);
                int colourIndex = raceManager.GetVehicle(p).ColourIndex;
                
                for(int i = 0; i != 4; ++i)
                {
                    // Bit i of the corner mask selects corner i: 0 is bottom-left turned 270, 1 is
                    // bottom-right, 2 is top-left turned 180 and 3 is top-right turned 90.
                    if((1 << i & ((int)mask)) != 0)
                    {
                        GameObject go = Instantiate(m_grappleButton) as GameObject;
                        PackedSprite sprite = go.GetComponent<PackedSprite>();
                        sprite.defaultAnim = colourIndex;
                        sprite.PlayAnim(colourIndex);
                        
                        float aspect = (float)Screen.width / (float)Screen.height;
                        
                        float padding = 5.0f;
                        float halfWidth = sprite.width + padding;
                        float halfHeight = sprite.height + padding;
                        // Corners are placed in a space 100 units from centre to top and 100 times
                        // the aspect ratio from centre to side, inset by half the sprite size plus
                        // padding. At 16:9, for example, x is about 177.8 minus that inset.
                        float x = 100.0f * aspect - halfWidth * 0.5f;
                        float y = 100.0f - halfHeight * 0.5f;
                        float angle = 0;
                        
                        switch(i)
                        {
                        case 0:
                            x = -x; y = -y;
                            angle = 270;
                            break;
                        case 1:
                            y = -y;
                            break;
                        case 2:
                            x = -x;
                            angle = 180;
                            break;
                        case 3:
                            angle = 90;
                            break;
                        }
                        
                        Vector3 eul = sprite.transform.eulerAngles;
                        eul.z = angle;
                        sprite.transform.eulerAngles = eul;
                        
                        go.transform.parent = transform;
                        // The position is set after parenting, so x and y are world coordinates.
                        go.transform.position = new Vector3(x, y, 0.0f);
                    }
                }
            }
        }
    }
}

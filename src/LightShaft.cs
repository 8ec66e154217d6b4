/*
 * Builds a flat, vertex-coloured light-shaft mesh at startup. It is pitched by m_verticalAngle and
 * turned to the yaw of the object tagged MainLight. The mesh is a grid of 7 rows along the length
 * by 9 columns across, with colours fading toward every edge through exponential falloffs. Each
 * instance sets m_init once built. The instance that finds every LightShaft built statically
 * batches them all under one new GameObject.
 */
using System;
using UnityEngine;

public class LightShaft : MonoBehaviour
{
    /// <summary>
    /// Set once this instance's mesh exists; the other instances read it to decide when to batch.
    /// </summary>
    private bool m_init = false;
    public float m_verticalAngle = 0.0f;
    public float m_length = 30.0f;
    public float m_width = 7.0f;
    public Color m_colour = Color.white;
    public bool m_colourFromLight = true;
    public float m_intensity = 1.0f;

    void Start()
    {
        Color colour = m_colour;
        float vertAngle = m_verticalAngle;
        float horiAngle = 0.0f;
        float roll = 0.0f;

        GameObject lightObj = GameObject.FindGameObjectWithTag( "MainLight" );
        if( lightObj != null )
        {
            horiAngle = lightObj.transform.rotation.eulerAngles.y;

            if( m_colourFromLight )
            {
                Light lightComp = lightObj.GetComponent<Light>();
                if( lightComp != null )
                {
                    colour = lightComp.color;
                    // The light colour is pre-scaled by the light's intensity, with alpha left
                    // untouched.
                    colour.r *= lightComp.intensity;
                    colour.g *= lightComp.intensity;
                    colour.b *= lightComp.intensity;
                }
            }
        }

        Vector3 vEmitDir = Quaternion.Euler( vertAngle, horiAngle, roll ) * Vector3.forward;
        // A horizontal direction perpendicular to the emit direction, along which the shaft's
        // width spreads.
        Vector3 vWidthDir = -Vector3.Cross( Vector3.up, vEmitDir ).normalized;

        colour.r *= m_intensity;
        colour.g *= m_intensity;
        colour.b *= m_intensity;

        // mesh data
        Mesh m = new Mesh();
        int divCross = 8;
        int divLength = 6;
        // This gives 9 × 7 = 63 vertices and 8 × 6 cells of two triangles each, which is 288
        // indices.
        int totalVertices = (divCross + 1) * (divLength + 1);
        int totalIndices = (divCross * divLength) * 6;
        int tipLength = 2;

        Vector3[] vVertices = new Vector3[totalVertices];
        Color[] cVertices = new Color[totalVertices];
        const float c_axisBrightness = 0.17322835f;
        float tipLengthRatio = (float)tipLength / (float)divLength;
        float falloff1 = 3.5f;
        float falloff2 = 4.0f;
        float falloff3 = 3.0f;

        // build vertex data
        int vertOffset = 0;
        for( int i = 0; i < divLength + 1; ++i )
        {
            // The row parameter is remapped piecewise: the tip third spans 0 to c_axisBrightness,
            // and the rest spans up to 1. For example, row 1 maps 1/6 to 0.087, and row 3 maps 0.5
            // to 0.380.
            float texL = (float)i / (float)divLength;
            // g(x), small gradient for most of the shaft, rapid falloff at the end
            if( texL < tipLengthRatio )
                texL = (texL / tipLengthRatio) * c_axisBrightness;
            else
                texL = ((texL - tipLengthRatio) / (1.0f - tipLengthRatio)) * (1.0f - c_axisBrightness) + c_axisBrightness;

            // calc axis brightness
            float totalAxisBrightness = 1.0f;
            // Brightness peaks at 1 where texL equals c_axisBrightness. It rises as exp(-4(1-t)²)
            // through the tip and falls as exp(-3u²) beyond it, with 2.718 approximating e.
            if( texL > c_axisBrightness )
            {
                totalAxisBrightness = (texL - c_axisBrightness) / (1.0f - c_axisBrightness);
                totalAxisBrightness = Mathf.Pow( 2.718f, -falloff3 * (totalAxisBrightness * totalAxisBrightness) );
            }
            else
            {
                totalAxisBrightness = texL / c_axisBrightness;
                totalAxisBrightness = Mathf.Pow( 2.718f, -falloff2 * ((1.0f - totalAxisBrightness) *  (1.0f - totalAxisBrightness)) );
            }

            // The end rows are forced to black so the shaft fades out at both ends.
            if( i == 0 || i == divLength )
                totalAxisBrightness = 0.0f;
            
            for( int j = 0; j < divCross + 1; ++j )
            {
                // calc side brightness
                float texW = (float)j / (float)divCross;
                // This is the distance from the centre column, scaled to 0..1, so the centre gets
                // exp(0) = 1 and brightness drops toward the sides.
                float sideBrightness = Mathf.Abs( texW - 0.5f ) * 2.0f;
                sideBrightness = Mathf.Pow( 2.718f, -falloff1 * (sideBrightness * sideBrightness) );

                if( j == 0 || j == divCross )
                    sideBrightness = 0.0f;

                // Vertices are in local space, from -m_width/2 to +m_width/2 across and 0 to
                // m_length along. The remapped texL bunches the tip rows closer together near the
                // origin.
                vVertices[vertOffset] = (vWidthDir * (m_width * (texW - 0.5f))) + (vEmitDir * (m_length * texL));
                // Multiplying a Color by a float scales alpha too, so dimmed vertices also become
                // more transparent.
                cVertices[vertOffset++] = colour * (sideBrightness * totalAxisBrightness);
            }
        }

        m.vertices = vVertices;
        m.colors = cVertices;

        int[] indices = new int[totalIndices];

        // quad is the index of each cell's first vertex, i * 9 + j. The extra increment after each
        // row skips the last column's vertex, which starts no cell.
        int quad = 0;
        int index = 0;
        for( int i = 0; i < divLength; ++i )
        {
            for( int j = 0; j < divCross; ++j )
            {
                bool invert = false;
                if( j >= divCross / 2 )
                    invert = true;

                // The diagonal flips in the right half and flips again past the tip rows. This
                // mirrors the triangle diagonals about the centre column and about the tip
                // boundary.
                if( i >= tipLength )
                    invert = !invert;

                if( invert )
                {
                    indices[index++] = quad + 1;
                    indices[index++] = quad + 1 + (divCross + 1);
                    indices[index++] = quad;

                    indices[index++] = quad;
                    indices[index++] = quad + 1 + (divCross + 1);
                    indices[index++] = quad + (divCross + 1);
                }
                else
                {
                    indices[index++] = quad;
                    indices[index++] = quad + 1;
                    indices[index++] = quad + (divCross + 1);

                    indices[index++] = quad + (divCross + 1);
                    indices[index++] = quad + 1;
                    indices[index++] = quad + 1 + (divCross + 1);
                }

                ++quad;
            }
            ++quad;
        }

        m.triangles = indices;

        MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
        meshFilter.mesh = m;
        m.RecalculateBounds();

        m_init = true;

        bool bAllInitialised = true;

        // FindObjectsOfType returns only active LightShaft instances, so only those count toward
        // the check.
        LightShaft[] lightShaftScripts = FindObjectsOfType( typeof( LightShaft ) ) as LightShaft[];
        foreach( LightShaft p in lightShaftScripts )
        {
            if( !p.m_init )
            {
                bAllInitialised = false;
                break;
            }
        }

        // Only an instance whose Start finds every shaft already built does the combine, so all
        // meshes exist by then.
        if( bAllInitialised )
        {
            GameObject[] lightShafts = new GameObject[lightShaftScripts.Length];
            for( int lightShaftIdx = 0; lightShaftIdx < lightShaftScripts.Length; ++lightShaftIdx )
            {
                lightShafts[lightShaftIdx] = lightShaftScripts[lightShaftIdx].gameObject;
            }

            GameObject empty = new GameObject( "LightShaft Batch Object" );
            // Combines the gathered objects for static batching, using the new object as the batch
            // root.
            StaticBatchingUtility.Combine( lightShafts, empty );
        }
    }
}

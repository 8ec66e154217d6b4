/*
 * Shapes a track's cross-section with an AnimationCurve over a width coordinate and derives x
 * positions that approximate the curve with a fixed number of points. The curve is sampled densely
 * into a linked list, and the least significant interior samples are dropped until the target
 * count remains. The survivors and any missing edge points are then written out, mirrored about
 * the centre when symmetric. Results are cached until the point count changes or the asset is
 * re-enabled.
 */
using UnityEngine;

public class TrackCrossSection : ScriptableObject
{
    public AnimationCurve curve;

    public bool symmetric;
    public bool mirror;

    void OnEnable()
    {
        m_distribution = null;
    }

    public float Evaluate( float widthProp )
    {
        // Mirror flips the side before symmetric folds negative positions onto positive ones, so
        // with both set the curve is read at the absolute value of x.
        if ( mirror ) widthProp = -widthProp;
        if ( symmetric ) widthProp = Mathf.Abs( widthProp );
        return curve.Evaluate( widthProp );
    }

    float[] m_distribution;

    public float[] GetDistribution( int _numPoints )
    {
        if ( ( m_distribution == null ) || ( m_distribution.Length != _numPoints ) )
        {
            m_distribution = ComputeApproximation( _numPoints );
        }
        return m_distribution;
    }

    float[] ComputeApproximation( int _numPoints )
    {
        const int NUMSAMPLES = 512;
        int endPoints = symmetric ? (_numPoints+1)/2 : _numPoints;

        float startx = symmetric ? Mathf.Max( curve.keys[0].time, 0f ) : curve.keys[0].time;
        float endx = curve.keys[curve.length-1].time;

        Sample samples = MakeSamples( NUMSAMPLES, startx, endx );

        // Reserves a slot for each boundary the curve does not reach (-1, or 0 when symmetric, and
        // 1); those fixed points are written in after optimisation.
        if ( ( symmetric ) ? (startx > 0f) : (startx > -1f) )
        {
            --endPoints;
        }
        
        if ( endx < 1f )
        {
            --endPoints;
        }

        samples = OptimiseSamples( samples, NUMSAMPLES, endPoints );

        int index = 0;
        float[] result = new float[ _numPoints ];
        if ( symmetric )
        {
            if ( startx > 0f )
            {
                result[_numPoints/2+index] = 0f;
                result[((_numPoints+1)/2)-index-1] = 0f;
                ++endPoints;
                ++index;
            }

            for ( Sample s = samples; s != null; s = s.next, ++index )
            {
                // Example with 5 points and a curve starting at 0: the first sample goes to slot 2
                // twice, the next to slots 3 and 1, and the last to slots 4 and 0, each pair
                // holding x and -x; the centre slot keeps -x, the later write.
                result[_numPoints/2+index] = s.x;
                result[((_numPoints+1)/2)-index-1] = -s.x;
            }

            if ( endx < 1f )
            {
                result[_numPoints/2+index] = 1f;
                result[((_numPoints+1)/2)-index-1] = -1f;
                ++endPoints;
                ++index;
            }
        }
        else
        {
            if ( startx > -1f )
            {
                result[index] = -1f;
                ++endPoints;
                ++index;
            }

            for ( Sample s = samples; s != null; s = s.next, ++index )
            {
                result[index] = s.x;
            }

            if ( endx < 1f )
            {
                result[index] = 1f;
                ++endPoints;
                ++index;
            }
        }
        return result;
    }

    Sample MakeSamples( int numSamples, float startx, float endx )
    {
        Sample start = new Sample();
        Sample next = start;
        // Dividing by numSamples-1 places the last sample exactly on endx.
        float delta = (endx-startx)/(numSamples-1);
        float i = 0f;
        for ( int j = 0; j != numSamples; ++j, ++i )
        {
            Sample sample = new Sample();
            float x = startx+(i*delta);
            sample.x = x;
            sample.y = Evaluate( x );
            sample.prev = next;
            next.next = sample;
            next = sample;
        }
        start.next.prev = null;
        return start.next;
    }

    Sample OptimiseSamples( Sample samples, int numSamples, int targetSamples )
    {
        // The first and last samples are skipped here and in the removal loop, so the curve's end
        // points always survive.
        for ( Sample s = samples.next; s.next != null; s = s.next )
        {
            s.UpdateError();
        }

        for ( ; numSamples > targetSamples; --numSamples )
        {
            float min = float.MaxValue;
            Sample rem = null;
            for ( Sample s = samples.next; s.next != null; s = s.next )
            {
                if( s.error < min )
                {
                    rem = s;
                    min = s.error;
                }

            }
            Sample prev = rem.prev;
            Sample next = rem.next;
            prev.next = next;
            next.prev = prev;
            if ( prev.prev != null )
            {
                prev.UpdateError();
            }
            if ( next.next != null )
            {
                next.UpdateError();
            }
        }
        return samples;
    }

    class Sample
    {
        public Sample prev;
        public Sample next;
        public float x;
        public float y;
        public float error;

        public void UpdateError()
        {
            // The absolute cross product of the vectors to both neighbours is twice the triangle
            // area, so the flattest point scores lowest and is removed first.
            error = Mathf.Abs( (prev.x-x) * (next.y-y) - (prev.y-y) * (next.x-x) );
        }

    }
}

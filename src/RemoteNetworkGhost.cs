/*
 * Plays a remote vehicle from unreliable network state through a jitter buffer. Received frames
 * carry the sender's fixed-tick index and go into a 32-slot ring whose newest slot is m_tailFrame.
 * Gaps are filled by blending, missing ticks are extrapolated, and late packets overwrite their
 * own slot. FixedUpdate plays the oldest unplayed frame and aims to keep c_delayTarget frames
 * queued. When this peer writes the stream, it forwards the frame being played, in the same field
 * order it reads.
 */
using UnityEngine;

public class RemoteNetworkGhost : MonoBehaviour 
{
    private const int           c_bufferSize            = 32;
    /// <summary>
    /// c_discontinuity is the jump that restarts the buffer, c_delayTarget is the number of frames
    /// kept queued, and c_extrapolateLimit is the number of guesses after which the pose is held.
    /// </summary>
    private const int           c_discontinuity         = 8;
    private const int           c_delayTarget           = 4;
    private const int           c_extrapolateLimit      = 15;

    private GhostVehicle        m_vehicle;
    
    /// <summary>
    /// The frame being played and its sender index, written out when this peer writes the stream.
    /// </summary>
    private Frame               m_relayFrame;
    private int                 m_relayFrameIndex;
    /// <summary>
    /// Signed run of ticks the queue has spent above (positive) or below (negative) the target.
    /// </summary>
    private int                 m_framesOffTarget;

    /// <summary>
    /// m_tailFrameIndex is the sender index of slot m_tailFrame, the newest slot, extrapolated or
    /// not. m_numFrames counts the queued unplayed frames ending there. m_numExtrapolatedFrames
    /// counts tail slots that are guesses rather than received frames.
    /// </summary>
    private int                 m_tailFrameIndex;
    private int                 m_tailFrame;
    private int                 m_numFrames;
    private int                 m_numExtrapolatedFrames;
    /// <summary>
    /// Stays true until the first frame after a restart is played.
    /// </summary>
    private bool                m_reset                 = true;

    private Frame[]             m_frames                = new Frame[c_bufferSize];

    void Start()
    {
        m_vehicle       = GetComponent<GhostVehicle>();        
    }

    private struct Frame
    {
        public Vector3      position;
        public Quaternion   rotation;
        public float        grappleForce;
        public short        grapplePointIndex;
        public short        trackSplineIndex;
    }

    void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        if (stream.isWriting)
        {
            GhostSerialisation.Position position    = m_relayFrame.position;
            GhostSerialisation.Rotation rotation    = m_relayFrame.rotation;

            stream.Serialize(ref m_relayFrameIndex);
            stream.Serialize(ref position.x);
            stream.Serialize(ref position.y);
            stream.Serialize(ref position.z);

            stream.Serialize(ref rotation.x);
            stream.Serialize(ref rotation.y);
            stream.Serialize(ref rotation.z);

            stream.Serialize(ref m_relayFrame.grapplePointIndex);
            stream.Serialize(ref m_relayFrame.trackSplineIndex);

            if (m_relayFrame.grapplePointIndex >= 0)
            {
                stream.Serialize(ref m_relayFrame.grappleForce);
            }
        }
        else
        {
            int frameIndex = 0;

            Frame frame = new Frame();
            GhostSerialisation.Position position = new GhostSerialisation.Position();
            GhostSerialisation.Rotation rotation = new GhostSerialisation.Rotation();

            // Every field is read before validation, so the stream stays aligned even when the
            // frame is dropped.
            stream.Serialize(ref frameIndex);
            stream.Serialize(ref position.x);
            stream.Serialize(ref position.y);
            stream.Serialize(ref position.z);

            stream.Serialize(ref rotation.x);
            stream.Serialize(ref rotation.y);
            stream.Serialize(ref rotation.z);

            stream.Serialize(ref frame.grapplePointIndex);
            stream.Serialize(ref frame.trackSplineIndex);

            if (frame.grapplePointIndex >= 0)
            {
                stream.Serialize(ref frame.grappleForce);
            }

            // Index 0 is never accepted, so m_tailFrameIndex stays 0 until the first frame
            // arrives. Frames whose indices fall outside the scene's collections are dropped.
            if (frameIndex > 0 && HasValidIndices(frame))
            {
                frame.position  = position;
                frame.rotation  = rotation;

                // Frames after the last received one may have been extrapolated already; the
                // received frame goes after the last received one either way.
                int tailFrameOffset         = m_tailFrameIndex - frameIndex;
                // Frames past the last received one; e.g. 5 extrapolated slots with the tail 3
                // ahead of the packet gives 2.
                int numFrames               = m_numExtrapolatedFrames - tailFrameOffset;

                if (numFrames > 0)
                {
                    // A jump of c_discontinuity or more from the last received frame, or from now
                    // back to the received one, restarts the buffer.
                    if (m_tailFrameIndex == 0 || numFrames >= c_discontinuity || tailFrameOffset >= c_discontinuity)
                    {
                        m_reset                     = true;
                        m_tailFrame                 = 0;
                        m_numExtrapolatedFrames     = 0;
                        m_numFrames                 = 1;
                        m_tailFrameIndex            = frameIndex;

                        // The received frame becomes the whole queue, and FixedUpdate holds the
                        // pose until c_delayTarget frames are queued.
                        m_frames[0]                 = frame;
                    }
                    else
                    {
                        // Frames between the last received one and the new one are filled in; e.g. a
                        // gap of 3 adds 2 blended frames, then the received one.
                        if ((m_tailFrame -= m_numExtrapolatedFrames) < 0)
                        {
                            m_tailFrame             += c_bufferSize;
                        }
                        int sourceFrame             = m_tailFrame;

                        // The tail advances once per new frame; e.g. with numFrames 3, slots +1
                        // and +2 blend at t = 1/3 and 2/3, and slot +3 takes the packet.
                        for (int i = 1; ; ++i)
                        {
                            if (++m_tailFrame == c_bufferSize)
                            {
                                m_tailFrame         = 0;
                            }

                            if (i == numFrames)
                            {
                                break;
                            }

                            float t = (float)i / (float)numFrames;

                            m_frames[m_tailFrame].position              = Vector3.Lerp(m_frames[sourceFrame].position, frame.position, t);
                            m_frames[m_tailFrame].rotation              = Quaternion.Slerp(m_frames[sourceFrame].rotation, frame.rotation, t);
                            m_frames[m_tailFrame].grappleForce          = Mathf.Lerp(m_frames[sourceFrame].grappleForce, frame.grappleForce, t);
                            m_frames[m_tailFrame].grapplePointIndex     = m_frames[sourceFrame].grapplePointIndex;
                            m_frames[m_tailFrame].trackSplineIndex      = m_frames[sourceFrame].trackSplineIndex;
                        }

                        m_frames[m_tailFrame]       = frame;
                        m_numExtrapolatedFrames     = 0;

                        // A negative offset means the packet is newer than the old tail, so it
                        // becomes the new tail.
                        if (tailFrameOffset < 0)
                        {
                            // The frames after the old tail are new to play. The count is capped
                            // one short of the buffer, so the head never overlaps the tail.
                            m_numFrames             = Mathf.Min(m_numFrames - tailFrameOffset, c_bufferSize - 1);
                            m_tailFrameIndex        = frameIndex;
                        }
                        else
                        {
                            // If we're ahead of the packet's time, 
                            // re-generate extrapolated frames up to now.
                            for (int i=0; i!=tailFrameOffset; ++i)
                            {
                                // Rebuilds the guesses after the packet, so the tail slot and
                                // m_tailFrameIndex end where they were and m_numFrames is
                                // unchanged.
                                ExtrapolateFrame();
                            }
                        }
                    }
                }
                else if (tailFrameOffset < c_bufferSize)
                {
                    // The packet is at or before the last received frame, so it overwrites its own
                    // slot, tailFrameOffset slots back; e.g. tail slot 1 with offset 3 gives slot
                    // 30.
                    int replaceFrame        = (m_tailFrame - tailFrameOffset);

                    if (replaceFrame < 0)
                    {
                        replaceFrame        += c_bufferSize;
                    }

                    m_frames[replaceFrame]  = frame;
                }
            }
        }
    }

    private static bool IsInRange(System.Collections.ICollection items, int index)
    {
        return items != null && index >= 0 && index < items.Count;
    }

    /// <summary>
    /// Sign rules match GhostSerialisation.FromTrackSplineIndex. A grapple index of -1 with a track
    /// index of 0 means no references and passes.
    /// </summary>
    private static bool HasValidIndices(Frame frame)
    {
        if (frame.grapplePointIndex >= 0 && !IsInRange(GrapplePoint.All, frame.grapplePointIndex))
        {
            return false;
        }

        if (frame.trackSplineIndex > 0)
        {
            return IsInRange(TrackSpline.All, frame.trackSplineIndex - 1);
        }

        if (frame.trackSplineIndex < 0)
        {
            return IsInRange(TrackHub.All, -frame.trackSplineIndex - 1);
        }

        return true;
    }

    private void ExtrapolateFrame()
    {
        int tail            = m_tailFrame;
        // The slot before slot 0 is slot 31.
        int tailMinusOne    = (m_tailFrame > 0 ? m_tailFrame : c_bufferSize) - 1;

        if (++m_tailFrame == c_bufferSize)
        {
            m_tailFrame     = 0;
        }

        if (m_numExtrapolatedFrames < c_extrapolateLimit)
        {
            // Repeats the last step: positions 1 then 2 give 3, and the rotation applies the last
            // tick's turn once more.
            m_frames[m_tailFrame].position      = m_frames[tail].position * 2f - m_frames[tailMinusOne].position;
            m_frames[m_tailFrame].rotation      = (m_frames[tail].rotation * Quaternion.Inverse(m_frames[tailMinusOne].rotation)) * m_frames[tail].rotation;
        }
        else
        {
            // After c_extrapolateLimit guesses in a row, the pose is held instead of drifting
            // further.
            m_frames[m_tailFrame].position      = m_frames[tail].position;
            m_frames[m_tailFrame].rotation      = m_frames[tail].rotation;
        }

        m_frames[m_tailFrame].grappleForce      = m_frames[tail].grappleForce;
        m_frames[m_tailFrame].grapplePointIndex = m_frames[tail].grapplePointIndex;
        m_frames[m_tailFrame].trackSplineIndex  = m_frames[tail].trackSplineIndex;

        m_numExtrapolatedFrames++;
    }

    void FixedUpdate()
    {
        // After a restart, the pose holds until c_delayTarget frames are queued.
        if (m_reset && m_numFrames < c_delayTarget)
        {
            m_framesOffTarget       = 0;
            m_vehicle.RepeatFrame();
            return;
        }

        // Lagging behind somewhat, shorten time between frames to catch up.
        if (m_numFrames > c_delayTarget)
        {
            if (m_framesOffTarget < 0)
            {
                m_framesOffTarget   = 0;
            }

            m_framesOffTarget++;

            if (m_framesOffTarget > 30)
            {
                Debug.Log("Overflow");

                m_framesOffTarget   = 0;
                // After more than 30 ticks in a row above target, one queued frame is skipped by
                // moving the head one slot toward the tail.
                m_numFrames--;
            }
        }
        else
        if (m_numFrames < c_delayTarget)
        {
            if (m_framesOffTarget > 0)
            {
                m_framesOffTarget   = 0;
            }

            m_framesOffTarget--;

            if (m_framesOffTarget < -30)
            {
                Debug.Log("underflow");

                m_framesOffTarget   = 0;
                // After more than 30 ticks in a row below target, this tick repeats the pose and
                // consumes nothing, giving the queue time to grow.
                m_vehicle.RepeatFrame();
                return;
            }
        }
        else
        {
            m_framesOffTarget       = 0;
        }

        if (m_numFrames == 0)
        {
            // An empty queue gets one extrapolated frame that counts as the new tail, so playback
            // keeps moving.
            ExtrapolateFrame();

            m_tailFrameIndex++;
            m_numFrames++;
        }

        // The head is the oldest queued frame, m_numFrames - 1 slots behind the tail; e.g. tail
        // slot 1 with 4 queued gives head slot 30 after wrapping.
        int headIndex               = m_tailFrame - m_numFrames + 1;
        int headMinus1Index         = m_tailFrame - m_numFrames;

        if (headIndex < 0)
        {
            headIndex += c_bufferSize;
        }
        if (headMinus1Index < 0)
        {
            headMinus1Index += c_bufferSize;
        }

        m_relayFrame                = m_frames[headIndex];
        m_relayFrameIndex           = m_tailFrameIndex - m_numFrames + 1;

        // The head and the slot before it are one fixed tick apart.
        Vector3         velocity    = (m_frames[headIndex].position - m_frames[headMinus1Index].position) * (1f / Time.fixedDeltaTime);
        GrapplePoint    gp          = (m_frames[headIndex].grapplePointIndex >= 0 ? GrapplePoint.All[m_frames[headIndex].grapplePointIndex] : null);

        TrackSpline     ts;
        TrackHub        th;

        GhostSerialisation.FromTrackSplineIndex(out ts, out th, m_frames[headIndex].trackSplineIndex);

        // No waypoint is sent over the network, so 0 is passed; m_reset marks the first frame
        // after a restart.
        m_vehicle.NewFrame(m_frames[headIndex].position, 
                           m_frames[headIndex].rotation, 
                           velocity, 
                           gp, 
                           m_frames[headIndex].grappleForce, 
                           ts, 
                           th, 
                           0, 
                           m_reset);

        m_reset                     = false;

        m_numFrames--;
    }
}

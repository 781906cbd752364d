/*
 * Moves, rotates and scales a target Transform from its current pose to an end pose that this
 * component derives from its own transform, optionally relative to a second base Transform.
 * Callers either snap the target with SetTransformToEnd or run the DoTween coroutine, which blends
 * start to end over m_duration seconds along m_curve and can add a yaw and pitch twist. Both store
 * the base Transform in m_baseTransform before GetEndTransform reads it, so the end pose is fixed
 * once when the call starts.
 */
using System.Collections;
using UnityEngine;

public class AnimTweenTarget : MonoBehaviour
{
    public enum TweenMode
    {
        Additive,
        Static,
        StaticOffset,
        StaticUnscaled
    }

    public float Duration
    {
        get
        {
            return m_duration;
        }
    }

    /// <summary>
    /// Picks the end pose by m_mode. Additive adds this object's local offsets to the world pose of
    /// the target or of m_baseTransform. Static and StaticUnscaled take this object's world pose,
    /// and StaticUnscaled keeps the target's own scale. Any other mode, StaticOffset included, uses
    /// this object's world pose as an origin and adds the target's or base's local offsets scaled
    /// by this object's scale.
    /// </summary>
    private void GetEndTransform(Transform target, out Vector3 endPosition, out Quaternion endRotation, out Vector3 endScale)
    {
        if (m_mode == TweenMode.Additive)
        {
            if (m_baseTransform == null)
            {
                // The local position is added straight to the world position, without rotating it
                // by the target's rotation.
                endPosition = target.position + base.transform.localPosition;
                endRotation = target.rotation * base.transform.localRotation;
                endScale = Vector3.Scale(target.localScale, base.transform.localScale);
            }
            else
            {
                endPosition = m_baseTransform.position + base.transform.localPosition;
                endRotation = m_baseTransform.rotation * base.transform.localRotation;
                endScale = Vector3.Scale(m_baseTransform.localScale, base.transform.localScale);
            }
        }
        else if (m_mode == TweenMode.Static)
        {
            endPosition = base.transform.position;
            endRotation = base.transform.rotation;
            endScale = base.transform.localScale;
        }
        else if (m_mode == TweenMode.StaticUnscaled)
        {
            endPosition = base.transform.position;
            endRotation = base.transform.rotation;
            endScale = target.localScale;
        }
        else if (m_baseTransform == null)
        {
            endPosition = base.transform.position + Vector3.Scale(target.localPosition, base.transform.localScale);
            endRotation = base.transform.rotation * target.localRotation;
            endScale = Vector3.Scale(target.localScale, base.transform.localScale);
        }
        else
        {
            endPosition = base.transform.position + Vector3.Scale(m_baseTransform.localPosition, base.transform.localScale);
            endRotation = base.transform.rotation * m_baseTransform.localRotation;
            endScale = Vector3.Scale(m_baseTransform.localScale, base.transform.localScale);
        }
    }

    public void SetTransformToEnd(Transform target, Transform baseTransform = null)
    {
        m_baseTransform = baseTransform;
        Vector3 endPosition;
        Quaternion endRotation;
        Vector3 endScale;
        GetEndTransform(target, out endPosition, out endRotation, out endScale);
        target.position = endPosition;
        target.rotation = endRotation;
        target.localScale = endScale;
    }

    /// <summary>
    /// Coroutine meant to be run with StartCoroutine. It yields once per frame until elapsed
    /// Time.time reaches m_duration. With m_duration 0 the loop never runs and the target goes
    /// straight to the end pose.
    /// </summary>
    public IEnumerator DoTween(Transform target, Transform baseTransform = null)
    {
        m_baseTransform = baseTransform;
        Vector3 startPosition = target.position;
        Quaternion startRotation = target.rotation;
        Vector3 startScale = target.localScale;
        Vector3 endPosition;
        Quaternion endRotation;
        Vector3 endScale;
        GetEndTransform(target, out endPosition, out endRotation, out endScale);
        float t = 0f;
        float startTime = Time.time;
        float invDuration = 1f / m_duration;
        Vector3 lastPosition = startPosition;
        // Only x and y of the world-space move feed the twist. For example, a 30 unit move on x
        // with weight 1 and clamp 20 gives a 20 degree twist.
        Vector2 fullTwist = endPosition - startPosition;
        fullTwist.x = Mathf.Clamp(fullTwist.x * m_twistWeight.x, -m_twistClamp.x, m_twistClamp.x);
        fullTwist.y = Mathf.Clamp(fullTwist.y * m_twistWeight.y, -m_twistClamp.y, m_twistClamp.y);
        while (t < m_duration)
        {
            float normT = t * invDuration;
            float alpha = m_curve.Evaluate(normT);
            // LerpUnclamped lets curve values outside 0 to 1 overshoot past the start or end pose.
            target.position = Vector3.LerpUnclamped(startPosition, endPosition, alpha);
            target.localScale = Vector3.LerpUnclamped(startScale, endScale, alpha);
            if (m_twist)
            {
                Quaternion rotation = Quaternion.LerpUnclamped(startRotation, endRotation, alpha);
                float twistAlpha = m_twistCurve.Evaluate(normT);
                // The twist is applied on top of the blended rotation, around the world up axis
                // for x and the left axis for y, scaled by m_twistCurve.
                rotation = Quaternion.AngleAxis(fullTwist.y * twistAlpha, Vector3.left) * Quaternion.AngleAxis(fullTwist.x * twistAlpha, Vector3.up) * rotation;
                target.rotation = rotation;

                lastPosition = target.position;
            }
            else
            {
                target.rotation = Quaternion.LerpUnclamped(startRotation, endRotation, alpha);
            }
            yield return null;
            // Elapsed time is read after the yield, so the last frame may pass m_duration. The
            // assignments after the loop snap the target exactly to the end pose.
            t = Time.time - startTime;
        }
        target.position = endPosition;
        target.rotation = endRotation;
        target.localScale = endScale;
        yield break;
    }

    [SerializeField]
    private bool m_twist;

    [SerializeField]
    private Vector2 m_twistWeight = new Vector2(1f, 1f);

    [SerializeField]
    private Vector2 m_twistClamp = new Vector2(20f, 20f);

    [SerializeField]
    private AnimationCurve m_twistCurve;

    [SerializeField]
    private float m_duration = 1f;

    [SerializeField]
    private TweenMode m_mode;

    [SerializeField]
    private AnimationCurve m_curve;


    /// <summary>
    /// Set by every SetTransformToEnd and DoTween call and read only by GetEndTransform, so a later
    /// call replaces the base of an earlier one.
    /// </summary>
    private Transform m_baseTransform;
    }

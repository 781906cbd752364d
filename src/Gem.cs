/*
 * A board piece carrying its element, monster, block and damage multiplier that glides itself to
 * the board position of its Column and Row. Setting either marks the destination dirty; Update
 * then asks the Board for the new position and moves there with accelerating speed, playing an
 * appear sound on arrival. The other methods compare elements, pass matches to the block and drive
 * Animator states.
 */
using MelriLor.Core;
using UnityEngine;
using UnityEngine.Serialization;

public class Gem : MonoBehaviour
{
    public Monster Monster;
    public Element Element;
    public float DamageMultiplier = 1.0f;
    public Block Block;
    public GameObject Prefab;
    [FormerlySerializedAs("OverlayLocator")]
    [SerializeField]
    private GameObject m_overlayLocator;
    public GameObject OverlayLocator
    {
        get
        {
            return m_overlayLocator;
        }
    }

    public bool DisablePositioning = false;

    [SerializeField]
    private float m_acceleration = 150.0f;
    [SerializeField]
    private float m_velocity = 20.0f;

    private Board m_board;
    private float m_currentVelocity;
    private AudioTriggerIDs m_audioTriggerIDs;

    private Animator m_animator;
    private bool m_wasTouched;

    private bool m_destinationDirty = true;
    private int m_row;
    private int m_column;

    private Vector3 m_destination;
    private bool m_reachedDestination = false;

    public int Row
    {
        get
        {
            return m_row;
        }
        set
        {
            m_row = value;
            // Recalculated on the next Update, which also restarts movement for a gem that had
            // arrived.
            m_destinationDirty = true;
        }
    }

    public int Column
    {
        get
        {
            return m_column;
        }
        set
        {
            m_column = value;
            m_destinationDirty = true;
        }
    }

    void Awake()
    {
        if (SceneSingleton<Board>.Exists)
        {
            m_board = SceneSingleton<Board>.Instance;
        }

        m_currentVelocity = m_velocity;
        m_audioTriggerIDs = AudioTriggerIDs.Instance;
        m_animator = GetComponent<Animator>();
    }

    public bool Matches(Gem other)
    {
        return this.Element.Equals(other.Element);
    }

    public void Matched(System.Collections.Generic.List<Gem> gems, bool matchAdjacent = true)
    {
        this.Block.MatchedAdjacent(gems, matchAdjacent);
    }

    void Update()
    {
        // Without a Board the flag stays set and is retried each frame.
        if (m_destinationDirty && m_board)
        {
            m_destination = m_board.GetPosition(Column, Row);
            m_reachedDestination = false;
            m_destinationDirty = false;
        }

        // DisablePositioning pauses movement, but the destination is still kept current.
        if (DisablePositioning || m_reachedDestination)
            return;

        var position = this.transform.position;
        // Arrival is seen on the frame after the gem is snapped onto its destination; only then
        // does the sound play and the speed reset for the next move.
        if (position == m_destination)
        {
            SceneSingleton<AudioTriggerManager>.Instance.TriggerAudio(m_audioTriggerIDs.Board.GemAppear, gameObject);
            m_currentVelocity = m_velocity;
            m_reachedDestination = true;
            return;
        }

        // With the defaults and a 0.02 s frame, speed becomes 23 and the first step covers 23 ×
        // 0.02 = 0.46 units.
        m_currentVelocity += (m_acceleration * Time.deltaTime);
        var velocity = (m_destination - position);

        float distance = velocity.magnitude;
        float trim = m_currentVelocity * Time.deltaTime;

        // Snaps onto the destination instead of overshooting when this frame's step would reach or
        // pass it.
        if (trim >= distance)
        {
            transform.position = m_destination;
        }
        else
        {
            // Normalises the offset to a direction, skipping the divide when the distance is
            // effectively zero.
            if (distance > float.Epsilon)
            {
                velocity /= distance;
            }

            transform.position = position + (velocity * trim);
        }
    }

    public void SetFlashForBiggestCluster(bool start)
    {
        m_animator.enabled = start;
        
        m_animator.SetBool(GemFactory.GemAnimTouched, start);
        m_animator.enabled = true;
        m_animator.SetBool(GemFactory.GemAnimHint, start);
    }

    public void SetTouched(bool touched)
    {
        // Repeat calls with the same value are ignored, so the Animator is only touched on a
        // change.
        if (m_wasTouched == touched)
            return;

        m_animator.enabled = true;
        m_animator.SetBool(GemFactory.GemAnimTouched, touched);
        m_wasTouched = touched;
    }

    public void SetPop()
    {
        m_animator.enabled = true;
        m_animator.SetTrigger(GemFactory.GemAnimPop);
    }

    public void SetPrimed()
    {
        m_animator.enabled = true;
        m_animator.SetTrigger(GemFactory.GemAnimPrimed);
    }
}

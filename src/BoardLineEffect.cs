/*
 * Draws the board's link effects through two BoardLineEffectGemGeo batches, one for straight lines
 * between gems and one for circles on single gems, and animates them by swapping sprite frames on
 * their materials. Initialise must run before MakeLine, MakeCircle, Commit or Reset, which use the
 * batches it creates; repeat calls do nothing. Update cycles m_time over m_playbackTime and, when
 * the frame index changes, sets each material's UV rectangle and a colour ramp for the element of
 * the gem drawn last.
 */
using System;

using UnityEngine;

public class BoardLineEffect : MonoBehaviour
{
    [SerializeField]
	private GameObject m_straightEffect;

	[SerializeField]
	private GameObject m_circleEffect;

	[SerializeField]
	private Sprite[] m_frames;

    [SerializeField]
	private Sprite[] m_circleFrames;

	[SerializeField]
	private Texture[] m_elementalTextures;

    [SerializeField]
	private Material m_material;

	[SerializeField]
	private float m_playbackTime = 1;

	private GameObject m_combinedGO;

	private Renderer m_combinedRenderer;

	private BoardLineEffectGemGeo m_straightLines;
	private BoardLineEffectGemGeo m_circles;

    private Board m_board;

	private float m_time;
	private int m_index;

    /// <summary>
    /// Count means no element has been set yet, which leaves the ramp texture unchanged.
    /// </summary>
    private Element.Type m_elementType = Element.Type.Count;

    private int m_shaderColorRampID = 0;
    private int m_shaderMainTexID = 0;

    private void Awake()
    {
        m_index = -1;

        m_shaderColorRampID = Shader.PropertyToID("_ColourRamp");
        m_shaderMainTexID = Shader.PropertyToID("_MainTex_ST");

        // No material work happens here, since the batches stay null until Initialise.
        Update();
    }
	
    public void Initialise(Board board)
    {
		if (m_straightLines != null || m_circles != null)
			return;

		m_straightLines = new BoardLineEffectGemGeo();
		m_circles = new BoardLineEffectGemGeo();

		m_straightLines.Initialise(board, gameObject, m_straightEffect);
		m_circles.Initialise(board, gameObject, m_circleEffect);

		m_straightLines.Material.SetTexture("_MainTex", m_frames[0].texture);
		m_circles.Material.SetTexture("_MainTex", m_circleFrames[0].texture);

        m_board = board;
		
		Reset();
    }

    public GameObject MakeLine(Gem start, Gem end)
	{
		m_elementType = start.Element.Identifier;
        Vector3 deltaPosition = end.transform.position - start.transform.position;
		deltaPosition.Normalize();

		// Half the offset from start to end, which is the line's midpoint relative to the start
		// gem.
		Vector3 localPos = (end.transform.position - start.transform.position) / 2.0f;
		// Acos gives 0 to pi, so the sign is taken from the horizontal direction to tell apart
		// lines at mirrored angles on either side of vertical.
		float angle = Mathf.Acos(Vector3.Dot(Vector3.up, deltaPosition));
		if (deltaPosition.x > 0.0f)
			angle = -angle;

		// For an end gem directly above the start, angle is 0 and the rotation passed is minus pi
		// over 2.
		m_straightLines.AddGemData(start, localPos, angle - Mathf.PI / 2.0f, 1.0f);

		m_straightLines.CommitGemData();

		return null;
    }

	public GameObject MakeCircle(Gem start)
	{
		m_elementType = start.Element.Identifier;
		m_circles.AddGemData(start, Vector3.zero, 0.0f, 1.0f);

		m_circles.CommitGemData();

		return null;
	}

	public void Remove(GameObject obj)
	{
	}

	public void Commit()
	{
		m_straightLines.CommitGemData();
		m_circles.CommitGemData();
	}

	public void Reset()
	{
		m_straightLines.ResetGemData();
		m_circles.ResetGemData();
	}

    private void UpdateGeoMaterial(BoardLineEffectGemGeo geo, Sprite sprite)
    {
        Vector4 inner = UnityEngine.Sprites.DataUtility.GetInnerUV(sprite);
        // Packs the sprite's inner UV rectangle as scale (width, height) then offset (x, y), the
        // layout of a _ST texture property.
        Vector4 vec = new Vector4(inner.z - inner.x, inner.w - inner.y, inner.x, inner.y);

        if (m_elementalTextures.Length > 0 && m_elementType != Element.Type.Count)
        {
            Texture gemTex = m_elementalTextures[(int)m_elementType];
            geo.Material.SetTexture(m_shaderColorRampID, gemTex);
        }

        geo.Material.SetVector(m_shaderMainTexID, vec);
    }

    private void Update()
    {
		m_time = (m_time + Time.deltaTime) % m_playbackTime;

		int totalFrames = m_frames.Length;
		// With 8 frames, a 1 second playback and m_time 0.3, frame 2 is shown; m_circleFrames is
		// indexed the same way, so it needs at least as many sprites as m_frames.
		int frameIndex = (int)(totalFrames * (m_time / m_playbackTime));

        if (m_index != frameIndex && m_straightLines != null)
        {
			Sprite lineFrame = m_frames[frameIndex];
            Sprite circleFrame = m_circleFrames[frameIndex];
            
            UpdateGeoMaterial(m_straightLines, lineFrame);
            UpdateGeoMaterial(m_circles, circleFrame);
			m_index = frameIndex;
        }
    }
}

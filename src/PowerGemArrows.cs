/*
 * Animates a two-ended line and a scalable square for a power gem effect. Move slides the two line
 * endpoints from start to target positions and Update copies them into the LineRenderer each
 * frame, while Scale grows or shrinks the Square child at a given position. Both run as coroutines
 * started by name and share one timer and one moving flag.
 */
using UnityEngine;

public class PowerGemArrows : MonoBehaviour {

    public float LerpTime = 1;

    public LineRenderer line;

    public GameObject Square;

    private float m_time = 1;
	private bool moving;

	Vector3[] Targets = new Vector3[2];
    Vector3[] StartPositions = new Vector3[2];
    private Vector3 m_arrowOnePos;
    private Vector3 m_arrowTwoPos;

    private float m_scaleTarget = 1;

    private state m_state;

    private enum state
    {
        Out,
        In,
        Stop,
    }

    void Update () {
        // Nothing is drawn without a LineRenderer, though Move still updates the endpoints.
        if(line == null)
        {
            return;
        }
        line.SetPosition(0, m_arrowOnePos);
        line.SetPosition(1, m_arrowTwoPos);
    }

    public void ScaleLine(float numberOfLanes)
    {
        // Only a three-lane count changes the width, to 2.25 at both ends; any other value leaves
        // the line as it is.
        if (numberOfLanes == 3)
        {
            line.SetWidth(numberOfLanes * 0.75f, numberOfLanes * 0.75f);
        }
    }

    public void ScaleToValue(float target, Vector3 position)
    {
        transform.position = new Vector3(position.x, position.y, position.z);
        m_scaleTarget = target;
        // A running Scale is stopped first so the newest target restarts from the current scale.
        if (!moving)
        {
            StartCoroutine("Scale");
        }
        else
        {
            StopCoroutine("Scale");
            StartCoroutine("Scale");
        }
    }

    System.Collections.IEnumerator Scale()
    {
        m_time = 0;
        moving = true;
        Vector3 startScale = Square.transform.localScale;
        Vector3 targetScale = new Vector3(m_scaleTarget, m_scaleTarget, 1);
        // Lerps over LerpTime seconds, e.g. 0.5 s into a 1 s run gives the midpoint; a LerpTime of
        // zero or less skips the loop and snaps straight to the target.
        while (m_time < LerpTime)
        {
            Square.transform.localScale = Vector3.Lerp(startScale, targetScale, m_time / LerpTime);
            m_time += Time.deltaTime;
            yield return null;
        }
        Square.transform.localScale = targetScale;
        moving = false;
    }

    public void MoveToCentre()
    {
        // Only the targets change; the endpoints move from the start positions of the last
        // MoveToTargets call.
        Targets[0] = Vector3.zero;
        Targets[1] = Vector3.zero;
        if (!moving)
        {
            StartCoroutine("Move");
        }
        else
        {
            StopCoroutine("Move");
            StartCoroutine("Move");
        }
    }

    public void MoveToTargets(Vector3 targetOne, Vector3 targetTwo, Vector3 startOne, Vector3 startTwo)
    {
        Targets[0] = targetOne;
        Targets[1] = targetTwo;

        StartPositions[0] = startOne;
        StartPositions[1] = startTwo;

        if (!moving)
        {
            StartCoroutine("Move");
        }
        else
        {
            StopCoroutine("Move");
            StartCoroutine("Move");
        }
    }

    System.Collections.IEnumerator Move()
    {
        m_time = 0;
        moving = true;
        Vector3 startOne = StartPositions[0];
        Vector3 startTwo = StartPositions[1];
        while (m_time < LerpTime)
        {
            m_arrowOnePos = Vector3.Lerp(startOne, Targets[0], m_time / LerpTime);
            m_arrowTwoPos = Vector3.Lerp(startTwo, Targets[1], m_time / LerpTime);
            m_time += Time.deltaTime;
            yield return null;
        }
        // Snaps to the exact targets because the last lerp step stops short of the end.
        m_arrowOnePos = Targets[0];
        m_arrowTwoPos = Targets[1];
        moving = false;
    }

}

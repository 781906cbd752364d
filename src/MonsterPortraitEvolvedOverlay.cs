/*
 * Forwards an info click to the MonsterPortrait found above this object on enable, passing that
 * portrait itself.
 */
using UnityEngine;



public class MonsterPortraitEvolvedOverlay : MonoBehaviour
{
    private MonsterPortrait m_context;

    public void OnEnable()
    {
        m_context = GetComponentInParent<MonsterPortrait>();
    }

    public void OnDisable()
    {
    }

    public void OnInfoClicked()
    {
        m_context.InformationClicked( m_context );
    }
}

/*
 * Sets the two localized labels of an evolution prompt to one of three states: currently evolving,
 * ready to evolve or ready to summon. Each setter picks the keys for both labels and decides
 * whether the description is shown.
 */
using UnityEngine;

public class MonsterEvoPrompt : MonoBehaviour
{
    [SerializeField]
    private LocalizeText    m_evoStatePrompt;
    
    [SerializeField]
    private LocalizeText    m_evoStateDescription;
    
    public void SetCurrentlyEvoing()
    {
        m_evoStatePrompt.SetKey("SHARDS_CURRENTLY_EVOLVING");
        m_evoStateDescription.SetKey("SHARDS_WAIT_UNTIL_EVOLVED");
        m_evoStateDescription.gameObject.SetActive(true);               
    }
    
    public void SetReadyToEvolve(bool extraShards)
    {
        m_evoStatePrompt.SetKey("SHARDS_READY_TO_EVOLVE");
        m_evoStateDescription.SetKey("SHARDS_HELP_TEXT");
        // Unlike the other two states, the description shows only when the caller reports extra
        // shards.
        m_evoStateDescription.gameObject.SetActive(extraShards);
    }
    
    public void SetReadyToSummon()
    {
        m_evoStatePrompt.SetKey("SHARDS_READY_TO_SUMMON");
        m_evoStateDescription.SetKey("SHARDS_SUMMON_HELP_TEXT");        
        m_evoStateDescription.gameObject.SetActive(true);
    }
}

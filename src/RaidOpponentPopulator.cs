/*
 * Holds the portrait holders, an opponent template, a select context and a private portrait list;
 * it defines no methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class RaidOpponentPopulator : MonoBehaviour
{
    public List<GameObject> PortraitHolders;
    public GameObject OpponentTemplate;
    public RaidOpponentSelectContext Context;
    private List<GameObject> m_monsterPortraits = new List<GameObject>();
}

/*
 * Shows a monster portrait's shard progress or its summon button, and sends the summon request.
 * Init picks the panel from the monster's shard count and its evolution requirement. SummonClick
 * starts BeginTraining, which checks affordability, runs the online training request, then calls
 * Init again to refresh the panels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MonsterPortraitSummonOverlay : MonoBehaviour
{
    public GameObject ShardsPanel;
    public Text ShardCount;
    public GameObject SummonPanel;
    public UberButton SummonButton;
    public SpriteResourceLoader Icon;

    private Definitions.MonsterDefinition m_monsterDefinition;
    /// <summary>
    /// Set only while a request is in flight, so repeated clicks do not start a second request.
    /// </summary>
    private bool m_requestingTraining;

    public void Init(Definitions.MonsterDefinition monsterDefinition)
    {
        m_monsterDefinition = monsterDefinition;

        // True while the stored shards are below the requirement. For example, 3 shards against 10
        // required gives the text "3/10".
        bool hasShards = m_monsterDefinition.Shards < m_monsterDefinition.Evo.ShardCount;

        if (hasShards)
        {
            ShardsPanel.SetActive(true);
            SummonPanel.SetActive(false);
            ShardCount.text = string.Format("{0}/{1}", m_monsterDefinition.Shards, m_monsterDefinition.Evo.ShardCount);

            // The icon comes from the manifest entry matched by the monster's identifier, not from
            // the definition itself.
            Icon.Resource = GameManifest.Instance.Monsters.GetMonster(m_monsterDefinition.MonsterIdentifier).ShardIcon;
        }
        else
        {
            ShardsPanel.SetActive(false);
            SummonPanel.SetActive(true);
        }
    }

    public void SummonClick()
    {
        if (m_requestingTraining)
            return;

        // The coroutine runs on the parent portrait, so its lifetime follows that portrait rather
        // than this overlay.
        GetComponentInParent<MonsterPortrait>().StartCoroutine(BeginTraining());
    }

    public IEnumerator BeginTraining()
    {
        // If training cannot be afforded, nothing is requested and the flag is never set. Init
        // still runs below.
        if (MonsterEvolution.CanAffordTraining(m_monsterDefinition))
        {
            m_requestingTraining = true;

            SummonButton.ShowLoading();
            MM.Online.TrainMonsterRequest trainingRequest = MM.Online.Training.TrainMonster(m_monsterDefinition);
            yield return trainingRequest;
            SummonButton.HideLoading();

            if (trainingRequest.IsSuccessful)
            {
                if (trainingRequest.TrainingMonster != null)
                {
                }
                else if (trainingRequest.TrainedMonster != null)
                {
                }
            }

            // The flag is cleared whether or not the request succeeded.
            m_requestingTraining = false;
        }

        // Runs on every path, so the panels reflect the definition after any change made by the
        // request.
        Init(m_monsterDefinition);
    }
}

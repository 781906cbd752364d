/*
 * Plays a monster's class, element and category voice triggers together, subject to a percentage
 * roll. It builds their IDs from the trigger table and passes them to the scene's trigger manager.
 */
using MelriLor.Core;
using Definitions;
using UnityEngine;


public class AudioMonsterVoiceManager : Singleton<AudioMonsterVoiceManager>
{
    public void PlayerMonsterVoice(MonsterDefinition monsterDefinition, int chance = 100, GameObject position = null)
    {
        // Random.Range with ints returns 0 to 99. So chance 100 always plays, and chance 50 plays
        // for rolls 0 to 50.
        if (Random.Range(0, 100) > chance)
        {
            return;
        }

        string[] triggerIds = new string[3];

        triggerIds[0] = AudioTriggerIDs.Instance.Monster.GetClassVoiceTrigger(monsterDefinition);
        triggerIds[1] = AudioTriggerIDs.Instance.Monster.GetElementVoiceTrigger(monsterDefinition);
        triggerIds[2] = AudioTriggerIDs.Instance.Monster.GetCategoryVoiceTrigger(monsterDefinition);

        var triggerManager = SceneSingleton<AudioTriggerManager>.Instance;
        triggerManager.TriggerMonsterVoice(triggerIds, position);
    }
}

/*
 * Keeps the player's artefacts in two lists: Awake builds DebugOwned with one artefact per
 * database definition, and Start fills Owned from the server before setting Initialized. Equip,
 * UnEquip and Sell start the coroutines on Artefact from this component, because Artefact is not a
 * MonoBehaviour and cannot start them itself.
 */
using MelriLor.Core;
using System.Collections;
using System.Collections.Generic;

public class ArtefactsInventory : Singleton<ArtefactsInventory>
{
    public List<Artefact> DebugOwned = new List<Artefact>();

    public List<Artefact> Owned = new List<Artefact>();

    public bool Initialized;

    public bool ActiveRequest;

    void Awake()
    {
        for (int i = 0; i < Definitions.MonstersDatabase.Instance.ArtefactDefinitions.Count; ++i)
        {
            Definitions.ArtefactDefinition artefact = Definitions.MonstersDatabase.Instance.ArtefactDefinitions[i];

            DebugOwned.Add(new Artefact(artefact));
        }
    }

    IEnumerator Start()
    {
        yield return MM.Online.Requests.Artefacts.List(Owned);

        Initialized = true;

        MM.Log.DebugYellow("ArtefactsInventory Initialized");
    }

    public Artefact GetArtefactFromMonster(Definitions.MonsterDefinition monsterDefinition)
    {
        // Returns the first owned artefact attached to a monster with the same Identifier, or
        // null; monsterDefinition must not be null.
        return Owned.Find((artefact) => artefact.MonsterDefinition != null && artefact.MonsterDefinition.Identifier == monsterDefinition.Identifier);
    }

    public void UnEquip(Artefact artefact, Definitions.MonsterDefinition monsterDefinition)
    {
        StartCoroutine(artefact.UnEquip(monsterDefinition));
    }

    public void Equip(Artefact artefact, Definitions.MonsterDefinition monsterDefinition)
    {
        // Looks up the artefact already on this monster so that it can be detached first; the
        // detach and the new attach start in the same frame and run side by side.
        Artefact previousArtefact = GetArtefactFromMonster(monsterDefinition);

        if (previousArtefact != null)
        {
            StartCoroutine(previousArtefact.UnEquip(monsterDefinition));
        }

        StartCoroutine(artefact.Equip(monsterDefinition));
    }

    public void Sell(Artefact artefact)
    {
        StartCoroutine(artefact.Sell(artefact.MonsterDefinition));

        // The artefact leaves the local list at once, without waiting for the sell request started
        // above.
        Owned.Remove(artefact);
    }
}

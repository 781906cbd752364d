/*
 * Holds one artefact's definition, its numeric identifier and the monster it is attached to, and
 * runs the server requests that attach, detach and sell it as coroutines. Each request is wrapped
 * in showing and hiding the request blocker screen. Equip and UnEquip change the local
 * MonsterDefinition before their request is sent.
 */
using System;
using System.Collections;
using Definitions;

[Serializable]
public class Artefact
{
    public ArtefactDefinition Definition;

    public long Identifier;

    public MonsterDefinition MonsterDefinition;

    public Artefact(long identifier, ArtefactDefinition artefactDefinition, MonsterDefinition monsterDefinition)
    {
        Identifier = identifier;

        Definition = artefactDefinition;

        MonsterDefinition = monsterDefinition;
    }

    /// <summary>
    /// Leaves Identifier at 0 and MonsterDefinition null; ArtefactsInventory builds its DebugOwned
    /// list with this constructor.
    /// </summary>
    public Artefact(ArtefactDefinition definition)
    {
        Definition = definition;
    }

    public IEnumerator Equip(MonsterDefinition monsterDefinition)
    {
        MonsterDefinition = monsterDefinition;

        SceneSingleton<RequestBlockerScreen>.Instance.Show();

        yield return MM.Online.Requests.Artefacts.Attach(this, monsterDefinition);

        SceneSingleton<RequestBlockerScreen>.Instance.Hide();
    }

    public IEnumerator UnEquip(MonsterDefinition monsterDefinition)
    {
        // The local link is cleared even when no monster is given, but only a non-null monster
        // sends a Detach request.
        MonsterDefinition = null;

        if (monsterDefinition != null)
        {
            SceneSingleton<RequestBlockerScreen>.Instance.Show();

            yield return MM.Online.Requests.Artefacts.Detach(this, monsterDefinition);

            SceneSingleton<RequestBlockerScreen>.Instance.Hide();
        }
    }

    public IEnumerator Sell(MonsterDefinition monsterDefinition)
    {
        SceneSingleton<RequestBlockerScreen>.Instance.Show();

        // Detaches first and waits for that request to finish, then sends the sell request.
        yield return UnEquip(monsterDefinition);

        yield return MM.Online.Requests.Artefacts.Sell(this);

        SceneSingleton<RequestBlockerScreen>.Instance.Hide();
    }
}

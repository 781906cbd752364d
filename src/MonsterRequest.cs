/*
 * Loads and builds one monster from a definition as a coroutine. It retains the graphics prefab,
 * writes the requested health into the definition clamped to the range 0 to MaxHealth, and then
 * instantiates and constructs the monster and waits for its Load. For example, 150 with MaxHealth
 * 100 becomes 100, and -5 becomes 0. The built monster is left in the Monster field.
 */
using System.Collections;
using Definitions;
using UnityEngine;

public class MonsterRequest
{
    public MonsterDefinition Definition;
    public Monster Monster;
    public int Health;

    ////////////////////////////////////////////////////////////////////////

    public IEnumerator Execute(MonoBehaviour owner)
    {
        MonsterFactory factory = MelriLor.Core.Singleton<MonsterFactory>.Instance;

        MonsterManifest.MonsterGraphics definitionGroup =
            Definition.Payload.GetGraphics(Definition);

        yield return definitionGroup.MonsterPrefab.Retain();

        // Set the Definition's health to the specified amount, but clamp it a little mindfully..
        Definition.Health = Mathf.Min(Mathf.Clamp(Health, 0, Definition.MaxHealth), Definition.MaxHealth);

        GameObject monsterObject = (GameObject)GameObject.Instantiate(definitionGroup.MonsterPrefab.Asset);
        Monster = monsterObject.GetComponent<Monster>();
        Monster.Construct(Definition);

        // The prefab is released only after Load finishes, by which point the instance already
        // exists.
        yield return Monster.Load();

        Debug.LogFormat("Loaded: {0}", Definition.LocalizedName);

        // ... release the prefab we wanted to have.
        definitionGroup.MonsterPrefab.Release();
    }
}

/*
 * One shared singleton instance carrying a monster, shard count and artefact.
 */
using Definitions;
using MelriLor.Core;
using UnityEngine;

public class GachaContext : Singleton<GachaContext>
{
    public MonsterDefinition Monster;
    public int Shards;
    public Artefact Artefact;
}

/*
 * A typed resource for MonstersDatabase assets, with no members of its own.
 */
using UnityEngine;

using Definitions;

public class MonsterMastersResource : Resource<MonstersDatabase>
{

}

/*
 * Exposes a serialized monster masters resource as the read-only Database property.
 */
using UnityEngine;

public class MonsterMastersManifest : Manifest
{
    [SerializeField]
    MonsterMastersResource m_database;
    public MonsterMastersResource Database { get { return m_database; } }
}

/*
 * A typed resource for MercenaryUnlockDatabase assets, with no members of its own.
 */
using UnityEngine;

public class MercenaryResource : Resource<MercenaryUnlockDatabase>
{

}

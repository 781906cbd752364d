/*
 * A typed resource for PotionDatabase assets, with no members of its own.
 */
using UnityEngine;

public class PotionsResource : Resource<PotionDatabase>
{
}

/*
 * A typed resource for AIDatabase assets, with no members of its own.
 */
using UnityEngine;

public class OpponentResource : Resource<AIDatabase>
{

}

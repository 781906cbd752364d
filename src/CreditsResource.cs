/*
 * A typed resource for CreditsDatabase assets, with nothing added beyond
 * Resource<CreditsDatabase>.
 */
using UnityEngine;

public class CreditsResource : Resource<CreditsDatabase>
{

}

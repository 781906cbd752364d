/*
 * A typed resource for PricingDatabase assets, with no members of its own.
 */
using UnityEngine;
using Definitions;

public class PricingResource : Resource<PricingDatabase>
{

}

using UnityEngine;
using MM.Definitions;

public class PricingResource : Resource<PricingDatabase>
{

}

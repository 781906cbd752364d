/// <summary>
/// Battle kinds; Dig, Wild and Primary_Mission share Campaign's zero, so comparisons cannot tell
/// them apart.
/// </summary>
public enum BattleType
{
	Campaign,
	Vault,
	Debug,
	Event,
	Dig = Campaign,
	Wild = Campaign,
	Primary_Mission = Campaign
}

/*
 * Static helpers that tell whether a monster can still be healed or levelled and work out how many
 * potions that takes and which pricing key applies. The state checks compare a monster's level or
 * server-side health with its cap. The pricing methods turn the missing amount into a potion count
 * and, for heals and boosts, pick a substitute key when the inventory holds too few potions.
 */
using Definitions;
using MM.Online;
using MelriLor.FenbeLio;
using UnityEngine;

public class MonsterBoost
{
    public enum State
    {
        Max, 
        BoostAvailable,
    }

    public static State GetExpState(MonsterDefinition definition)
    {
        // Without a service manager no player data can be read, so the monster is reported as
        // maxed.
        if (CoreObjectManager.ServiceManager == null) return State.Max;

        var potionDef = PotionDatabase.Instance.GetDefinition("monster_xp");
        var level = definition.Subtype.Level;
        var monsterService = OnlineServiceManager.Instance.GetService<PlayerService>();

        var max = monsterService.Player.MasterLevel;

        // Levels below the player's master level can still be raised; an equal or higher level
        // counts as maxed.
        if (level < max)
        {
            return State.BoostAvailable;
        }

        return State.Max;
    }

    public static State GetHealthState(MonsterDefinition definition)
    {
        if (CoreObjectManager.ServiceManager == null) return State.Max;

        var potionDef = PotionDatabase.Instance.GetDefinition("health");
       
        // Health comes from the server copy, so a heal is offered only while it is below the
        // definition's maximum.
        var currentHealth = OnlineHelper.CurrentServerHealth(definition);
        var maxHealth = definition.MaxHealth;
        if (currentHealth < maxHealth)
        {
            return State.BoostAvailable;
        }

        return State.Max;
    }

	public static void GetRequiredHealPricing(MonsterDefinition definition, ref string basePricingType, ref string pricingType, ref int quantity)
	{
		//definition is used to get the current health
		var currentHealth = OnlineHelper.CurrentServerHealth(definition);
		// Missing health, e.g. max 500 with 320 left gives 180; the ref arguments are overwritten,
		// not read.
		var healthRequired = definition.MaxHealth - currentHealth;
		GetHealPrice(out basePricingType, out pricingType, out quantity, healthRequired);
	}
	
	public static void GetRequiredRevivePricing(int maxHealth, ref string basePricingType, ref string pricingType, ref int quantity)
	{
		//definition is not used to get the current health becasue the monster is at 0 health and we can't get the current health from the defitition
		GetHealPrice(out basePricingType, out pricingType, out quantity, maxHealth);
	}
	
	private static void GetHealPrice(out string basePricingType, out string pricingType, out int quantity, int healthRequired)
	{
		var potionDef = PotionDatabase.Instance.GetDefinition("health");
		var playerdService = OnlineServiceManager.Instance.GetService<PlayerService>();

		//The sub cost for Life-Pots is 1:1 so we only want the quantity not the quantity/health
		quantity = Mathf.CeilToInt(healthRequired / potionDef.Value);

		// Substitute pricing applies when the owned health potions can't cover the count, e.g. 2
		// owned against 3 needed; basePricingType always keeps the normal key.
		bool substitute = playerdService.Player.Inventory.HealthPotions < quantity;
		basePricingType = "health_potion_cost";
		pricingType = substitute ? "health_potion_substitute_cost" : basePricingType;
	}

    public static void GetRequiredLevelUpPricing(MonsterDefinition definition, ref string pricingType, ref int quantity)
    {
        var potionDef = PotionDatabase.Instance.GetDefinition("monster_xp");
        // XP still needed to finish the current level on the DEFAULT leveling curve: that level's
        // XPRequired minus the monster's current Exp.
        var xpRequired = MonstersDatabase.Instance.GetLeveling("DEFAULT", definition.Subtype.Level).XPRequired - definition.Exp;
        var playerdService = OnlineServiceManager.Instance.GetService<PlayerService>();

        //The sub cost for XP-Pots is 1:1 so we only want the quantity not the quantity/xpPerPot
        quantity = Mathf.CeilToInt(xpRequired / potionDef.Value);
		// Level-up pricing never switches to a substitute key, whatever the inventory holds.
		pricingType = "xp_potion_cost";
    }
	
	
	public static void GetRequiredBoostPricing(ref string basePricingType, ref string pricingType, ref int quantity)
	{
        var potionDef = PotionDatabase.Instance.GetDefinition("boost_potion");
        var playerdService = OnlineServiceManager.Instance.GetService<PlayerService>();
		
		// A boost always costs one potion, so the substitute key is chosen only when no stat
		// potions are owned.
		quantity = 1;
		bool substitute = playerdService.Player.Inventory.MonsterStatPotions < quantity;
		basePricingType = "boost_potion_cost";
		pricingType = substitute ? "boost_potion_substitute_cost" : basePricingType;
	}
}

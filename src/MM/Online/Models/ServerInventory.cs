/*
 * Mirrors the server inventory: potion counts and a helper monster are read from each "inventory"
 * message, which the constructor subscribes to, and the shared PlayerState's Inventory is told
 * afterwards.
 */
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
    public class ServerInventory
    {
        public ServerMonster HelperMonster { get; private set; }
        public ServerRevives Revives { get; private set; }

        public long HealthPotions;
        public long MonsterXpPotions;
        public long MonsterStatPotions;

        PlayerState m_state;

        public ServerInventory(PlayerState state)
        {
            m_state = state;
            // Revives is built once here with the same PlayerState.
            Revives = new ServerRevives( state );

            Singleton<MessageDispatcher>.Instance.AddMessageHandler("inventory", OnInventoryReceived);
        }

        // Update Methods -------------------------------------------------------------------------
        public void OnInventoryReceived(System.Collections.Generic.IDictionary<string, object> inventoryData)
        {
            long healthPotions, monsterXpPotions, monsterStatPotions;
            Dictionary<string, object> potionData;
            // All three counts must parse together; if any one is missing, every count keeps its
            // previous value.
            if (inventoryData.TryGetTypedValue("potions", out potionData)
                && potionData.TryGetTypedValue("h", out healthPotions)
                && potionData.TryGetTypedValue("xp", out monsterXpPotions)
                && potionData.TryGetTypedValue("s", out monsterStatPotions))
            {
                HealthPotions = healthPotions;
                MonsterXpPotions = monsterXpPotions;
                MonsterStatPotions = monsterStatPotions;
            }

            Dictionary<string, object> helperData;
            // Without a "helper" entry the previous helper monster stays in place.
            if (inventoryData.TryGetTypedValue("helper", out helperData))
            {
                var helperMonster = ServerMonster.CreateFromDataTree(helperData);
                HelperMonster = helperMonster;
            }

            // Fires after every inventory message, whether or not anything changed.
            m_state.Inventory.OnServerInventory(this);
        }
    }
}

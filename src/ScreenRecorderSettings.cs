/*
 * Stores a persisted on/off recording preference per moment, under a key such as
 * ScreenRecorderSettings_Gacha. Every write, whether through Toggle or the indexer setter, is
 * followed by a Flush.
 */
using UnityEngine;

public class ScreenRecorderSettings : MonoBehaviour
{
	public enum Moment
	{
		Gacha,
		CampaignBattle,
		SyndicateRaid,
		Count
	}

    static readonly string SettingsKeyFormat = "ScreenRecorderSettings_{0}";

    private string GetKey( Moment moment )
    {
        return string.Format( SettingsKeyFormat, moment.ToString() );
    }

    public bool Toggle( Moment moment )
    {
        bool result = PlayerSettingsStorage.ToggleBool( GetKey( moment ) );
        PlayerSettingsStorage.Flush();
        return result;
    }

    public bool this[ Moment moment ]
    {
        get { return PlayerSettingsStorage.GetBool( GetKey( moment ) ); }
        set
        {
            PlayerSettingsStorage.SetBool( GetKey( moment ), value );
            PlayerSettingsStorage.Flush();
        }
    }
}

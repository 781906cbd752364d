/*
 * Provides the forced-upgrade prompt's localized texts and fixed URL by overriding the base
 * handler's four properties.
 */
using MelriLor.Core;
using MelriLor.FenbeLio.AppIntegration;

public class MMForcedUpgradeHandler : ForceUpgradeHandler
{
    public const string ForceUpgradeLink = "https://upgrade-links.example/services/links/play/mm";
    /// <summary>
    /// Each getter translates its key on every read, and nothing is stored in this class.
    /// </summary>
    public override string Title { get { return Singleton<Localization>.Instance.Translate("FORCE_UPGRADE_TITLE"); } }
    public override string Body { get { return Singleton<Localization>.Instance.Translate("FORCE_UPGRADE_BODY"); } }
    public override string Button { get { return Singleton<Localization>.Instance.Translate("UPDATE_NOW"); } }
    public override string URL { get { return ForceUpgradeLink; } }
}

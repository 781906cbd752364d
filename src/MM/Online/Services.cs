/*
 * Static getters that fetch the time and player services from the online service manager, and the
 * user service from the core service manager, on every read; nothing is cached here.
 */
namespace MM.Online
{
    /// <summary>
    /// Shortcuts to the services that most screens use.
    /// </summary>
    public static class Services
    {
        public static TimeService TimeService
        {
            get { return OnlineServiceManager.Instance.GetService<TimeService>(); }
        }

        public static PlayerService PlayerService
        {
            get { return OnlineServiceManager.Instance.GetService<PlayerService>(); }
        }

        public static MelriLor.FenbeLio.Services.UserService UserService
        {
            get { return MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<MelriLor.FenbeLio.Services.UserService>(); }
        }
    }
}

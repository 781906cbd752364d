/*
 * Possible results of asking for an ad to be cached.
 */
namespace MelriLor.Advertising
{
    public enum CacheAdResponse
    {
        SendingRequest,
        RequestStillInProgress,
        AdAlreadyCached,
        NotSupported
    }
}

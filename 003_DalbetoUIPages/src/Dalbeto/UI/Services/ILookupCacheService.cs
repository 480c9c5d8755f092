namespace Dalbeto.UI.Services
{
    /// <summary>
    /// Registered as a scoped service by the app; no screen calls a member of it.
    /// </summary>
    public interface ILookupCacheService
    {
    }
}

/*
 * Empty implementation of ILookupCacheService that adds no members.
 */
namespace Dalbeto.UI.Services
{
    public class LookupCacheService : ILookupCacheService
    {
    }
}

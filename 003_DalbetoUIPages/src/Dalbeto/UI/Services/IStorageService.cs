/*
 * Async key-value storage contract with typed and raw-string access, removal, clearing and key
 * checks; typed reads can yield null.
 */
namespace Dalbeto.UI.Services
{
    public interface IStorageService
    {
        Task<T?> GetItemAsync<T>(string key);
        Task SetItemAsync<T>(string key, T value);
        Task<string?> GetItemAsStringAsync(string key);
        Task SetItemAsStringAsync(string key, string value);
        Task RemoveItemAsync(string key);
        Task ClearAsync();
        Task<bool> ContainKeyAsync(string key);
    }
}

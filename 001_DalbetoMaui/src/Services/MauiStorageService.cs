/*
 * Exposes the inherited local-storage methods through IStorageService. Each explicit interface
 * member forwards to the base method of the same name and turns its result into a Task, either by
 * awaiting it or with AsTask.
 */
using Dalbeto.UI.Services;

namespace Dalbeto.Maui.Services;

/// <summary>
/// IStorageService over the same Preferences store that MauiLocalStorageService uses.
/// </summary>
public class MauiStorageService : MauiLocalStorageService, IStorageService
{
    /// <summary>
    /// These are explicit implementations, so callers that hold the class itself still see the
    /// inherited signatures rather than these Task-returning ones.
    /// </summary>
    async Task<T?> IStorageService.GetItemAsync<T>(string key) where T : default => await GetItemAsync<T>(key);
    Task IStorageService.SetItemAsync<T>(string key, T value) => SetItemAsync(key, value).AsTask();
    async Task<string?> IStorageService.GetItemAsStringAsync(string key) => await GetItemAsStringAsync(key);
    Task IStorageService.SetItemAsStringAsync(string key, string value) => SetItemAsStringAsync(key, value).AsTask();
    Task IStorageService.RemoveItemAsync(string key) => RemoveItemAsync(key).AsTask();
    Task IStorageService.ClearAsync() => ClearAsync().AsTask();
    Task<bool> IStorageService.ContainKeyAsync(string key) => ContainKeyAsync(key).AsTask();
}

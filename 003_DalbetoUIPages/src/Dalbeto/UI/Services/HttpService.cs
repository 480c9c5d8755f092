/*
 * Wraps IDataService GET and PUT calls so callers get a HttpServiceResponse instead of a null or
 * an exception. Both public methods go through SendAsync, which awaits the call, treats a null
 * result as a failure with a message naming the endpoint, and turns any exception into a failure
 * carrying its message.
 */
namespace Dalbeto.UI.Services
{
    /// <summary>
    /// Calls through IDataService and reports the outcome as Success/Message/Data instead of a
    /// null result. An empty answer or an exception counts as a failure.
    /// </summary>
    public class HttpService
    {
        private readonly IDataService _dataService;

        public HttpService(IDataService dataService)
        {
            _dataService = dataService;
        }

        public Task<HttpServiceResponse<T>> GetAsync<T>(string endpoint) where T : class
            => SendAsync(endpoint, () => _dataService.GetAsync<T>(endpoint));

        public Task<HttpServiceResponse<T>> PutAsync<T>(string endpoint, object? data) where T : class
            => SendAsync(endpoint, () => _dataService.PutAsync<T>(endpoint, data));

        /// <summary>
        /// Because the call is passed as a delegate, the try block covers both starting and
        /// awaiting it, so a synchronous throw is caught too.
        /// </summary>
        private static async Task<HttpServiceResponse<T>> SendAsync<T>(string endpoint, Func<Task<T?>> send) where T : class
        {
            try
            {
                var data = await send();
                if (data is null)
                    return new HttpServiceResponse<T> { Success = false, Message = $"Sin respuesta de {endpoint}" };
                return new HttpServiceResponse<T> { Success = true, Data = data };
            }
            catch (Exception ex)
            {
                return new HttpServiceResponse<T> { Success = false, Message = ex.Message };
            }
        }
    }

    public class HttpServiceResponse<T>
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
        /// <summary>
        /// Data is set only on success; on failure it keeps its default.
        /// </summary>
        public T? Data { get; set; }
    }
}

using Microsoft.JSInterop;
using System.Text.Json;

namespace peldeTec
{
    /// <summary>
    /// Reads and writes the browser's window.localStorage, each value stored as JSON.
    /// </summary>
    public class LocalStorage
    {
        private readonly IJSRuntime _js;

        public LocalStorage(IJSRuntime js)
        {
            _js = js;
        }

        public async Task SetAsync<T>(string key, T value)
        {
            await _js.InvokeVoidAsync("localStorage.setItem", key, JsonSerializer.Serialize(value));
        }

        /// <summary>
        /// A missing key gives the type's default, null for text.
        /// </summary>
        public async Task<T> GetAsync<T>(string key)
        {
            string json = await _js.InvokeAsync<string>("localStorage.getItem", key);
            return json == null ? default : JsonSerializer.Deserialize<T>(json);
        }

        public async Task ClearAsync()
        {
            await _js.InvokeVoidAsync("localStorage.clear");
        }
    }
}

/*
 * Stores and reads string settings in browser local storage through the LocalStorage wrapper,
 * keeping each value as base64 of its UTF-8 bytes behind a "#Swf_" marker.
 */
using Microsoft.JSInterop;

namespace peldeTec
{
    public class SwfWebJS : IValbemexWebJS
    {
        private readonly IJSRuntime _jsRuntime;

        public SwfWebJS(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }
        /// <summary>
        /// Declared async void, so the caller gets no task and control returns to it at the first
        /// await.
        /// </summary>
        public async void SetValue(string key, string value)
        {
            var cLS = new LocalStorage(_jsRuntime);
            await cLS.SetAsync<string>(key, StringEncode(value));
        }
        public async Task<string> GetValue(string key, string defaultValue = "")
        {
            var cLS = new LocalStorage(_jsRuntime);
            string cRet = "";
            try
            {
                cRet = await cLS.GetAsync<string>(key);

            }
            catch
            {
            }
            // A failed read leaves cRet as "", which is not null, so it decodes to "" instead of
            // defaultValue; only a null read gives the default.
            if (cRet == null)
            { cRet = defaultValue; }
            else
            {
                cRet = StringDecode(cRet);
            }


            return cRet;
        }

        static string StringEncode(string plainText)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("#Swf_" + plainText));
        }
        static string StringDecode(string encodedText)
        {
            if (encodedText == null) { encodedText = ""; }
            byte[] bytes = Convert.FromBase64String(encodedText);
            return System.Text.Encoding.UTF8.GetString(bytes).Replace("#Swf_", "");
        }

    }
}

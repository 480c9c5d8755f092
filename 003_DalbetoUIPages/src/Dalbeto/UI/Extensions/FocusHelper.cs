using Microsoft.JSInterop;

namespace Dalbeto.UI.Extensions
{
    /// <summary>
    /// Moves the browser focus to an element by its id. Fire-and-forget: a missing element does
    /// nothing and script errors are not observed.
    /// </summary>
    public class FocusHelper
    {
        private readonly IJSRuntime _js;

        public FocusHelper(IJSRuntime js)
        {
            _js = js;
        }

        public void FocusElement(string elementId)
        {
            _ = _js.InvokeVoidAsync("eval", $"document.getElementById('{elementId}')?.focus()");
        }
    }
}

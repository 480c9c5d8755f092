/*
 * Defines a component that renders nothing; its using directives apply only within this file.
 */
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Blazored.LocalStorage;
using Radzen;
using Radzen.Blazor;
namespace Dalbeto.Maui;

public class _Imports : Microsoft.AspNetCore.Components.ComponentBase
{
  protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
  {
  }
}

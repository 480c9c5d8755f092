/*
 * Builds an edit form for one payment-method record, with a name, an image URL and a category
 * chosen from a drop-down. On initialization it computes whether the category drop-down is locked,
 * then loads the category list and, when Id is positive, the stored record into three private
 * fields bound to the inputs. Saving validates the name, PUTs an update DTO, and on success closes
 * the dialog with a MediosPagoDto rebuilt from the local fields. Cancel closes it with null. A
 * failed save shows an inline alert, and a failed load shows a notification.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System.Linq.Expressions;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    public class EditMediosPago : ComponentBase
    {
        #region Inject Services and Parameters

        [Inject] private ILocalizationService L { get; set; } = null!;
		/// <summary>
		/// Record key. A positive value triggers loading the stored record, and the value is always
		/// used in the PUT URL when saving.
		/// </summary>
		[Parameter] public decimal Id { get; set; }
		/// <summary>
		/// Read only in OnInitializedAsync to decide whether the category drop-down is disabled. It
		/// does not set the selected category.
		/// </summary>
		[Parameter] public decimal? IdCategoria { get; set; }
		[Inject] private NotificationService NotificationService { get; set; } = null!;
		[Inject] private DialogService DialogService { get; set; } = null!;
		[Inject] private IDataService DataService { get; set; } = null!;

		#endregion		

		#region Layout

		/// <summary>
		/// The render tree is written by hand, so each sequence number must stay fixed for its
		/// position and every Open must be matched by a Close. Otherwise Blazor's diffing misreads
		/// the tree.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<RadzenStack>(0);
			builder.AddComponentParameter(1, "Gap", "1rem");
			builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
			{
				stack.OpenComponent<RadzenAlert>(3);
				stack.AddComponentParameter(4, "Shade", Shade.Lighter);
				stack.AddComponentParameter(5, "Variant", Variant.Flat);
				stack.AddComponentParameter(6, "Size", AlertSize.Small);
				stack.AddComponentParameter(7, "AlertStyle", AlertStyle.Danger);
				// The alert is hidden until FormSubmit sets errorVisible, and it appears on the
				// render that follows.
				stack.AddComponentParameter(8, "Visible", errorVisible);
				stack.AddAttribute(9, "ChildContent", (RenderFragment)(alert =>
				{
					alert.AddContent(10, L.T("mediosPago.errorGuardar"));
				}));
				stack.CloseComponent();

				stack.OpenComponent<RadzenRow>(11);
				stack.AddComponentParameter(12, "style", "margin-bottom: 1rem");
				stack.AddAttribute(13, "ChildContent", (RenderFragment)(row =>
				{
					row.OpenComponent<RadzenColumn>(14);
					row.AddComponentParameter(15, "SizeMD", (int?)3);
					row.AddAttribute(16, "ChildContent", (RenderFragment)(column =>
					{
						column.OpenComponent<RadzenLabel>(17);
						column.AddComponentParameter(18, "Text", L.T("formularios.nombre"));
						column.AddComponentParameter(19, "Component", "nombre");
						column.AddComponentParameter(20, "style", "width: 100%");
						column.CloseComponent();
					}));
					row.CloseComponent();

					row.OpenComponent<RadzenColumn>(21);
					row.AddComponentParameter(22, "SizeMD", (int?)9);
					row.AddAttribute(23, "ChildContent", (RenderFragment)(column =>
					{
						column.OpenComponent<RadzenTextBox>(24);
						column.AddComponentParameter(25, "style", "display: block; width: 100%");
						column.AddComponentParameter(26, "Name", "nombre");
						column.AddComponentParameter(27, "Value", nombre);
						// Typing writes straight into nombre. ValueExpression on the next line
						// gives the input the field's identity for form binding.
						column.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => nombre = value));
						column.AddComponentParameter(29, "ValueExpression", (Expression<Func<string>>)(() => nombre));
						column.CloseComponent();
					}));
					row.CloseComponent();
				}));
				stack.CloseComponent();

				stack.OpenComponent<RadzenRow>(30);
				stack.AddComponentParameter(31, "style", "margin-bottom: 1rem");
				stack.AddAttribute(32, "ChildContent", (RenderFragment)(row =>
				{
					row.OpenComponent<RadzenColumn>(33);
					row.AddComponentParameter(34, "SizeMD", (int?)3);
					row.AddAttribute(35, "ChildContent", (RenderFragment)(column =>
					{
						column.OpenComponent<RadzenLabel>(36);
						column.AddComponentParameter(37, "Text", L.T("mediosPago.imagen"));
						column.AddComponentParameter(38, "Component", "imagen");
						column.AddComponentParameter(39, "style", "width: 100%");
						column.CloseComponent();
					}));
					row.CloseComponent();

					row.OpenComponent<RadzenColumn>(40);
					row.AddComponentParameter(41, "SizeMD", (int?)9);
					row.AddAttribute(42, "ChildContent", (RenderFragment)(column =>
					{
						// The preview is emitted only for a non-empty URL. Its sequence numbers 43
						// to 45 differ from the textbox's, so adding or removing the preview does
						// not disturb the input.
						if (!string.IsNullOrEmpty(imagen))
						{
							column.OpenComponent<RadzenImage>(43);
							column.AddComponentParameter(44, "Style", "width: 191px; height: 160px; margin-bottom: 10px");
							column.AddComponentParameter(45, "Path", imagen);
							column.CloseComponent();
						}
						column.OpenComponent<RadzenTextBox>(46);
						column.AddComponentParameter(47, "style", "display: block; width: 100%");
						column.AddComponentParameter(48, "Name", "imagen");
						column.AddComponentParameter(49, "Placeholder", L.T("mediosPago.urlImagen"));
						column.AddComponentParameter(50, "Value", imagen);
						// Updating imagen means the preview above follows the typed URL on the
						// next render.
						column.AddComponentParameter(51, "ValueChanged", EventCallback.Factory.Create<string>(this, value => imagen = value));
						column.AddComponentParameter(52, "ValueExpression", (Expression<Func<string>>)(() => imagen));
						column.CloseComponent();
					}));
					row.CloseComponent();
				}));
				stack.CloseComponent();

				stack.OpenComponent<RadzenRow>(53);
				stack.AddComponentParameter(54, "style", "margin-bottom: 1rem");
				stack.AddAttribute(55, "ChildContent", (RenderFragment)(row =>
				{
					row.OpenComponent<RadzenColumn>(56);
					row.AddComponentParameter(57, "SizeMD", (int?)3);
					row.AddAttribute(58, "ChildContent", (RenderFragment)(column =>
					{
						column.OpenComponent<RadzenLabel>(59);
						column.AddComponentParameter(60, "Text", L.T("mediosPago.categoria"));
						column.AddComponentParameter(61, "Component", "categoria");
						column.AddComponentParameter(62, "style", "width: 100%");
						column.CloseComponent();
					}));
					row.CloseComponent();

					row.OpenComponent<RadzenColumn>(63);
					row.AddComponentParameter(64, "SizeMD", (int?)9);
					row.AddAttribute(65, "ChildContent", (RenderFragment)(column =>
					{
						column.OpenComponent<RadzenDropDown<decimal?>>(66);
						// TextProperty and ValueProperty are matched by name against
						// MediosPagosCategoriaDto, so renaming Nombre or Id there breaks the list.
						// Id is decimal while the bound value is decimal?, which allows clearing.
						column.AddComponentParameter(67, "Data", (System.Collections.IEnumerable)categorias);
						column.AddComponentParameter(68, "TextProperty", "Nombre");
						column.AddComponentParameter(69, "ValueProperty", "Id");
						column.AddComponentParameter(70, "AllowClear", true);
						// True only when a positive IdCategoria parameter was passed. For example,
						// 3 locks the drop-down, while 0 or null leaves it enabled.
						column.AddComponentParameter(71, "Disabled", hasIdCategoriaValue);
						column.AddComponentParameter(72, "Placeholder", L.T("mediosPago.seleccionarCategoria"));
						column.AddComponentParameter(73, "style", "display: block; width: 100%");
						column.AddComponentParameter(74, "Name", "categoria");
						column.AddComponentParameter(75, "Value", idCategoria);
						column.AddComponentParameter(76, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => idCategoria = value));
						column.AddComponentParameter(77, "ValueExpression", (Expression<Func<decimal?>>)(() => idCategoria));
						column.CloseComponent();
					}));
					row.CloseComponent();
				}));
				stack.CloseComponent();

				stack.OpenComponent<RadzenStack>(78);
				stack.AddComponentParameter(79, "Orientation", Orientation.Horizontal);
				stack.AddComponentParameter(80, "AlignItems", AlignItems.Center);
				stack.AddComponentParameter(81, "JustifyContent", JustifyContent.End);
				stack.AddComponentParameter(82, "Gap", "0.5rem");
				stack.AddAttribute(83, "ChildContent", (RenderFragment)(buttons =>
				{
					buttons.OpenComponent<RadzenButton>(84);
					buttons.AddComponentParameter(85, "ButtonStyle", ButtonStyle.Primary);
					buttons.AddComponentParameter(86, "ButtonType", ButtonType.Button);
					buttons.AddComponentParameter(87, "Icon", "save");
					buttons.AddComponentParameter(88, "Text", L.T("botones.guardar"));
					buttons.AddComponentParameter(89, "Variant", Variant.Flat);
					// While isSaving is true the button shows BusyText. FormSubmit sets and clears
					// that flag.
					buttons.AddComponentParameter(90, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, FormSubmit));
					buttons.AddComponentParameter(91, "IsBusy", isSaving);
					buttons.AddComponentParameter(92, "BusyText", L.T("botones.guardando"));
					buttons.CloseComponent();

					buttons.OpenComponent<RadzenButton>(93);
					buttons.AddComponentParameter(94, "ButtonStyle", ButtonStyle.Light);
					buttons.AddComponentParameter(95, "Text", L.T("common.cancelar"));
					buttons.AddComponentParameter(96, "Variant", Variant.Flat);
					buttons.AddComponentParameter(97, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
					buttons.CloseComponent();
				}));
				stack.CloseComponent();
			}));
			builder.CloseComponent();
		}

		#endregion

		#region Start Code Block

		protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            // This runs before LoadData. Both null and values of 0 or below give false.
            hasIdCategoriaValue = IdCategoria.HasValue && IdCategoria.GetValueOrDefault() > 0;
            await LoadData();
        }

		private List<MediosPagosCategoriaDto> categorias = new();
		private string nombre = "";
		private string imagen = "";
		private decimal? idCategoria;

        private async Task LoadData()
		{
			try
			{
				// A null response becomes an empty list, so the drop-down never receives null
				// data.
				var categoriasResult = await DataService.GetAsync<List<MediosPagosCategoriaDto>>("api/mediospagoscategorias");
				categorias = categoriasResult ?? new List<MediosPagosCategoriaDto>();

				// An Id of 0 or less loads no record, so the fields keep "", "" and null.
				if (Id > 0)
				{
					var mediopago = await DataService.GetAsync<ApiResponse<MediosPagoDto>>($"api/mediospagos/{Id}");

					// If Data is null, the defaults stay. Null name or image values are turned
					// into "" so the image preview check and the text inputs see an empty string.
					if (mediopago?.Data != null)
					{
						nombre = mediopago.Data.Nombre ?? "";
						imagen = mediopago.Data.Imagen ?? "";
						idCategoria = mediopago.Data.IdCategoria;
					}
				}
			}
			catch (Exception)
			{
				// Any exception from either request lands here. If only the second request fails,
				// categorias has already been filled.
				NotificationService.Notify(new NotificationMessage
				{
					Severity = NotificationSeverity.Error,
					Summary = L.T("common.error"),
					Detail = L.T("common.errorCargarDatos")
				});
			}
		}

		#endregion

		#region Logic for Form Submit

		private async Task FormSubmit()
		{
			// An empty or whitespace-only name such as "   " is rejected with a warning before any
			// request is sent, and isSaving is never set.
			if (string.IsNullOrWhiteSpace(nombre))
			{
				NotificationService.Notify(new NotificationMessage
				{
					Severity = NotificationSeverity.Warning,
					Summary = L.T("common.validacion"),
					Detail = L.T("mediosPago.debeIngresarNombre")
				});
				return;
			}
			try
			{
				isSaving = true;
				errorVisible = false;
				// This forces a render so the busy button and hidden alert show before the PUT is
				// awaited.
				StateHasChanged();

				var updateDto = new MediosPagoUpdateDto
				{
					Nombre = nombre,
					Imagen = imagen,
					IdCategoria = idCategoria
				};

				// The Id goes in the URL, and the body carries only the editable fields.
				var result = await DataService.PutAsync<ApiResponse>($"api/mediospagos/{Id}", updateDto);

				// Only an explicit true counts as success. A null response or Success false both
				// show the inline alert.
				if (result?.Success == true)
				{
					// The returned object is built from the local fields, not from the server
					// response, so CategoriaNombre stays null.
					var updatedMediospago = new MediosPagoDto
					{
						Id = Id,
						Nombre = nombre,     
						Imagen = imagen,
						IdCategoria = idCategoria
					};

					// The DTO is handed to whoever opened the dialog as its result.
					DialogService.Close(updatedMediospago);
				}
				else
				{
					errorVisible = true;
					return;
				}
			}
			catch (Exception)
			{
				errorVisible = true;
				return;
			}
			finally
			{
				// This runs on every path, including after Close and after the early returns, so
				// the save button never stays busy.
				isSaving = false;
				StateHasChanged();
			}
		}

		private bool errorVisible;
		private bool isSaving;
		private bool hasIdCategoriaValue;


		#endregion

		#region Button Logic

		/// <summary>
		/// A null result tells the opener that nothing was saved.
		/// </summary>
		private void CancelButtonClick() => DialogService.Close(null);

		#endregion

		#region Models

		/// <summary>
		/// Category item shape for the drop-down. Its property names must match the TextProperty
		/// and ValueProperty strings.
		/// </summary>
		public class MediosPagosCategoriaDto
        {
            public decimal Id { get; set; }
            public string Nombre { get; set; }
        }

        /// <summary>
        /// Read when loading a record and returned as the dialog result after a successful save.
        /// </summary>
        public class MediosPagoDto
        {
            public decimal Id { get; set; }
            public decimal? IdCategoria { get; set; }
            public string Nombre { get; set; }
            public string Imagen { get; set; }
            public string CategoriaNombre { get; set; }
        }

        /// <summary>
        /// PUT body holding only the editable fields. The record key travels in the URL instead.
        /// </summary>
        public class MediosPagoUpdateDto
        {
            public decimal? IdCategoria { get; set; }
            public string Nombre { get; set; }
            public string Imagen { get; set; }
        }

        #endregion
    }
}

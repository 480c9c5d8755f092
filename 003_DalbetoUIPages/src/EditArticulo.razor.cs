/*
 * Holds the state of a routed Blazor page for editing one article: the loaded article record,
 * references to three Radzen data grids, on/off flags for switches and panels, the selected price
 * list and deposit with their values, the variation being edited, and one search result. Every
 * field is private and starts at its type's default or an explicit false or null, so the rest of
 * the partial class must load or set these fields before they carry meaning.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Text.Json;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages
{
    [Route("/edit-articulo/{Id:long}")]
    public partial class EditArticulo : ComponentBase
    {
        /// <summary>
        /// The default! only silences the nullable warning; the field is still null until assigned,
        /// so any code reading it earlier dereferences null.
        /// </summary>
        private ArticuloDto articulo = default!;

        // Vendedores
        private bool comisionesVendedoresPorArticulo;
        /// <summary>
        /// Like the article, these grid fields hold null until something assigns them, so code
        /// calling into a grid must run only after that.
        /// </summary>
        private RadzenDataGrid<ArticuloDto> gridVariaciones = default!;
        private RadzenDataGrid<EditMastersProveedore.MasterProveedorDto> gridProveedores = default!;
        private RadzenDataGrid<AddArtVen.ArtVenResultDto> gridVendedores = default!;

        private bool isSaving = false;
        private bool errorVisible = false;
        private bool _initialized = false;

        // Switches
        private bool variableSwitch;
        private bool internet;
        private bool destacado;
        private bool oferta;
        private bool kioskoSwitch;
        private bool comandaSwitch;
        private bool visiblePrecioOferta;
        private bool precioVisible;
        private bool stockVisible;
        private bool agregarVariacionVisible;
        private bool variacionSeleccionada;
        private bool mlConectado;
        private bool wcConectado;
        private bool psConectado;
        private bool tnConectado;
        private bool sfConectado;
        private bool waConectado;
        private bool pyConectado;
        private bool esAgentePercepcion;
        private int tabIndex;

        // Listas y depósitos
        private long idListaSeleccionada;
        private decimal precioArticulo;
        private bool precioRelativo;
        /// <summary>
        /// Nullable, unlike precioArticulo, so having no percentage stays distinct from a
        /// percentage of zero.
        /// </summary>
        private decimal? porcentajeRelatividad;
        private bool listaEsRelativa;
        private bool listaAgregaIva;
        /// <summary>
        /// Null here likewise stays distinct from a rounding value of zero.
        /// </summary>
        private int? listaRedondeo;
        private decimal precioBase;
        private long idDepositoSeleccionado;
        private decimal stockArticulo;

        // Variaciones
        private ArticuloDto variacionActual = default!;
        private long idArticuloActual;
        private VariacionDetalleDto variacionDetalle = default!;
        private bool agregarAtributoVisible;
        private long idAtributoSeleccionado;
        private bool atributosVisible;
        private bool atributosVisibleDetalle;
        private long idAtributoParaDetalle;
        private long idDetalleSeleccionado;
        private decimal costoVariacion;
        private bool destacadoVariacion;
        private bool ofertaVariacion;
        private decimal precioOfertaVariacion;
        private decimal ofertaDescuento;
        private long ofertaEditandoId;
        private decimal ofertaVarDescuento;
        private long ofertaVarEditandoId;
        private long imagenSeleccionadaId;
        private long imagenVariacionSeleccionadaId;

        // MercadoLibre búsqueda
        private BusquedaMlResultDto? mlResultado = null;
        /// <summary>
        /// Starts false while the search result field above starts null, so the page opens with no
        /// search running and no result.
        /// </summary>
        private bool mlBuscando = false;
    }
}

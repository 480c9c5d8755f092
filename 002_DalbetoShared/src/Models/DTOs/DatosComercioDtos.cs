/*
 * Defines two shapes of the company configuration record. DatosComercioDto carries the stored row
 * with its Id, plus read-side data that DatosComercioUpdateDto does not have: the Conectado flag
 * of each sales channel, the certificate presence flag, the parking, scale, subscription, rental,
 * stock, loyalty and interest settings, and display names beside several ids.
 * DatosComercioUpdateDto holds the subset a caller can send back, with no Id. Properties present
 * in both classes keep the same name and type. Most properties are nullable, so an unset value
 * reads as null rather than as zero or empty text.
 */
namespace Dalbeto.Shared.Models.DTOs
{
    /// <summary>
    /// DTO para la configuración del comercio (empresa).
    /// El <c>Id</c> es la PK del registro.
    /// </summary>
    public class DatosComercioDto
    {
        /// <summary>
        /// Primary key of the configuration row. DatosComercioUpdateDto has no Id, so the row to
        /// change cannot be taken from that body.
        /// </summary>
        public long Id { get; set; }

        public string? Nombre { get; set; }

        public string? RazonSocial { get; set; }

        /// <summary>
        /// The CUIT is held as a nullable number, not as text, so it carries no formatting
        /// characters.
        /// </summary>
        public long? Cuit { get; set; }

        public string? Direccion { get; set; }

        /// <summary>
        /// Latitude and longitude are nullable decimals. Both are null until coordinates are set,
        /// and decimal keeps the stored digits without binary rounding.
        /// </summary>
        public decimal? Latitud { get; set; }

        public decimal? Longitud { get; set; }

        public long? IdProvincia { get; set; }

        public string? Telefono { get; set; }

        public DateTime? InicioActividad { get; set; }

        public string? Email { get; set; }

        public string? AliasWeb { get; set; }

        public long? TipoCont { get; set; }

        public string? Imagen { get; set; }

        /// <summary>
        /// The certificate expiry date can be written through the update DTO. CertificadoExiste is
        /// read-only by shape because it appears only in this class and, being a plain bool, reads
        /// false when nothing sets it.
        /// </summary>
        public DateTime? VencimientoCertificado { get; set; }

        public bool CertificadoExiste { get; set; }

        public string? Cultura { get; set; }

        public long? IdMoneda { get; set; }

        public string? CotizacionDolarOrigen { get; set; }

        // ===========================
        // === MERCADOLIBRE ==========
        // ===========================

        public bool MercadolibreConectado { get; set; }

        /// <summary>
        /// The account user id and nickname exist only here. The update DTO accepts the app id and
        /// secret key for this channel but not these two values.
        /// </summary>
        public string? MercadolibreUserId { get; set; }

        public string? MercadolibreNickname { get; set; }

        public string? MercadolibreAppId { get; set; }

        public string? MercadolibreSecretKey { get; set; }

        /// <summary>
        /// Each of the seven channel blocks ends with the same nullable pair, a price-list id and a
        /// warehouse id. Their suffixes are Ml, Wc, Tn, Sf, Wa, Py and Ps, and the update DTO
        /// repeats all seven pairs.
        /// </summary>
        public long? IdListaPreciosMl { get; set; }

        public long? IdDepositoMl { get; set; }

        // ===========================
        // === WOOCOMMERCE ===========
        // ===========================

        public bool WoocommerceConectado { get; set; }

        /// <summary>
        /// The channel credentials are carried in this read DTO too, so a read returns the same
        /// values the update DTO would write.
        /// </summary>
        public string? WoocommerceUrl { get; set; }

        public string? WoocommerceConsumerKey { get; set; }

        public string? WoocommerceConsumerSecret { get; set; }

        public long? IdListaPreciosWc { get; set; }

        public long? IdDepositoWc { get; set; }

        // ===========================
        // === TIENDANUBE ============
        // ===========================

        public bool TiendanubeConectado { get; set; }

        /// <summary>
        /// The store id is read-only by shape: the update DTO takes the Tiendanube client id and
        /// secret but has no store id.
        /// </summary>
        public string? TiendanubeStoreId { get; set; }

        public string? TiendanubeClientId { get; set; }

        public string? TiendanubeClientSecret { get; set; }

        public long? IdListaPreciosTn { get; set; }

        public long? IdDepositoTn { get; set; }

        // ===========================
        // === SHOPIFY ===============
        // ===========================

        public bool ShopifyConectado { get; set; }

        public string? ShopifyStoreUrl { get; set; }

        public string? ShopifyApiKey { get; set; }

        public string? ShopifyApiSecret { get; set; }

        public long? IdListaPreciosSf { get; set; }

        public long? IdDepositoSf { get; set; }

        // ===========================
        // === WHATSAPP CATALOG ======
        // ===========================

        public bool WhatsappCatalogConectado { get; set; }

        public string? WhatsappCatalogBusinessId { get; set; }

        public string? WhatsappCatalogAccessToken { get; set; }

        public string? WhatsappCatalogCatalogId { get; set; }

        public long? IdListaPreciosWa { get; set; }

        public long? IdDepositoWa { get; set; }

        // ===========================
        // === PEDIDOSYA =============
        // ===========================

        public bool PedidosyaConectado { get; set; }

        public string? PedidosyaClientId { get; set; }

        public string? PedidosyaClientSecret { get; set; }

        public string? PedidosyaVendorId { get; set; }

        public long? IdListaPreciosPy { get; set; }

        public long? IdDepositoPy { get; set; }

        // ===========================
        // === PRESTASHOP ============
        // ===========================

        public bool PrestashopConectado { get; set; }

        public string? PrestashopUrl { get; set; }

        public string? PrestashopApiKey { get; set; }

        public long? IdListaPreciosPs { get; set; }

        public long? IdDepositoPs { get; set; }

        /// <summary>
        /// TextoMesas and the three Emite flags below also appear in the update DTO.
        /// AgentePercepcion does not.
        /// </summary>
        public string? TextoMesas { get; set; }

        public bool AgentePercepcion { get; set; }

        public bool EmiteFacturasExportacion { get; set; }

        public bool EmiteRemitosHarineros { get; set; }

        public bool EmiteRemitosCarnicos { get; set; }

        // ===============================
        // ==== PARAMETROS ESTACIONAMIENTO
        // ===============================
        public bool EstacionamientoActivo { get; set; }

        public string? EstacionamientoTarifa { get; set; }

        /// <summary>
        /// The article id travels with its name in the next property, so a screen can show the
        /// chosen article without another lookup. The update DTO has neither of the two.
        /// </summary>
        public long? IdArticuloEstacionamiento { get; set; }

        public string? NombreArticuloEstacionamiento { get; set; }

        /// <summary>
        /// A plain int, so it reads 0 when unset, unlike the nullable ids around it.
        /// </summary>
        public int EstacionamientoPlazas { get; set; }

        /// <summary>
        /// The minimum defaults to 15 and the hour cap to 4. These initializers apply whenever an
        /// instance is built with new and the property is never assigned.
        /// </summary>
        public int EstacionamientoMinutosMinimo { get; set; } = 15;

        public int EstacionamientoMaxHoras { get; set; } = 4;

        // ============================
        // === PARAMETROS TECNICOS ====
        // ============================
        public string? Idioma { get; set; }

        // ======================================
        // === DATOS AFIP Y HABILITACIONES
        // ======================================
        public string? CodActividadAfip { get; set; }

        public string? NumeroHabilitacionMunicipal { get; set; }

        // ===============================
        // === BALANZA ===================
        // ===============================
        public string? BalanzaFormato { get; set; } = null; // MARCA_FIJA | LONGITUD_FIJA | LONGITUD_VARIABLE

        public string? BalanzaBanderaPesables { get; set; }

        public string? BalanzaBanderaUnidades { get; set; }

        public string? BalanzaTipoPesable { get; set; } = null; // PRECIO | PESO

        /// <summary>
        /// The decimal counts default to 2 for price and 3 for weight, and they are plain ints, so
        /// they are never null.
        /// </summary>
        public int BalanzaDecimalesPrecio { get; set; } = 2;

        public int BalanzaDecimalesPeso { get; set; } = 3;

        // ===============================
        // === SUSCRIPCIONES =============
        // ===============================
        public bool SuscripcionesAutoGenerar { get; set; }

        /// <summary>
        /// Each point-of-sale id here and in the rentals block is paired with its name for display.
        /// </summary>
        public long? SuscripcionesIdPv { get; set; }

        public string? SuscripcionesNombrePv { get; set; }

        // ==============================
        // === ALQUILERES ===============
        // ==============================
        public long? AlquileresIdPv { get; set; }

        /// <summary>
        /// The rentals block holds three id/name pairs, for point of sale, price list and
        /// warehouse. All six properties are nullable.
        /// </summary>
        public string? AlquileresNombrePv { get; set; }

        public long? AlquileresIdLista { get; set; }

        public string? AlquileresNombreLista { get; set; }

        public long? AlquileresIdDeposito { get; set; }

        public string? AlquileresNombreDeposito { get; set; }

        // ==================================
        // === MODULO HOSTERIA ==============
        // ==================================
        public bool SistemaMesas { get; set; }

        public bool KioskoMesasActivo { get; set; }

        // ==================================
        // ==== MODULO STOCK ================
        // ==================================
        public bool IvaIncluido { get; set; }

        public bool ComisionesVendedoresPorArticulo { get; set; }

        /// <summary>
        /// This stock flag and the two above it are plain bools that default to false, and none of
        /// them is in the update DTO.
        /// </summary>
        public bool NoPermitirFacturarSinStock { get; set; }

        // ==================================
        // ==== PARAMETROS DE VENTANAS ======        
        // ==================================
        public long? VuelveCliente { get; set; }

        /// <summary>
        /// The display name that goes with the nullable VuelveCliente id above.
        /// </summary>
        public string? VuelveClienteNombre { get; set; }

        // ==== FIDELIZACION ========        
        public bool FidelizacionActivo { get; set; }

        /// <summary>
        /// Amount and points are non-nullable decimals, so both read 0 until set, whatever the
        /// state of FidelizacionActivo.
        /// </summary>
        public decimal FidelizacionImporte { get; set; }

        public decimal FidelizacionPuntos { get; set; }

        // ==== CHECK DE ENTREGA ====
        public bool ArticulosARetirar { get; set; }

        // ==== HOSTERIA ====
        public bool HoteleriaActivo { get; set; }

        /// <summary>
        /// The checkout hour is kept as free text, not as a time type, so its format is not checked
        /// here.
        /// </summary>
        public string? HoteleriaHoraCheckout { get; set; }

        // ==== INTERESES ====
        public bool InteresesMoraActivo { get; set; }

        /// <summary>
        /// Default interest (mora) and penalty interest (punitorios) each have their own on/off
        /// flag, day count and percentage. They default to false, 0 and 0.
        /// </summary>
        public decimal InteresesMoraPorcentaje { get; set; }

        public int InteresesMoraDiasGracia { get; set; }

        public bool InteresesPunitoriosActivo { get; set; }

        public int InteresesPunitoriosDias { get; set; }

        public decimal InteresesPunitoriosPorcentaje { get; set; }

        /// <summary>
        /// The article used for interest lines, carried as an id together with its display name.
        /// </summary>
        public long? IdArticuloIntereses { get; set; }

        public string? ArticuloInteresesNombre { get; set; }

    }

    /// <summary>
    /// DTO de actualización de DatosComercio (sin Id).
    /// </summary>
    public class DatosComercioUpdateDto
    {
        /// <summary>
        /// The writable subset starts here. It has no Id, no Conectado flags and none of the module
        /// settings found in DatosComercioDto.
        /// </summary>
        public string? Nombre { get; set; }

        public string? RazonSocial { get; set; }

        public long? Cuit { get; set; }

        public string? Direccion { get; set; }

        public decimal? Latitud { get; set; }

        public decimal? Longitud { get; set; }

        public long? IdProvincia { get; set; }

        public string? Telefono { get; set; }

        public DateTime? InicioActividad { get; set; }

        public string? Email { get; set; }

        public string? AliasWeb { get; set; }

        public long? TipoCont { get; set; }

        public string? Imagen { get; set; }

        public DateTime? VencimientoCertificado { get; set; }

        public long? IdMoneda { get; set; }

        // === MERCADOLIBRE ===
        public string? MercadolibreAppId { get; set; }

        /// <summary>
        /// Secrets are sent in plain properties with the same names as in the read DTO, so both
        /// directions use the same field names.
        /// </summary>
        public string? MercadolibreSecretKey { get; set; }

        public long? IdListaPreciosMl { get; set; }

        public long? IdDepositoMl { get; set; }

        // === WOOCOMMERCE ===
        public string? WoocommerceUrl { get; set; }

        public string? WoocommerceConsumerKey { get; set; }

        public string? WoocommerceConsumerSecret { get; set; }

        public long? IdListaPreciosWc { get; set; }

        public long? IdDepositoWc { get; set; }

        // === TIENDANUBE ===
        public string? TiendanubeClientId { get; set; }

        public string? TiendanubeClientSecret { get; set; }

        public long? IdListaPreciosTn { get; set; }

        public long? IdDepositoTn { get; set; }

        // === SHOPIFY ===
        public string? ShopifyStoreUrl { get; set; }

        public string? ShopifyApiKey { get; set; }

        public string? ShopifyApiSecret { get; set; }

        public long? IdListaPreciosSf { get; set; }

        public long? IdDepositoSf { get; set; }

        // === WHATSAPP CATALOG ===
        public string? WhatsappCatalogBusinessId { get; set; }

        public string? WhatsappCatalogAccessToken { get; set; }

        public string? WhatsappCatalogCatalogId { get; set; }

        public long? IdListaPreciosWa { get; set; }

        public long? IdDepositoWa { get; set; }

        // === PEDIDOSYA ===
        public string? PedidosyaClientId { get; set; }

        public string? PedidosyaClientSecret { get; set; }

        public string? PedidosyaVendorId { get; set; }

        public long? IdListaPreciosPy { get; set; }

        public long? IdDepositoPy { get; set; }

        // === PRESTASHOP ===
        public string? PrestashopUrl { get; set; }

        public string? PrestashopApiKey { get; set; }

        public long? IdListaPreciosPs { get; set; }

        public long? IdDepositoPs { get; set; }

        public string? TextoMesas { get; set; }

        /// <summary>
        /// The AFIP activity code and the municipal licence number can be written here, and they
        /// are also returned by the read DTO.
        /// </summary>
        public string? CodActividadAfip { get; set; }

        public string? NumeroHabilitacionMunicipal { get; set; }

        /// <summary>
        /// Unlike the nullable properties above, these three flags cannot express that no value was
        /// given. A body built without them carries false.
        /// </summary>
        public bool EmiteFacturasExportacion { get; set; }

        public bool EmiteRemitosHarineros { get; set; }

        public bool EmiteRemitosCarnicos { get; set; }
    }
}

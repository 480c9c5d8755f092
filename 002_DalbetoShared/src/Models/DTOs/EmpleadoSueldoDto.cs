/*
 * Defines the JSON shapes for a payroll employee record, its family members, and the body used to
 * create an employee. EmpleadoSueldoDto and EmpleadoSueldoCreateDto share the same field names and
 * JSON keys, except that the create shape has no Id or Baja. FamiliarSueldoDto is tied to an
 * employee only through its Legajo string, with no object reference between the two types.
 */
using System;
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs
{
    /// <summary>
    /// Family member entry. Legajo and Parentezco are declared non-null with null!, so the compiler
    /// accepts them without a value, but nothing in this type stops a payload from leaving them
    /// null.
    /// </summary>
    public class FamiliarSueldoDto
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }

        [JsonPropertyName("legajo")]
        public string Legajo { get; set; } = null!;

        [JsonPropertyName("parentezco")]
        public string Parentezco { get; set; } = null!;

        [JsonPropertyName("sexo")]
        public string? Sexo { get; set; }

        /// <summary>
        /// Escolarizado and Discapacitado are plain bools, so an omitted key reads as false, unlike
        /// the nullable FechaNacimiento, which stays null.
        /// </summary>
        [JsonPropertyName("escolarizado")]
        public bool Escolarizado { get; set; }

        [JsonPropertyName("discapacitado")]
        public bool Discapacitado { get; set; }

        [JsonPropertyName("fechaNacimiento")]
        public DateTime? FechaNacimiento { get; set; }
    }

    public class EmpleadoSueldoDto
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }

        [JsonPropertyName("legajo")]
        public string Legajo { get; set; } = null!;

        [JsonPropertyName("nombre")]
        public string? Nombre { get; set; }

        [JsonPropertyName("cuil")]
        public string? Cuil { get; set; }

        /// <summary>
        /// Basico is a nullable decimal, so a missing amount stays distinct from a zero amount.
        /// </summary>
        [JsonPropertyName("basico")]
        public decimal? Basico { get; set; }

        [JsonPropertyName("sexo")]
        public string? Sexo { get; set; }

        [JsonPropertyName("estadoCivil")]
        public string? EstadoCivil { get; set; }

        [JsonPropertyName("fechaIngreso")]
        public DateTime? FechaIngreso { get; set; }

        [JsonPropertyName("fechaEgreso")]
        public DateTime? FechaEgreso { get; set; }

        [JsonPropertyName("fechaNacimiento")]
        public DateTime? FechaNacimiento { get; set; }

        [JsonPropertyName("cbu")]
        public string? Cbu { get; set; }

        [JsonPropertyName("formaPago")]
        public string? FormaPago { get; set; }

        [JsonPropertyName("dependencia")]
        public string? Dependencia { get; set; }

        /// <summary>
        /// The Codigo fields are nullable ints, so each one can be absent on its own. Their values
        /// are not interpreted in this type.
        /// </summary>
        [JsonPropertyName("codigoSituacion")]
        public int? CodigoSituacion { get; set; }

        [JsonPropertyName("codigoCondicion")]
        public int? CodigoCondicion { get; set; }

        [JsonPropertyName("codigoActividad")]
        public int? CodigoActividad { get; set; }

        [JsonPropertyName("codigoZona")]
        public int? CodigoZona { get; set; }

        [JsonPropertyName("codigoModalidad")]
        public int? CodigoModalidad { get; set; }

        [JsonPropertyName("codigoObraSocial")]
        public int? CodigoObraSocial { get; set; }

        [JsonPropertyName("idCliente")]
        public long? IdCliente { get; set; }

        /// <summary>
        /// Baja is a nullable bool, which gives three states: true, false, or not provided.
        /// </summary>
        [JsonPropertyName("baja")]
        public bool? Baja { get; set; }
    }

    /// <summary>
    /// This create shape has no Id or Baja property, so a create payload cannot set either of them
    /// through this type.
    /// </summary>
    public class EmpleadoSueldoCreateDto
    {
        [JsonPropertyName("nombre")]
        public string? Nombre { get; set; }

        [JsonPropertyName("cuil")]
        public string? Cuil { get; set; }

        [JsonPropertyName("basico")]
        public decimal? Basico { get; set; }

        [JsonPropertyName("sexo")]
        public string? Sexo { get; set; }

        [JsonPropertyName("estadoCivil")]
        public string? EstadoCivil { get; set; }

        [JsonPropertyName("fechaIngreso")]
        public DateTime? FechaIngreso { get; set; }

        [JsonPropertyName("fechaEgreso")]
        public DateTime? FechaEgreso { get; set; }

        [JsonPropertyName("fechaNacimiento")]
        public DateTime? FechaNacimiento { get; set; }

        [JsonPropertyName("cbu")]
        public string? Cbu { get; set; }

        [JsonPropertyName("formaPago")]
        public string? FormaPago { get; set; }

        [JsonPropertyName("dependencia")]
        public string? Dependencia { get; set; }

        [JsonPropertyName("codigoSituacion")]
        public int? CodigoSituacion { get; set; }

        [JsonPropertyName("codigoCondicion")]
        public int? CodigoCondicion { get; set; }

        [JsonPropertyName("codigoActividad")]
        public int? CodigoActividad { get; set; }

        [JsonPropertyName("codigoZona")]
        public int? CodigoZona { get; set; }

        [JsonPropertyName("codigoModalidad")]
        public int? CodigoModalidad { get; set; }

        [JsonPropertyName("codigoObraSocial")]
        public int? CodigoObraSocial { get; set; }

        [JsonPropertyName("idCliente")]
        public long? IdCliente { get; set; }

        /// <summary>
        /// Here Legajo defaults to an empty string instead of null!, so a create payload that omits
        /// it yields "" rather than null.
        /// </summary>
        [JsonPropertyName("legajo")]
        public string Legajo { get; set; } = string.Empty;
    }
}

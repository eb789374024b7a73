/*
 * Carries one user's profile as a plain data object. Ids, dates and the last-access value are
 * strings, so nothing here parses them. It also holds flags for two-factor use, approval, blocking
 * and partner status, and two delivery counters. CargarModeloVenta in SolbeMex receives a profile
 * of this type nested in ModeloDomi.User.
 */
namespace EvmeTro.Models
{
    public class Dperfil
    {
        public string? Id { get; set; }
        public bool UsarGoogleAuthenticator { get; set; }
        public string? NombreCompleto { get; set; }
        /// <summary>
        /// Every date field in this class is a string; the format is whatever the server sends.
        /// </summary>
        public string? Fecha_Nacimiento { get; set; }
        public string? FechaActualizacion { get; set; }
        public string? FechaActualizacionDocumentos { get; set; }
        public string? FechaActualizacionFotoP { get; set; }
        public string? FechaCambioCorreo { get; set; }
        public string? FechaActualizacionCCuentaB { get; set; }
        public string? TipoD { get; set; }
        public string? Documento { get; set; }
        public string? Correo { get; set; }
        public string? Direccion { get; set; }
        public string? Sexo { get; set; }
        public string? Ciudad { get; set; }
        public string? Pais { get; set; }
        public string Estado_Disponibilidad { get; set; }
        public bool Capacitado_Aprobado { get; set; }
        public bool Bloqueado { get; set; }
        public string? Celular { get; set; }
        public string Placa { get; set; }
        public string NumeroP { get; set; }
        public bool Aliado { get; set; }
        public string? UltimoAcceso { get; set; }
        public string? Medio_transporte { get; set; }
        public string? Rol { get; set; }
        public string? CuentaBancaria { get; set; }
        public string? NombreBanco { get; set; }
        /// <summary>
        /// These two counters are integers filled from the server's reply; nothing here computes
        /// them.
        /// </summary>
        public int TotalEntregas { get; set; }
        public int TotalNentregas { get; set; }
        public string? FotoPerfil { get; set; }

    }
}

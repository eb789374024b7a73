/*
 * Defines a notification and its per-user delivery record. Notificaciones holds the message, its
 * target route, type, importance, audience and an optional repeat interval. NotificacionUsuarios
 * ties one notification to one user through IdNotificacion and UsuarioId. It keeps its own copy of
 * the title and message, and it tracks the receipt, seen and read state.
 */
namespace EvmeTro.Models
{
    public class Notificaciones
    {
        public int Id { get; set; }
        public string? Iduser { get; set; }
        public string? Titulo { get; set; }
        public string? Mensaje { get; set; }
        public DateTime FechaCreacion { get; set; }
        public DateTime? FechaEnvio { get; set; }
        public string? RutaDestino { get; set; }
        public string? Tipo { get; set; }
        public string? Importancia { get; set; }
        /// <summary>
        /// A null value means no repeat interval is set.
        /// </summary>
        public TimeSpan? RepetirCada { get; set; }
        public string? PublicoObjetivo { get; set; }
    }

    public class NotificacionUsuarios
    {
        public int Id { get; set; }
        public int IdNotificacion { get; set; }
        public string? Titulo { get; set; }
        public string? Mensaje { get; set; }
        public string? UsuarioId { get; set; }
        /// <summary>
        /// This field stays null until a read time is recorded. Vista and Leida below track seen
        /// and read as separate flags.
        /// </summary>
        public DateTime? FechaLectura { get; set; }
        public DateTime FechaRecibido { get; set; }
        public bool Vista { get; set; }
        public bool Leida { get; set; }
    }
}

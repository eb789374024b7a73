/*
 * Holds one alert's title, message, time and internal route as plain data.
 */
namespace EvmeTro.Models
{
    public class MNotificaciones
    {
        public string Titulo { get; set; }
        public string Mensaje { get; set; }
        public DateTime FechaAlerta { get; set; }
        public string RutaInterna { get; set; }
               
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using EvmeTro.Models;

namespace EvmeTro.Servicios
{
    /// <summary>
    /// Holds alerts in memory only and shows every due one at the moment Iniciar runs; nothing here
    /// repeats the check later.
    /// </summary>
    public static class AlertScheduler
    {
        static List<MNotificaciones> alertas = new List<MNotificaciones>();

        public static async void AgregarAlerta(MNotificaciones alerta)
        {
            alertas.Add(alerta);
        }

        public static async void Iniciar()
        {
            RevisarAlertas();
        }

        static async void RevisarAlertas()
        {
                var ahora = DateTime.Now;
                // Due means FechaAlerta is at or before local now; Distinct collapses repeated
                // entries so each is shown once.
                var pendientes = alertas.Where(a => a.FechaAlerta <=ahora).Distinct().ToList();
                foreach (var alerta in pendientes)
                {
                    NotificationService.ShowNotification(alerta.Titulo, alerta.Mensaje, EvmeTro.Models.NivelAlerta.Critico, alerta.RutaInterna);
                    // Removing from alertas is allowed here because the loop walks the pendientes
                    // copy; every copy goes, as Distinct showed it once.
                    alertas.RemoveAll(a => a.Equals(alerta));
                }
        }
    }
}

/*
 * Sets which driver and registration buttons are visible on this MAUI settings page, based on
 * values kept in SecureStorage, and sends button taps to other pages. Carga reads
 * "Estado_Disponibilidad" first, reads "Capacitado_Aprobado" only when the state is not
 * "Verificando", and then reads "Placa". The vehicle button reloads the vehicle through
 * TransportePE, using the stored token, plate and document, and opens the details page only when a
 * vehicle comes back.
 */
using Microsoft.Maui.Storage;
using System;

namespace EvmeTro.Vistas.Configuracion
{
    public partial class Conductores : ContentPage
    {
        /// <summary>
        /// Holds the result of the last vehicle load and is overwritten on every tap of the vehicle
        /// button.
        /// </summary>
        private Servicios.TransportePublicoE.Vehiculos Vehiculos { get; set; }

        private Servicios.TransportePublicoE TransportePE = new Servicios.TransportePublicoE();

        public Conductores()
        {
            InitializeComponent();
            // Carga is async void and not awaited, so the constructor returns before any
            // visibility is set, and buttons show their XAML defaults until the storage reads
            // finish.
            Carga();
        }
        public async void Carga()
        {
            // Leer el estado de disponibilidad desde SecureStorage
            string estadoDisponibilidad = await SecureStorage.GetAsync("Estado_Disponibilidad");

            // Si el estado es "Verificando", ocultar y mostrar el botón correspondiente
            if (!string.IsNullOrEmpty(estadoDisponibilidad) && estadoDisponibilidad == "Verificando")
            {
                btndomiciliarosinforma.IsVisible = true;
                btncoductoresAPP.IsVisible = false;
            }
            else
            {
                // Si no está en verificación, leer si el capacitado está aprobado
                string capacitadoAprobadoStr = await SecureStorage.GetAsync("Capacitado_Aprobado");

                // Verificar si se puede convertir el valor en un booleano
                if (!string.IsNullOrEmpty(capacitadoAprobadoStr) && bool.TryParse(capacitadoAprobadoStr, out bool capacitadoAprobado) && capacitadoAprobado)
                {
                    // When the user is neither verifying nor approved, neither branch runs and
                    // these buttons keep their XAML visibility.
                    btndomiciliarosinforma.IsVisible = false;
                    btngestiondomiciliarios.IsVisible = true;
                }
            }

            // Verificar si el vehículo (Placa) está registrado
            string placa = await SecureStorage.GetAsync("Placa");
            // A non-empty plate only reveals the vehicle button; nothing here hides it again.
            if (!string.IsNullOrEmpty(placa))
            {
                btnvehiculo.IsVisible = true;
            }
        }

        private void btncoductoresAPP_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Cysalor.InfoDomi());
        }

        private void btntransportePE_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new EvmeTro.Vistas.Configuracion.TransportePE.IndexTransportePE());
        }

        private void btnincripcionnegocio_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Cysalor.InscripcionNegocio());
        }

        private async void btndomiciliarosinforma_Clicked(object sender, EventArgs e)
        {
            await DisplayAlert("Inscripción completa", "Tu solicitud está siendo evaluada este proceso puede demorar", "Ok entiendo");
        }

        private async void btngestiondomiciliarios_Clicked(object sender, EventArgs e)
        {
            // The two awaited fades take one second each, so navigation starts about two seconds
            // after the tap.
            await btngestiondomiciliarios.FadeTo(0, 1000);
            await btngestiondomiciliarios.FadeTo(1, 1000);
            await Navigation.PushAsync(new EvmeTro.Vistas.Gestiones.Domiciliarios.GestionesDomi());
        }

        private async void btnvehiculo_Clicked(object sender, EventArgs e)
        {
            await btnvehiculo.FadeTo(0, 1000);
            await btnvehiculo.FadeTo(1, 1000);
            string Token = await SecureStorage.GetAsync("TokenUser");

            string Placa = await SecureStorage.GetAsync("Placa");
            string Documento = await SecureStorage.GetAsync("Documento");
            var cargar = await TransportePE.CargarVehiculo(Token, Placa, Documento);
            // A null load result leaves Vehiculos null, so the tap ends without navigating.
            Vehiculos = cargar?.Vehiculos;

            if (Vehiculos != null)
            {
                // This second fade pair runs only on success, so a successful tap shows about four
                // seconds of animation before the page opens.
                await btnvehiculo.FadeTo(0, 1000);
                await btnvehiculo.FadeTo(1, 1000);
                await Navigation.PushAsync(new EvmeTro.Vistas.Configuracion.TransportePE.DatosVehiculo());
            }
        }
    }
}

/*
 * Loads one saved address into an editing form and sends the edited values back. Shell navigation
 * calls ApplyQueryAttributes with an "id" query value. The page then reads the user token from
 * secure storage, fetches the address through the shared Inscripcion instance, and copies it into
 * the entry fields while keeping its Id and Iduser in fields. On the update button, required
 * fields are checked first. The same Inscripcion then sends all values with those kept
 * identifiers, and a timed banner reports the outcome.
 */
using CommunityToolkit.Maui.Alerts;
using System.Text.Json;

using EvmeTro.Models;
using EvmeTro.Servicios.Cysalor;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;

namespace EvmeTro.Vistas.Configuracion.ActualizaDatos;

public partial class EditarDireccion : ContentPage, IQueryAttributable
{
        /// <summary>
        /// Id and Iduser are filled from the loaded address and passed back unchanged in the update
        /// call, so the edit targets the same record it loaded.
        /// </summary>
        int Id = 0;
        Inscripcion Ins = new();
        /// <summary>
        /// Starts as an empty instance, so when the query has no "id" the form is filled from its
        /// default values and no "not found" banner appears.
        /// </summary>
        Direcciones Direccion = new();
        string Iduser = string.Empty;

        public EditarDireccion()
        {
            InitializeComponent();
        }

        public async void ApplyQueryAttributes(IDictionary<string, object> query)
        {
            string Token = await SecureStorage.GetAsync("TokenUser");

            if (query.ContainsKey("id"))
            {
                // This local Id only feeds the lookup; the field of the same name is set below
                // from the returned address.
                int Id = Convert.ToInt32(query["id"]);
                Direccion = await Ins.CargarDireccion(Token,Id);
               
            }
                if (Direccion != null)
                {
                    Id = Direccion.Id;
                    Iduser = Direccion.Iduser;
                    txtNombre.Text = Direccion.Nombre;
                    txtNombreContacto.Text = Direccion.NombreContacto;
                    txtDepartamento.Text = Direccion.Departamento;
                    txtCiudad.Text = Direccion.Ciudad;
                    txtBarrio.Text = Direccion.Barrio;
                    txtVia.Text = Direccion.Via;
                    txtN.Text = Direccion.N;
                    txtN2.Text = Direccion.N2;
                    txtComplemento.Text = Direccion.Complemento;
                    txtDatosAdicionales.Text = Direccion.Datos_adicionales;
                    txtTelefono.Text = Direccion.Telefono;
                }
                else
                {
                    // Reached only when the service returns null for the requested id.
                    await MostrarBanner("Dirección no encontrada", Colors.Red);
                }
        }
        /// <summary>
        /// Fades in over 500 ms, holds 3000 ms and fades out over 500 ms, so awaiting it pauses the
        /// caller about 4 seconds.
        /// </summary>
        private async Task MostrarBanner(string mensaje, Microsoft.Maui.Graphics.Color color)
        {
            BannerText.Text = mensaje;
            Banner.BackgroundColor = color;
            Banner.Opacity = 0;
            Banner.IsVisible = true;
            await Banner.FadeTo(1, 500);
            await Task.Delay(3000);
            await Banner.FadeTo(0, 500);
            Banner.IsVisible = false;
        }

        private void MostrarLoading(bool mostrar)
        {
            Loader.IsVisible = mostrar;
            Loader.IsRunning = mostrar;
        }

        /// <summary>
        /// Checks six fields in order and stops at the first one that is empty or whitespace-only,
        /// showing one banner for it; Via, N, N2, Complemento and Datos_adicionales may stay empty.
        /// </summary>
        private async Task<bool> ValidarCamposAsync()
        {
            if (string.IsNullOrWhiteSpace(txtNombre.Text))
            {
                await MostrarBanner("Falta el nombre", Colors.Red);
                return false;
            }

            if (string.IsNullOrWhiteSpace(txtNombreContacto.Text))
            {
                await MostrarBanner("Falta el nombre de contacto", Colors.Red);
                return false;
            }

            if (string.IsNullOrWhiteSpace(txtDepartamento.Text))
            {
                await MostrarBanner("Falta el departamento", Colors.Red);
                return false;
            }

            if (string.IsNullOrWhiteSpace(txtCiudad.Text))
            {
                await MostrarBanner("Falta la ciudad", Colors.Red);
                return false;
            }

            if (string.IsNullOrWhiteSpace(txtBarrio.Text))
            {
                await MostrarBanner("Falta el barrio", Colors.Red);
                return false;
            }

            if (string.IsNullOrWhiteSpace(txtTelefono.Text))
            {
                await MostrarBanner("Falta el teléfono", Colors.Red);
                return false;
            }

            return true;
        }

        private async void OnActualizarClicked(object sender, EventArgs e)
        {
            string Token = await SecureStorage.GetAsync("TokenUser");

            if (!await ValidarCamposAsync())
            {
                return;
            }

            try
            {
                MostrarLoading(true);

                // Optional fields are passed as their raw Text, which may be null or empty.
                var resultado = await Ins.EditarDireccion(
                    Token,
                    Id,
                    Iduser,
                    txtNombre.Text,
                    txtNombreContacto.Text,
                    txtDepartamento.Text,
                    txtCiudad.Text,
                    txtBarrio.Text,
                    txtVia.Text,
                    txtN.Text,
                    txtN2.Text,
                    txtComplemento.Text,
                    txtDatosAdicionales.Text,
                    txtTelefono.Text);

                if (resultado != null && resultado.Exito)
                {
                    await MostrarBanner("Dirección actualizada correctamente", Colors.Green);
                    // Runs only after the success banner's roughly 4 seconds, and the loader stays
                    // visible until the finally block.
                    await Shell.Current.GoToAsync("Direcciones");
                }
                else
                {
                    // A null result falls back to the generic message; otherwise the service's
                    // Mensaje is shown.
                    await MostrarBanner(resultado?.Mensaje ?? "Error al editar dirección", Colors.Red);
                }
            }
            catch (Exception ex)
            {
                await MostrarBanner("Error inesperado: " + ex.Message, Colors.Red);
            }
            finally
            {
                MostrarLoading(false);
            }
        }
}

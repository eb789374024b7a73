/*
 * Collects a new address from the page's text fields, checks that each required field is filled,
 * and sends the fields with the token read from secure storage under "TokenUser" to
 * Ins.AgregarDirecion. The click handler drives the flow: a short button animation, the token
 * read, the loader shown, validation, the request, then a result banner. On success the banner
 * plays out before navigation to the "Direcciones" route. On failure or exception the user stays
 * on the page with a red banner. The loader is hidden in a finally block, so it clears on every
 * exit path inside the try.
 */
namespace EvmeTro.Vistas.Configuracion.ActualizaDatos
{
    using static EvmeTro.Models.Login;
    using EvmeTro.Servicios.Cysalor;
    using Microsoft.Maui.Graphics;
    using Microsoft.Maui.Storage;

    public partial class AgregarDireccion : ContentPage
    {
        private Inscripcion Ins = new Inscripcion();

        public AgregarDireccion()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Fades the banner in and out over about four seconds (500 ms in, 3000 ms held, 500 ms
        /// out), and callers that await it wait for that whole span. Opacity is set to zero before
        /// IsVisible, so the banner starts transparent instead of flashing in at full strength.
        /// </summary>
        private async Task MostrarBanner(string mensaje, Color color)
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
        /// The button moves down 100 units and back, 250 ms each way, before any other work starts.
        /// </summary>
        private async void OnGuardarClicked(object sender, EventArgs e)
        {
            await btnguadar.TranslateTo(0, 100, 250);
            await btnguadar.TranslateTo(0, 0, 250);

            var Token = await SecureStorage.GetAsync("TokenUser");
            try
            {
                MostrarLoading(true);

                // An early return here still passes through finally, so the loader is hidden after
                // a validation banner.
                if (!await ValidarCamposAsync())
                    return;

                Respuesta res = await Ins.AgregarDirecion(Token, txtNombre.Text,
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

                if (res != null && res.Exito)
                {
                    await MostrarBanner("Dirección agregada correctamente", Colors.Green);
                    await Shell.Current.GoToAsync("Direcciones");
                }
                else
                {
                    // A null response falls back to the generic message instead of throwing.
                    await MostrarBanner(res?.Mensaje ?? "Error al agregar dirección", Colors.Red);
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

        /// <summary>
        /// Checks fields in form order and stops at the first one that is blank or only whitespace,
        /// so each attempt shows only one banner. The complement and additional-data fields are not
        /// checked and may be empty.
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

            if (string.IsNullOrWhiteSpace(txtVia.Text))
            {
                await MostrarBanner("Falta la vía", Colors.Red);
                return false;
            }

            if (string.IsNullOrWhiteSpace(txtN.Text))
            {
                await MostrarBanner("Falta el número principal (N) Dirección", Colors.Red);
                return false;
            }

            if (string.IsNullOrWhiteSpace(txtN2.Text))
            {
                await MostrarBanner("Falta el número secundario (N2) Dirección", Colors.Red);
                return false;
            }
   
            if (string.IsNullOrWhiteSpace(txtTelefono.Text))
            {
                await MostrarBanner("Falta el teléfono", Colors.Red);
                return false;
            }

            return true;
        }
    }
}

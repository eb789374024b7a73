/*
 * Runs a two-step password recovery screen on one shared Login service instance. The first button
 * checks the typed email and asks the service to send a recovery code. On success it hides that
 * button and shows the code field and the second button. The second button sends the entered code
 * to the service for checking. If the code is accepted, it opens the new-password page and passes
 * the code along.
 */
using static EvmeTro.Models.Login;
using EvmeTro.Servicios;
using Newtonsoft.Json;
using System.Net.Mail;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using System.Timers;
using Plugin.Maui.Audio;
using Plugin.Vibrate;

namespace EvmeTro.Vistas.Inicial
{
    public partial class RecuperarContraseña : ContentPage
    {
        Servicios.Login Login = new Servicios.Login();

        public RecuperarContraseña()
        {
            InitializeComponent();
        }

        private async void btnvalidaC_Clicked(object sender, EventArgs e)
        {
            // The non-short-circuit | evaluates both tests, which is harmless here because
            // comparing null with "" does not throw. Whitespace-only text passes this check and
            // goes on to the email format test.
            if (txtcorreo.Text == null | txtcorreo.Text == "")
            {
                lbcorreo.Text = "Ingrese el correo";
                lbcorreo.IsVisible = true;
            }
            else if (Servicios.Login.ComprobarFormatoEmail(txtcorreo.Text))
            {
                lbproceso.Text = "Cargando...";
                lbproceso.TextColor = Colors.Red;
                lbcorreo.IsVisible = false;
                lbproceso.IsVisible = true;
                // The status label is already red and visible, so on failure it keeps that colour
                // when the else branch replaces its text.
                Respuesta respuesta = await Login.RecuperarContraseña(txtcorreo.Text);

                if (respuesta != null && respuesta.Exito)
                {
                    lbproceso.Text = respuesta.Mensaje;
                    lbproceso.TextColor = Colors.Green;
                    lbproceso.IsVisible = true;
                    lbcorreo.IsVisible = false;
                    btnvalidaCOD.IsVisible = true;
                    btnvalidaC.IsVisible = false;
                    // Swaps the email button for the code field and code button, so the next step
                    // happens on the same page.
                    txtcodigo.IsVisible = true;

                    ToastDuration duration = ToastDuration.Long;
                    double fontSize = 14;

                    var toast = Toast.Make(respuesta.Mensaje, duration, fontSize);

                    await toast.Show(CancellationToken.None);
                }
                else
                {
                    // Covers both a null response and an unsuccessful one, showing a fixed message
                    // in place of any message from the service.
                    string mensaje = "Error al generar token, intente más tarde";
                    lbproceso.Text = mensaje;
                    ToastDuration duration = ToastDuration.Short;
                    double fontSize = 14;

                    var toast = Toast.Make(mensaje, duration, fontSize);
                    await toast.Show(CancellationToken.None);
                }
            }
            else
            {
                lbcorreo.Text = "Correo invalido";
                lbcorreo.TextColor = Colors.Red;
                lbcorreo.IsVisible = true;
            }
        }

        private async void btnvalidaCOD_Clicked(object sender, EventArgs e)
        {
            if (txtcodigo.Text == null | txtcodigo.Text == "")
            {
                lbproceso.Text = "Ingrese el código enviado";
                lbproceso.TextColor = Colors.Red;
            }
            else
            {
                Respuesta validar = await Login.ValidarCodigo(txtcodigo.Text);
                if (validar.Exito)
                {
                    ToastDuration duration = ToastDuration.Long;
                    double fontSize = 14;

                    var toast = Toast.Make(validar.Mensaje, duration, fontSize);

                    await toast.Show(CancellationToken.None);

                    lbproceso.Text = validar.Mensaje;
                    lbproceso.IsVisible = true;
                    lbproceso.TextColor = Colors.Green;
                    // The validated code is handed to the next page, which receives it through its
                    // constructor.
                    await Navigation.PushAsync(new ContraseñaN(txtcodigo.Text));
                }
                else
                {
                    lbproceso.Text = validar.Mensaje;
                    lbproceso.IsVisible = true;
                    lbproceso.TextColor = Colors.Red;
                }
            }
        }
    }
}

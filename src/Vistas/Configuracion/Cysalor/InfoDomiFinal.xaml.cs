/*
 * Collects gender, document type, identification number and birth date on a page, checks each,
 * saves them to secure storage and sends them with the stored user token through
 * Inscripcion.UltimosDatos. The date picker handler fills the fecha field, which the continue
 * handler reads. Every failure shows a red banner. After a successful send, the stored
 * InscripcionDomi flag decides which next page is pushed.
 */
using EvmeTro.Servicios.Cysalor;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace EvmeTro.Vistas.Configuracion.Cysalor;

public partial class InfoDomiFinal : ContentPage
{
    /// <summary>
    /// In both lists, index 0 is a prompt rather than a real choice, and the continue handler
    /// treats it as no selection.
    /// </summary>
    public ObservableCollection<string> Items2 { get; set; }
    public ObservableCollection<string> Items3 { get; set; }
    /// <summary>
    /// Stays empty until a date is picked, so the birth-date check fails until the picker raises
    /// DateSelected.
    /// </summary>
    private string fecha = string.Empty;

    public InfoDomiFinal()
	{
		InitializeComponent();

        Items2 = new ObservableCollection<string>
        {
            "Genero",
            "Masculino",
            "Femenino"
        };

        Items3 = new ObservableCollection<string>
        {
            "Tipo de DNI",
            "Cédula de Ciudadanía",
            "Cédula de Extranjería",
            "Permiso especial de permanencia"
        };

        // Asignar al picker
        txtgenero.ItemsSource = Items2;
        txttipod.ItemsSource = Items3;
        // Starting on index 0 shows the prompt, so the user must actively pick a value to pass
        // validation.
        txtgenero.SelectedIndex = 0;
        txttipod.SelectedIndex = 0;
    }

    // Método genérico para la Burbuja
    private async Task MostrarBanner(string mensaje, Color colorFondo)
    {
        Banner.BackgroundColor = colorFondo;
        BannerText.Text = mensaje;
        Banner.IsVisible = true;
        // The whole sequence takes about 3.5 seconds (250 ms fade in, 3000 ms wait, 250 ms fade
        // out), and callers await it before returning.
        await Banner.FadeTo(1, 250, Easing.CubicIn);
        await Task.Delay(3000);
        await Banner.FadeTo(0, 250, Easing.CubicOut);
        Banner.IsVisible = false;
    }

    private async void btncontinuar_Clicked(object sender, EventArgs e)
    {
        // The checks run in a fixed order: gender, document type, identification, then date. Only
        // the first missing value is reported.
        if (txtgenero.SelectedIndex == 0 || string.IsNullOrEmpty(txtgenero.SelectedItem?.ToString()))
        {
            await MostrarBanner("¿Cuál es el género? (Masculino, Femenino, etc...)", Colors.Red);
            return;
        }

        if (txttipod.SelectedIndex == 0 || string.IsNullOrEmpty(txttipod.SelectedItem?.ToString()))
        {
            await MostrarBanner("¿Cuál es el tipo de documento?", Colors.Red);
            return;
        }

        if (string.IsNullOrWhiteSpace(txtidentificacion.Text))
        {
            await MostrarBanner("¿Cuál es tu número de identificación?", Colors.Red);
            return;
        }

        if (string.IsNullOrWhiteSpace(fecha))
        {
            await MostrarBanner("¿Cuál es tu fecha de nacimiento?", Colors.Red);
            return;
        }

        try
        {
            await btncontinuar.FadeTo(0, 1000);
            await btncontinuar.FadeTo(1, 1000);

            string genero = txtgenero.SelectedItem.ToString();
            string tipoDocumento = txttipod.SelectedItem.ToString();
            string documento = txtidentificacion.Text.Trim();

            // The values are saved before the token check, so they remain stored even if the token
            // is missing or the upload throws.
            await SecureStorage.SetAsync("Sexo", genero);
            await SecureStorage.SetAsync("TipoD", tipoDocumento);
            await SecureStorage.SetAsync("Documento", documento);
            await SecureStorage.SetAsync("Fecha_Nacimiento", fecha);

            string token = await SecureStorage.GetAsync("TokenUser");
            if (string.IsNullOrEmpty(token))
            {
                await MostrarBanner("Token de usuario no encontrado.", Colors.Red);
                return;
            }

            var inscripcion = new Inscripcion();
            // Any exception from storage, this call or navigation is caught below and shown as the
            // banner text.
            await inscripcion.UltimosDatos(token, genero, tipoDocumento, documento, fecha);

            await btncontinuar.FadeTo(0, 1000);
            await btncontinuar.FadeTo(1, 1000);

            string tipoInscripcion = await SecureStorage.GetAsync("InscripcionDomi");
            if (tipoInscripcion != null)
            {
                // A value of "true" opens the edit page. "false" or a missing key opens
                // DigiUsuario. Any other text makes bool.Parse throw, and that error is caught
                // below.
                bool tipoRegistro = bool.Parse(tipoInscripcion);
                if (tipoRegistro)
                {
                    await Navigation.PushAsync(new EvmeTro.Vistas.Configuracion.ActualizaDatos.DigiUsuarioEdita());
                }
                else
                {
                    await Navigation.PushAsync(new EvmeTro.Vistas.Configuracion.ActualizaDatos.DigiUsuario());
                }
            }
            else
            {
                await Navigation.PushAsync(new EvmeTro.Vistas.Configuracion.ActualizaDatos.DigiUsuario());
            }
        }
        catch (Exception ex)
        {
            await MostrarBanner($"Ocurrió un error: {ex.Message}", Colors.Red);
        }
    }

    private void txtfechanacimiento_DateSelected(object sender, DateChangedEventArgs e)
    {
        // A null NewDate leaves fecha null, which the whitespace check still rejects. For example,
        // 5 March 1990 is stored as "1990-03-05".
        fecha = e.NewDate?.ToString("yyyy-MM-dd");
    }
}

/*
 * Checks the code the user typed, then signs in with the stored credentials and opens the
 * InscripcionDomi page. The click handler calls ConfirmaCorreo on the Login service and shows its
 * message in a fading banner. On success it runs LogeoInicial, which posts the "Correo" and
 * "Contraseña" values from SecureStorage as JSON and saves the returned token as "TokenUser".
 */
using Newtonsoft.Json;
using static EvmeTro.Models.Login;
using EvmeTro.Servicios;

namespace EvmeTro.Vistas.Inicial;

public partial class Confir : ContentPage
{
	EvmeTro.Servicios.Login Login = new EvmeTro.Servicios.Login();
	EvmeTro.Models.Login.LogeoRegistro LogeoRegistro = new EvmeTro.Models.Login.LogeoRegistro();

	public Confir()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Muestra un banner informativo en la parte superior de la vista.
	/// </summary>
	private async Task MostrarBanner(string mensaje, Color colorFondo)
	{
		Banner.BackgroundColor = colorFondo;
		BannerText.Text = mensaje;
		Banner.IsVisible = true;
		// Each call waits about 3.5 seconds in total (fade in, 3000 ms pause, fade out), and
		// callers await it, so their next steps wait too.
		await Banner.FadeTo(1, 250, Easing.CubicIn);
		await Task.Delay(3000);
		await Banner.FadeTo(0, 250, Easing.CubicOut);
		Banner.IsVisible = false;
	}
	private async void btnconfirmarcodigo_Clicked(object sender, EventArgs e)
	{
		// Only null, an empty string or exactly one space count as blank; any other whitespace is
		// sent to the server.
		if (txtcodigo.Text == null | txtcodigo.Text == "" | txtcodigo.Text == " ")
		{
			await MostrarBanner("Ingrese el código enviado", Colors.Red);
		}
		else
        {
            var respuesta = await Login.ConfirmaCorreo(txtcodigo.Text);

			if (respuesta.Exito)
			{
				await MostrarBanner(respuesta.Mensaje, Colors.DarkGreen);
				// Navigation follows even when this login fails, because LogeoInicial reports
				// errors only through the banner.
				await LogeoInicial();
				await Navigation.PushAsync(new Configuracion.Cysalor.InscripcionDomi());
			}
            else
            {
				await MostrarBanner(respuesta.Mensaje, Colors.Red);
			}
        }
	}

    public async Task LogeoInicial()
    {
        string url = "https://apievmetro.example/api/Account/login";

        using (HttpClient cliente = new HttpClient())
        {
            string? Correo = await SecureStorage.GetAsync("Correo");
            string? Password = await SecureStorage.GetAsync("Contraseña");

            var datos = new { Correo = Correo, Password = Password };

            var contenido = new StringContent(JsonConvert.SerializeObject(datos), System.Text.Encoding.UTF8, "application/json");
            HttpResponseMessage resultadoDatos = await cliente.PostAsync(url, contenido);

            if (resultadoDatos.IsSuccessStatusCode)
            {
                string resultadoDatosString = await resultadoDatos.Content.ReadAsStringAsync();
                var loginResponse = JsonConvert.DeserializeObject<MainPage.LoginResponse>(resultadoDatosString);

                // The token is stored only when the response parses and reports exito; otherwise
                // "TokenUser" keeps its earlier value.
                if (loginResponse != null && loginResponse.exito)
                {
                    await SecureStorage.SetAsync("TokenUser", loginResponse.token);
                }
                else
                {
                    await MostrarBanner("Error interno", Colors.Red);
                }
            }
            else
            {
                await MostrarBanner("Error de conexión con el servidor", Colors.Red);
            }
        }
    }
}

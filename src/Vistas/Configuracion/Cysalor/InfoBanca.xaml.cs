/*
 * Loads the bank name and account number from SecureStorage into the page and shows the account
 * field and continue button only once a bank name exists. An edit button opens another page to
 * enter the bank name. The continue button stores the account number locally, sends it with the
 * stored user token to the enrollment service, and opens the certificate page only if that call
 * succeeds.
 */
namespace EvmeTro.Vistas.Configuracion.Cysalor;

public partial class InfoBanca : ContentPage
{
	public InfoBanca()
	{
		InitializeComponent();

        // CargaInfo is not awaited, so the page can appear before the stored values fill the
        // controls.
        CargaInfo();
    }

    public async void CargaInfo()
    {

        // nombre de banco
        string nombreBanco = await SecureStorage.GetAsync("NombreBanco");

        if (!string.IsNullOrEmpty(nombreBanco))
        {
            Lbnombrebanca.Text = nombreBanco;

            string cuentaBancaria = await SecureStorage.GetAsync("CuentaBancaria");
            if (!string.IsNullOrEmpty(cuentaBancaria))
            {
                txtcuenta.Text = cuentaBancaria;
                txtcuenta.IsVisible = true;
            }
            else
            {
                // With a bank but no account, the empty field and continue button are shown so the
                // account can be typed.
                txtcuenta.Placeholder = "¿Número de cuenta?";
                txtcuenta.IsVisible = true;
                btncontinuar.IsVisible = true;
            }
        }
        else
        {
            // Without a bank name, only prompts show and the account input stays hidden.
            Lbnombrebanca.Text = "¿Cuál es el nombre del banco?";
            txtcuenta.Text = "¿Cuál es el número de cuenta?";
            txtcuenta.IsVisible = false;
            btncontinuar.IsVisible = false;

        }
    }

    private void btneditarnombrebanca_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new Vistas.Configuracion.Cysalor.InfoBancaNombre());
    }

    private async void btncontinuar_Clicked(object sender, EventArgs e)
    {
        // Fades out and back in, about two seconds, before any saving starts.
        await btncontinuar.FadeTo(0, 1000);
        await btncontinuar.FadeTo(1, 1000);


        var Inscripcion = new EvmeTro.Servicios.Cysalor.Inscripcion();
        string TokenUsuario = await SecureStorage.GetAsync("TokenUser");

        if (!string.IsNullOrEmpty(TokenUsuario))
        {
            // Guardamos la informacion 
            await SecureStorage.SetAsync("CuentaBancaria", txtcuenta.Text ?? "");

            bool vr_retornamov = await Inscripcion.ActualizaCuenta(TokenUsuario, txtcuenta.Text ?? "");
            if (vr_retornamov)
            {
                 await Navigation.PushAsync(new Vistas.Configuracion.Cysalor.CertificadoCuenta());
            }
            else
            {
                // On failure the user stays on this page.
                await DisplayAlert("Error", "Al actualizar # de cuenta", "OK");
                return;
            }



        }
        else
        {
            await DisplayAlert("Error", "No se ha encontrado el token de usuario.", "OK");
        }


    }
}

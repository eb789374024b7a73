/*
 * Shows the number saved in SecureStorage under "NumeroP" and, when the button is pressed, sends a
 * non-empty entry together with the stored user token to ModelSeguridad.ActualizaNumeroP, then
 * reports the outcome in a label and opens the Privacidad page on success.
 */
namespace EvmeTro.Vistas.Configuracion.Privacidad;

public partial class NumeroP : ContentPage
{
    private Models.ModelSeguridad Seguridad = new Models.ModelSeguridad();
    public NumeroP()
	{
		InitializeComponent();
        // Not awaited, so the entry is filled after the constructor returns.
        CargaIni();
    }

    public async void CargaIni()
    {
        txtnumerop.Text = await SecureStorage.GetAsync("NumeroP");
    }

    private async void btnguadarinfo_Clicked(object sender, EventArgs e)
    {
        await btnguadarinfo.RotateTo(180, 1000);
        await btnguadarinfo.RotateTo(0, 1000);
        // A whitespace-only entry passes this check.
        if (txtnumerop.Text == "" | txtnumerop.Text == null)
        {
            lbresultado.Text = "Ingrese el número";
            lbresultado.TextColor = Colors.Red;
            lbresultado.IsVisible = true;
        }
        else
        {
            await btnguadarinfo.RotateTo(180, 1000);
            await btnguadarinfo.RotateTo(0, 1000);
            // With no stored token, an empty string is sent.
            string token = await SecureStorage.GetAsync("TokenUser") ?? string.Empty;
            var update = await Seguridad.ActualizaNumeroP(token, txtnumerop.Text);
            if(update == true)
            {
                lbresultado.Text = "Número actualizado correctamente";
                lbresultado.TextColor = Colors.Green;
                await Navigation.PushAsync(new Privacidad());
            }
            else
            {
                lbresultado.Text = "Error al actualiza número";
                lbresultado.TextColor = Colors.Red;
            }
        }
    }
}

/*
 * Help-center page whose buttons hand off to other apps through the MAUI launcher. Two handlers
 * open the mail client with a prefilled subject, and the rest open web pages or a WhatsApp chat
 * with prefilled text. The handlers share no state.
 */
namespace EvmeTro.Vistas.Inicial;

public partial class CentroAyuda : ContentPage
{
    public CentroAyuda()
    {
        InitializeComponent();
    }

    private async void OnReportarProblemaDomiciliarioClicked(object sender, EventArgs e)
    {
        // Any failure to open a mail client is swallowed, so an exception from this async void
        // handler never reaches the page.
        try
        {
            await Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(new Uri("mailto:soporte@empresa.example?subject=Problema%20con%20solicitud%20de%20domiciliario"));
        }
        catch
        {
            // Si no se puede abrir el cliente de correo
        }
    }

    private void OnVerFAQClicked(object sender, EventArgs e)
    {
        Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync("https://empresa.example/home/faq");
    }

    private void OnContactarWhatsAppClicked(object sender, EventArgs e)
    {
        // The message is percent-encoded in the query string, so its spaces arrive in the chat as
        // prefilled text.
        Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync("https://wa.me/570000000000?text=Hola,%20necesito%20ayuda%20con%20mi%20cuenta%20EvmeTro");
    }

    private void OnVerPoliticasClicked(object sender, EventArgs e)
    {
        Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync("https://empresa.example/home/politicas");
    }

    private async void OnReportarErrorAppClicked(object sender, EventArgs e)
    {
        try
        {
            await Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(new Uri("mailto:soporte@empresa.example?subject=Error%20t%C3%A9cnico%20en%20la%20aplicaci%C3%B3n%20EvmeTro"));
        }
        catch
        {
            // Si no se puede abrir el cliente de correo
        }
    }
}

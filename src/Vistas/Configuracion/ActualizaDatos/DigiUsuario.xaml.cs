/*
 * Lets the user photograph the front and back of an identity document, upload each image to a
 * server with a bearer token read from SecureStorage, and then move on to the profile photo page.
 * Each side has its own button handler. The handler captures a photo, copies it into memory, sends
 * it through UploadAsync, and stores the file name and the upload result in that side's fields.
 * The continue handler reads those fields. It shows a red banner for the first side that is
 * missing or failed. Only when both sides have uploaded does it call
 * inscripcion.ActualizaDocumento with the token and push Foto_perfil. Retaking a side uploads
 * again and overwrites that side's fields.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Plugin.Maui.Audio;

using static Microsoft.Maui.ApplicationModel.Permissions;
using System.Net.Http;
using EvmeTro.Servicios.Cysalor;

namespace EvmeTro.Vistas.Configuracion.ActualizaDatos;

public partial class DigiUsuario : TabbedPage
{
    /// <summary>
    /// Last captured file name for each side. It stays empty until a photo is taken, and that
    /// emptiness selects between the "Registrado" and "Modificado" upload notes.
    /// </summary>
    string CedulaFrontal = string.Empty;
    string CedulaTrasera = string.Empty;
    Inscripcion inscripcion = new Inscripcion();
    /// <summary>
    /// Result of the most recent upload for each side. A failed retake sets it back to false even
    /// though a file name is still stored, so the continue check fails again.
    /// </summary>
    bool CCedulaFrontal = false;
    bool CCedulaTrasera = false;
    public DigiUsuario()
	{
		InitializeComponent();
	}

    /// <summary>
    /// Fades the banner in over 500 ms, holds it for 3 s and fades it out over 500 ms. Awaiting
    /// this call therefore takes about 4 s, which holds back whatever the caller does next.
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


    private async void btncedulafrontal_Clicked(object sender, EventArgs e)
    {
        string uploadUrl = "https://api.example/api/Upload/UploadFile";
        string Token = await SecureStorage.GetAsync("TokenUser");

        // These two 1 s fades run before the camera opens, so a press waits about 2 s before
        // capture starts.
        await btncedulafrontal.FadeTo(0, 1000);
        await btncedulafrontal.FadeTo(1, 1000);
        FileResult photo;
        try
        {
            // If no photo comes back (null), neither branch below runs and the fields keep their
            // earlier values.
            photo = await MediaPicker.Default.CapturePhotoAsync();
        }
        catch (Exception)
        {
            await DisplayAlert("Error", "No se pudo abrir la cámara", "OK");
            return;
        }

        // First-capture path. It also sets the check-mark icon, which the retake path leaves as it
        // is.
        if (photo != null && CedulaFrontal == string.Empty)
        {
            await btncedulafrontal.FadeTo(0, 1000);
            btncedulafrontal.Text = "Cargando...";
            await btncedulafrontal.FadeTo(1, 1000);
            using (var stream = await photo.OpenReadAsync())
            using (var memoryStream = new MemoryStream())
            {
                await stream.CopyToAsync(memoryStream);
                byte[] photoBytes = memoryStream.ToArray();
                // The name is stored before the upload finishes. If the upload fails, the name is
                // non-empty but CCedulaFrontal is false, so the next capture takes the
                // "Modificado" branch.
                CedulaFrontal = photo.FileName;
                string modificaciones = $"Documento Registrado por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
                CCedulaFrontal = await UploadAsync(photoBytes, photo.FileName, uploadUrl, Token, "Documento DNI (Frontal)", modificaciones);
                await btncedulafrontal.FadeTo(0, 1000);
                btncedulafrontal.Text = "Modificar Documento DNI (Frontal) ";
                btncedulafrontal.ImageSource = "https://cdn.example/iconos/chulo.PNG";
                await btncedulafrontal.FadeTo(1, 1000);

            }
        }
        else if (photo != null && CedulaFrontal != string.Empty)
        {
            await btncedulafrontal.FadeTo(0, 1000);
            btncedulafrontal.Text = "Cargando...";
            await btncedulafrontal.FadeTo(1, 1000);
            using (var stream = await photo.OpenReadAsync())
            using (var memoryStream = new MemoryStream())
            {
                await stream.CopyToAsync(memoryStream);
                byte[] photoBytes = memoryStream.ToArray();
                CedulaFrontal = photo.FileName;
                string modificaciones = $"Documento Modificado por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
                CCedulaFrontal = await UploadAsync(photoBytes, photo.FileName, uploadUrl, Token, "Documento DNI (Frontal)", modificaciones);
                await btncedulafrontal.FadeTo(0, 1000);
                btncedulafrontal.Text = "Modificar Documento DNI (Frontal) ";
                await btncedulafrontal.FadeTo(1, 1000);
            }
        }

    }

    private async void btncedulatrasera_Clicked(object sender, EventArgs e)
    {
        string uploadUrl = "https://api.example/api/Upload/UploadFile";
        string Token = await SecureStorage.GetAsync("TokenUser");
        await btncedulatrasera.FadeTo(0, 1000);
        await btncedulatrasera.FadeTo(1, 1000);
        FileResult photo;
        try
        {
            photo = await MediaPicker.Default.CapturePhotoAsync();
        }
        catch (Exception)
        {
            await DisplayAlert("Error", "No se pudo abrir la cámara", "OK");
            return;
        }

        if (photo != null && CedulaTrasera == string.Empty)
        {
            await btncedulatrasera.FadeTo(0, 1000);
            btncedulatrasera.Text = "Cargando...";
            await btncedulatrasera.FadeTo(1, 1000);
            using (var stream = await photo.OpenReadAsync())
            using (var memoryStream = new MemoryStream())
            {
                await stream.CopyToAsync(memoryStream);
                byte[] photoBytes = memoryStream.ToArray();
                CedulaTrasera = photo.FileName;
                string modificaciones = $"Documento Registrado por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
                CCedulaTrasera = await UploadAsync(photoBytes, photo.FileName, uploadUrl, Token, "Documento DNI (Trasera)", modificaciones);
                await btncedulatrasera.FadeTo(0, 1000);
                btncedulatrasera.Text = "Modificar Documento DNI (Trasera)";
                btncedulatrasera.ImageSource = "https://cdn.example/iconos/chulo.PNG";
                await btncedulatrasera.FadeTo(1, 1000);
            }
        }
        else if (photo != null && CedulaTrasera != string.Empty)
        {
            await btncedulatrasera.FadeTo(0, 1000);
            btncedulatrasera.Text = "Cargando...";
            await btncedulatrasera.FadeTo(1, 1000);
            using (var stream = await photo.OpenReadAsync())
            using (var memoryStream = new MemoryStream())
            {
                await stream.CopyToAsync(memoryStream);
                byte[] photoBytes = memoryStream.ToArray();
                string modificaciones = $"Documento Modificado por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
                CCedulaTrasera = await UploadAsync(photoBytes, photo.FileName, uploadUrl, Token, "Documento DNI (Trasera)", modificaciones);
                // Unlike the front handler, this branch stores the name after the upload. Either
                // way the field ends equal to the new photo's file name.
                CedulaTrasera = photo.FileName;
            }

            await btncedulatrasera.FadeTo(0, 1000);
            btncedulatrasera.Text = "Modificar Documento DNI (Trasera)";
            await btncedulatrasera.FadeTo(1, 1000);


        }

    }
    /// <summary>
    /// Creates a new HttpClient for each call and sets a bearer Authorization header. It posts
    /// three multipart parts: "file" (always labelled image/jpeg), "Nombre" and "Modificaciones",
    /// with a null note sent as "". Returns true only for a success status. EnsureSuccessStatusCode
    /// turns any other status into an exception, which, like network errors, is caught, written to
    /// the console and returned as false.
    /// </summary>
    public async Task<bool> UploadAsync(byte[] videoBytes, string fileName, string uploadUrl, string token,string nombre,string modificaciones)
    {
        try
        {
            using var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            using var content = new MultipartFormDataContent();
            var byteArrayContent = new ByteArrayContent(videoBytes);
            byteArrayContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/jpeg");
            content.Add(byteArrayContent, "file", fileName);
            content.Add(new StringContent(nombre), "Nombre");
            content.Add(new StringContent(modificaciones ?? ""), "Modificaciones");

            var response = await httpClient.PostAsync(uploadUrl, content);
            response.EnsureSuccessStatusCode();
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error al subir archivo: " + ex.Message);
            return false;
        }
    }

    private async void btncontinuar_Clicked(object sender, EventArgs e)
    {
        // The front side is checked before the back, so with both sides missing only the front
        // message shows. Example: front uploaded, back upload failed, so CCedulaTrasera is false
        // and the "Parte Trasera" banner appears.
        if ((CedulaFrontal == string.Empty | CCedulaFrontal == false))
        {
            await MostrarBanner("Falta Documento Parte Frontal", Colors.Red);
        }

        else if ((CedulaTrasera == string.Empty | CCedulaTrasera == false))
        {
            await MostrarBanner("Falta Documento Parte Trasera", Colors.Red);
        }

        else
        {
            string Token = await SecureStorage.GetAsync("TokenUser");
            await MostrarBanner("Genial gracias por digitalizar tu Documento DNI recuerda 🛡️ En EvmeTro, la seguridad es nuestra prioridad.", Colors.DarkGreen);
            // Runs only after the roughly 4 s banner has finished, and navigation follows only
            // after this call completes.
            await inscripcion.ActualizaDocumento(Token);

            await Navigation.PushAsync(new Foto_perfil());
        }


    }

}

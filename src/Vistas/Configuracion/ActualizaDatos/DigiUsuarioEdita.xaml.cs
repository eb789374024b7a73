/*
 * Lets the user photograph the front and back of an identity document and upload each picture with
 * the bearer token kept in SecureStorage under "TokenUser". Each side keeps two pieces of state:
 * the file name of the latest capture and whether its latest upload succeeded. Both capture
 * handlers follow the same path: a camera capture, a byte buffer, UploadAsync, then button
 * feedback. The continue handler requires both sides to have a name and a successful upload before
 * it calls inscripcion.ActualizaDocumento. It then navigates based on the stored "InscripcionDomi"
 * flag.
 */
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using EvmeTro.Servicios.Cysalor;

namespace EvmeTro.Vistas.Configuracion.ActualizaDatos;

public partial class DigiUsuarioEdita : ContentPage
{
    /// <summary>
    /// File name of the last captured front photo. Empty means no photo has been taken yet, and
    /// that selects the "Registrado" wording instead of "Modificado".
    /// </summary>
    string CedulaFrontal = string.Empty;
    string CedulaTrasera = string.Empty;
    /// <summary>
    /// Result of the latest front upload attempt. The name is set before uploading, so a failed
    /// upload leaves a non-empty name with this flag false, and continue stays blocked.
    /// </summary>
    bool CCedulaFrontal = false;
    bool CCedulaTrasera = false;
    Inscripcion inscripcion = new Inscripcion();

    public DigiUsuarioEdita()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Fades the banner in over 500 ms, holds it for 3 s and fades it out over 500 ms. Awaiting it
    /// therefore delays the caller's next step by about 4 s.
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
    private async void btncedulafrontal_Clicked(object sender, EventArgs e)
    {
        string uploadUrl = "https://uploads.example/api/Upload/UploadFile";
        // The token is read before the camera opens and is passed unchanged to every upload from
        // this handler.
        string Token = await SecureStorage.GetAsync("TokenUser");
        // Fades the button out and back in, so about 2 s pass before the camera is requested.
        await btncedulafrontal.FadeTo(0, 1000);
        await btncedulafrontal.FadeTo(1, 1000);
        // A cancelled capture returns null and neither branch runs, leaving the previous state and
        // button text unchanged; a camera that cannot open (permission denied) shows a banner.
        FileResult photo;
        try
        {
            photo = await MediaPicker.CapturePhotoAsync();
        }
        catch (Exception)
        {
            await MostrarBanner("No se pudo abrir la cámara", Microsoft.Maui.Graphics.Colors.Red);
            return;
        }
        // The first-capture branch and the replacement branch differ only in the "Registrado" or
        // "Modificado" prefix of the audit text sent with the upload.
        if (photo != null && CedulaFrontal == string.Empty)
        {

            await btncedulafrontal.FadeTo(0, 1000);
            btncedulafrontal.Text = "Cargando...";
            await btncedulafrontal.FadeTo(1, 1000);
            // The whole photo is buffered in memory because UploadAsync takes a byte array, not a
            // stream.
            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            var bytes = memoryStream.ToArray();
            CedulaFrontal = photo.FileName;
            // Timestamp in local time, formatted as year-month-day hour:minute:second, sent as the
            // "Modificaciones" form field.
            string modificaciones = $"Documento Registrado por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
            var result = await UploadAsync(bytes, photo.FileName, uploadUrl, Token, "Documento DNI (Frontal)", modificaciones);
            // Each attempt overwrites the flag, so a failed replacement blocks continue even if an
            // earlier upload of this side succeeded.
            CCedulaFrontal = result;
            await btncedulafrontal.FadeTo(0, 1000);
            btncedulafrontal.Text = "Modificar Documento DNI (Frontal) ";
            // The check icon is set only by a successful upload; a failed one keeps whatever icon is
            // already shown.
            if (result)
                btncedulafrontal.ImageSource = "https://cdn.example/iconos/chulo.PNG";
            await btncedulafrontal.FadeTo(1, 1000);

        }
        else if (photo != null && CedulaFrontal != string.Empty)
        {
            await btncedulafrontal.FadeTo(0, 1000);
            btncedulafrontal.Text = "Cargando...";
            await btncedulafrontal.FadeTo(1, 1000);
            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            var bytes = memoryStream.ToArray();
            CedulaFrontal = photo.FileName;
            string modificaciones = $"Documento Modificado por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
            var result = await UploadAsync(bytes, photo.FileName, uploadUrl, Token, "Documento DNI (Frontal)", modificaciones);
            CCedulaFrontal = result;
            await btncedulafrontal.FadeTo(0, 1000);
            btncedulafrontal.Text = "Modificar Documento DNI (Frontal) ";
            if (result)
                btncedulafrontal.ImageSource = "https://cdn.example/iconos/chulo.PNG";
            await btncedulafrontal.FadeTo(1, 1000);
        }
    }
    private async void btncedulatrasera_Clicked(object sender, EventArgs e)
    {
        string uploadUrl = "https://uploads.example/api/Upload/UploadFile";
        string Token = await SecureStorage.GetAsync("TokenUser");
        await btncedulatrasera.FadeTo(0, 1000);
        await btncedulatrasera.FadeTo(1, 1000);
        // Same flow as the front handler, but for the back side, and it updates CedulaTrasera and
        // CCedulaTrasera.
        FileResult photo;
        try
        {
            photo = await MediaPicker.CapturePhotoAsync();
        }
        catch (Exception)
        {
            await MostrarBanner("No se pudo abrir la cámara", Microsoft.Maui.Graphics.Colors.Red);
            return;
        }
        if (photo != null && CedulaTrasera == string.Empty)
        {

            await btncedulatrasera.FadeTo(0, 1000);
            btncedulatrasera.Text = "Cargando...";
            await btncedulatrasera.FadeTo(1, 1000);
            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            var bytes = memoryStream.ToArray();
            CedulaTrasera = photo.FileName;
            string modificaciones = $"Documento Registrado por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
            var result = await UploadAsync(bytes, photo.FileName, uploadUrl, Token, "Documento DNI (Trasera)", modificaciones);
            CCedulaTrasera = result;
            await btncedulatrasera.FadeTo(0, 1000);
            btncedulatrasera.Text = "Modificar Documento DNI (Trasera)";
            if (result)
                btncedulatrasera.ImageSource = "https://cdn.example/iconos/chulo.PNG";
            await btncedulatrasera.FadeTo(1, 1000);

        }
        else if (photo != null && CedulaTrasera != string.Empty)
        {
            await btncedulatrasera.FadeTo(0, 1000);
            btncedulatrasera.Text = "Cargando...";
            await btncedulatrasera.FadeTo(1, 1000);

            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            var bytes = memoryStream.ToArray();
            string modificaciones = $"Documento Modificado por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
            var result = await UploadAsync(bytes, photo.FileName, uploadUrl, Token, "Documento DNI (Trasera)", modificaciones);
            CCedulaTrasera = result;
            // In this branch the name is stored after the upload rather than before it;
            // UploadAsync does not read the field, so the outcome is the same.
            CedulaTrasera = photo.FileName;
            await btncedulatrasera.FadeTo(0, 1000);
            btncedulatrasera.Text = "Modificar Documento DNI (Trasera)";
            if (result)
                btncedulatrasera.ImageSource = "https://cdn.example/iconos/chulo.PNG";
            await btncedulatrasera.FadeTo(1, 1000);
        }
    }
    /// <summary>
    /// Posts a multipart form with three parts: "file" carrying the bytes under fileName, "Nombre"
    /// and "Modificaciones". It returns true only when the request completes with a success status,
    /// and any exception is logged and turned into false.
    /// </summary>
    public async Task<bool> UploadAsync(byte[] videoBytes, string fileName, string uploadUrl, string token, string nombre, string modificaciones)
    {
        try
        {
            // A new client is created for each call and disposed when the method returns.
            using var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            using var content = new MultipartFormDataContent();
            var fileContent = new ByteArrayContent(videoBytes);
            fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("video/mp4");
            content.Add(fileContent, "file", fileName);
            content.Add(new StringContent(nombre), "Nombre");
            // A null audit text is sent as an empty field rather than being left out.
            content.Add(new StringContent(modificaciones ?? ""), "Modificaciones");

            var response = await httpClient.PostAsync(uploadUrl, content);
            // A non-success status throws here, lands in the catch below, and the caller sees
            // false.
            response.EnsureSuccessStatusCode();

            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error al subir archivo: " + ex.Message);
            return false;
        }
    }
    /// <summary>
    /// The checks use the non-short-circuit | on plain bools with no side effects, so they behave
    /// like ||. The front side is checked first, so with both sides missing only the front message
    /// appears.
    /// </summary>
    private async void btncontinuar_Clicked(object sender, EventArgs e)
    {
        if (CedulaFrontal == string.Empty | CCedulaFrontal == false)
        {
            await MostrarBanner("Falta Documento Parte Frontal", Microsoft.Maui.Graphics.Colors.Red);
        }
        else if (CedulaTrasera == string.Empty | CCedulaTrasera == false)
        {
            await MostrarBanner("Falta Documento Parte Trasera", Microsoft.Maui.Graphics.Colors.Red);
        }
        else 
        {
            // A fresh token is read here because the capture handlers keep theirs only in locals.
            string Token = await SecureStorage.GetAsync("TokenUser");
            await MostrarBanner("Genial gracias por digitalizar tu Documento DNI recuerda 🛡️ En EvmeTro, la seguridad es nuestra prioridad.", Microsoft.Maui.Graphics.Colors.DarkGreen);
            // Runs only after the roughly 4 s success banner has finished.
            await inscripcion.ActualizaDocumento(Token);
           
            // A missing "InscripcionDomi" (SecureStorage returns null) reads as false, so the
            // shell opens; bool.Parse still throws on a stored value other than "true"/"false".
            if (bool.Parse(await SecureStorage.GetAsync("InscripcionDomi") ?? "false") == true)
            {
                // Pushes the profile-photo page onto the navigation stack, so the user can
                // navigate back to this page.
                await Navigation.PushAsync(new Foto_perfil());
            }
            else
            {
                // Replacing MainPage discards the current navigation stack, including this page.
                Application.Current.MainPage = new AppShell();

            }  
        }
    }
}

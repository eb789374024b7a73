/*
 * Sets up a tabbed registration page and handles recording and uploading a short identity video.
 * The constructor starts Carga, which reads "MedioTransporte" from secure storage and hides
 * document controls for the walking and bicycle modes. The video handler reads the token from
 * secure storage and captures a video. It buffers the video in memory and hands the bytes to
 * UploadAsync, which reports success or failure as a bool. The filenamevideo field persists across
 * taps and decides whether a capture is handled as the first upload or as a replacement.
 */
using Plugin.Maui.Audio;
using System.Net.Http.Headers;

namespace EvmeTro.Vistas.Configuracion.Cysalor;

public partial class Digiprueba : TabbedPage
{
    private string CedulaFrontal = string.Empty;

    private string CedulaTrasera = string.Empty;

    /// <summary>
    /// Empty means no video has been recorded on this page instance; once set, later captures take
    /// the modify branch of btncapvideo_Clicked.
    /// </summary>
    private string filenamevideo = string.Empty;

    private string filetecno = string.Empty;

    private string filetpropiedad = string.Empty;

    private string filelicencia = string.Empty;

    private string filesoat = string.Empty;

    private string Mtransporte = string.Empty;

    public Digiprueba ()
	{
		InitializeComponent();
        // Carga is async void, so the constructor does not wait for it; the controls are hidden
        // only after the secure storage read completes, after the page is already built.
        Carga();
    }

    public async void Carga ()
    {
        string resultado = await SecureStorage.GetAsync("MedioTransporte");
        // A missing or empty stored mode, or any value other than the two checked below, leaves
        // every control visible.
        if (!string.IsNullOrEmpty(resultado))
        {
            if (resultado == "Caminando")
            {
                btnsoat.IsVisible = false;
                btntecnom.IsVisible = false;
                btntarjetap.IsVisible = false;
                btnlicenciac.IsVisible = false;
                txtplacadomi.IsVisible = false;
            }
            else if (resultado == "Bicicleta")
            {
                // Unlike the walking case, the bicycle case keeps btntarjetap visible while hiding
                // the other three document buttons and the plate entry.
                btnsoat.IsVisible = false;
                btntecnom.IsVisible = false;
                btnlicenciac.IsVisible = false;
                txtplacadomi.IsVisible = false;
            }
        }
       
    }

    private async void btncapvideo_Clicked(object sender, EventArgs e)
    {
        var uploadUrl = "https://upload-api.example/api/Upload/UploadFile";
        // The token is read on every tap, before capture, and is passed unchanged to UploadAsync
        // as the Bearer credential.
        var Token = await SecureStorage.GetAsync("TokenUser");

        // These two fades, each lasting 1000 ms, take about two seconds before the reminder alert
        // appears.
        await btncapvideo.FadeTo(0, 1000);
        await btncapvideo.FadeTo(1, 1000);
        await DisplayAlert("Atención", "Recuerda es un video corto de 5 segundos por mucho, mueve el rostro y parpadea para que la IA detecte tu rostro", "Entiendo");
        FileResult photo;
        try
        {
            // Only an exception reaches the error alert; a null result matches neither branch
            // below, so nothing is uploaded and the button is left as it was.
            photo = await MediaPicker.CaptureVideoAsync();
        }
        catch (Exception)
        {
            await DisplayAlert("Error", "No se pudo abrir la cámara", "OK");
            return;
        }
        if (photo != null && filenamevideo == string.Empty)
        {
            await btncapvideo.FadeTo(0, 1000);
            // Mostrar mensaje de "Cargando..."
            btncapvideo.Text = "Cargando...";
            await btncapvideo.FadeTo(1, 1000);

            using (var stream = await photo.OpenReadAsync())
            using(var memoryStream = new MemoryStream())
            {
                // The whole recording is copied into memory because UploadAsync takes a byte
                // array, so memory use grows with video length.
                await stream.CopyToAsync(memoryStream);
                var videoBytes = memoryStream.ToArray();
                filenamevideo = photo.FileName;
                // Llamar a la función para subir datos a la API
                var descripcion = $"Video inicial corto Registrada por usuario propio fecha: {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}";
                // A failed upload clears filenamevideo again and restores the button's text.
                if (!await UploadAsync(videoBytes, photo.FileName, uploadUrl,Token, $"Video incial corto subido desde app", descripcion))
                {
                    filenamevideo = string.Empty;
                    btncapvideo.Text = "🎥 Video (Valida tu identidad)";
                    await DisplayAlert("Error", "No se pudo subir el video, intenta nuevamente.", "OK");
                    return;
                }
            }
            await btncapvideo.FadeTo(0, 1000);
            // Restaurar texto normal
            btncapvideo.Text = "Modificar Video (valida tu identidad)";
            // The checkmark image is set only here on the first successful upload; the modify
            // branch leaves whatever image the button already has.
            btncapvideo.ImageSource = "https://cloud.example/Cloud/Public/Evmetro/iconos/chulo.PNG";
            await btncapvideo.FadeTo(1, 1000);
        }
        else if (photo != null && filenamevideo != string.Empty)
        {
            await btncapvideo.FadeTo(0, 1000);
            // Mostrar mensaje de "Cargando..."
            btncapvideo.Text = "Cargando...";
            await btncapvideo.FadeTo(1, 1000);

            using (var stream = await photo.OpenReadAsync())
            using (var memoryStream = new MemoryStream())
            {
                await stream.CopyToAsync(memoryStream);
                var videoBytes = memoryStream.ToArray();
                var descripcion = $"Video inicial corto Modificado por el usuario usuario desde la app el {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}";
                if (!await UploadAsync(videoBytes, photo.FileName, uploadUrl,Token, "Video incial corto subido desde app", descripcion))
                {
                    // A failed replacement keeps the earlier filenamevideo, so the next capture
                    // still takes this modify branch.
                    btncapvideo.Text = "Modificar Video (valida tu identidad)";
                    await DisplayAlert("Error", "No se pudo subir el video, intenta nuevamente.", "OK");
                    return;
                }
                // This branch records the file name only after the upload succeeds, while the
                // first branch records it before the upload.
                filenamevideo = photo.FileName;

            }
            await btncapvideo.FadeTo(0, 1000);
            // Restaurar texto normal
            btncapvideo.Text = "Modificar Video (valida tu identidad)";
            await btncapvideo.FadeTo(1, 1000);
        }

    }

    private void btncedulafrontal_Clicked(object sender, EventArgs e)
    {


    }


    private void btncedulatrasera_Clicked(object sender, EventArgs e)
    {

        
    }

    private void btnsoat_Clicked(object sender, EventArgs e)
    {


    }

    private void btntecnom_Clicked(object sender, EventArgs e)
    {


    }

    private void btnlicenciac_Clicked(object sender, EventArgs e)
    {


    }

    private void btntarjetap_Clicked(object sender, EventArgs e)
    {


    }

    private void btncontinuar_Clicked(object sender, EventArgs e)
    {
        

    }

    /// <summary>
    /// Creates a new HttpClient for each call and sends a multipart POST with the bytes as the
    /// "file" part, plus the "Nombre" and "Modificaciones" text fields. It returns true on a
    /// success status and false on any exception, writing only the message to the console.
    /// </summary>
    public async Task<bool> UploadAsync(byte[] videoBytes, string fileName, string uploadUrl, string token, string nombre, string modificaciones)
    {
        try
        {
            using var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var content = new MultipartFormDataContent();

            // Agregamos el archivo
            var fileContent = new ByteArrayContent(videoBytes);
            // The content type is fixed to video/mp4 whatever format the picker actually produced.
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("video/mp4");
            content.Add(fileContent, "file", fileName);

            // Agregamos los campos obligatorios
            content.Add(new StringContent(nombre), "Nombre");
            // A null modificaciones is sent as an empty field rather than being left out.
            content.Add(new StringContent(modificaciones ?? ""), "Modificaciones");

            var response = await httpClient.PostAsync(uploadUrl, content);
            // A non-2xx response throws here, and the catch below turns it into false, so callers
            // see HTTP errors and network failures the same way.
            response.EnsureSuccessStatusCode();
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error al subir archivo: " + ex.Message);
            return false;
        }
    }

}

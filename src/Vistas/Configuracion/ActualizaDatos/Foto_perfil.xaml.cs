/*
 * Lets the user capture a profile photo with the camera, upload it as multipart form data using
 * the stored bearer token, and then record the change and move on. On construction it reads the
 * last photo-update date from secure storage and keeps both buttons hidden while fewer than 30
 * days have passed since then. Capturing sets filename and filenamebool, which the continue
 * handler checks before it calls the enrollment service and picks the next page from the stored
 * InscripcionDomi flag.
 */
using EvmeTro.Servicios.Cysalor;

namespace EvmeTro.Vistas.Configuracion.ActualizaDatos;

public partial class Foto_perfil : ContentPage
{
	/// <summary>
	/// Holds the result of the most recent upload; continue will not proceed while it is false.
	/// </summary>
	bool filenamebool;
	/// <summary>
	/// Stays empty until the first capture; the capture handler uses it to tell a first upload from
	/// a replacement, and continue treats empty as no photo.
	/// </summary>
	string filename = string.Empty;
	string fechaf = string.Empty;
	/// <summary>
	/// Enrollment service that continue uses to report the photo update.
	/// </summary>
	Inscripcion inscripcion = new Inscripcion();
	public Foto_perfil()
	{
		InitializeComponent();
        Infobasica();
		
	}
    /// <summary>
    /// Called from the constructor without being awaited, so the page can appear before the buttons
    /// get their final visibility.
    /// </summary>
    public async void Infobasica()
    {
        btncontinuar.IsVisible = false;
        btnfotoperfil.IsVisible = false;
        // A null or empty date means there was no earlier update, so the else branch shows both
        // buttons.
        fechaf = await SecureStorage.GetAsync("FechaActualizacionFotoP");
        if (fechaf != null && fechaf != "")
        {
            var fotop = await SecureStorage.GetAsync("FotoPerfil");
            fotoperfil.Source = "https://api.example/Uploads/" + fotop;

            DateTime datePart = DateTime.Parse(fechaf);

            // Example: if the stored date was 10 days ago, now is still 20 days short of the
            // limit, so both buttons stay hidden and the banner shows the unlock date.
            if (DateTime.Now < datePart.AddDays(30))
            {
                btncontinuar.IsVisible = false; btnfotoperfil.IsVisible = false;
                await MostrarBanner("La foto de perfil no se puede cambiar si no en 30 dias " + datePart.AddDays(30).ToString(), Colors.DarkGreen);
            }
            else { btncontinuar.IsVisible = true; btnfotoperfil.IsVisible = true; }

        }
        else { btncontinuar.IsVisible = true; btnfotoperfil.IsVisible = true; }
    }
    /// <summary>
    /// Shows the message for about six seconds in all: a 500 ms fade in, a 5 s pause and a 500 ms
    /// fade out. Callers that await it wait the whole time.
    /// </summary>
    private async Task MostrarBanner(string mensaje, Color color)
    {
        BannerText.Text = mensaje;
        Banner.BackgroundColor = color;

        // Mostrar el banner con animación
        Banner.Opacity = 0;
        Banner.IsVisible = true;
        await Banner.FadeTo(1, 500);

        // Ocultar después de 5 segundos
        await Task.Delay(5000);
        await Banner.FadeTo(0, 500);
        Banner.IsVisible = false;
    }
    /// <summary>
    /// Each tap first pulses the button for two seconds and then opens the camera. If the capture
    /// yields null, neither branch runs and nothing changes.
    /// </summary>
    private async void btnfotoperfil_Clicked(object sender, EventArgs e)
    {
        string uploadUrl = "https://api.example/api/Upload/UploadFile";
        string Token = await SecureStorage.GetAsync("TokenUser");



        await btnfotoperfil.FadeTo(0, 1000); await btnfotoperfil.FadeTo(1, 1000);

        FileResult photo;
        try
        {
            // If the camera fails, an alert is shown and the method returns before any state
            // changes.
            photo = await MediaPicker.Default.CapturePhotoAsync();
        }
        catch (Exception)
        {
            await DisplayAlert("Error", "No se pudo abrir la cámara", "OK");
            return;
        }
        // First capture: the upload is labelled as a registration, and continue is made visible
        // afterwards.
        if (photo != null & filename == string.Empty)
        {
            await btnfotoperfil.FadeTo(0, 1000); btnfotoperfil.Text = "Cargando...";
            await btnfotoperfil.FadeTo(1, 1000);

            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream); // Usando memoryStream

            // The bytes are kept in an array so the preview factory can create a fresh stream each
            // time the image source asks for one.
            byte[] imageBytes = memoryStream.ToArray(); // Convertir a array de bytes

            fotoperfil.Source = ImageSource.FromStream(() => new MemoryStream(imageBytes));

            // Set before the upload, so after a failed first upload the next capture goes to the
            // replacement branch while filenamebool stays false.
            filename = photo.FileName;

            string by = $"Documento Registrado por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
            var d = await UploadAsync(imageBytes, photo.FileName, uploadUrl, Token, "Foto de perfil", by);
            filenamebool = d;


            await btnfotoperfil.FadeTo(0, 1000); btnfotoperfil.Text = "Modificar Foto perfil"; btnfotoperfil.ImageSource = "https://cloud.example/Cloud/Public/Evmetro/iconos/chulo.PNG";
            await btnfotoperfil.FadeTo(1, 1000);
            btncontinuar.IsVisible = true;

        }
        else
        {
            // Replacement branch: the same upload, labelled as a modification; filename is updated
            // only after the upload returns.
            if (photo != null & filename != string.Empty)
            {
                await btnfotoperfil.FadeTo(0, 1000); btnfotoperfil.Text = "Cargando...";
                await btnfotoperfil.FadeTo(1, 1000);
                using var stream = await photo.OpenReadAsync();
                using var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream); // Usando memoryStream

                byte[] imageBytes = memoryStream.ToArray(); // Convertir a array de bytes

                fotoperfil.Source = ImageSource.FromStream(() => new MemoryStream(imageBytes));


                string by = $"Documento modificado por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
                var d = await UploadAsync(imageBytes, photo.FileName, uploadUrl, Token, "Foto de perfil", by);
                filenamebool = d;
                filename = photo.FileName;

                await btnfotoperfil.FadeTo(0, 1000); btnfotoperfil.Text = "Modificar Foto perfil";

                await btnfotoperfil.FadeTo(1, 1000);

            }

        }


    }
    private async void btncontinuar_Clicked(object sender, EventArgs e)
    {
        await btncontinuar.FadeTo(0, 1000); await btncontinuar.FadeTo(1, 1000);
        // Blocks continue when no photo has been captured yet or the last upload failed.
        if (filename == string.Empty | !filenamebool)
        {
            await MostrarBanner("Falta Foto Perfil", Colors.Red);
          
        }
        else
        {
            var Token = await SecureStorage.GetAsync("TokenUser");
            // The banner is awaited, so the service call and navigation happen only after roughly
            // six seconds.
            await MostrarBanner("Genial muchas gracias recuerda 🛡\uFE0F En EvmeTro, la seguridad es nuestra prioridad.", Colors.DarkGreen);
            await inscripcion.ActualizaFotoP(Token);

            // A stored "true" pushes the transport page onto the stack; "false" or a missing value
            // replaces the main page with the shell.
            var d = await SecureStorage.GetAsync("InscripcionDomi");
            if (d != null)
            {
                if (Boolean.Parse(d))
                {
                    await Navigation.PushAsync(new Configuracion.Cysalor.MedioTransporte());
                }
                else
                {
                     Application.Current.MainPage = new AppShell();
                }
            }
            else
            {
                Application.Current.MainPage = new AppShell();
            }
         
        }
        
    }
    /// <summary>
    /// Sends the bytes as a file part typed image/jpeg, together with the Nombre and Modificaciones
    /// text fields. Returns true only on a success status, and false on any exception, including
    /// the one EnsureSuccessStatusCode throws for a non-success response.
    /// </summary>
    public async Task<bool> UploadAsync(byte[] videoBytes, string fileName,string uploadUrl, string token,string nombre,string modificaciones)
    {
        try
        {
            using var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            using var content = new MultipartFormDataContent();

            var fileContent = new ByteArrayContent(videoBytes);
            fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/jpeg");

            content.Add(fileContent, "file", fileName);
            content.Add(new StringContent(nombre), "Nombre");
            // A null modifications value is sent as an empty field.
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
}

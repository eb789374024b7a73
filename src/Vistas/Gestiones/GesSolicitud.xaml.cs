/*
 * Shows one delivery request to the courier and carries it through to completion. The constructor
 * fills in the client, address, phone and product list from the model, then starts Asignar, which
 * claims the request on the server and leaves the page if the request is already taken. From here
 * the courier can open a product's details, tell the client they have arrived, or register the
 * delivery. Registering takes a photo and uploads it as multipart form data; only after that is
 * the delivery recorded with the comment and the photo's file name, and the app then starts over
 * on a new AppShell. Each server call first reads the bearer token stored under "TokenUser".
 */
using System.Net.Http.Headers;
using EvmeTro.Servicios.Cysalor;
using static EvmeTro.Servicios.Cysalor.SolbeMex;

namespace EvmeTro.Vistas.Gestiones;

public partial class GesSolicitud : ContentPage
{
    SolbeMex.ModeloDomi modelo;
    SolbeMex Store = new SolbeMex();

    public GesSolicitud(SolbeMex.ModeloDomi modelo)
    {
        InitializeComponent();
        this.modelo = modelo;
        lbcliente.Text = modelo.User?.NombreCompleto;
        lbdireccion.Text = modelo.Direccion;
        lbtelefono.Text = modelo.TelefonoAdd;
        Lproductos.ItemsSource = modelo.ListaVentas;
        Asignar();
    }

    /// <summary>
    /// Runs from the constructor without being awaited: the request is assigned to the courier
    /// while the page shows; if the server refuses, the page says so and goes back.
    /// </summary>
    public async void Asignar()
    {
        string token = await SecureStorage.GetAsync("TokenUser");
        bool asignado = await Store.AsignarDomiciliario(token, modelo.Store.id);
        if (!asignado)
        {
            await DisplayAlert("Aviso", "La solicitud ya fue tomada, no se pudo asignar.", "OK");
            await Navigation.PopAsync();
        }
    }

    private async void Lproductos_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        if (e.Item is ListaVentas lista)
        {
            await Navigation.PushAsync(new DetallesGesSolicitud(lista));
        }
    }

    private async void btnllegada_Clicked(object sender, EventArgs e)
    {
        string token = await SecureStorage.GetAsync("TokenUser");
        if (await Store.NotificarLlegada(token, modelo.Ventas.id, modelo.Ventas.id))
        {
            await DisplayAlert("Llegada", "El cliente fue notificado de tu llegada.", "OK");
        }
        else
        {
            await DisplayAlert("Error", "No se pudo notificar la llegada.", "OK");
        }
    }

    private async void btnentregar_Clicked(object sender, EventArgs e)
    {
        FileResult photo;
        try
        {
            // MAUI throws here when the device has no camera or the permission is refused; a
            // cancelled capture returns null instead, which is handled below.
            photo = await MediaPicker.Default.CapturePhotoAsync();
        }
        catch (Exception)
        {
            await DisplayAlert("Error", "No se pudo abrir la cámara", "OK");
            return;
        }
        // Without the photo of the proof nothing is sent.
        if (photo == null)
        {
            await DisplayAlert("Error", "Debes tomar la foto del comprobante de entrega.", "OK");
            return;
        }
        string token = await SecureStorage.GetAsync("TokenUser");
        string uploadUrl = "https://api.evmetro.example/api/Upload/UploadFile";

        using var stream = await photo.OpenReadAsync();
        using var memoryStream = new MemoryStream();
        await stream.CopyToAsync(memoryStream);
        // The whole photo is held in memory because the upload sends it as a byte array.
        var fileBytes = memoryStream.ToArray();
        string modificaciones = $"Comprobante de entrega registrado por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";

        // For a sale with id 57, the Nombre field sent is "Comprobante entrega 57".
        if (!await UploadAsync(fileBytes, photo.FileName, uploadUrl, token, "Comprobante entrega " + modelo.Ventas.id, modificaciones))
        {
            await DisplayAlert("Error", "No se pudo subir el comprobante de entrega.", "OK");
            return;
        }
        // This runs only after a successful upload; the record names the photo by its file name
        // alone, the same name sent as the multipart file name.
        if (!await Store.ComentarioLlegada(token, modelo.Ventas.id, txtcomentario.Text, photo.FileName))
        {
            await DisplayAlert("Error", "No se pudo registrar la entrega.", "OK");
            return;
        }
        await DisplayAlert("Entrega", "Entrega registrada correctamente.", "OK");
        // Setting a new AppShell as the main page discards this page and the whole navigation
        // stack.
        Application.Current.MainPage = new AppShell();
    }

    public async Task<bool> UploadAsync(byte[] fileBytes, string fileName, string uploadUrl, string token, string nombre, string modificaciones)
    {
        try
        {
            using var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var content = new MultipartFormDataContent();
            var fileContent = new ByteArrayContent(fileBytes);
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
            content.Add(fileContent, "file", fileName);
            content.Add(new StringContent(nombre), "Nombre");
            // A null value still sends the field, as an empty string.
            content.Add(new StringContent(modificaciones ?? ""), "Modificaciones");

            var response = await httpClient.PostAsync(uploadUrl, content);
            // A non-success status throws here, so it ends in the catch like a network failure,
            // and the method logs the message and returns false.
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

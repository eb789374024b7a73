/*
 * Collects the identity and vehicle documents a user must upload to finish signing up, and then
 * submits the sign-up. Each capture handler takes a photo or video with MediaPicker, buffers it in
 * memory and posts it as multipart form data through UploadImageAsync or UploadVideoAsync. A
 * handler uses the register endpoint the first time and the update endpoint after that. The
 * private name fields are shared state: each one records the last successful upload for one
 * document, and btncontinuar_Clicked reads them in a fixed order to find the first missing item.
 * Carga reads the stored transport mode, hides the controls that mode does not need, and stores
 * the mode for the final validation.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace EvmeTro.Vistas.Configuracion.Cysalor;

public partial class DigitalizaDocumentos : TabbedPage
{
    /// <summary>
    /// Each of these name fields holds the file name of the last upload that succeeded for one
    /// document. An empty string means nothing is attached yet: the capture handler then calls the
    /// register endpoint, and btncontinuar_Clicked treats that document as missing.
    /// </summary>
    private string CedulaFrontal = string.Empty;
    private string CedulaTrasera = string.Empty;
    private string filenamevideo = string.Empty;
    private string filetecno = string.Empty;
    private string filetpropiedad = string.Empty;
    private string filelicencia = string.Empty;
    private string filesoat = string.Empty;
    /// <summary>
    /// Holds the transport mode read by Carga. It stays empty when nothing is stored, and
    /// btncontinuar_Clicked then requires no vehicle documents at all.
    /// </summary>
    private string Mtransporte = string.Empty;

    /// <summary>
    /// Carga is async void and is not awaited, so the constructor returns before the stored
    /// transport mode is read. The buttons are hidden, and Mtransporte is set, only after that read
    /// finishes.
    /// </summary>
    public DigitalizaDocumentos()
    {
        InitializeComponent();
        Carga();
    }


    /// <summary>
    /// Reads "MedioTransporte" from SecureStorage and adjusts the page for it. A null or empty
    /// value leaves every control visible and Mtransporte empty. Only "Caminando" and "Bicicleta"
    /// hide anything; "Motocicleta", "Carro" or any other value keeps all controls shown.
    /// </summary>
    public async void Carga()
    {
        string Transporte = await SecureStorage.GetAsync("MedioTransporte");
        if (!string.IsNullOrEmpty(Transporte))
        {
            Mtransporte = Transporte;
            // Walking needs no vehicle papers, so all four vehicle buttons and the plate entry are
            // hidden.
            if (Transporte == "Caminando")
            {
                btnsoat.IsVisible = false;
                btntecnom.IsVisible = false;
                btntarjetap.IsVisible = false;
                btnlicenciac.IsVisible = false;
                txtplacadomi.IsVisible = false;
            }
            else if (Transporte == "Bicicleta")
            {
                // The property card button stays visible for "Bicicleta" because
                // btncontinuar_Clicked still requires filetpropiedad for that mode, while SOAT,
                // the technical inspection, the licence and the plate are not asked for.
                btnsoat.IsVisible = false;
                btntecnom.IsVisible = false;
                btnlicenciac.IsVisible = false;
                txtplacadomi.IsVisible = false;
            }
        }
    }

    /// <summary>
    /// Records or replaces the identity video. The flow is a fade animation, a reminder alert, the
    /// camera capture, then either a first upload or a replacement upload depending on whether
    /// filenamevideo is still empty.
    /// </summary>
    private async void btncapvideo_Clicked(object sender, EventArgs e)
    {

        //Token
        string Token = await SecureStorage.GetAsync("TokenUser");
        //Animación al presionar el botón
        await btncapvideo.FadeTo(0, 1000);
        await btncapvideo.FadeTo(1, 1000);
        // The reminder appears on every tap, before the camera opens, including taps that will
        // replace an existing video.
        await DisplayAlert("Atención", "Recuerda es un video corto de 5 segundos por mucho, mueve el rostro y parpadea para que la IA detecte tu rostro", "Entiendo");
        //Tomar el video
        FileResult photo;
        // Any exception from the capture shows a camera error and returns before any field or
        // caption changes, so the previous upload state is kept.
        try
        {
            photo = await MediaPicker.CaptureVideoAsync();
        }
        catch (Exception)
        {
            await DisplayAlert("Error", "No se pudo abrir la cámara", "OK");
            return;
        }

        // CaptureVideoAsync returns null when the user closes the camera without recording;
        // neither branch then runs and nothing changes. With a video, an empty filenamevideo
        // selects the first-time upload.
        if (photo != null && filenamevideo == string.Empty)
        {
            await btncapvideo.FadeTo(0, 1000);
            btncapvideo.Text = "Cargando...";
            await btncapvideo.FadeTo(1, 1000);
            //Guardar
            using var stream = await photo.OpenReadAsync();
            // The whole recording is copied into memory because UploadVideoAsync takes a byte
            // array, so memory use grows with the length of the video.
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            byte[] imageBytes = memoryStream.ToArray();
            // The name is recorded before the upload and cleared again if UploadVideoAsync fails.
            // Once kept, the video counts as attached for validation, and the next capture goes to
            // ActualizarVideo.
            filenamevideo = photo.FileName;
            // The query string carries the token, a fixed label and a change note. DateTime.Now is
            // turned into text with the device's current culture, so the format of that note
            // depends on the phone's settings.
            if (!await UploadVideoAsync(imageBytes, photo.FileName, "https://cloud.archivos-app.example/VideoUpload/Upload?Token=" + Token + "&Nombre=Video validación inicial" +
                "&Modificaciones=Registrada por usuario propio fecha: " + DateTime.Now))
            {
                filenamevideo = string.Empty;
                // The failure path puts back the original caption, because "Cargando..." was
                // already shown before the upload.
                btncapvideo.Text = "Video (valida tu identidad)";
                await DisplayAlert("Error", "No se pudo subir el video, intenta nuevamente.", "OK");
                return;
            }

            //Cambiar imagen
            await btncapvideo.FadeTo(0, 1000);
            btncapvideo.Text = "Modificar Video (valida tu identidad)";
            // The check-mark icon is set only after the first successful upload; the replacement
            // branch keeps whatever icon is already there.
            btncapvideo.ImageSource = "https://cloud.archivos-app.example/Cloud/Public/Evmetro/iconos/chulo.PNG";
            await btncapvideo.FadeTo(1, 1000);
        }

        else if (photo != null && filenamevideo != string.Empty)
        {
            // Replacement branch: a video is already recorded, so this capture goes to the update
            // endpoint instead of registering a new one.
            await btncapvideo.FadeTo(0, 1000);
            btncapvideo.Text = "Cargando...";
            await btncapvideo.FadeTo(1, 1000);
            //Guardar
            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            byte[] imageBytes = memoryStream.ToArray();
            // The filename parameter carries the name stored from the earlier upload, which tells
            // the update endpoint which file to replace. The new name is not stored until the
            // upload succeeds.
            if (!await UploadVideoAsync(imageBytes, photo.FileName, "https://cloud.archivos-app.example/VideoUpload/ActualizarVideo?Token=" + Token + "&filename=" + filenamevideo +
                "&Modificaciones=Modificado por usuario propio fecha: " + DateTime.Now))
            {
                // On failure filenamevideo keeps the old name, so the earlier video still counts
                // as attached and the next try targets the same file again.
                btncapvideo.Text = "Modificar Video (valida tu identidad)";
                await DisplayAlert("Error", "No se pudo subir el video, intenta nuevamente.", "OK");
                return;
            }
            // After a successful replacement the stored name becomes the new file's name, so a
            // later replacement points at this upload. For example, "a.mp4" replaced by "b.mp4"
            // means the next update sends filename=b.mp4.
            filenamevideo = photo.FileName;
            //Cambiar imagen
            await btncapvideo.FadeTo(0, 1000);
            btncapvideo.Text = "Modificar Video (valida tu identidad)";
            await btncapvideo.FadeTo(1, 1000);
        }
    }

    /// <summary>
    /// Captures the front of the ID document. It follows the same register-or-update pattern as the
    /// video handler, but takes a still photo and uploads it through UploadImageAsync.
    /// </summary>
    private async void btncedulafrontal_Clicked(object sender, EventArgs e)
    {

        //Token
        string Token = await SecureStorage.GetAsync("TokenUser");

        //Animación al presionar el botón
        await btncedulafrontal.FadeTo(0, 1000);
        await btncedulafrontal.FadeTo(1, 1000);
        //Tomar foto
        FileResult photo;
        try
        {
            // The same camera error handling as the video capture: any exception ends the handler
            // with an alert and CedulaFrontal is left unchanged.
            photo = await MediaPicker.CapturePhotoAsync();
        }
        catch (Exception)
        {
            await DisplayAlert("Error", "No se pudo abrir la cámara", "OK");
            return;
        }

        if (photo != null && CedulaFrontal == string.Empty)
        {
            await btncedulafrontal.FadeTo(0, 1000);
            btncedulafrontal.Text = "Cargando...";
            await btncedulafrontal.FadeTo(1, 1000);
            //Guardar

            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            byte[] imageBytes = memoryStream.ToArray();
            // Stored before the upload and cleared again if UploadImageAsync fails, so the front
            // side passes validation once a photo is uploaded.
            CedulaFrontal = photo.FileName;
            // "Cedula frontal" is the label the register endpoint receives in Nombre for this
            // document.
            if (!await UploadImageAsync(imageBytes, photo.FileName, "https://cloud.archivos-app.example/ImageUpload/Upload?Token=" + Token + "&Nombre=Cedula frontal" +
                "&Modificaciones=Registrada por usuario propio fecha: " + DateTime.Now))
            {
                CedulaFrontal = string.Empty;
                btncedulafrontal.Text = "Documento DNI (Frontal)";
                await DisplayAlert("Error", "No se pudo subir el documento, intenta nuevamente.", "OK");
                return;
            }


            //Cambiar imagen
            await btncedulafrontal.FadeTo(0, 1000);
            btncedulafrontal.Text = "Modificar Documento DNI (Frontal) ";
            // The icon changes only on the first successful upload, marking the document as
            // attached.
            btncedulafrontal.ImageSource = "https://cloud.archivos-app.example/Cloud/Public/Evmetro/iconos/chulo.PNG";
            await btncedulafrontal.FadeTo(1, 1000);
        }
        else if (photo != null && CedulaFrontal != string.Empty)
        {
            await btncedulafrontal.FadeTo(0, 1000);
            btncedulafrontal.Text = "Cargando...";
            await btncedulafrontal.FadeTo(1, 1000);

            //Guardar
            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            byte[] imageBytes = memoryStream.ToArray();
            // The update call sends the previously stored CedulaFrontal as filename, so the server
            // replaces that earlier upload.
            if (!await UploadImageAsync(imageBytes, photo.FileName, "https://cloud.archivos-app.example/ImageUpload/ActualizarImagen?Token=" + Token + "&filename=" + CedulaFrontal + "&Modificaciones=Modificada por usuario propio fecha: " + DateTime.Now))
            {
                btncedulafrontal.Text = "Modificar Documento DNI (Frontal) ";
                await DisplayAlert("Error", "No se pudo subir el documento, intenta nuevamente.", "OK");
                return;
            }
            // The stored name is updated only after the replacement succeeds; a failed update
            // leaves the earlier name, so validation still passes.
            CedulaFrontal = photo.FileName;
            //Cambiar imagen
            await btncedulafrontal.FadeTo(0, 1000);
            btncedulafrontal.Text = "Modificar Documento DNI (Frontal) ";
            await btncedulafrontal.FadeTo(1, 1000);
        }
    }

    /// <summary>
    /// Captures the back of the ID document, using the same register-or-update flow as the front
    /// side, with state kept in CedulaTrasera.
    /// </summary>
    private async void btncedulatrasera_Clicked(object sender, EventArgs e)
    {

        //Token
        string Token = await SecureStorage.GetAsync("TokenUser");

        //Animación al presionar el botón
        await btncedulatrasera.FadeTo(0, 1000);
        await btncedulatrasera.FadeTo(1, 1000);

        //Tomar foto cedula
        FileResult photo;
        try
        {
            photo = await MediaPicker.CapturePhotoAsync();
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
            //Guardar
            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            byte[] imageBytes = memoryStream.ToArray();
            // Set before the upload and cleared if it fails, like the other captures.
            CedulaTrasera = photo.FileName;
            // "Cedula trasera" tells the register endpoint which document this photo is.
            if (!await UploadImageAsync(imageBytes, photo.FileName, "https://cloud.archivos-app.example/ImageUpload/Upload?Token=" + Token + "&Nombre=Cedula trasera" +
                "&Modificaciones=Registrada por usuario propio fecha: " + DateTime.Now))
            {
                CedulaTrasera = string.Empty;
                // The caption goes back to the original label because "Cargando..." replaced it
                // before the upload.
                btncedulatrasera.Text = "Documento DNI (Trasera)";
                await DisplayAlert("Error", "No se pudo subir el documento, intenta nuevamente.", "OK");
                return;
            }



            //Cambiar imagen
            await btncedulatrasera.FadeTo(0, 1000);
            btncedulatrasera.Text = "Modificar Documento DNI (Trasera)";
            btncedulatrasera.ImageSource = "https://cloud.archivos-app.example/Cloud/Public/Evmetro/iconos/chulo.PNG";
            await btncedulatrasera.FadeTo(1, 1000);
        }
        else if (photo != null && CedulaTrasera != string.Empty)
        {
            await btncedulatrasera.FadeTo(0, 1000);
            btncedulatrasera.Text = "Cargando...";
            await btncedulatrasera.FadeTo(1, 1000);

            //Guardar
            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            byte[] imageBytes = memoryStream.ToArray();
            // Replacement upload for the back side; the old name in CedulaTrasera identifies the
            // file to overwrite.
            if (!await UploadImageAsync(imageBytes, photo.FileName, "https://cloud.archivos-app.example/ImageUpload/ActualizarImagen?Token=" + Token + "&filename=" + CedulaTrasera + "&Modificaciones=Modificada por usuario propio fecha: " + DateTime.Now))
            {
                btncedulatrasera.Text = "Modificar Documento DNI (Trasera)";
                await DisplayAlert("Error", "No se pudo subir el documento, intenta nuevamente.", "OK");
                return;
            }
            // Only a successful replacement moves CedulaTrasera to the new file name.
            CedulaTrasera = photo.FileName;
            //Cambiar imagen
            await btncedulatrasera.FadeTo(0, 1000);
            btncedulatrasera.Text = "Modificar Documento DNI (Trasera)";
            await btncedulatrasera.FadeTo(1, 1000);
        }
    }



    /// <summary>
    /// Posts one image as a multipart form with a single part named "file" that carries fileName.
    /// It returns true only when the response has a success status. Any exception, whether from the
    /// network, the URL or a non-success status, is swallowed and turned into false, so callers
    /// only see pass or fail. The response body is never read.
    /// </summary>
    public async Task<bool> UploadImageAsync(byte[] imageBytes, string fileName, string _uploadUrl)
    {
        try
        {
            // A new HttpClient is created and disposed on every call; no client is shared between
            // uploads.
            using var httpClient = new HttpClient();
            using var content = new MultipartFormDataContent();

            var fileContent = new ByteArrayContent(imageBytes);
            // The part is always labelled image/jpeg, whatever format the camera produced.
            fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/jpeg");

            content.Add(fileContent, "file", fileName);

            var response = await httpClient.PostAsync(_uploadUrl, content);
            // Turns any non-2xx status into an exception, so the catch block below makes it a
            // false result.
            response.EnsureSuccessStatusCode();

            return true;
        }
        catch (Exception)
        {
            // Manejo de errores
            return false;
        }
    }

    /// <summary>
    /// Same as UploadImageAsync, except the single "file" part is labelled video/mp4. Any failure,
    /// including a non-success status, is returned as false.
    /// </summary>
    public async Task<bool> UploadVideoAsync(byte[] videoBytes, string fileName, string _uploadUrl)
    {
        try
        {
            using var httpClient = new HttpClient();
            using var content = new MultipartFormDataContent();

            var fileContent = new ByteArrayContent(videoBytes);
            // The video/mp4 type is fixed and does not depend on the container the device actually
            // recorded.
            fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("video/mp4");

            content.Add(fileContent, "file", fileName);

            var response = await httpClient.PostAsync(_uploadUrl, content);
            response.EnsureSuccessStatusCode();

            return true;
        }
        catch (Exception)
        {
            // Manejo de errores
            return false;
        }
    }

    /// <summary>
    /// Captures the SOAT document photo. It uses the same register-or-update flow as the other
    /// documents and keeps its state in filesoat. It matters only for modes other than walking or
    /// bicycle, because Carga hides this button in those modes.
    /// </summary>
    private async void btnsoat_Clicked(object sender, EventArgs e)
    {
        //Token
        string Token = await SecureStorage.GetAsync("TokenUser");

        //Animación al presionar el botón
        await btnsoat.FadeTo(0, 1000);
        await btnsoat.FadeTo(1, 1000);
        //Tomar foto
        FileResult photo;
        try
        {
            photo = await MediaPicker.CapturePhotoAsync();
        }
        catch (Exception)
        {
            await DisplayAlert("Error", "No se pudo abrir la cámara", "OK");
            return;
        }

        // A cancelled capture gives null, so nothing happens; an empty filesoat selects the
        // first-time upload.
        if (photo != null && filesoat == string.Empty)
        {
            await btnsoat.FadeTo(0, 1000);
            btnsoat.Text = "Cargando...";
            await btnsoat.FadeTo(1, 1000);
            //Guardar
            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            byte[] imageBytes = memoryStream.ToArray();
            // Recorded before the upload, cleared again if it fails.
            filesoat = photo.FileName;
            // "SOAT" is sent in Nombre so the register endpoint can tell this upload apart from
            // the other documents.
            if (!await UploadImageAsync(imageBytes, photo.FileName, "https://cloud.archivos-app.example/ImageUpload/Upload?Token=" + Token + "&Nombre=SOAT" + "&Modificaciones=Registrada por usuario propio fecha: " + DateTime.Now))
            {
                filesoat = string.Empty;
                btnsoat.Text = "Seguro Obligatorio SOAT";
                await DisplayAlert("Error", "No se pudo subir el documento, intenta nuevamente.", "OK");
                return;
            }


            //Cambiar imagen
            await btnsoat.FadeTo(0, 1000);
            btnsoat.Text = "Modificar SOAT";
            btnsoat.ImageSource = "https://cloud.archivos-app.example/Cloud/Public/Evmetro/iconos/chulo.PNG";
            await btnsoat.FadeTo(1, 1000);
        }
        else if (photo != null && filesoat != string.Empty)
        {
            await btnsoat.FadeTo(0, 1000);
            btnsoat.Text = "Cargando...";
            await btnsoat.FadeTo(1, 1000);

            //Guardar
            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            byte[] imageBytes = memoryStream.ToArray();
            // The old filesoat value is sent as filename so the update endpoint replaces that
            // earlier upload.
            if (!await UploadImageAsync(imageBytes, photo.FileName, "https://cloud.archivos-app.example/ImageUpload/ActualizarImagen?Token=" + Token + "&filename=" + filesoat + "&Modificaciones=Modificada por usuario propio fecha: " + DateTime.Now))
            {
                btnsoat.Text = "Modificar SOAT";
                await DisplayAlert("Error", "No se pudo subir el documento, intenta nuevamente.", "OK");
                return;
            }
            // filesoat changes only after a successful replacement, so a failed retry keeps the
            // previous document counted as attached.
            filesoat = photo.FileName;
            //Cambiar imagen
            await btnsoat.FadeTo(0, 1000);
            btnsoat.Text = "Modificar SOAT";
            await btnsoat.FadeTo(1, 1000);
        }
    }

    /// <summary>
    /// Captures the technical inspection certificate. It follows the same flow with state in
    /// filetecno, and Carga hides its button for walking and bicycle.
    /// </summary>
    private async void btntecnom_Clicked(object sender, EventArgs e)
    {
        //Token
        string Token = await SecureStorage.GetAsync("TokenUser");

        //Animación al presionar el botón
        await btntecnom.FadeTo(0, 1000);
        await btntecnom.FadeTo(1, 1000);
        //Tomar foto
        FileResult photo;
        try
        {
            photo = await MediaPicker.CapturePhotoAsync();
        }
        catch (Exception)
        {
            await DisplayAlert("Error", "No se pudo abrir la cámara", "OK");
            return;
        }

        if (photo != null && filetecno == string.Empty)
        {
            await btntecnom.FadeTo(0, 1000);
            btntecnom.Text = "Cargando...";
            await btntecnom.FadeTo(1, 1000);
            //Guardar
            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            byte[] imageBytes = memoryStream.ToArray();
            // Recorded before the upload, cleared again if it fails.
            filetecno = photo.FileName;
            // The label "Tecno Mecanica" goes in Nombre for the first upload.
            if (!await UploadImageAsync(imageBytes, photo.FileName, "https://cloud.archivos-app.example/ImageUpload/Upload?Token=" + Token + "&Nombre=Tecno Mecanica" + "&Modificaciones=Registrada por usuario propio fecha: " + DateTime.Now))
            {
                filetecno = string.Empty;
                btntecnom.Text = "Revisión Tecno Mecánica";
                await DisplayAlert("Error", "No se pudo subir el documento, intenta nuevamente.", "OK");
                return;
            }


            //Cambiar imagen
            await btntecnom.FadeTo(0, 1000);
            btntecnom.Text = "Modificar Revisión Tecno";
            btntecnom.ImageSource = "https://cloud.archivos-app.example/Cloud/Public/Evmetro/iconos/chulo.PNG";
            await btntecnom.FadeTo(1, 1000);
        }
        else if (photo != null && filetecno != string.Empty)
        {
            await btntecnom.FadeTo(0, 1000);
            btntecnom.Text = "Cargando...";
            await btntecnom.FadeTo(1, 1000);

            //Guardar
            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            byte[] imageBytes = memoryStream.ToArray();
            // The previously stored filetecno names the file to replace.
            if (!await UploadImageAsync(imageBytes, photo.FileName, "https://cloud.archivos-app.example/ImageUpload/ActualizarImagen?Token=" + Token + "&filename=" + filetecno + "&Modificaciones=Modificada por usuario propio fecha: " + DateTime.Now))
            {
                btntecnom.Text = "Modificar Revisión Tecno";
                await DisplayAlert("Error", "No se pudo subir el documento, intenta nuevamente.", "OK");
                return;
            }
            // The new name is kept only after the replacement succeeds.
            filetecno = photo.FileName;
            //Cambiar imagen
            await btntecnom.FadeTo(0, 1000);
            btntecnom.Text = "Modificar Revisión Tecno";
            await btntecnom.FadeTo(1, 1000);
        }
    }

    /// <summary>
    /// Captures the driving licence. It follows the same flow with state in filelicencia, and the
    /// button is hidden for walking and bicycle.
    /// </summary>
    private async void btnlicenciac_Clicked(object sender, EventArgs e)
    {
        //Token
        string Token = await SecureStorage.GetAsync("TokenUser");

        //Animación al presionar el botón
        await btnlicenciac.FadeTo(0, 1000);
        await btnlicenciac.FadeTo(1, 1000);
        //Tomar foto
        FileResult photo;
        try
        {
            photo = await MediaPicker.CapturePhotoAsync();
        }
        catch (Exception)
        {
            await DisplayAlert("Error", "No se pudo abrir la cámara", "OK");
            return;
        }

        if (photo != null && filelicencia == string.Empty)
        {
            await btnlicenciac.FadeTo(0, 1000);
            btnlicenciac.Text = "Cargando...";
            await btnlicenciac.FadeTo(1, 1000);
            //Guardar
            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            byte[] imageBytes = memoryStream.ToArray();
            // Recorded before the upload, cleared again if it fails.
            filelicencia = photo.FileName;
            // The first upload is labelled "Licencia de conducción" in Nombre.
            if (!await UploadImageAsync(imageBytes, photo.FileName, "https://cloud.archivos-app.example/ImageUpload/Upload?Token=" + Token + "&Nombre=Licencia de conducción" + "&Modificaciones=Registrada por usuario propio fecha: " + DateTime.Now))
            {
                filelicencia = string.Empty;
                btnlicenciac.Text = "Licencia de conducción";
                await DisplayAlert("Error", "No se pudo subir el documento, intenta nuevamente.", "OK");
                return;
            }


            //Cambiar imagen
            await btnlicenciac.FadeTo(0, 1000);
            btnlicenciac.Text = "Modificar Licencia";
            btnlicenciac.ImageSource = "https://cloud.archivos-app.example/Cloud/Public/Evmetro/iconos/chulo.PNG";
            await btnlicenciac.FadeTo(1, 1000);
        }
        else if (photo != null && filelicencia != string.Empty)
        {
            await btnlicenciac.FadeTo(0, 1000);
            btnlicenciac.Text = "Cargando...";
            await btnlicenciac.FadeTo(1, 1000);

            //Guardar
            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            byte[] imageBytes = memoryStream.ToArray();
            // The stored filelicencia identifies the licence image being replaced.
            if (!await UploadImageAsync(imageBytes, photo.FileName, "https://cloud.archivos-app.example/ImageUpload/ActualizarImagen?Token=" + Token + "&filename=" + filelicencia + "&Modificaciones=Modificada por usuario propio fecha: " + DateTime.Now))
            {
                btnlicenciac.Text = "Modificar Licencia";
                await DisplayAlert("Error", "No se pudo subir el documento, intenta nuevamente.", "OK");
                return;
            }
            // The stored name moves to the new file only on success.
            filelicencia = photo.FileName;
            //Cambiar imagen
            await btnlicenciac.FadeTo(0, 1000);
            btnlicenciac.Text = "Modificar Licencia";
            await btnlicenciac.FadeTo(1, 1000);
        }
    }

    /// <summary>
    /// Captures the vehicle property card. It follows the same flow with state in filetpropiedad;
    /// this button stays visible for bicycles and is hidden only for walking.
    /// </summary>
    private async void btntarjetap_Clicked(object sender, EventArgs e)
    {
        //Token
        string Token = await SecureStorage.GetAsync("TokenUser");

        //Animación al presionar el botón
        await btntarjetap.FadeTo(0, 1000);
        await btntarjetap.FadeTo(1, 1000);
        //Tomar foto
        FileResult photo;
        try
        {
            photo = await MediaPicker.CapturePhotoAsync();
        }
        catch (Exception)
        {
            await DisplayAlert("Error", "No se pudo abrir la cámara", "OK");
            return;
        }

        // Without a photo nothing runs; an empty filetpropiedad selects the register endpoint.
        if (photo != null && filetpropiedad == string.Empty)
        {
            await btntarjetap.FadeTo(0, 1000);
            btntarjetap.Text = "Cargando...";
            await btntarjetap.FadeTo(1, 1000);
            //Guardar
            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            byte[] imageBytes = memoryStream.ToArray();
            // Recorded before the upload, cleared again if it fails.
            filetpropiedad = photo.FileName;
            // "Tarjeta de propiedad" labels the first upload in Nombre.
            if (!await UploadImageAsync(imageBytes, photo.FileName, "https://cloud.archivos-app.example/ImageUpload/Upload?Token=" + Token + "&Nombre=Tarjeta de propiedad" + "&Modificaciones=Registrada por usuario propio fecha: " + DateTime.Now))
            {
                filetpropiedad = string.Empty;
                btntarjetap.Text = "Tarjeta de propiedad";
                await DisplayAlert("Error", "No se pudo subir el documento, intenta nuevamente.", "OK");
                return;
            }


            //Cambiar imagen
            await btntarjetap.FadeTo(0, 1000);
            btntarjetap.Text = "Modificar Tarjeta Propiedad";
            btntarjetap.ImageSource = "https://cloud.archivos-app.example/Cloud/Public/Evmetro/iconos/chulo.PNG";
            await btntarjetap.FadeTo(1, 1000);
        }
        else if (photo != null && filetpropiedad != string.Empty)
        {
            await btntarjetap.FadeTo(0, 1000);
            btntarjetap.Text = "Cargando...";
            await btntarjetap.FadeTo(1, 1000);

            //Guardar
            using var stream = await photo.OpenReadAsync();
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            byte[] imageBytes = memoryStream.ToArray();
            // The update targets the file named by the current filetpropiedad.
            if (!await UploadImageAsync(imageBytes, photo.FileName, "https://cloud.archivos-app.example/ImageUpload/ActualizarImagen?Token=" + Token + "&filename=" + filetpropiedad + "&Modificaciones=Modificada por usuario propio fecha: " + DateTime.Now))
            {
                btntarjetap.Text = "Modificar Tarjeta Propiedad";
                await DisplayAlert("Error", "No se pudo subir el documento, intenta nuevamente.", "OK");
                return;
            }
            // Assigned only after success, so the next replacement points at this newest upload.
            filetpropiedad = photo.FileName;
            //Cambiar imagen
            await btntarjetap.FadeTo(0, 1000);
            btntarjetap.Text = "Modificar Tarjeta Propiedad";
            await btntarjetap.FadeTo(1, 1000);
        }
    }

    /// <summary>
    /// Checks the attachments in a fixed order and reports only the first missing one on each tap.
    /// The order is video, ID front, ID back, then the vehicle papers for the current mode. When
    /// everything needed is present it calls InscripcionCompleta. Only if that returns true does it
    /// show the confirmation and push the Foto_perfil page.
    /// </summary>
    private async void btncontinuar_Clicked(object sender, EventArgs e)
    {
        //Token
        string Token = await SecureStorage.GetAsync("TokenUser");
        // A new Digitalizacion instance is created on every tap; only InscripcionCompleta is used
        // from it.
        EvmeTro.Servicios.Cysalor.Digitalizacion digi = new Servicios.Cysalor.Digitalizacion();
        //Animación 
        await btncontinuar.FadeTo(0, 1000);
        await btncontinuar.FadeTo(1, 1000);
        //Validar datos
        if (filenamevideo == string.Empty)
        {//Video
            // Scales the video button up to 20 times its size and back to draw attention to it,
            // then shows the missing-item message in red.
            await btncapvideo.ScaleTo(20, 1000);
            await btncapvideo.ScaleTo(1, 1000);
            lbproceso.Text = "Debes adjuntar todos los documentos (Falta video corto)";
            lbproceso.TextColor = Colors.Red;
            lbproceso.IsVisible = true;
        }
        else if (CedulaFrontal == string.Empty)
        {//DNI frontal
            // Turns the button to 100 degrees and then to 360. A full turn looks the same as the
            // start, so the control appears to come back to rest.
            await btncedulafrontal.RotateTo(100, 500);
            await btncedulafrontal.RotateTo(360, 500);
            lbproceso.Text = "Debes adjuntar todos los documentos (Cedula Frontal)";
            lbproceso.TextColor = Colors.Red;
            lbproceso.IsVisible = true;
        }
        else if (CedulaTrasera == string.Empty)
        {//DNI trasera
            await btncedulatrasera.RotateTo(100, 500);
            await btncedulatrasera.RotateTo(360, 500);
            lbproceso.Text = "Debes adjuntar todos los documentos (Cedula Parte Trasera)";
            lbproceso.TextColor = Colors.Red;
            lbproceso.IsVisible = true;
        }
        else if (Mtransporte == "Bicicleta" | Mtransporte == "Motocicleta" | Mtransporte == "Carro")
        {//Documentos vehículo
            if (Mtransporte == "Bicicleta")
            {//Bicicleta
                // A bicycle needs only the property card beyond the identity items; the SOAT,
                // inspection, licence and plate fields are not checked.
                if (filetpropiedad == string.Empty)
                {//Tarjeta de propiedad
                    await btntarjetap.RotateTo(100, 500);
                    await btntarjetap.RotateTo(360, 500);
                    lbproceso.Text = "Debes adjuntar todos los documentos";
                    lbproceso.TextColor = Colors.Red;
                    lbproceso.IsVisible = true;
                }
                else
                {
                    // Bicycles submit with a null plate. A false result shows an error and keeps
                    // the user on this page so they can try again.
                    if (!await digi.InscripcionCompleta(Token, null))
                    {
                        await DisplayAlert("Error", "No se pudo completar la inscripción, intenta nuevamente.", "OK");
                        return;
                    }
                    //Mostrando aviso
                    await DisplayAlert("Inscripción completa", "Tu solicitud está siendo evaluada este proceso puede demorar", "Ok entiendo");
                    // Navigation happens only after the confirmation alert is dismissed, because
                    // the alert is awaited first.
                    await Navigation.PushAsync(new Configuracion.ActualizaDatos.Foto_perfil());
                }

            }
            else
            {//Moto o carro
                // For motorcycle and car the checks run in this order: property card, SOAT,
                // inspection, licence, plate. For example, with the card and the SOAT attached but
                // no inspection, the message names "Tecno Mecanica".
                if (filetpropiedad == string.Empty)
                {//Tarjeta de propiedad
                    await btntarjetap.RotateTo(100, 500);
                    await btntarjetap.RotateTo(360, 500);
                    lbproceso.Text = "Debes adjuntar todos los documentos (Tarjeta de propiedad)";
                    lbproceso.TextColor = Colors.Red;
                    lbproceso.IsVisible = true;
                }
                else if (filesoat == string.Empty)
                {//Soat
                    await btnsoat.RotateTo(100, 500);
                    await btnsoat.RotateTo(360, 500);
                    lbproceso.Text = "Debes adjuntar todos los documentos (Soat)";
                    lbproceso.TextColor = Colors.Red;
                    lbproceso.IsVisible = true;
                }
                else if (filetecno == string.Empty)
                {//Tecno mecánica
                    await btntecnom.RotateTo(100, 500);
                    await btntecnom.RotateTo(360, 500);
                    lbproceso.Text = "Debes adjuntar todos los documentos (Tecno Mecanica)";
                    lbproceso.TextColor = Colors.Red;
                    lbproceso.IsVisible = true;
                }
                else if (filelicencia == string.Empty)
                {//Licencia
                    await btnlicenciac.RotateTo(100, 500);
                    await btnlicenciac.RotateTo(360, 500);
                    lbproceso.Text = "Debes adjuntar todos los documentos (Licencia)";
                    lbproceso.TextColor = Colors.Red;
                    lbproceso.IsVisible = true;
                }
                else if (txtplacadomi.Text == string.Empty || txtplacadomi.Text == null)
                {//Placa
                    await txtplacadomi.RotateTo(100, 500);
                    await txtplacadomi.RotateTo(360, 500);
                    lbproceso.Text = "Cual es la placa del vehiculo";
                    lbproceso.TextColor = Colors.Red;
                    lbproceso.IsVisible = true;
                }
                else
                {
                    // The plate text typed by the user is passed to InscripcionCompleta only in
                    // this motorcycle or car path.
                    if (!await digi.InscripcionCompleta(Token, txtplacadomi.Text))
                    {
                        await DisplayAlert("Error", "No se pudo completar la inscripción, intenta nuevamente.", "OK");
                        return;
                    }
                    //Mostrando aviso
                    await DisplayAlert("Inscripción completa", "Tu solicitud está siendo evaluada este proceso puede demorar", "Ok entiendo");
                    await Navigation.PushAsync(new Configuracion.ActualizaDatos.Foto_perfil());
                }
            }
        }
        else
        {//No aplica trasporte
            // Modes without vehicle papers also submit with a null plate, after only the three
            // identity checks above.
            if (!await digi.InscripcionCompleta(Token, null))
            {
                await DisplayAlert("Error", "No se pudo completar la inscripción, intenta nuevamente.", "OK");
                return;
            }
            //Mostrando aviso
            await DisplayAlert("Inscripción completa", "Tu solicitud está siendo evaluada este proceso puede demorar", "Ok entiendo");
            // This is the same success path as in the vehicle branches: the confirmation is
            // awaited, then Foto_perfil is pushed onto the navigation stack.
            await Navigation.PushAsync(new Configuracion.ActualizaDatos.Foto_perfil());
        }
    }
}

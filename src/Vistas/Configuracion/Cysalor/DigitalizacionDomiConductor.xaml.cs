/*
 * Lets a delivery driver capture identity and vehicle documents, upload them, and then submit the
 * enrolment. The constructor calls Carga, which reads the stored transport mode and hides the
 * buttons that mode does not need. Each capture handler takes a photo or video with MediaPicker,
 * reads it into memory and posts it through UploadAsync. The handler records the file name in a
 * per-document field only once the upload has gone through. btncontinuar_Clicked then checks those
 * fields and the plate entry against the transport mode, calls InscripcionCompleta, and replaces
 * the main page with AppShell.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Media;
using EvmeTro.Servicios.Cysalor;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace EvmeTro.Vistas.Configuracion.Cysalor
{
    public partial class DigitalizacionDomiConductor : ContentPage
    {
        /// <summary>
        /// Each of these five name fields holds the file name of the last document uploaded
        /// successfully on this page, or string.Empty while none has been. The capture handlers use
        /// the empty value to choose between the first-upload and replace paths, and
        /// btncontinuar_Clicked uses it to decide which document is still missing.
        /// </summary>
        private string filenamevideo = string.Empty;
        private string filetecno = string.Empty;
        private string filetpropiedad = string.Empty;
        private string filelicencia =string.Empty;
        private string filesoat = string.Empty;
        /// <summary>
        /// Transport mode read from secure storage by Carga. It stays empty until that read
        /// completes, and btncontinuar_Clicked treats an empty value like any mode it does not
        /// list.
        /// </summary>
        private string Mtransporte = string.Empty;
        public DigitalizacionDomiConductor()
        {
            InitializeComponent();
            // Carga is async void and is not awaited, so the constructor returns, and the page can
            // appear, before the mode is known or any button is hidden.
            Carga();
        }

        /// <summary>
        /// Shows only the controls the stored mode needs. "Caminando" hides every vehicle button
        /// and the plate entry. "Bicicleta" hides all of them except the property card button. Any
        /// other non-empty mode, for example "Motocicleta" or "Carro", leaves all five visible.
        /// </summary>
        public async void Carga() { 
            // GetAsync yields null when the key is absent, so a missing key lands in the error
            // branch below, just like an empty string.
            Mtransporte = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("Medio_transporte");
            if(!string.IsNullOrEmpty(Mtransporte))
            {
                if (Mtransporte == "Caminando")
                {
                    btnsoat.IsVisible = false;
                    btntecnom.IsVisible = false;
                    btntarjetap.IsVisible = false;
                    btnlicenciac.IsVisible = false;
                    txtplacadomi.IsVisible = false;
                } else if (Mtransporte == "Bicicleta")
                {
                    btnsoat.IsVisible = false;
                    btntecnom.IsVisible = false;
                    btnlicenciac.IsVisible = false;
                    txtplacadomi.IsVisible = false;
                }
            } else
            {
                // The alert only informs the user. Mtransporte stays empty and every button stays
                // visible, so continuing later follows the branch for unlisted modes.
                await DisplayAlert("Error interno", "Error interno intenta nuevamente ", "ok");
            }
        }
        /// <summary>
        /// Captures the short identity video and uploads it under the label "Video validación
        /// inicial". The first successful upload sets filenamevideo and adds the check image. A
        /// later capture takes the replace path, which keeps the previous name if the new upload
        /// fails.
        /// </summary>
        private async void btncapvideo_Clicked(object sender, EventArgs e)
        {

            // The token is read on every click, so a token stored after the page opened is still
            // used. UploadAsync sends it as the bearer value.
            string token = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("TokenUser");
            string uploadUrl = "https://api.evmetro.example/api/Upload/UploadFile";


            // Fading out and back in takes two seconds in total and finishes before the
            // instructions alert appears.
            await btncapvideo.FadeTo(0, 1000);
            await btncapvideo.FadeTo(1, 1000);
            // The alert is awaited, so the camera opens only after the user dismisses it.
            await DisplayAlert("Atención", "Recuerda es un video corto de 5 segundos por mucho, mueve el rostro y parpadea para que la IA detecte tu rostro", "Entiendo");
            FileResult photo;
            try
            {
                // Only exceptions raised while opening the camera are caught here. A cancelled
                // capture instead leaves photo null; then neither branch below runs, and the
                // button and fields stay as they were.
                photo = await MediaPicker.Default.CaptureVideoAsync();
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "No se pudo abrir la cámara", "OK");
                return;
            }
            // First-upload path: the name is recorded before the upload and cleared again if it
            // fails. Afterwards, filenamevideo is non-empty only when the server accepted the
            // file.
            if (photo != null && filenamevideo == String.Empty)
            {
                await btncapvideo.FadeTo(0, 1000);
                btncapvideo.Text = "Cargando...";
                await btncapvideo.FadeTo(1, 1000);

                // The whole capture is copied into a MemoryStream because UploadAsync takes a byte
                // array. Both streams are disposed when this block ends.
                using var stream = await photo.OpenReadAsync();
                using var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream);
                var fileBytes = memoryStream.ToArray();
                filenamevideo = photo.FileName;
                // Sent as the Modificaciones form field. The timestamp uses local time in
                // yyyy-MM-dd HH:mm:ss form; the replace path sends the same layout with a
                // different verb.
                string modificaciones = $"Video registrado por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";

                // Subir el archivo
                if (!await UploadAsync(fileBytes, photo.FileName, uploadUrl, token, "Video validación inicial", modificaciones))
                {
                    // Resetting to empty keeps the next capture on this first-upload path and
                    // makes btncontinuar_Clicked report the video as missing. The button text
                    // returns to its initial caption.
                    filenamevideo = String.Empty;
                    btncapvideo.Text = "🎥 Video (Valida tu identidad)";
                    await DisplayAlert("Error", "No se pudo subir el video, intenta nuevamente.", "OK");
                    return;
                }
                await btncapvideo.FadeTo(0, 1000);
                btncapvideo.Text = "Modificar Video (valida tu identidad)";
                // The check image is set only here, on the first success; the replace path leaves
                // it in place.
                btncapvideo.ImageSource = "https://cloud.evmetro.example/Cloud/Public/Evmetro/iconos/chulo.PNG";
                await btncapvideo.FadeTo(1, 1000);
            }
            else if (photo != null && filenamevideo != String.Empty)
            {
                await btncapvideo.FadeTo(0, 1000);
                btncapvideo.Text = "Cargando...";
                await btncapvideo.FadeTo(1, 1000);
                using var stream = await photo.OpenReadAsync();
                using var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream);
                var fileBytes = memoryStream.ToArray();
                // Replace path: the Nombre label is the same as for the first upload, so only this
                // text marks the file as a modification.
                string modificaciones = $"Video modificdo por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";


                // Subir el archivo
                if (!await UploadAsync(fileBytes, photo.FileName, uploadUrl, token, "Video validación inicial", modificaciones))
                {
                    // filenamevideo is left unchanged on failure, so the earlier successful upload
                    // still counts as present for btncontinuar_Clicked.
                    btncapvideo.Text = "Modificar Video (valida tu identidad)";
                    await DisplayAlert("Error", "No se pudo subir el video, intenta nuevamente.", "OK");
                    return;
                }
                // The name is updated only after the server accepted the new file.
                filenamevideo = photo.FileName;
                await btncapvideo.FadeTo(0, 1000);
                btncapvideo.Text = "Modificar Video (valida tu identidad)";
                await btncapvideo.FadeTo(1, 1000);
            }
        }
        
       /// <summary>
       /// Same flow as the video handler, but it uses CapturePhotoAsync, sends the Nombre label
       /// "SOAT" and tracks the file in filesoat. Carga hides this button in walking and bicycle
       /// modes.
       /// </summary>
       private async void btnsoat_Clicked(object sender, EventArgs e)
        {
            string token = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("TokenUser");
            string uploadUrl = "https://api.evmetro.example/api/Upload/UploadFile";
            await btnsoat.FadeTo(0, 1000);
            await btnsoat.FadeTo(1, 1000);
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

            if (photo != null && filesoat == String.Empty)
            {
                await btnsoat.FadeTo(0, 1000);
                btnsoat.Text = "Cargando...";
                await btnsoat.FadeTo(1, 1000);
                using var stream = await photo.OpenReadAsync();
                using var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream);
                var fileBytes = memoryStream.ToArray();
                // As in the video handler, the name is set before uploading and cleared below if
                // the upload fails.
                filesoat = photo.FileName;

                string modificaciones = $"Soat registrado por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";


                // Subir el archivo
                if (!await UploadAsync(fileBytes, photo.FileName, uploadUrl, token, "SOAT", modificaciones))
                {
                    filesoat = String.Empty;
                    btnsoat.Text = "🛡️ Seguro Obligatorio SOAT";
                    await DisplayAlert("Error", "No se pudo subir el SOAT, intenta nuevamente.", "OK");
                    return;
                }
                await btnsoat.FadeTo(0, 1000);
                btnsoat.Text = "Modificar SOAT";
                btnsoat.ImageSource = "https://cloud.evmetro.example/Cloud/Public/Evmetro/iconos/chulo.PNG";
                await btnsoat.FadeTo(1, 1000);
            }
            else if (photo != null && filesoat != String.Empty)
            {
                await btnsoat.FadeTo(0, 1000);
                btnsoat.Text = "Cargando...";
                await btnsoat.FadeTo(1, 1000);
                using var stream = await photo.OpenReadAsync();
                using var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream);
                var fileBytes = memoryStream.ToArray();
                string modificaciones = $"Soat modificado por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";

                // Subir el archivo
                if (!await UploadAsync(fileBytes, photo.FileName, uploadUrl, token, "SOAT", modificaciones))
                {
                    btnsoat.Text = "Modificar SOAT";
                    await DisplayAlert("Error", "No se pudo subir el SOAT, intenta nuevamente.", "OK");
                    return;
                }
                // Reached only after a successful replacement; on failure filesoat keeps the
                // earlier name.
                filesoat = photo.FileName;
                await btnsoat.FadeTo(0, 1000);
                btnsoat.Text = "Modificar SOAT";
                await btnsoat.FadeTo(1, 1000);
            }
         }

        /// <summary>
        /// Photo flow for the technical inspection, sent with the Nombre label "Tecno Mecanica" and
        /// tracked in filetecno. The first success adds the check image; a failed replacement keeps
        /// the old name.
        /// </summary>
        private async void btntecnom_Clicked(object sender, EventArgs e)
        {
            string token = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("TokenUser");
            string uploadUrl = "https://api.evmetro.example/api/Upload/UploadFile";
            await btntecnom.FadeTo(0, 1000);
            await btntecnom.FadeTo(1, 1000);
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

            if (photo != null && filetecno == String.Empty)
            {
                await btntecnom.FadeTo(0, 1000);
                btntecnom.Text = "Cargando...";
                await btntecnom.FadeTo(1, 1000);
                using var stream = await photo.OpenReadAsync();
                using var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream);
                var fileBytes = memoryStream.ToArray();
                filetecno = photo.FileName;
                string modificaciones = $"Tecno Mecanica registrado por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";

                // Subir el archivo
                if (!await UploadAsync(fileBytes, photo.FileName, uploadUrl, token, "Tecno Mecanica", modificaciones))
                {
                    filetecno = String.Empty;
                    btntecnom.Text = "🔧 Revisión Técnico-Mecánica";
                    await DisplayAlert("Error", "No se pudo subir la revisión técnico-mecánica, intenta nuevamente.", "OK");
                    return;
                }
                await btntecnom.FadeTo(0, 1000);
                btntecnom.Text = "Modificar Revisión Tecno";
                btntecnom.ImageSource = "https://cloud.evmetro.example/Cloud/Public/Evmetro/iconos/chulo.PNG";
                await btntecnom.FadeTo(1, 1000);
            }
            else if (photo != null && filetecno != String.Empty)
            {
                await btntecnom.FadeTo(0, 1000);
                btntecnom.Text = "Cargando...";
                await btntecnom.FadeTo(1, 1000);
                using var stream = await photo.OpenReadAsync();
                using var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream);
                var fileBytes = memoryStream.ToArray();
                string modificaciones = $"Tecno Mecanica modificda por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";


                // Subir el archivo
                if (!await UploadAsync(fileBytes, photo.FileName, uploadUrl, token, "Tecno Mecanica", modificaciones))
                {
                    btntecnom.Text = "Modificar Revisión Tecno";
                    await DisplayAlert("Error", "No se pudo subir la revisión técnico-mecánica, intenta nuevamente.", "OK");
                    return;
                }
                filetecno = photo.FileName;
                await btntecnom.FadeTo(0, 1000);
                btntecnom.Text = "Modificar Revisión Tecno";
                await btntecnom.FadeTo(1, 1000);
            }
        }
        /// <summary>
        /// Photo flow for the driving licence, sent as "Licencia de conducción" and tracked in
        /// filelicencia. It follows the same first-upload and replace paths as the other handlers.
        /// </summary>
        private async void btnlicenciac_Clicked(object sender, EventArgs e)
        {
            string token = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("TokenUser");
            string uploadUrl = "https://api.evmetro.example/api/Upload/UploadFile";
            await btnlicenciac.FadeTo(0, 1000);
            await btnlicenciac.FadeTo(1, 1000);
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

            if (photo != null && filelicencia == String.Empty)
            {
                await btnlicenciac.FadeTo(0, 1000);
                btnlicenciac.Text = "Cargando...";
                await btnlicenciac.FadeTo(1, 1000);
                using var stream = await photo.OpenReadAsync();
                using var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream);
                var fileBytes = memoryStream.ToArray();
                filelicencia = photo.FileName;
                string modificaciones = $"Licencia de conducción registrado por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";

                // Subir el archivo
                if (!await UploadAsync(fileBytes, photo.FileName, uploadUrl, token, "Licencia de conducción", modificaciones))
                {
                    filelicencia = String.Empty;
                    btnlicenciac.Text = "🪪 Licencia de conducción";
                    await DisplayAlert("Error", "No se pudo subir la licencia de conducción, intenta nuevamente.", "OK");
                    return;
                }
                await btnlicenciac.FadeTo(0, 1000);
                btnlicenciac.Text = "Modificar Licencia";
                btnlicenciac.ImageSource = "https://cloud.evmetro.example/Cloud/Public/Evmetro/iconos/chulo.PNG";
                await btnlicenciac.FadeTo(1, 1000);
            }
            else if (photo != null && filelicencia != String.Empty)
            {
                await btnlicenciac.FadeTo(0, 1000);
                btnlicenciac.Text = "Cargando...";
                await btnlicenciac.FadeTo(1, 1000);
                using var stream = await photo.OpenReadAsync();
                using var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream);
                var fileBytes = memoryStream.ToArray();
                string modificaciones = $"Licencia de conducción modificado por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";


                // Subir el archivo
                if (!await UploadAsync(fileBytes, photo.FileName, uploadUrl, token, "Licencia de conducción", modificaciones))
                {
                    btnlicenciac.Text = "Modificar Licencia";
                    await DisplayAlert("Error", "No se pudo subir la licencia de conducción, intenta nuevamente.", "OK");
                    return;
                }
                filelicencia = photo.FileName;
                await btnlicenciac.FadeTo(0, 1000);
                btnlicenciac.Text = "Modificar Licencia";
                await btnlicenciac.FadeTo(1, 1000);
            }
        }

        /// <summary>
        /// Photo flow for the property card, sent as "Tarjeta de propiedad" and tracked in
        /// filetpropiedad. It is the only vehicle document still shown in bicycle mode, so it also
        /// gates bicycle enrolment.
        /// </summary>
        private async void btntarjetap_Clicked(object sender, EventArgs e)
        {
            string token = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("TokenUser");
            string uploadUrl = "https://api.evmetro.example/api/Upload/UploadFile";
            await btntarjetap.FadeTo(0, 1000);
            await btntarjetap.FadeTo(1, 1000);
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

            if (photo != null && filetpropiedad == String.Empty)
            {
                await btntarjetap.FadeTo(0, 1000);
                btntarjetap.Text = "Cargando...";
                await btntarjetap.FadeTo(1, 1000);
                using var stream = await photo.OpenReadAsync();
                using var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream);
                var fileBytes = memoryStream.ToArray();
                filetpropiedad = photo.FileName;
                string modificaciones = $"Tarjeta de propiedad registrada por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";

                // Subir el archivo
                if (!await UploadAsync(fileBytes, photo.FileName, uploadUrl, token, "Tarjeta de propiedad", modificaciones))
                {
                    filetpropiedad = String.Empty;
                    btntarjetap.Text = "📄 Tarjeta de propiedad";
                    await DisplayAlert("Error", "No se pudo subir la tarjeta de propiedad, intenta nuevamente.", "OK");
                    return;
                }
                await btntarjetap.FadeTo(0, 1000);
                btntarjetap.Text = "Modificar Tarjeta Propiedad";
                btntarjetap.ImageSource = "https://cloud.evmetro.example/Cloud/Public/Evmetro/iconos/chulo.PNG";
                await btntarjetap.FadeTo(1, 1000);
            }
            else if (photo != null && filetpropiedad != String.Empty)
            {
                await btntarjetap.FadeTo(0, 1000);
                btntarjetap.Text = "Cargando...";
                await btntarjetap.FadeTo(1, 1000);
                using var stream = await photo.OpenReadAsync();
                using var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream);
                var fileBytes = memoryStream.ToArray();
                string modificaciones = $"Tarjeta de propiedad modificado por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";


                // Subir el archivo
                if (!await UploadAsync(fileBytes, photo.FileName, uploadUrl, token, "Tarjeta de propiedad", modificaciones))
                {
                    btntarjetap.Text = "Modificar Tarjeta Propiedad";
                    await DisplayAlert("Error", "No se pudo subir la tarjeta de propiedad, intenta nuevamente.", "OK");
                    return;
                }
                filetpropiedad = photo.FileName;
                await btntarjetap.FadeTo(0, 1000);
                btntarjetap.Text = "Modificar Tarjeta Propiedad";
                await btntarjetap.FadeTo(1, 1000);
            }
        }

        /// <summary>
        /// Validates in a fixed order and stops at the first gap, showing one message in lbproceso
        /// and animating the matching control. The video is checked first for every mode. Bicicleta
        /// then needs only the property card; Motocicleta and Carro need SOAT, plate, inspection,
        /// licence and property card, in that order. Any other mode, including an empty one, enrols
        /// with the video alone, and each successful path calls InscripcionCompleta and replaces
        /// the main page.
        /// </summary>
        private async void btncontinuar_Clicked(object sender, EventArgs e)
        {
            string token = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("TokenUser");
            // Created on each click. Its InscripcionCompleta result decides whether the page is
            // replaced, or an error is shown and the user stays here.
            Digitalizacion Digi = new Digitalizacion();
            await btncontinuar.FadeTo(0, 1000);
            await btncontinuar.FadeTo(1, 1000);
            // Each file field stays empty until its capture handler uploads it, so an empty value
            // here means that document was never uploaded on this page instance.
            if (filenamevideo == string.Empty)
            {
                // Scaling to 20 and back to 1 takes two seconds and draws attention to the video
                // button before the message appears.
                await btncapvideo.ScaleTo(20, 1000);
                await btncapvideo.ScaleTo(1, 1000);
                lbproceso.Text = "Debes adjuntar todos los documentos (Falta video corto)";
                lbproceso.TextColor = Colors.Red;
                lbproceso.IsVisible = true;
            } else if (Mtransporte == "Bicicleta" || Mtransporte == "Motocicleta" || Mtransporte == "Carro")
            {
                // Bicycle mode skips SOAT, plate, inspection and licence, matching the controls
                // Carga hid, and sends no plate.
                if (Mtransporte == "Bicicleta")
                {
                    if (filetpropiedad == string.Empty)
                    {
                        await btntarjetap.RotateTo(100,500);
                        await btntarjetap.RotateTo(360, 500);
                        lbproceso.Text = "Debes adjuntar todos los documentos falta tarjeta de propiedad de la bicicleta";
                        lbproceso.TextColor = Colors.Red;
                        lbproceso.IsVisible = true;
                    } else { 
                        // A null plate is passed because the plate entry is hidden for bicycles.
                        bool response = await Digi.InscripcionCompleta(token, null);
                        if (!response)
                        {
                            await DisplayAlert("Error", "No se pudo completar la inscripción, intenta nuevamente.", "OK");
                            return;
                        }
                        await DisplayAlert("Inscripción completa", "Tu solicitud está siendo evaluada este proceso puede demorar", "Ok entiendo");
                        // Assigning MainPage discards this page and its navigation stack, so the
                        // user cannot navigate back to the enrolment form.
                        Application.Current.MainPage = new AppShell();
                    }
                } 
                else if (filesoat == string.Empty)
                {
                    // Example: a motorcycle driver with the video and licence but no SOAT sees
                    // only this message, even though the plate and inspection are also missing.
                    // Each click reports one gap at a time, and the rotation runs to 100 and then
                    // 360 degrees, half a second each.
                    await btnsoat.RotateTo(100, 500);
                    await btnsoat.RotateTo(360, 500);
                    lbproceso.Text = "Debes adjuntar todos los documentos (Soat)";
                    lbproceso.TextColor = Colors.Red;
                    lbproceso.IsVisible = true;
                } else if (txtplacadomi.Text == string.Empty || txtplacadomi.Text == null)
                {
                    // Reached when the plate entry is null or empty, which is why both values are
                    // tested. The plate is checked after SOAT and before the inspection.
                    await txtplacadomi.RotateTo(100, 500);
                    await txtplacadomi.RotateTo(360, 500);
                    lbproceso.Text = "Ingrese la placa del vehiculo";
                    lbproceso.TextColor = Colors.Red;
                    lbproceso.IsVisible = true;
                } else if (filetecno == string.Empty)
                {
                    await btntecnom.RotateTo(100, 500);
                    await btntecnom.RotateTo(360, 500);
                    lbproceso.Text = "Debes adjuntar todos los documentos (Tecno Mecanica)";
                    lbproceso.TextColor = Colors.Red;
                    lbproceso.IsVisible = true;
                } else if (filelicencia == string.Empty)
                {
                    await btnlicenciac.RotateTo(100, 500);
                    await btnlicenciac.RotateTo(360, 500);
                    lbproceso.Text = "Debes adjuntar todos los documentos (Licencia)";
                    lbproceso.TextColor = Colors.Red;
                    lbproceso.IsVisible = true;
                } else if (filetpropiedad == string.Empty)
                {
                    await btntarjetap.RotateTo(100, 500);
                    await btntarjetap.RotateTo(360, 500);
                    lbproceso.Text = "Debes adjuntar todos los documentos (Tarjeta de propiedad)";
                    lbproceso.TextColor = Colors.Red;
                    lbproceso.IsVisible = true;
                } else
                {
                    // Only motorcycle and car modes reach this call, and only they send the plate
                    // text.
                    bool response = await Digi.InscripcionCompleta(token, txtplacadomi.Text);
                    if (!response)
                    {
                        await DisplayAlert("Error", "No se pudo completar la inscripción, intenta nuevamente.", "OK");
                        return;
                    }
                    await DisplayAlert("Inscripción completa", "Tu solicitud está siendo evaluada este proceso puede demorar", "Ok entiendo");
                    Application.Current.MainPage = new AppShell();
                }
            } else
            {
                // Walking mode and any unlisted or missing mode reach this branch and enrol with
                // the video alone and no plate.
                bool response =  await Digi.InscripcionCompleta(token, null);
                if (!response)
                {
                    await DisplayAlert("Error", "No se pudo completar la inscripción, intenta nuevamente.", "OK");
                    return;
                }
                await DisplayAlert("Inscripción completa", "Tu solicitud está siendo evaluada este proceso puede demorar", "Ok entiendo");
                Application.Current.MainPage = new AppShell();
            }
        }
        /// <summary>
        /// Posts one file as multipart form data and reports the outcome as a bool instead of
        /// throwing. Any exception, including a non-success status, is written to the console and
        /// yields false, which the callers turn into an error alert.
        /// </summary>
        public async Task<bool> UploadAsync(byte[] videoBytes, string fileName, string uploadUrl, string token, string nombre, string modificaciones)
        {
            try
            {
                // A new client is created and disposed for each upload, so the authorization
                // header set next applies only to this request.
                using var httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                using var content = new MultipartFormDataContent();
                var fileContent = new ByteArrayContent(videoBytes);
                // The media type comes from the lower-cased extension. "IMG_1.JPG" gives ".jpg"
                // and image/jpeg, while every other extension, for example ".mp4", is labelled
                // video/mp4.
                fileContent.Headers.ContentType = new MediaTypeHeaderValue(Path.GetExtension(fileName).ToLower() is ".jpg" or ".jpeg" ? "image/jpeg" : "video/mp4");
                // The form part is named "file" and carries the captured file's own name.
                content.Add(fileContent, "file", fileName);

                // Nombre and Modificaciones go as plain text parts; a null modificaciones is sent
                // as an empty string.
                content.Add(new StringContent(nombre), "Nombre");
                content.Add(new StringContent(modificaciones ?? ""), "Modificaciones");

                var response = await httpClient.PostAsync(uploadUrl, content);
                // Throws for any status outside 2xx, and the catch below converts that to false.
                response.EnsureSuccessStatusCode();
                return true;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, so callers receive false without any
                // detail of the cause.
                Console.WriteLine("Error al subir archivo: " + ex.Message);
                return false;
            }
        }
    
    }

}

/*
 * Lets the user pick a bank certificate PDF and, for a third-party account, a signed authorization
 * PDF, then posts each one as multipart form data to an upload endpoint using the stored user
 * token. The picker handlers only save the chosen file's full path in a field and show its name.
 * The send handler checks those fields, uploads the certificate first and the authorization
 * second, and stops with an alert at the first failure. Once both succeed, it calls Inscripcion's
 * certificate update with the same token, shows a success alert and replaces the main page with a
 * new AppShell.
 */
using EvmeTro.Servicios.Cysalor;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace EvmeTro.Vistas.Configuracion.Cysalor;

public partial class CertificadoCuenta : ContentPage
{
    /// <summary>
    /// Full path of the picked certificate. It stays null until a pick succeeds, and a cancelled
    /// pick keeps the earlier value.
    /// </summary>
    private string rutaCertificado;
    /// <summary>
    /// Path of the authorization document. OnTipoCuentaChanged clears it when the own-account
    /// option is chosen, so a file picked earlier is not kept.
    /// </summary>
    private string rutaAutorizacion;
    /// <summary>
    /// Created with the page and used only once, after both uploads have succeeded.
    /// </summary>
    Inscripcion Ins = new Inscripcion();
    public CertificadoCuenta()
    {
        InitializeComponent();
    }

    private void OnTipoCuentaChanged(object sender, CheckedChangedEventArgs e)
    {
        // CheckedChanged also fires for the radio button that becomes unchecked. Returning on
        // false handles each switch once, from the newly checked button only.
        if (!e.Value) return;

        if (sender == rbTercero)
        {
            layoutAutorizacion.IsVisible = true;
        }
        else if (sender == rbPropia)
        {
            layoutAutorizacion.IsVisible = false;
            // Clearing the path and the label together keeps the page consistent if the user
            // switches back to the third-party option.
            rutaAutorizacion = null;
            lblArchivoAutorizacion.Text = "Ningún archivo seleccionado";
        }
    }

    private async void OnSeleccionarCertificadoClicked(object sender, EventArgs e)
    {
        var result = await FilePicker.PickAsync(new PickOptions
        {
            PickerTitle = "Selecciona el certificado bancario",
            FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                { DevicePlatform.Android, new[] { "application/pdf" } },
                { DevicePlatform.iOS, new[] { "com.adobe.pdf" } },
                { DevicePlatform.WinUI, new[] { ".pdf" } }
            })
        });

        // PickAsync returns null when the user cancels, so the path and label are left as they
        // were.
        if (result != null)
        {
            rutaCertificado = result.FullPath;
            lblArchivoCertificado.Text = result.FileName;
        }
    }

    private async void OnSeleccionarAutorizacionClicked(object sender, EventArgs e)
    {
        var result = await FilePicker.PickAsync(new PickOptions
        {
            PickerTitle = "Selecciona el certificado bancario",
            FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                { DevicePlatform.Android, new[] { "application/pdf" } },
                { DevicePlatform.iOS, new[] { "com.adobe.pdf" } },
                { DevicePlatform.WinUI, new[] { ".pdf" } }
            })
        });

        if (result != null)
        {
            rutaAutorizacion = result.FullPath;
            lblArchivoAutorizacion.Text = result.FileName;
        }
    }


    private async void OnEnviarDocumentosClicked(object sender, EventArgs e)
    {
        // The button fades out and back in before validation, so the loading text appears even
        // when a required file is missing; each early return puts the button's text back.
        await btnenviardocumentos.FadeTo(0, 500);
        btnenviardocumentos.Text = "Cargando...";
        await btnenviardocumentos.FadeTo(1, 500);

        // The checks run in this order: the certificate is always required, and the authorization
        // is required only while the third-party option is checked.
        if (string.IsNullOrWhiteSpace(rutaCertificado))
        {
            await DisplayAlert("Error", "Debes adjuntar el certificado bancario.", "OK");
            btnenviardocumentos.Text = "Enviar documentos";
            return;
        }

        if (rbTercero.IsChecked && string.IsNullOrWhiteSpace(rutaAutorizacion))
        {
            await DisplayAlert("Error", "Debes adjuntar el documento de autorización firmado.", "OK");
            btnenviardocumentos.Text = "Enviar documentos";
            return;
        }

        // Datos
        var Token = await SecureStorage.GetAsync("TokenUser");
        var UploadUrl = "https://api.portal.example/api/Upload/UploadFile";

        // Subir Certificado
        try
        {
            byte[] archivoBytes = File.ReadAllBytes(rutaCertificado);

            // The profile stores an empty date while no certificate has been registered.
            string fechaCertificado = await SecureStorage.GetAsync("FechaActualizacionCCuentaB");
            // An empty or missing stored date gives "registrado" and any other value gives
            // "modificado". Either word is followed by the local time, for example "2024-03-05
            // 14:07:09".
            var modificaciones = $"Certificado bancario {(string.IsNullOrEmpty(fechaCertificado) ? "registrado" : "modificado")} por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";

            // UploadAsync reports HTTP failures by returning false. The catch below handles
            // exceptions thrown before the call, such as an unreadable file or a storage error.
            if (!await UploadAsync(archivoBytes, Path.GetFileName(rutaCertificado), UploadUrl, Token, "Certificado cuenta bancaria", modificaciones))
            {
                await DisplayAlert("Error", "No se pudo subir el certificado bancario.", "OK");
                btnenviardocumentos.Text = "Enviar documentos";
                return;
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "No se pudo subir el certificado bancario: " + ex.Message, "OK");
            btnenviardocumentos.Text = "Enviar documentos";
            return;
        }

        // Subir Autorización si corresponde
        if (rbTercero.IsChecked && !string.IsNullOrWhiteSpace(rutaAutorizacion))
        {
            try
            {
                byte[] archivoAuthBytes = File.ReadAllBytes(rutaAutorizacion);

                var modificacionesAut = $"Autorización para cuenta de tercero registrada por usuario fecha: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";

                if (!await UploadAsync(archivoAuthBytes, Path.GetFileName(rutaAutorizacion), UploadUrl, Token, "Autorización tercero", modificacionesAut))
                {
                    await DisplayAlert("Error", "No se pudo subir el documento de autorización.", "OK");
                    btnenviardocumentos.Text = "Enviar documentos";
                    return;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "No se pudo subir el documento de autorización: " + ex.Message, "OK");
                btnenviardocumentos.Text = "Enviar documentos";
                return;
            }
        }

        await btnenviardocumentos.FadeTo(0, 500);
        btnenviardocumentos.Text = "Documentos cargados";
        btnenviardocumentos.ImageSource = "https://cloud.portal.example/Cloud/Public/Evmetro/iconos/chulo.PNG";
        await btnenviardocumentos.FadeTo(1, 500);

        // This runs only after every required upload has succeeded, and its result is not checked
        // before the success alert.
        await Ins.ActualizaCertificadoCB(Token);
        await DisplayAlert("Éxito", "Documentos enviados correctamente.", "OK");
        // Setting a new main page discards this page along with its saved paths.
        Application.Current.MainPage = new AppShell();
    }

    private async void OnDescargarModeloClicked(object sender, EventArgs e)
    {
        string url = "https://cloud.portal.example/Cloud/Public/EvmeTro/modelo-autorizacion.docx";
        try
        {
            // If opening the document fails, the error is shown and logged instead of rethrown.
            // This matters because an exception escaping an async void handler would not be caught
            // here.
            await Launcher.OpenAsync(new Uri(url));
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", "No se pudo abrir el modelo de autorización. Intenta más tarde.", "OK");
            Console.WriteLine("Error abriendo enlace: " + ex.Message);
        }
    }

    /// <summary>
    /// Sends three multipart parts: "file", "Nombre" and "Modificaciones". It returns true only
    /// when the server answers with a success status. A non-success status makes
    /// EnsureSuccessStatusCode throw, and that exception, like any other, is logged and turned into
    /// false.
    /// </summary>
    public async Task<bool> UploadAsync(byte[] fileBytes, string fileName, string uploadUrl, string token, string nombre, string modificaciones)
    {
        try
        {
            using var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            using var content = new MultipartFormDataContent();

            // Lowercasing the extension means "Foto.JPG" still maps to image/jpeg. Any extension
            // not in the list is sent as application/octet-stream.
            string ext = Path.GetExtension(fileName)?.ToLower();
            string contentType = ext switch
            {
                ".jpg" or ".jpeg" => "image/jpeg",
                ".png" => "image/png",
                ".mp4" => "video/mp4",
                ".pdf" => "application/pdf",
                ".doc" => "application/msword",
                ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                ".xls" => "application/vnd.ms-excel",
                ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                _ => "application/octet-stream"
            };
            var fileContent = new ByteArrayContent(fileBytes);
            fileContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);

            // A file name with no extension gets ".bin" added, so "scan" is sent as "scan.bin"
            // with the octet-stream type.
            if (string.IsNullOrWhiteSpace(ext))
            {
                fileName += ".bin";
            }

            content.Add(fileContent, "file", fileName);

            content.Add(new StringContent(nombre), "Nombre");
            // A null value is sent as an empty string, so the "Modificaciones" part is always
            // included in the request.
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

/*
 * Drives the administration and verification screens end to end on the simulated phone. Each test
 * signs in, moves through the UI by tapping visible text and waiting for page types, then reads
 * the fake server's state to check what the app changed. AbrirPerfil is the shared entry point: it
 * signs in, waits for the loaded role and opens the Perfil tab. SubirComo posts straight to the
 * server to seed an applicant's document without using the UI. Several tests take a server
 * snapshot before acting and compare the later state against it.
 */
using System.Net.Http.Headers;
using Android.Simulado;
using EvmeTro.Vistas.Configuracion;
using EvmeTro.Vistas.Gestiones.Administracion;
using Microsoft.Maui.Controls;

namespace EvmeTro.Tests;

public class PruebasAdministracion : PruebaTelefono
{
    /// <summary>
    /// This applicant account is the pending courier registration that the admin and verifier find.
    /// Its password Solicita2024 is used both to upload and to sign in. When its
    /// Estado_Disponibilidad is moved to Aprobado, the request list is empty.
    /// </summary>
    const string Solicitante = "solicitante@evmetro.example";

    /// <summary>Signed in, the shell has loaded the profile, the Perfil tab is open.</summary>
    static void AbrirPerfil(string correo, string password, string rol)
    {
        EncenderComo(correo, password);
        // The profile counts as loaded when the device store holds the expected role under the key
        // Rol. Waiting for the role text afterwards confirms that Perfil has rendered it.
        Dispositivo.Esperar(() => Dispositivo.Almacen.TryGetValue("Rol", out var r) && r == rol, "el perfil cargado");
        Dispositivo.Tocar("Perfil");
        Dispositivo.EsperarPagina<Perfil>();
        Dispositivo.EsperarTexto(rol);
    }

    /// <summary>The applicant uploads a file as the app's upload does.</summary>
    static void SubirComo(string correo, string password, string nombre, string archivo)
    {
        using var cliente = new HttpClient();
        // The bearer token comes from the fake server for these credentials, so the upload is
        // stored under this user.
        cliente.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Servidor.Token(correo, password));
        // The part named file carries the file name, and the part named Nombre carries the display
        // name. Tests later tap that display name in the app's document list, for example Video
        // validación inicial.
        var formulario = new MultipartFormDataContent { { new ByteArrayContent(new byte[] { 0, 0, 0, 24 }), "file", archivo }, { new StringContent(nombre), "Nombre" } };
        // Result blocks until the upload finishes, and EnsureSuccessStatusCode makes a rejected
        // upload fail the test here rather than later in the UI.
        cliente.PostAsync("https://api.example/api/Upload/UploadFile", formulario).Result.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Reads the IsVisible of the named element on the current page inside HiloUi.Ejecutar. A name
    /// that is not on the page gives null, and the property read then throws.
    /// </summary>
    static bool Visible(string nombre) => HiloUi.Ejecutar(() => Dispositivo.Pagina.FindByName<VisualElement>(nombre).IsVisible);

    /// <summary>
    /// Each row gives the button to tap, the company the page must show, and the key of the
    /// subscription record it edits. The Elralix license edits the Talterix record, while for
    /// Sylara the names match.
    /// </summary>
    [Theory]
    [InlineData("Licencia (Elralix)", "Elralix", "Talterix")]
    [InlineData("Licencia (Sylara)", "Sylara", "Sylara")]
    public void Administrador_actualiza_una_suscripcion(string boton, string empresa, string suscripcion)
    {
        AbrirPerfil(Admin, "Admin2024", "Administrador");
        Dispositivo.Tocar("Administrar");
        Dispositivo.EsperarPagina<Administrar>();
        // The record is captured before editing so that the date and price shown on the page can
        // be checked against what the server holds.
        var antes = Servidor.Estado()["Suscripciones"][suscripcion];

        Dispositivo.Tocar(boton);
        Dispositivo.EsperarPagina<SuscipcionSICAT>();
        Dispositivo.EsperarTexto("Empresa: " + empresa);
        // The cut-off date is compared in the short date format, d, of the test's current culture.
        Assert.Contains(((DateTime)antes["FechaCorte"]).ToString("d"), Dispositivo.Texto());
        Assert.Contains((string)antes["Precio"], Dispositivo.Texto());
        // Opening the page leaves the chosen company under EmpresaLicencia in the device store.
        Assert.Equal(empresa, Dispositivo.Almacen["EmpresaLicencia"]);

        Dispositivo.ElegirFecha("txtfechacorte", new DateTime(2027, 1, 15));
        Dispositivo.Escribir("Precio", "315000");
        Dispositivo.Tocar("Actualizar suscripción");
        Dispositivo.EsperarPagina<Vistas.Inicial.Index>();

        // After saving, the app returns to Index, and the server now holds 15 January 2027 and the
        // price as the string 315000.
        var despues = Servidor.Estado()["Suscripciones"][suscripcion];
        Assert.Equal(new DateTime(2027, 1, 15), (DateTime)despues["FechaCorte"]);
        Assert.Equal("315000", (string)despues["Precio"]);
        // The window's root is still AppShell, so going back to Index happened inside the shell
        // and did not replace it.
        Assert.IsType<AppShell>(Plataforma.Ventana.Page);
    }

    [Fact]
    public void Administrador_revisa_y_activa_una_solicitud_de_domiciliario()
    {
        // The upload comes first so that the applicant has a video among the documents listed
        // later.
        SubirComo(Solicitante, "Solicita2024", "Video validación inicial", "validacion.mp4");
        AbrirPerfil(Admin, "Admin2024", "Administrador");
        Dispositivo.Tocar("Administrar");
        Dispositivo.EsperarPagina<Administrar>();
        Dispositivo.Tocar("Solicitudes inscripción domiciliaros");
        Dispositivo.EsperarTexto("Sofía Castro Solicitante");

        Dispositivo.Tocar("Sofía Castro Solicitante");
        Dispositivo.EsperarPagina<GesSolicitudDomi>();
        // The first request page shows country, city, address and ID number. After Continuar, the
        // second page shows phone, email, gender and birth date.
        foreach (var dato in new[] { "Colombia", "Medellín", "Carrera 43A # 1 - 50", "1030405060" })
        {
            Assert.Contains(dato, Dispositivo.Texto());
        }
        Dispositivo.Tocar("Continuar");
        Dispositivo.EsperarPagina<DatosSecundariosDomi>();
        foreach (var dato in new[] { "3005556677", Solicitante, "Femenino", "5/11/1998" })
        {
            Assert.Contains(dato, Dispositivo.Texto());
        }
        Dispositivo.Tocar("Continuar");
        Dispositivo.EsperarPagina<DocumentosDomi>();
        Dispositivo.EsperarTexto("Carro");
        Assert.Contains("Licencia de conducción", Dispositivo.Texto());

        Dispositivo.Tocar("SOAT");
        Dispositivo.EsperarPagina<ZoomDocu>();
        Assert.Contains("SOAT", Dispositivo.Texto());
        // An image document shows DocuZoom and hides VideoPlayer. The uploaded video later shows
        // the reverse.
        Assert.True(Visible("DocuZoom"));
        Assert.False(Visible("VideoPlayer"));
        // The picture is the address where the server serves the uploaded file.
        var imagen = HiloUi.Ejecutar(() => (UriImageSource)Dispositivo.Pagina.FindByName<Image>("DocuZoom").Source);
        using (var cliente = new HttpClient())
        {
            // Only the first four bytes are compared. They are the PNG signature, which shows that
            // the URI serves the image itself.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, cliente.GetByteArrayAsync(imagen.Uri).Result.Take(4));
        }
        Dispositivo.Atras();
        Dispositivo.EsperarPagina<DocumentosDomi>();
        Dispositivo.Tocar("Video validación inicial");
        Dispositivo.EsperarPagina<ZoomDocu>();
        Assert.True(Visible("VideoPlayer"));
        Assert.False(Visible("DocuZoom"));
        Dispositivo.Atras();
        Dispositivo.EsperarPagina<DocumentosDomi>();

        // Approval passes through an alert and then returns to Index. On the server it sets
        // Capacitado_Aprobado and moves Estado_Disponibilidad off Verificando.
        Dispositivo.Tocar("Aprobar solicitud");
        Dispositivo.EsperarAlerta("Se activará domiciliario");
        Dispositivo.EsperarPagina<Vistas.Inicial.Index>();
        var solicitante = Servidor.Usuario(Solicitante);
        Assert.True((bool)solicitante["Capacitado_Aprobado"]);
        Assert.NotEqual("Verificando", (string)solicitante["Estado_Disponibilidad"]);

        // After Reiniciar the applicant signs in with the Usuario role. As an approved courier,
        // the Aliado tab offers Gestiones Domiciliarios and no longer the registration process.
        Dispositivo.Reiniciar();
        AbrirPerfil(Solicitante, "Solicita2024", "Usuario");
        Dispositivo.Tocar("Aliado");
        Dispositivo.EsperarTexto("Gestiones Domiciliarios");
        Assert.DoesNotContain("Proceso Inscripción Domiciliarios", Dispositivo.Texto());
    }

    [Fact]
    public void Verificador_llega_a_las_solicitudes_por_gestion_verificaciones()
    {
        AbrirPerfil(Verificador, "Verifica2024", "Verificador");
        // The verifier's profile has no Administrar button. It reaches the same request list
        // through Gestión verificaciones instead.
        Assert.DoesNotContain("Administrar", Dispositivo.Texto());

        Dispositivo.Tocar("Gestión verificaciones");
        Dispositivo.EsperarPagina<Verificar>();
        Dispositivo.Tocar("Solicitudes inscripción domiciliaros");
        Dispositivo.EsperarPagina<Solicitudes>();
        Dispositivo.EsperarTexto("Sofía Castro Solicitante");
    }

    [Fact]
    public void Sin_solicitudes_avisa_y_vuelve_a_administrar()
    {
        // Moving the only pending applicant to Aprobado leaves no requests to list.
        Servidor.Cambiar(Solicitante, new { Estado_Disponibilidad = "Aprobado" });
        AbrirPerfil(Admin, "Admin2024", "Administrador");
        Dispositivo.Tocar("Administrar");
        Dispositivo.EsperarPagina<Administrar>();

        Dispositivo.Tocar("Solicitudes inscripción domiciliaros");

        // With no requests, the app shows an alert titled Aviso with this message and stays on
        // Administrar.
        Assert.Equal("No se encontraron solicitudes.", Dispositivo.EsperarAlerta("Aviso").Mensaje);
        Dispositivo.EsperarPagina<Administrar>();
    }

    [Fact]
    public void Quien_ya_no_es_administrador_es_rechazado_por_el_servidor()
    {
        AbrirPerfil(Admin, "Admin2024", "Administrador");
        Dispositivo.Tocar("Administrar");
        Dispositivo.EsperarPagina<Administrar>();
        // The role changes on the server only after the admin screen is open. The app still offers
        // the admin actions, but the server now refuses them.
        Servidor.Cambiar(Admin, new { Rol = "Verificador" });
        // The subscriptions are serialized to JSON text, so one string comparison shows that
        // nothing changed.
        var antes = Servidor.Estado()["Suscripciones"].ToString();

        Dispositivo.Tocar("Licencia (Sylara)");
        Dispositivo.EsperarPagina<SuscipcionSICAT>();
        Assert.DoesNotContain("180000", Dispositivo.Texto());
        Dispositivo.Escribir("Precio", "1");
        Dispositivo.Tocar("Actualizar suscripción");

        // The server's refusal surfaces as this company-not-found alert. The page stays on
        // SuscipcionSICAT, and the server's subscriptions match the earlier snapshot exactly.
        Dispositivo.EsperarAlerta("No se encontró la información de la empresa");
        Assert.IsType<SuscipcionSICAT>(Dispositivo.Pagina);
        Assert.Equal(antes, Servidor.Estado()["Suscripciones"].ToString());
    }
}

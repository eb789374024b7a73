/*
 * UI tests for the signed-in shell, run on the simulated phone: the header's profile and location,
 * the notification centre for each role, menu links and page navigation. Further tests cover the
 * missing-information alerts with sound, vibration and server records, local notifications
 * published when the app returns, and launching from a notification. The alerts the app keeps in
 * memory live in a static list that survives between tests, so the constructor empties it by
 * reflection. Sound and vibration are also recorded in static lists, so tests index only the
 * entries added after they start.
 */
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Simulado;
using EvmeTro.Models;
using EvmeTro.Servicios;
using EvmeTro.Vistas.Configuracion;
using EvmeTro.Vistas.Configuracion.ActualizaDatos;
using EvmeTro.Vistas.Inicial;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using Plugin.Maui.Audio;
using Plugin.Vibrate;

namespace EvmeTro.Tests;

public class PruebasShell : PruebaTelefono
{
    const string Laura = "Laura Martínez Usuaria";
    const string Aviso = "Falta información complementaria";
    const string AvisoDigitalizacion = "Falta digitalizar información complementaria";

    /// <summary>
    /// xUnit builds a new instance for each test, so this reset runs before every test.
    /// </summary>
    public PruebasShell()
    {
        // A new phone is a new process: the app holds no local alert in memory yet.
        ((List<MNotificaciones>)typeof(AlertScheduler).GetField("alertas", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
    }

    /// <summary>
    /// Holds a lock on the list while reading it and returns the first published notification with
    /// that title, or null if there is none.
    /// </summary>
    static Notification Publicada(string titulo)
    {
        lock (Dispositivo.Notificaciones) return Dispositivo.Notificaciones.FirstOrDefault(n => n.Titulo == titulo);
    }

    /// <summary>
    /// Counts the server notifications whose user id matches the given email's record and whose
    /// title matches `titulo`.
    /// </summary>
    static int EnServidor(string correo, string titulo) =>
        Servidor.Estado()["Notificaciones"].Count(n => (string)n["Iduser"] == (string)Servidor.Usuario(correo)["Id"] && (string)n["Titulo"] == titulo);

    /// <summary>
    /// Waiting for the name ensures the profile has loaded before any menu item is tapped.
    /// </summary>
    static void AbrirMenuCargado(string nombre)
    {
        Dispositivo.AbrirMenu();
        Dispositivo.EsperarTexto(nombre);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Cabecera_muestra_el_perfil_y_la_ciudad_del_telefono(bool permiso)
    {
        // A fixed position is set so that the city and country shown can be checked exactly.
        Dispositivo.Posicion = new Lugar { Ubicacion = new Location(6.2442, -75.5812), Ciudad = "Medellín", Pais = "Colombia" };
        Dispositivo.Permisos = permiso ? PermissionStatus.Granted : PermissionStatus.Denied;
        EncenderComo(Usuario, "Usuario2024");

        AbrirMenuCargado(Laura);
        if (permiso)
        {
            // With permission granted, the header shows city, country and email on separate lines,
            // and city and country are saved locally.
            Dispositivo.EsperarTexto("Medellín\nColombia\nusuario@evmetro.example");
            Assert.Equal("Medellín", Dispositivo.Almacen["ciudad"]);
            Assert.Equal("Colombia", Dispositivo.Almacen["pais"]);
        }
        else
        {
            // With permission denied, an alert asks for location, the "Ciudad" and "Pais"
            // placeholders stay and nothing is saved.
            Dispositivo.EsperarAlerta("Se necesita acceso a la ubicación");
            Assert.Contains(Laura + "\nCiudad\nPais\nusuario@evmetro.example", Dispositivo.Texto());
            Assert.False(Dispositivo.Almacen.ContainsKey("ciudad"));
        }
    }

    [Theory]
    [InlineData(Admin, "Admin2024", "Andrea Ríos Administradora")]
    [InlineData(Usuario, "Usuario2024", Laura)]
    public void Notificaciones_abre_el_centro_de_su_rol_y_muestra_la_elegida(string correo, string clave, string nombre)
    {
        EncenderComo(correo, clave);
        AbrirMenuCargado(nombre);

        Dispositivo.Tocar("Notificaciones");

        // Both roles see the welcome notification, but only the admin centre also lists the
        // enrolment notification.
        Dispositivo.EsperarTexto("Bienvenida a EvmeTro, Laura.");
        if (correo == Admin)
        {
            Assert.IsType<CentroNotificacionesAdmin>(Dispositivo.Pagina);
            Assert.Contains("Sofía Castro envió su inscripción.", Dispositivo.Texto());
        }
        else
        {
            Assert.IsType<NotificacionesPage>(Dispositivo.Pagina);
            Assert.DoesNotContain("Sofía Castro envió su inscripción.", Dispositivo.Texto());
        }
        Dispositivo.Tocar("Bienvenida");
        // Tapping an item shows an alert reading "title: text".
        Dispositivo.EsperarAlerta("Bienvenida: Bienvenida a EvmeTro, Laura.");
    }

    [Fact]
    public void Menu_abre_promociones_sugerencias_y_centro_de_ayuda()
    {
        EncenderComo(Usuario, "Usuario2024");
        AbrirMenuCargado(Laura);
        Dispositivo.Tocar("Promociones");
        Dispositivo.EsperarPagina<Promociones>();

        AbrirMenuCargado(Laura);
        Dispositivo.Tocar("Sugerencias");
        // `Abiertos` records each URI the app opens. The user's name appears URL-encoded in the
        // mailto subject, with "í" written as %C3%AD.
        Dispositivo.Esperar(() => Dispositivo.Abiertos.Count == 1, "el correo de sugerencias");
        Assert.StartsWith("mailto:sugerencias@telraria.example?subject=Sugerencia%20de%20Laura%20Mart%C3%ADnez%20Usuaria&body=", Dispositivo.Abiertos.Single());

        AbrirMenuCargado(Laura);
        Dispositivo.Tocar("Centro de Ayuda");
        Dispositivo.EsperarPagina<CentroAyuda>();
        foreach (var boton in new[] { "📩 Reportar problema domiciliario", "❓ Preguntas frecuentes (FAQ)", "💬 Contactar con asesor (WhatsApp)", "📜 Ver políticas de uso y privacidad", "📱 Reportar error en la app" })
        {
            Dispositivo.Tocar(boton);
        }
        // Six URIs in total: the suggestions mailto plus the five help links, which is why
        // `Skip(1)` drops the first.
        Dispositivo.Esperar(() => Dispositivo.Abiertos.Count == 6, "los cinco enlaces de ayuda");
        Assert.Equal(new[]
        {
            "mailto:soporte@empresa.example?subject=Problema%20con%20solicitud%20de%20domiciliario",
            "https://empresa.example/home/faq",
            "https://wa.me/570000000000?text=Hola,%20necesito%20ayuda%20con%20mi%20cuenta%20EvmeTro",
            "https://empresa.example/home/politicas",
            "mailto:soporte@empresa.example?subject=Error%20t%C3%A9cnico%20en%20la%20aplicaci%C3%B3n%20EvmeTro"
        }, Dispositivo.Abiertos.Skip(1));
    }

    [Fact]
    public void Pestanas_botones_de_inicio_y_opciones_del_menu_abren_sus_paginas()
    {
        EncenderComo(Usuario, "Usuario2024");
        // Maps each home-screen image to the page it opens. Note that the support logo leads to
        // `Tienda`.
        var inicio = new (string, Type)[] { ("Logo Transporte.png", typeof(Transportes)), ("Logo domicilio.png", typeof(Domicilios)), ("Logo soporte tecnico.png", typeof(Tienda)) };
        foreach (var (imagen, pagina) in inicio)
        {
            Dispositivo.Tocar("Inicio");
            Dispositivo.EsperarTexto("Hola: " + Laura);
            Dispositivo.Tocar(imagen);
            Dispositivo.Esperar(() => Dispositivo.Pagina.GetType() == pagina, pagina.Name);
        }
        // The tabs are tapped in order, and "Tecno Club" and "Transportes" both land on
        // `Transportes`.
        var pestanas = new (string, Type)[] { ("Tecno Club", typeof(Transportes)), ("Perfil", typeof(Perfil)), ("Aliado", typeof(Conductores)), ("Domicilios", typeof(Domicilios)), ("Transportes", typeof(Transportes)) };
        foreach (var (texto, pagina) in pestanas)
        {
            Dispositivo.Tocar(texto);
            Dispositivo.Esperar(() => Dispositivo.Pagina.GetType() == pagina, pagina.Name);
        }
        // The expected pages are listed as given: three items open `Configurar` and two return to
        // `Index`.
        var menu = new (string, Type)[] { ("Configuraciones", typeof(Configurar)), ("Pedir Transporte especial", typeof(Vistas.Inicial.Index)), ("Pedir domicilio", typeof(Configurar)), ("Tecno Club (Asistencia Técnica)", typeof(Vistas.Inicial.Index)), ("Tienda exclusiva", typeof(Configurar)) };
        foreach (var (texto, pagina) in menu)
        {
            AbrirMenuCargado(Laura);
            Dispositivo.Tocar(texto);
            Dispositivo.Esperar(() => Dispositivo.Pagina.GetType() == pagina, pagina.Name);
        }
    }

    [Fact]
    public void Al_abrir_con_sesion_avisa_lo_que_falta_con_sonido_y_lo_registra()
    {
        // The counts are taken first because the sound and vibration records are static and keep
        // entries from earlier tests.
        int sonidos = AudioManager.Reproducidos.Count, vibraciones = CrossVibrate.Vibraciones.Count;
        EncenderComo(Usuario, "Usuario2024");

        Dispositivo.EsperarTexto(Aviso);
        // The played audio must be exactly the bytes of alerta.wav, followed by a 300 ms
        // vibration.
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", "Raw", "alerta.wav")), AudioManager.Reproducidos[sonidos]);
        Assert.Equal(TimeSpan.FromMilliseconds(300), CrossVibrate.Vibraciones[vibraciones]);

        Dispositivo.Tocar("Completar información");
        Dispositivo.EsperarPagina<UltimosD>();
        Dispositivo.EsperarTexto(AvisoDigitalizacion);
        // Showing the first alert created exactly one server notification.
        Assert.Equal(1, EnServidor(Usuario, "Información complementaria"));

        // Closing the digitalization popup makes the app register a second notification, whose
        // route is later checked.
        Dispositivo.CerrarPopup();
        Dispositivo.Esperar(() => EnServidor(Usuario, "Información complementaria digitalización") == 1, "el aviso de digitalización en el servidor");
        Assert.Contains(Servidor.Estado()["Notificaciones"], n => (string)n["Titulo"] == "Información complementaria digitalización" && (string)n["RutaDestino"] == "//Perfil/DigiUsuarioEdita");
    }

    [Fact]
    public void Un_perfil_sin_rol_guarda_lo_demas_y_la_cabecera_muestra_el_correo()
    {
        // Clears the user's role on the server, so the profile arrives with no role.
        Servidor.Cambiar(Usuario, new { Rol = (string)null });
        EncenderComo(Usuario, "Usuario2024");

        AbrirMenuCargado(Laura);
        Dispositivo.EsperarTexto("usuario@evmetro.example");
    }

    [Fact]
    public void No_repite_el_aviso_que_el_servidor_ya_tiene()
    {
        var token = Servidor.Token(Usuario, "Usuario2024");
        // A notification with this title is put on the server first, with `TimeSpan.FromDays(1)`,
        // so the app finds it already exists.
        new ServicioNotificaciones().AgregarNotificacion(token, "Información complementaria", "Ya avisado", "Alerta", "Alta", "//Perfil/UltimosD", TimeSpan.FromDays(1)).Wait();

        EncenderComo(Usuario, "Usuario2024");

        Dispositivo.EsperarTexto(AvisoDigitalizacion);
        Assert.DoesNotContain(Aviso, Dispositivo.Texto());
        Dispositivo.CerrarPopup();
        Dispositivo.Esperar(() => EnServidor(Usuario, "Información complementaria digitalización") == 1, "el aviso de digitalización en el servidor");
        Assert.Equal(1, EnServidor(Usuario, "Información complementaria"));
        // No popup is left open after the single one is closed.
        Assert.Empty(CommunityToolkit.Maui.Views.Popup.Abiertos);
    }

    [Fact]
    public void El_aviso_vencido_se_publica_al_volver_y_tocarlo_abre_su_ruta()
    {
        EncenderComo(Usuario, "Usuario2024");
        Dispositivo.EsperarTexto(Aviso);
        Dispositivo.CerrarPopup();
        Dispositivo.EsperarTexto(AvisoDigitalizacion);
        var vence = DateTime.Now.AddSeconds(10);

        Dispositivo.SegundoPlano();
        Dispositivo.PrimerPlano();
        Assert.Null(Publicada(Aviso));

        Dispositivo.SegundoPlano();
        // The app is kept in the background past that time so the resume finds the alert due.
        Dispositivo.Esperar(() => DateTime.Now > vence, "que venza el aviso");
        Dispositivo.PrimerPlano();
        var notificacion = Publicada(Aviso);
        Assert.Equal("Esta información es esencial para la seguridad de todos.", notificacion.Texto);
        Assert.NotNull(Publicada(AvisoDigitalizacion));

        // Tapping the published notification follows its stored route to `UltimosD`.
        Dispositivo.TocarNotificacion(notificacion);
        Dispositivo.EsperarPagina<UltimosD>();
    }

    [Fact]
    public void Abrir_la_app_desde_una_notificacion_va_a_su_ruta()
    {
        // A valid token is stored first so the app starts signed in.
        Dispositivo.Almacen["TokenUser"] = Servidor.Token(Usuario, "Usuario2024");
        // The application object is built with a zero handle and started by calling `OnCreate`
        // directly, before any activity exists.
        var aplicacion = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        aplicacion.OnCreate();

        // The launch intent carries the route in the "rutaInterna" extra, and the app is expected
        // to navigate there.
        Dispositivo.Lanzar(new Intent(aplicacion, typeof(MainActivity)).PutExtra("rutaInterna", "//Perfil/UltimosD"));

        Dispositivo.EsperarPagina<UltimosD>();
    }
}

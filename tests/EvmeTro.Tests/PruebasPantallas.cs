/*
 * These tests cover screens and service calls that are reached after signing in. Entrar waits for
 * a chosen key in storage as the sign that the profile has loaded; the tests then tap through tabs
 * and check pages and alerts. One theory calls TransportePublicoE's date-difference methods
 * directly. Another test calls service methods with tokens taken from Servidor and checks both
 * their return values and the state of Servidor.
 */
using System.Globalization;
using Android.Simulado;
using ModelSeguridad = EvmeTro.Models.ModelSeguridad;
using EvmeTro.Servicios;
using EvmeTro.Servicios.Cysalor;
using EvmeTro.Vistas.Configuracion;
using EvmeTro.Vistas.Configuracion.Cysalor;
using EvmeTro.Vistas.Configuracion.TransportePE;
using EvmeTro.Vistas.Inicial;
using Index = EvmeTro.Vistas.Inicial.Index;

namespace EvmeTro.Tests;

public class PruebasPantallas : PruebaTelefono
{
    /// <summary>Signed in, the shell has stored the profile up to that key.</summary>
    static void Entrar(string correo, string password, string clave)
    {
        EncenderComo(correo, password);
        Dispositivo.EsperarPagina<Index>();
        // Tests wait on different keys. For example, the courier's test waits for "Placa", a value
        // its profile holds.
        Dispositivo.Esperar(() => Dispositivo.Almacen.ContainsKey(clave), "el perfil cargado");
    }

    [Fact]
    public void Aliado_elige_una_empresa_de_transporte_aliada()
    {
        Entrar(Usuario, "Usuario2024", "Estado_Disponibilidad");
        Dispositivo.Tocar("Perfil");
        Dispositivo.Tocar("Aliado");
        Dispositivo.Tocar("Transporte Publico Especial");
        Dispositivo.EsperarPagina<IndexTransportePE>();

        Dispositivo.Tocar("Otras empresas");
        Dispositivo.EsperarAlerta("Implementando el modulo");
        Dispositivo.Tocar("Empresas aliadas");
        Dispositivo.EsperarTexto("Expreso Valle de Aburrá Ltda.");
        Dispositivo.Tocar("Transportes Andinos S.A.S.");

        // The alert for the chosen company is titled with its name and its message mentions
        // administrative obligations. Afterwards the app moves on to PerfilEmpresaA.
        Assert.Contains("obligaciones administrativas", Dispositivo.EsperarAlerta("Transportes Andinos S.A.S.").Mensaje);
        Dispositivo.EsperarPagina<PerfilEmpresaA>();
    }

    [Fact]
    public void Pantallas_informativas_hacen_lo_que_dice_su_codigo()
    {
        Entrar(Domiciliario, "Domi2024", "Placa");
        var avisos = new[]
        {
            ("Domicilios", "Pedidos en curso", "Pedidos en Curso: Aquí se mostrarán los pedidos activos."),
            ("Domicilios", "Asignar nuevo domicilio", "Asignar Domicilio: Aquí podrás asignar nuevas entregas."),
            ("Domicilios", "Historial de entregas", "Historial: Aquí verás el historial de entregas completadas."),
            ("Transportes", "Ver Viajes", "Viajes: Aquí se mostrarán los viajes disponibles."),
            ("Transportes", "Administrar Conductores", "Conductores: Aquí podrás gestionar tus conductores."),
            ("Transportes", "Vehículos y Documentación", "Vehículos: Aquí se gestionan los vehículos y documentos.")
        };
        // Each triple holds a tab, a button on it and the informative alert that button raises.
        foreach (var (pestana, boton, aviso) in avisos)
        {
            Dispositivo.Tocar(pestana);
            Dispositivo.Tocar(boton);
            Dispositivo.EsperarAlerta(aviso);
        }

        Dispositivo.Tocar("Tiendas - Ecommerce");
        Dispositivo.EsperarPagina<Tienda>();
        // The store page fades in: its opacity first drops below 1 and then returns to 1.
        Dispositivo.Esperar(() => Dispositivo.Pagina.Opacity < 1, "la tienda oculta");
        Dispositivo.Esperar(() => Dispositivo.Pagina.Opacity == 1, "la tienda visible");

        Dispositivo.Tocar("Perfil");
        Dispositivo.Tocar("Informes");
        Dispositivo.EsperarPagina<Informes>();
        Dispositivo.Atras();
        Dispositivo.EsperarPagina<Perfil>();

        Dispositivo.Tocar("Aliado");
        Dispositivo.EsperarTexto("Estado vehiculo");
        Dispositivo.Tocar("Negocio (Recolector)");
        Dispositivo.EsperarPagina<InscripcionNegocio>();
        Assert.Contains("Welcome to .NET MAUI!", Dispositivo.Texto());
        Dispositivo.Atras();
        // Going back from the business enrolment page returns to Conductores, the page behind the
        // Aliado button.
        Dispositivo.EsperarPagina<Conductores>();
        Dispositivo.Tocar("Estado vehiculo");
        Dispositivo.EsperarPagina<DatosVehiculo>();
        Assert.Contains("Welcome to .NET MAUI!", Dispositivo.Texto());
    }

    [Theory]
    [InlineData("2025-03-10", "2024-01-20", "1 Año(s), 1 Mes(es), 21 Día(s) VIGENTE")]
    [InlineData("2024-02-05", "2023-11-05", "0 Año(s), 3 Mes(es), 0 Día(s) VIGENTE")]
    [InlineData("2024-02-20", "2024-03-10", "0 Año(s), 0 Mes(es), 19 Día(s) VENCIDO")]
    [InlineData("2023-02-20", "2023-03-10", "0 Año(s), 0 Mes(es), 18 Día(s) VENCIDO")]
    [InlineData("2024-06-01", "2024-06-01", "0 Año(s), 0 Mes(es), 0 Día(s) VENCIDO")]
    [InlineData("2020-05-15", "2025-05-10", "4 Año(s)")]
    [InlineData("2025-05-10", "2020-05-10", "5 Año(s)")]
    public void Diferencias_de_fechas(string uno, string dos, string esperado)
    {
        var pe = new TransportePublicoE();
        DateTime a = DateTime.Parse(uno, CultureInfo.InvariantCulture), b = DateTime.Parse(dos, CultureInfo.InvariantCulture);

        // A comma in the expected text selects DateDifference; otherwise DateDifferenceAño is
        // called. The rows expect VIGENTE when the first date is later and VENCIDO when it is
        // earlier or equal. Their day counts match borrowing the length of the earlier date's
        // month: 10 − 20 + 31 = 21 for January 2024, + 29 = 19 for February 2024, and + 28 = 18
        // for February 2023. The year form counts whole years only, so 15 May 2020 to 10 May 2025
        // gives 4.
        Assert.Equal(esperado, esperado.Contains(',') ? pe.DateDifference(a, b) : pe.DateDifferenceAño(a, b));
    }

    [Fact]
    public async Task Llamadas_que_ninguna_pantalla_hace_responden_del_servidor()
    {
        // The tokens come straight from Servidor, so no screen takes part in these calls.
        string usuario = Servidor.Token(Usuario, "Usuario2024"), domi = Servidor.Token(Domiciliario, "Domi2024");
        var pe = new TransportePublicoE();

        Assert.True(await pe.ActualizarDConductor(usuario, "2", "Carrera 30 # 45 - 12", "3110000000", "conductor@correo.example"));
        Assert.True(await pe.ActualizarDPropietario(usuario, "1", "Calle 80 # 20 - 15", "3120000000", "carlos@correo.example"));
        Assert.False(await pe.ActualizarDConductor(usuario, "99", "Calle 1", "1", "nadie@correo.example"));
        var vehiculos = Servidor.Estado()["Vehiculos"];
        // The update for conductor "2" lands in the second conductor of the first vehicle, with
        // "#" stored as "N°". The unknown "99" returns false.
        Assert.Equal("Carrera 30 N° 45 - 12", (string)vehiculos[0]["Conductores"][1]["Dirección"]);
        Assert.Equal("Calle 80 N° 20 - 15", (string)vehiculos[0]["Propietarios"]["Dirección"]);

        int codigo = await pe.Codvincularplaca(usuario, "XYZ789");
        // For a known plate the returned int equals the code Servidor issued to the fleet's
        // address. An unknown plate gives 0.
        Assert.Equal(Servidor.Codigo("flota@expresovalle.example"), codigo.ToString());
        Assert.Equal(0, await pe.Codvincularplaca(usuario, "NOP000"));
        // Linking fails for "ABC123" and succeeds for "XYZ789", which then becomes the user's
        // Placa.
        Assert.False(await pe.Vincularplaca(usuario, "ABC123"));
        Assert.True(await pe.Vincularplaca(usuario, "XYZ789"));
        Assert.Equal("XYZ789", (string)Servidor.Usuario(Usuario)["Placa"]);

        Assert.Equal("3004445599", await new ModelSeguridad().ConsultarNumeroP(domi));
        var registro = await new Login().CorreoRegistro(Domiciliario, "Domi2024");
        // A correct login gives Token 1 and a TokenUser that works for further calls. A wrong
        // password gives 0 and a null TokenUser.
        Assert.Equal(1, registro.Token);
        Assert.Equal("3004445599", await new ModelSeguridad().ConsultarNumeroP(registro.TokenUser));
        var rechazado = await new Login().CorreoRegistro(Domiciliario, "otra");
        Assert.Equal(0, rechazado.Token);
        Assert.Null(rechazado.TokenUser);

        Servidor.Cambiar(Domiciliario, new { FotoPerfil = "carnet.png" });
        Assert.Equal("carnet.png", await new Domis().CargarFotoPerfil(domi));
        var asignadas = await new SolbeMex().CargarSolicitudesDomiAsig(domi);
        // Exactly one request is assigned to the courier, and its idv is "103".
        Assert.Equal("103", Assert.Single(asignadas).idv);
    }
}

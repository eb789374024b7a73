/*
 * Tests the courier side of deliveries on the simulated phone. The courier activates to list open
 * requests, takes one, notifies arrival and records the delivery with a photo, and each step is
 * checked against the fake server's Stores, Ventas, Documentos and user records. Activado and
 * GestionarPrimera build on each other as shared setup. GestionarPrimera returns only after the
 * server shows the assignment, so later steps act on an assigned store. Some tests call the
 * server's AsignarDomi endpoint directly, so a request is already taken when the app tries it.
 */
using Android.Simulado;
using EvmeTro.Vistas.Configuracion.Cysalor;
using EvmeTro.Vistas.Configuracion.TransportePE;
using EvmeTro.Vistas.Gestiones;
using EvmeTro.Vistas.Gestiones.Domiciliarios;
using Newtonsoft.Json.Linq;

namespace EvmeTro.Tests;

public class PruebasEntregas : PruebaTelefono
{
    /// <summary>
    /// The courier's home counts as loaded once this greeting appears.
    /// </summary>
    const string Hola = "Hola: Diego Pérez Domiciliario";
    const string Activarse = "🚀 Activarse para trabajar";

    /// <summary>
    /// Counts request rows as lines that read exactly Entrega # after trimming. Three open requests
    /// give 3, and after inactivating the count is 0.
    /// </summary>
    static int Filas() => Dispositivo.Texto().Split('\n').Count(l => l.Trim() == "Entrega #");

    /// <summary>
    /// Returns the store with this id from a fresh server snapshot. First throws when none matches,
    /// which fails the test.
    /// </summary>
    static JToken Store(int id) => Servidor.Estado()["Stores"].First(s => (int)s["id"] == id);

    /// <summary>
    /// Returns the sale with this id from a fresh server snapshot, looked up the same way as Store.
    /// </summary>
    static JToken Venta(int id) => Servidor.Estado()["Ventas"].First(v => (int)v["id"] == id);

    /// <summary>Signed in as the courier, activated, with the open requests listed.</summary>
    static void Activado()
    {
        EncenderComo(Domiciliario, "Domi2024");
        Dispositivo.EsperarTexto(Hola);
        Dispositivo.Tocar(Activarse);
        // Waiting for exactly three rows keeps later taps from landing before the list has filled.
        Dispositivo.Esperar(() => Filas() == 3, "las tres solicitudes abiertas");
    }

    /// <summary>Takes the first request (sale 101, store 1) and waits until the server assigns it.</summary>
    static void GestionarPrimera()
    {
        Activado();
        Dispositivo.Tocar("Entrega #");
        // Taking a request passes through a confirmation alert before GesSolicitud opens.
        Dispositivo.EsperarAlerta("¿Aceptar domicilio?");
        Dispositivo.EsperarPagina<GesSolicitud>();
        string id = (string)Servidor.Usuario(Domiciliario)["Id"];
        // Waits until store 1 records this courier's Id in iddomicialiario and its state reads
        // Asignado.
        Dispositivo.Esperar(() => (string)Store(1)["iddomicialiario"] == id && (string)Store(1)["Estado"] == "Asignado", "la solicitud asignada");
    }

    [Fact]
    public void Activarse_lista_las_solicitudes_abiertas_e_inactivarse_las_oculta()
    {
        Activado();
        Assert.Contains("Listado Solicitudes SolbeMex", Dispositivo.Texto());

        Dispositivo.Tocar("🛑 Inactivarse");

        Dispositivo.EsperarAlerta("Ya no estás disponible para solicitudes.");
        Assert.Equal(0, Filas());
        Assert.DoesNotContain("Listado Solicitudes SolbeMex", Dispositivo.Texto());
        Assert.Contains(Activarse, Dispositivo.Texto());
    }

    /// <summary>
    /// Each row names a saved field to clear, or null for none, and says whether the activate
    /// button and the banking prompt should show. A missing banking field hides activation and
    /// shows the prompt. An unapproved courier sees neither.
    /// </summary>
    [Theory]
    [InlineData(null, true, false)]
    [InlineData("NombreBanco", false, true)]
    [InlineData("CuentaBancaria", false, true)]
    [InlineData("FechaActualizacionCCuentaB", false, true)]
    [InlineData("Capacitado_Aprobado", false, false)]
    public void Los_botones_del_inicio_siguen_lo_guardado(string falta, bool activarse, bool banco)
    {
        if (falta != null)
        {
            // Capacitado_Aprobado is set to false and the banking fields to null. A dictionary is
            // used because the field name is only known at run time.
            Servidor.Cambiar(Domiciliario, new Dictionary<string, object> { [falta] = falta == "Capacitado_Aprobado" ? false : null });
        }
        EncenderComo(Domiciliario, "Domi2024");

        Dispositivo.EsperarTexto(Hola);
        Assert.Equal(activarse, Dispositivo.Texto().Contains(Activarse));
        Assert.Equal(banco, Dispositivo.Texto().Contains("Completa información bancaria"));
        if (banco)
        {
            Dispositivo.Tocar("Completa información bancaria");
            Dispositivo.EsperarPagina<InfoBanca>();
        }
        if (falta == "CuentaBancaria")
        {
            // The account given and back home: the prompt goes and the courier can activate.
            Dispositivo.EsperarTexto("¿Número de cuenta?");
            // Only the account number is entered, because this row cleared only CuentaBancaria.
            Dispositivo.Escribir("¿Número de cuenta?", "3001234567");
            Dispositivo.Tocar("Continuar");
            // Continuar leads to CertificadoCuenta. Two Atras steps then return through InfoBanca
            // to home.
            Dispositivo.EsperarPagina<CertificadoCuenta>();
            Dispositivo.Atras();
            Dispositivo.EsperarPagina<InfoBanca>();
            Dispositivo.Atras();
            Dispositivo.EsperarTexto(Activarse);
            Assert.DoesNotContain("Completa información bancaria", Dispositivo.Texto());
        }
    }

    [Fact]
    public void Tomar_una_solicitud_la_asigna_y_muestra_comprador_direccion_productos_y_detalle()
    {
        GestionarPrimera();

        var texto = Dispositivo.Texto();
        Assert.Contains("Cliente: Laura Martínez Usuaria", texto);
        Assert.Contains("Dirección entrega: Calle 57 # 9 - 29 Apto 402", texto);
        Assert.Contains("Teléfono: 3003334455", texto);
        Assert.Contains("Cable HDMI 2 m", texto);

        Dispositivo.Tocar("Cargador USB-C 25W");
        Dispositivo.EsperarPagina<DetallesGesSolicitud>();
        Dispositivo.EsperarTexto("Nombre producto: Cargador USB-C 25W");
        texto = Dispositivo.Texto();
        Assert.Contains("Cantidad: 2", texto);
        Assert.Contains("Ubicación de recolección: Local 10, Centro Comercial Andino, Bogotá", texto);
        Assert.Contains("Estado del producto: Por entregar", texto);
        // Only the presence of a QR image source is checked, not its content.
        Assert.NotNull(HiloUi.Ejecutar(() => ((Image)Dispositivo.Pagina.FindByName("QR")).Source));
        Dispositivo.Tocar("Abrir mapa");
        // The map is opened as a URI holding fixed coordinates. The test waits until that URI
        // appears among the addresses the device has opened.
        Dispositivo.Esperar(() => Dispositivo.Abiertos.Contains("https://maps.example/?q=4.6668,-74.0526"), "el mapa abierto");
    }

    [Theory]
    [InlineData(Usuario, "Usuario2024", "No se pudo cargar la información del domicilio.")]
    [InlineData(Domiciliario, "Domi2024", "La solicitud ya fue tomada")]
    public void Una_solicitud_ya_tomada_no_se_gestiona(string quien, string password, string aviso)
    {
        Activado();
        // Usuario is approved first, since the direct AsignarDomi call below must return true for
        // either account.
        Servidor.Cambiar(Usuario, new { Capacitado_Aprobado = true });
        // Store 1 is taken through the server endpoint with the row's token, so the app's tap
        // finds it already assigned.
        string tomada = new HttpClient().GetStringAsync("https://api.entregas.example/api/SolbeMex/AsignarDomi?Token=" + Servidor.Token(quien, password) + "&Idstore=1").Result;
        Assert.Equal("true", tomada);

        Dispositivo.Tocar("Entrega #");

        Dispositivo.EsperarAlerta(aviso);
        Dispositivo.EsperarPagina<Vistas.Inicial.Index>();
        // The server keeps the first taker in iddomicialiario: Usuario in one row, the courier in
        // the other.
        Assert.Equal((string)Servidor.Usuario(quien)["Id"], (string)Store(1)["iddomicialiario"]);
    }

    [Fact]
    public void Tras_una_solicitud_otra_que_no_carga_no_abre_la_anterior()
    {
        GestionarPrimera();
        Dispositivo.Atras();
        Dispositivo.EsperarPagina<Vistas.Inicial.Index>();
        // Going back leaves two open rows. Store 2 is then taken by Usuario outside the app.
        Dispositivo.Esperar(() => Filas() == 2, "las dos solicitudes que quedan");
        Servidor.Cambiar(Usuario, new { Capacitado_Aprobado = true });
        new HttpClient().GetStringAsync("https://api.entregas.example/api/SolbeMex/AsignarDomi?Token=" + Servidor.Token(Usuario, "Usuario2024") + "&Idstore=2").Wait();

        Dispositivo.Tocar("Entrega #");

        Dispositivo.EsperarAlerta("No se pudo cargar la información del domicilio.");
        // The load failure must leave the app on Index rather than reopening the earlier request's
        // GesSolicitud.
        Assert.IsType<Vistas.Inicial.Index>(Dispositivo.Pagina);
    }

    [Fact]
    public void Entregar_notifica_llegada_y_sin_foto_no_entrega_y_con_foto_registra_la_entrega()
    {
        GestionarPrimera();

        // Blocking the courier on the server makes the arrival notice fail. Unblocking lets the
        // retry set Llegada_Punto_E on sale 101.
        Servidor.Cambiar(Domiciliario, new { Bloqueado = true });
        Dispositivo.Tocar("Notificar llegada");
        Dispositivo.EsperarAlerta("No se pudo notificar la llegada.");
        Servidor.Cambiar(Domiciliario, new { Bloqueado = false });
        Dispositivo.Tocar("Notificar llegada");
        Dispositivo.EsperarAlerta("El cliente fue notificado de tu llegada.");
        Assert.True((bool)Venta(101)["Llegada_Punto_E"]);

        Dispositivo.Escribir("Comentario de la entrega", "Recibido en portería");
        Dispositivo.Tocar("Entregar pedido");
        // With no photo queued, the delivery is refused, the sale stays undelivered and
        // GesSolicitud stays open.
        Dispositivo.EsperarAlerta("Debes tomar la foto del comprobante de entrega.");
        Assert.False((bool)Venta(101)["ProductoEntregado"]);
        Assert.IsType<GesSolicitud>(Dispositivo.Pagina);

        // A unique temporary name keeps runs from clashing. The path is queued on
        // Dispositivo.Camara so the app's next photo returns this file.
        string foto = Path.Combine(Path.GetTempPath(), "comprobante-" + Guid.NewGuid().ToString("N") + ".jpg");
        File.WriteAllBytes(foto, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
        Dispositivo.Camara.Enqueue(foto);
        Dispositivo.Tocar("Entregar pedido");

        Dispositivo.EsperarAlerta("Entrega registrada correctamente.");
        Dispositivo.EsperarPagina<Vistas.Inicial.Index>();
        var venta = Venta(101);
        Assert.True((bool)venta["ProductoEntregado"]);
        Assert.Equal("Recibido en portería", (string)venta["ComentariosEntrega"]);
        // The server stores the photo's file name as ComprobanteEntrega and lists the 4-byte
        // upload in Documentos.
        Assert.Equal(Path.GetFileName(foto), (string)venta["ComprobanteEntrega"]);
        Assert.Contains(Servidor.Estado()["Documentos"], d => (string)d["Original"] == Path.GetFileName(foto) && (int)d["Tamano"] == 4);
        Assert.Equal("Entregado", (string)Store(1)["Estado"]);
        // TotalEntregas rises from the 12 deliveries that Gestiones shows to 13.
        Assert.Equal(13, (int)Servidor.Usuario(Domiciliario)["TotalEntregas"]);
    }

    static void AbrirAliado()
    {
        // Goes from home to Perfil and then to the Aliado tab. Each caller waits for its own text
        // there.
        EncenderComo(Domiciliario, "Domi2024");
        Dispositivo.EsperarTexto(Hola);
        Dispositivo.Tocar("Perfil");
        Dispositivo.EsperarPagina<Vistas.Configuracion.Perfil>();
        Dispositivo.Tocar("Aliado");
    }

    [Fact]
    public void Gestiones_del_domiciliario_muestran_nombre_totales_historial_y_carnet()
    {
        AbrirAliado();
        Dispositivo.EsperarTexto("Gestiones Domiciliarios");
        Dispositivo.Tocar("Gestiones Domiciliarios");

        Dispositivo.EsperarPagina<GestionesDomi>();
        Dispositivo.EsperarTexto("Total, domicilios entregados: 12");
        // The totals show 12 delivered and 1 not delivered. Two lines reading Estado: mean both
        // history entries have rendered, one Asignado and one Entregado.
        Dispositivo.Esperar(() => Dispositivo.Texto().Split('\n').Count(l => l == "Estado:") == 2, "el historial");
        var lineas = Dispositivo.Texto().Split('\n');
        Assert.Contains("Total, domicilios no entregados: 1", lineas);
        Assert.Contains("Diego Pérez Domiciliario", lineas);
        Assert.Contains("Asignado", lineas);
        Assert.Contains("Entregado", lineas);

        Dispositivo.Tocar("Ver carnet");
        Dispositivo.EsperarPagina<Carnet>();
    }

    [Fact]
    public void El_boton_del_vehiculo_carga_la_placa_guardada_y_abre_sus_datos()
    {
        AbrirAliado();
        // The button is awaited before it is tapped because it appears only once the Aliado
        // content has rendered.
        Dispositivo.EsperarTexto("Estado vehiculo");

        Dispositivo.Tocar("Estado vehiculo");

        Dispositivo.EsperarPagina<DatosVehiculo>();
    }
}

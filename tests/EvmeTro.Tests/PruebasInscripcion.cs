/*
 * These tests cover enrolment as an ally. They sign in with a set position, walk the Aliado
 * screens by tapping and waiting for texts, and feed the camera and file picker queued temp files.
 * At the end they read the user and documents stored in Servidor. The helpers build on each other:
 * AbrirPerfil sets the position and waits for the profile, AbrirAliado adds the Aliado screen,
 * ConFechas seeds dates before reaching it, and Capturar queues one file before each capture tap.
 * Missing data is always checked the same way: tap Continuar, expect the question, then supply the
 * value.
 */
using Android.Simulado;
using EvmeTro.Vistas.Configuracion.ActualizaDatos;
using EvmeTro.Vistas.Configuracion.Cysalor;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;

namespace EvmeTro.Tests;

public class PruebasInscripcion : PruebaTelefono
{
    const string Solicitante = "solicitante@evmetro.example";

    /// <summary>A small file on the phone, as the camera or the file picker hands it over.</summary>
    static string Archivo(string nombre)
    {
        // Every file goes into one temp subfolder, so reusing a name overwrites the earlier file
        // instead of adding another. CreateDirectory does nothing when the folder already exists.
        var ruta = Path.Combine(Path.GetTempPath(), "evmetro-pruebas", nombre);
        Directory.CreateDirectory(Path.GetDirectoryName(ruta));
        File.WriteAllBytes(ruta, new byte[] { 1, 2, 3, 4 });
        return ruta;
    }

    /// <summary>Signed in in Bogotá, the profile loaded by the shell, on the Perfil tab.</summary>
    static void AbrirPerfil(string correo, string password)
    {
        // The position is set before the app starts, because later steps wait for "Bogotá" on
        // screen and expect the stored Ciudad and Pais to match this Lugar.
        Dispositivo.Posicion = new Lugar { Ubicacion = new Location(4.65, -74.06), Ciudad = "Bogotá", Pais = "Colombia" };
        EncenderComo(correo, password);
        // The shell stores the located city once it has loaded the profile.
        Dispositivo.Esperar(() => Dispositivo.Almacen.ContainsKey("ciudad"), "el perfil cargado");
        Dispositivo.Tocar("Perfil");
    }

    static void AbrirAliado(string correo, string password)
    {
        AbrirPerfil(correo, password);
        Dispositivo.Tocar("Aliado");
        Dispositivo.EsperarTexto("Seleccione el modo de ser aliado");
    }

    static void Capturar(string boton, string archivo, string despues)
    {
        // The file is queued before the tap so the capture started by the button takes it. Waiting
        // for the text shown after the upload keeps the next step from starting early.
        Dispositivo.Camara.Enqueue(Archivo(archivo));
        Dispositivo.Tocar(boton);
        Dispositivo.EsperarTexto(despues);
    }

    [Theory]
    [InlineData(Solicitante, "Solicita2024", "Proceso Inscripción Domiciliarios", true)]
    [InlineData(Domiciliario, "Domi2024", "Gestiones Domiciliarios", true)]
    [InlineData(Usuario, "Usuario2024", "Conductor - Domiciliario", false)]
    public void Aliado_muestra_los_botones_segun_el_estado(string correo, string password, string boton, bool placa)
    {
        AbrirAliado(correo, password);

        // Waiting first for the button that depends on the state means the page has finished
        // loading before its whole text is read.
        Dispositivo.EsperarTexto(boton);
        var texto = Dispositivo.Texto();
        // Only the applicant lacks the driver-courier button and only the courier shows "Gestiones
        // Domiciliarios". The placa flag says whether "Estado vehiculo" appears. For example, the
        // plain user row shows the enrol button but neither of the others.
        Assert.Equal(correo == Solicitante, !texto.Contains("Conductor - Domiciliario"));
        Assert.Equal(correo == Domiciliario, texto.Contains("Gestiones Domiciliarios"));
        Assert.Equal(placa, texto.Contains("Estado vehiculo"));
        if (correo == Solicitante)
        {
            Dispositivo.Tocar(boton);
            Dispositivo.EsperarAlerta("Inscripción completa");
        }
    }

    [Fact]
    public void Inscripcion_de_domiciliario_a_pie_queda_en_verificacion()
    {
        AbrirAliado(Usuario, "Usuario2024");
        Dispositivo.Tocar("Conductor - Domiciliario");
        Dispositivo.EsperarTexto("Bogotá");
        Dispositivo.Tocar("Continuar");
        Dispositivo.EsperarPagina<InscripcionDomi>();
        Dispositivo.Tocar("Continuar");
        Dispositivo.EsperarPagina<InfoDomiFinal>();

        // Each entry pairs the question shown while a field is empty with the action that fills
        // it. The array must follow the order in which the page checks its fields, because each
        // Continuar expects the next question.
        var datos = new (string, Action)[]
        {
            ("¿Cuál es el género?", () => Dispositivo.Elegir("Selecciona tu género", "Femenino")),
            ("¿Cuál es el tipo de documento?", () => Dispositivo.Elegir("Tipo de documento", "Cédula de Ciudadanía")),
            ("¿Cuál es tu número de identificación?", () => Dispositivo.Escribir("Número de documento", "1040506070")),
            ("¿Cuál es tu fecha de nacimiento?", () => Dispositivo.ElegirFecha("txtfechanacimiento", new DateTime(1999, 3, 7)))
        };
        foreach (var (falta, llenar) in datos)
        {
            Dispositivo.Tocar("Continuar");
            Dispositivo.EsperarTexto(falta);
            llenar();
        }
        Dispositivo.Tocar("Continuar");
        Dispositivo.EsperarPagina<DigiUsuarioEdita>(30);

        Capturar("🪪 Documento DNI (Frontal)", "frontal.jpg", "Modificar Documento DNI (Frontal)");
        Capturar("🪪 Documento DNI (Trasera)", "trasera.jpg", "Modificar Documento DNI (Trasera)");
        Dispositivo.Tocar("✅ Continuar");
        Dispositivo.EsperarPagina<Foto_perfil>();

        Capturar("Adjunta foto de perfil", "perfil.jpg", "Modificar Foto perfil");
        Dispositivo.Tocar("Actualizar");
        Dispositivo.EsperarPagina<MedioTransporte>(30);

        Dispositivo.Tocar("Continuar");
        Dispositivo.EsperarTexto("¿Cuál es el medio de transporte?");
        Dispositivo.Elegir("Selecciona tu medio de transporte", "Caminando");
        Dispositivo.Tocar("Continuar");
        Dispositivo.EsperarPagina<PreDigitaliza>();
        Dispositivo.Tocar("Continuar");
        Dispositivo.EsperarPagina<DigitalizacionDomiConductor>();

        // For someone travelling on foot the page lists no SOAT entry, and the first Continuar
        // asks only for the video.
        Dispositivo.Esperar(() => !Dispositivo.Texto().Contains("SOAT"), "solo el video para quien va a pie");
        Dispositivo.Tocar("✅ Continuar");
        Dispositivo.EsperarTexto("Falta video corto");
        Capturar("🎥 Video (Valida tu identidad)", "video.mp4", "Modificar Video");
        Dispositivo.Tocar("✅ Continuar");
        Dispositivo.EsperarAlerta("Inscripción completa");
        Dispositivo.EsperarPagina<Vistas.Inicial.Index>();

        var usuario = Servidor.Usuario(Usuario);
        // After completion the user is set to "Verificando" and holds the located city, the
        // entered data and the chosen transport. The birth date is stored as yyyy-MM-dd.
        Assert.Equal("Verificando", (string)usuario["Estado_Disponibilidad"]);
        Assert.Equal(("Bogotá", "Colombia"), ((string)usuario["Ciudad"], (string)usuario["Pais"]));
        Assert.Equal(("Femenino", "1040506070", "1999-03-07"), ((string)usuario["Sexo"], (string)usuario["Documento"], (string)usuario["Fecha_Nacimiento"]));
        Assert.Equal("Caminando", (string)usuario["Medio_transporte"]);
        Assert.False(string.IsNullOrEmpty((string)usuario["FotoPerfil"]));
        // The names are sorted before the comparison, so upload order does not matter, but exactly
        // these four documents must exist for the user.
        var documentos = Servidor.Estado()["Documentos"].Where(d => (string)d["Iduser"] == (string)usuario["Id"]).Select(d => (string)d["Nombre"]);
        Assert.Equal(new[] { "Documento DNI (Frontal)", "Documento DNI (Trasera)", "Foto de perfil", "Video validación inicial" }, documentos.OrderBy(n => n));
    }

    /// <summary>A user whose stored dates are set, up to the given number, and whose means of transport may be.</summary>
    static void ConFechas(int fechas, string medio = null)
    {
        // With a birth date, as the step that sets the first date stores it (the shell's profile load stops at a null one).
        var cambios = new Dictionary<string, object> { ["Fecha_Nacimiento"] = "1999-03-07", ["Medio_transporte"] = medio };
        // Take(fechas) sets the first n date fields in this order. For fechas = 2,
        // FechaActualizacion and FechaActualizacionDocumentos are set and FechaActualizacionFotoP
        // stays absent.
        foreach (var campo in new[] { "FechaActualizacion", "FechaActualizacionDocumentos", "FechaActualizacionFotoP" }.Take(fechas))
        {
            cambios[campo] = "2025-06-01T10:00:00";
        }
        // The server data is changed before signing in, so the shell loads the seeded values.
        Servidor.Cambiar(Usuario, cambios);
        AbrirAliado(Usuario, "Usuario2024");
        Dispositivo.Tocar("Conductor - Domiciliario");
        Dispositivo.EsperarTexto("Bogotá");
        Dispositivo.Tocar("Continuar");
    }

    [Theory]
    [InlineData(1, typeof(DigiUsuarioEdita))]
    [InlineData(2, typeof(Foto_perfil))]
    [InlineData(3, typeof(MedioTransporte))]
    public void InfoDomi_abre_el_primer_paso_sin_fecha(int fechas, Type paso)
    {
        ConFechas(fechas);

        // The rows expect the page after the last date that was set: one date opens document
        // capture, two open the profile photo, and three open the transport choice.
        Dispositivo.Esperar(() => Dispositivo.Pagina?.GetType() == paso, paso.Name);
    }

    [Theory]
    [InlineData("Bicicleta")]
    [InlineData("Motocicleta")]
    public void Digitalizacion_pide_los_documentos_del_medio_de_transporte(string medio)
    {
        ConFechas(3, medio);
        Dispositivo.EsperarPagina<PreDigitaliza>();
        Dispositivo.Tocar("Continuar");
        Dispositivo.EsperarPagina<DigitalizacionDomiConductor>();
        Dispositivo.EsperarTexto("📄 Tarjeta de propiedad");
        // Both vehicles ask for the ownership card, but only a motorcycle asks for a driving
        // licence.
        Dispositivo.Esperar(() => Dispositivo.Texto().Contains("Licencia de conducción") == (medio == "Motocicleta"), "los documentos del medio");
        // The video is captured first, so the loop below only has to cover the vehicle documents.
        Capturar("btncapvideo", "video.mp4", "Modificar Video");

        // The tuple holds the notice text, the capture button and the text shown after upload. The
        // bicycle copy made by the with-expression changes only the notice.
        var tarjeta = ("(Tarjeta de propiedad)", "btntarjetap", "Modificar Tarjeta Propiedad");
        // For a motorcycle the notices come in this order: SOAT, plate, technical inspection,
        // licence, ownership card. The plate entry has no button, so it is typed rather than
        // captured.
        var faltan = medio == "Bicicleta"
            ? new[] { tarjeta with { Item1 = "tarjeta de propiedad de la bicicleta" } }
            : new[] { ("(Soat)", "btnsoat", "Modificar SOAT"), ("Ingrese la placa", null, null), ("(Tecno Mecanica)", "btntecnom", "Modificar Revisión Tecno"),
                ("(Licencia)", "btnlicenciac", "Modificar Licencia"), tarjeta };
        foreach (var (aviso, boton, hecho) in faltan)
        {
            Dispositivo.Tocar("✅ Continuar");
            Dispositivo.EsperarTexto(aviso);
            if (boton == null)
            {
                // The plate is typed in lower case, and the check below expects it stored as
                // "MNO345".
                Dispositivo.Escribir("Ingresa la placa del vehículo", "mno345");
            }
            else
            {
                Capturar(boton, boton + ".jpg", hecho);
            }
        }
        Dispositivo.Tocar("✅ Continuar");
        Dispositivo.EsperarAlerta("Inscripción completa");
        Dispositivo.EsperarPagina<Vistas.Inicial.Index>();

        var usuario = Servidor.Usuario(Usuario);
        Assert.Equal("Verificando", (string)usuario["Estado_Disponibilidad"]);
        Assert.Equal(medio == "Motocicleta" ? "MNO345" : null, (string)usuario["Placa"]);
        var documentos = Servidor.Estado()["Documentos"].Count(d => (string)d["Iduser"] == (string)usuario["Id"]);
        // The expected count is the captured documents plus the video. A bicycle gives 1 + 1 = 2.
        // A motorcycle gives 4 + 1 = 5, because the plate entry has a null button and adds no
        // document.
        Assert.Equal(faltan.Count(f => f.Item2 != null) + 1, documentos);
    }

    [Fact]
    public void Video_que_el_servidor_rechaza_no_queda_adjunto()
    {
        ConFechas(3, "Caminando");
        Dispositivo.EsperarPagina<PreDigitaliza>();
        Dispositivo.Tocar("Continuar");
        Dispositivo.EsperarPagina<DigitalizacionDomiConductor>();
        // A recording that came out empty: the server refuses it.
        var vacio = Archivo("vacio.mp4");
        // Overwrites the four bytes written by Archivo, leaving an empty file.
        File.WriteAllBytes(vacio, Array.Empty<byte>());
        Dispositivo.Camara.Enqueue(vacio);
        Dispositivo.Tocar("btncapvideo");
        Dispositivo.EsperarAlerta("No se pudo subir el video");
        // Continuar still reports the video as missing, so the refused upload left nothing
        // attached.
        Dispositivo.Tocar("✅ Continuar");
        Dispositivo.EsperarTexto("Falta video corto");

        Capturar("btncapvideo", "video.mp4", "Modificar Video");
        Dispositivo.Tocar("✅ Continuar");
        Dispositivo.EsperarAlerta("Inscripción completa");
        Dispositivo.EsperarPagina<Vistas.Inicial.Index>();
        // Only the second recording reached the server as a document.
        Assert.Single(Servidor.Estado()["Documentos"], d => (string)d["Original"] == "video.mp4");
    }

    [Fact]
    public void InfoDomi_sin_permiso_de_ubicacion_no_continua()
    {
        AbrirAliado(Usuario, "Usuario2024");
        // Permission is changed only once the Aliado screen is open, so it affects just the taps
        // that follow.
        Dispositivo.Permisos = PermissionStatus.Denied;
        Dispositivo.Tocar("Conductor - Domiciliario");
        Dispositivo.EsperarAlerta("Se necesita acceso a la ubicación");
        Dispositivo.Tocar("Continuar");
        Dispositivo.EsperarAlerta("Error faltal cierra la app");
        // After the error alert the app stays on InfoDomi.
        Assert.IsType<InfoDomi>(Dispositivo.Pagina);
    }

    [Fact]
    public void Datos_bancarios_guardan_banco_cuenta_y_certificado()
    {
        AbrirPerfil(Usuario, "Usuario2024");
        Dispositivo.Tocar("Información Bancaria");
        Dispositivo.EsperarTexto("¿Cuál es el nombre del banco?");
        // Continuar is not on screen until a bank has been chosen.
        Assert.DoesNotContain("Continuar", Dispositivo.Texto());
        Dispositivo.Tocar("btneditarnombrebanca");
        Dispositivo.EsperarTexto("Nequi");
        Dispositivo.Tocar("Nequi");
        Dispositivo.EsperarTexto("¿Número de cuenta?");
        // Continuar with the account never typed: the server refuses it and nothing is stored.
        Dispositivo.Tocar("Continuar");
        Dispositivo.EsperarAlerta("Al actualizar # de cuenta");
        // The refused save stores no account number.
        Assert.Null((string)Servidor.Usuario(Usuario)["CuentaBancaria"]);
        Dispositivo.Escribir("¿Número de cuenta?", "3001234567");
        Dispositivo.Tocar("Continuar");
        Dispositivo.EsperarPagina<CertificadoCuenta>();

        Dispositivo.Tocar("Enviar documentos");
        // Sending without a certificate is refused with an alert.
        Dispositivo.EsperarAlerta("Debes adjuntar el certificado bancario");
        Dispositivo.Archivos.Enqueue(Archivo("certificado.pdf"));
        Dispositivo.Tocar("Seleccionar certificado");
        Dispositivo.EsperarTexto("certificado.pdf");
        Dispositivo.Tocar("btnenviardocumentos");
        Dispositivo.EsperarAlerta("Documentos enviados correctamente");
        Dispositivo.EsperarPagina<Vistas.Inicial.Index>();

        var usuario = Servidor.Usuario(Usuario);
        Assert.Equal(("Nequi", "3001234567"), ((string)usuario["NombreBanco"], (string)usuario["CuentaBancaria"]));
        // Sending the documents sets FechaActualizacionCCuentaB.
        Assert.NotNull((string)usuario["FechaActualizacionCCuentaB"]);
        Assert.Contains(Servidor.Estado()["Documentos"], d => (string)d["Iduser"] == (string)usuario["Id"] && (string)d["Nombre"] == "Certificado cuenta bancaria");
    }

    [Fact]
    public void Cuenta_de_tercero_pide_la_autorizacion_firmada()
    {
        AbrirPerfil(Domiciliario, "Domi2024");
        Dispositivo.Tocar("Información Bancaria");
        // The courier already has an account number stored, so Continuar leads straight to the
        // certificate page without choosing a bank.
        Dispositivo.EsperarTexto("04512345678");
        Dispositivo.Tocar("Continuar");
        Dispositivo.EsperarPagina<CertificadoCuenta>();
        Dispositivo.Tocar("Cuenta de un tercero");
        Dispositivo.Archivos.Enqueue(Archivo("certificado.pdf"));
        Dispositivo.Tocar("Seleccionar certificado");
        Dispositivo.Archivos.Enqueue(Archivo("autorizacion.pdf"));
        Dispositivo.Tocar("Seleccionar autorización");
        Dispositivo.EsperarTexto("autorizacion.pdf");

        // Back to an own account and again to a third party's: the authorization picked before is dropped.
        Dispositivo.Tocar("Cuenta propia");
        Dispositivo.Tocar("Cuenta de un tercero");
        Dispositivo.Tocar("Enviar documentos");
        Dispositivo.EsperarAlerta("Debes adjuntar el documento de autorización firmado");
        Dispositivo.Archivos.Enqueue(Archivo("autorizacion.pdf"));
        Dispositivo.Tocar("Seleccionar autorización");
        Dispositivo.EsperarTexto("autorizacion.pdf");
        Dispositivo.Tocar("btnenviardocumentos");
        Dispositivo.EsperarAlerta("Documentos enviados correctamente");

        var usuario = Servidor.Usuario(Domiciliario);
        // The stamp now differs from the seeded value, so sending updated it.
        Assert.NotEqual("2025-02-01T11:20:00", (string)usuario["FechaActualizacionCCuentaB"]);
        var documentos = Servidor.Estado()["Documentos"].Where(d => (string)d["Iduser"] == (string)usuario["Id"]).Select(d => (string)d["Original"]);
        // Exactly two uploads exist, the certificate and the second authorization, so the
        // authorization picked first was never sent.
        Assert.Equal(new[] { "autorizacion.pdf", "certificado.pdf" }, documentos.OrderBy(n => n));
    }
}

// Stand-in for the EvmeTro app's backend (not the real backend). One in-memory state served under
// every API host name of the app (the host is ignored), over HTTPS on 127.0.0.1:443 with the
// certificate that setup.sh makes. Endpoints read requests as the app sends them and answer in the
// shapes its models read; /_pruebas/* is for tests only.
using System.Globalization;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using Api;
using Microsoft.AspNetCore.Http.Features;

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;

// Paths: configuration keys (environment variables or --Clave=valor), else looked up from the
// program's folder upwards, so both `dotnet run --project stubs/Api` and the built dll find them.
string? Buscar(string relativo)
{
    for (var carpeta = new DirectoryInfo(AppContext.BaseDirectory); carpeta != null; carpeta = carpeta.Parent)
    {
        string ruta = Path.Combine(carpeta.FullName, relativo);
        if (File.Exists(ruta))
        {
            return ruta;
        }
    }
    return null;
}
string certificado = config["Certificado"] ?? Buscar("cert/servidor.pem")
    ?? throw new FileNotFoundException("No hay certificado: ejecute stubs/Api/setup.sh o indique --Certificado=ruta.pem");
string claveCertificado = config["ClaveCertificado"] ?? Path.ChangeExtension(certificado, ".key");
string semilla = config["Semilla"] ?? Buscar("semilla.json") ?? throw new FileNotFoundException("No hay semilla.json");
int puerto = int.Parse(config["Puerto"] ?? "443");

builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.Configure<FormOptions>(o => o.MultipartBodyLengthLimit = long.MaxValue);
builder.WebHost.ConfigureKestrel(k =>
{
    k.Limits.MaxRequestBodySize = null;
    k.Listen(IPAddress.Parse(config["Direccion"] ?? "127.0.0.1"), puerto, o => o.UseHttps(X509Certificate2.CreateFromPemFile(certificado, claveCertificado)));
});

var app = builder.Build();
var E = Estado.Cargar(semilla);
var cerrojo = new SemaphoreSlim(1, 1);

// One request at a time: the state needs no other locking. Each request is logged in one line.
app.Use(async (ctx, siguiente) =>
{
    await cerrojo.WaitAsync();
    try
    {
        await siguiente();
    }
    finally
    {
        cerrojo.Release();
        Console.WriteLine($"[api] {ctx.Request.Method} {ctx.Request.Host}{ctx.Request.Path} -> {ctx.Response.StatusCode}");
    }
});

// ---- Helpers ----

// The signed-in user: Bearer header, else the Token query parameter (sent unescaped by the app).
Usuario? Quien(HttpRequest r)
{
    string? token = null;
    string auth = r.Headers.Authorization.ToString();
    if (auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
    {
        token = auth[7..];
    }
    if (string.IsNullOrWhiteSpace(token))
    {
        token = r.Query["Token"].ToString();
    }
    var u = E.PorId(Tokens.IdDe(token));
    return u is { Bloqueado: false } ? u : null;
}

async Task<JsonElement> Cuerpo(HttpRequest r)
{
    using var lector = new StreamReader(r.Body);
    string texto = await lector.ReadToEndAsync();
    try
    {
        return string.IsNullOrWhiteSpace(texto) ? default : JsonDocument.Parse(texto).RootElement.Clone();
    }
    catch (JsonException)
    {
        return default;
    }
}

// A key of a JSON object, found without regard to case.
JsonElement? Nodo(JsonElement c, string nombre)
{
    if (c.ValueKind == JsonValueKind.Object)
    {
        foreach (var p in c.EnumerateObject())
        {
            if (string.Equals(p.Name, nombre, StringComparison.OrdinalIgnoreCase))
            {
                return p.Value;
            }
        }
    }
    return null;
}

string? Texto(JsonElement c, string nombre)
{
    var n = Nodo(c, nombre);
    return n?.ValueKind switch
    {
        JsonValueKind.String => n.Value.GetString(),
        null or JsonValueKind.Null or JsonValueKind.Undefined => null,
        _ => n.Value.GetRawText()
    };
}

string? Q(HttpRequest r, string clave)
{
    var v = r.Query[clave];
    return v.Count == 0 ? null : v.ToString();
}

int? Entero(string? texto)
{
    return int.TryParse(texto, out int n) ? n : null;
}

// Serialized as the declared type T (a Usuario given as Perfil leaves out what only the server holds).
IResult Json<T>(T datos, int estado = 200)
{
    return Results.Text(JsonSerializer.Serialize(datos, Estado.Json), "application/json; charset=utf-8", null, estado);
}

IResult Resp(bool exito, string mensaje, int estado = 200)
{
    return Json(new { Exito = exito, Mensaje = mensaje }, estado);
}

IResult Prohibido()
{
    return Results.StatusCode(403);
}

bool EsAdmin(Usuario u) => u.Rol == "Administrador";
bool EsRevisor(Usuario u) => u.Rol is "Administrador" or "Verificador";
string? Vacio(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

void Notificar(string iduser, string titulo, string mensaje, string ruta)
{
    int id = E.Notificaciones.Count == 0 ? 1 : E.Notificaciones.Max(n => n.Id) + 1;
    var ahora = DateTime.Now;
    E.Notificaciones.Add(new Notificacion
    {
        Id = id, IdNotificacion = id, Iduser = iduser, UsuarioId = iduser, Titulo = titulo, Mensaje = mensaje,
        FechaCreacion = ahora, FechaEnvio = ahora, FechaRecibido = ahora, RutaDestino = ruta, Tipo = "Informacion",
        Importancia = "Media", PublicoObjetivo = "Usuario"
    });
}

// Endpoints that need a signed-in user: 401 without one.
void Post(string ruta, Func<Usuario, JsonElement, IResult> f)
{
    app.MapPost(ruta, async (HttpRequest r) =>
    {
        var c = await Cuerpo(r);
        return Quien(r) is { } u ? f(u, c) : Results.Unauthorized();
    });
}
void Get(string ruta, Func<Usuario, HttpRequest, IResult> f)
{
    app.MapGet(ruta, (HttpRequest r) => Quien(r) is { } u ? f(u, r) : Results.Unauthorized());
}

// ---- Account ----

app.MapPost("/api/Account/login", async (HttpRequest r) =>
{
    var c = await Cuerpo(r);
    var u = E.PorCorreo(Texto(c, "correo"));
    if (u == null || u.Password != Texto(c, "password"))
    {
        return Json(new { exito = false, token = "", usuario = "", mensaje = "Usuario o contraseña incorrecta" });
    }
    if (!u.CorreoConfirmado || u.Bloqueado)
    {
        return Json(new { exito = false, token = "", usuario = "", mensaje = u.Bloqueado ? "Usuario bloqueado" : "Correo sin confirmar" });
    }
    u.UltimoAcceso = Estado.Ahora();
    return Json(new { exito = true, token = Tokens.Emitir(u), usuario = u.Correo, mensaje = "Bienvenido" });
});

app.MapPost("/api/Account/Register", async (HttpRequest r) =>
{
    var c = await Cuerpo(r);
    string? nombre = Vacio(Texto(c, "NombreCompleto")), celular = Vacio(Texto(c, "Celular")), correo = Vacio(Texto(c, "Email"));
    string? password = Texto(c, "Password"), confirmacion = Texto(c, "ConfirmPassword");
    if (nombre == null || celular == null || correo == null || string.IsNullOrEmpty(password))
    {
        return Resp(false, "Faltan datos obligatorios", 400);
    }
    if (confirmacion != null && confirmacion != password)
    {
        return Resp(false, "Las contraseñas no coinciden");
    }
    if (E.PorCorreo(correo) != null)
    {
        return Resp(false, "El correo ya está registrado");
    }
    var u = new Usuario
    {
        Id = Guid.NewGuid().ToString(), NombreCompleto = nombre, Celular = celular, Correo = correo, Password = password,
        Rol = "Usuario", Estado_Disponibilidad = "", NumeroP = ""
    };
    E.Usuarios.Add(u);
    E.EnviarCodigo("Confirmacion", "Confirma tu correo en EvmeTro", u.Id, u.Correo);
    return Resp(true, "Registro exitoso, te enviamos un código a tu correo");
});

app.MapPost("/api/ValidarCodigoCorreo", async (HttpRequest r) =>
{
    var codigo = E.CodigoVivo("Confirmacion", Texto(await Cuerpo(r), "Codigo"));
    var u = E.PorId(codigo?.Iduser);
    if (codigo == null || u == null)
    {
        return Resp(false, "Código inválido o vencido", 400);
    }
    codigo.Usado = true;
    u.CorreoConfirmado = true;
    return Resp(true, "Correo confirmado correctamente");
});

app.MapPost("/api/ProcesosIni/CorreoRegistro", async (HttpRequest r) =>
{
    var c = await Cuerpo(r);
    var u = E.PorCorreo(Texto(c, "Correo"));
    if (u == null || u.Password != Texto(c, "Contrase") || !u.CorreoConfirmado || u.Bloqueado)
    {
        return Results.Unauthorized();
    }
    u.UltimoAcceso = Estado.Ahora();
    return Json(new { Token = 1, TokenUser = Tokens.Emitir(u) });
});

app.MapPost("/api/RecuperarContra", async (HttpRequest r) =>
{
    var u = E.PorCorreo(Texto(await Cuerpo(r), "correo"));
    if (u == null)
    {
        return Resp(false, "El correo no está registrado", 404);
    }
    E.EnviarCodigo("Recuperacion", "Recupera tu contraseña de EvmeTro", u.Id, u.Correo);
    return Resp(true, "Te enviamos un código a tu correo");
});

app.MapPost("/api/ValidarCodigo", async (HttpRequest r) =>
{
    return E.CodigoVivo("Recuperacion", Texto(await Cuerpo(r), "Codigo")) != null
        ? Resp(true, "Código válido")
        : Resp(false, "Código inválido o vencido", 400);
});

app.MapPost("/api/ProcesosIni/ReestablecerContra", async (HttpRequest r) =>
{
    var c = await Cuerpo(r);
    var codigo = E.CodigoVivo("Recuperacion", Texto(c, "codigo"));
    var u = E.PorId(codigo?.Iduser);
    string? nueva = Texto(c, "nuevaContra");
    if (codigo == null || u == null)
    {
        return Resp(false, "Código inválido o vencido", 400);
    }
    if (string.IsNullOrEmpty(nueva))
    {
        return Resp(false, "La nueva contraseña no puede estar vacía", 400);
    }
    codigo.Usado = true;
    u.Password = nueva;
    return Resp(true, "Contraseña restablecida correctamente");
});

// ---- Profile ----

Get("/api/InscripcionCysalorConsulta/CargarPerfil", (u, r) => Json<Perfil>(u));

Post("/api/ProcesosIni/ActualizaNombre", (u, c) =>
{
    if (Vacio(Texto(c, "inputString")) is not { } nombre)
    {
        return Resp(false, "El nombre no puede estar vacío");
    }
    u.NombreCompleto = nombre;
    return Resp(true, "Nombre actualizado correctamente");
});

Post("/api/ProcesosIni/ActualizaCelular", (u, c) =>
{
    if (Vacio(Texto(c, "inputString")) is not { } celular)
    {
        return Json(false);
    }
    u.Celular = celular;
    return Json(true);
});

Post("/api/ProcesosIni/CambioContra", (u, c) =>
{
    string? nueva = Texto(c, "contraseN");
    if (Texto(c, "contraseA") != u.Password)
    {
        return Resp(false, "La contraseña actual no es correcta");
    }
    if (string.IsNullOrEmpty(nueva))
    {
        return Resp(false, "La nueva contraseña no puede estar vacía");
    }
    if (nueva != Texto(c, "contraseNR"))
    {
        return Resp(false, "Las contraseñas nuevas no coinciden");
    }
    u.Password = nueva;
    return Resp(true, "Contraseña actualizada correctamente");
});

Post("/api/ProcesosIni/CodigoCambioCorreo", (u, c) =>
{
    string? correo = Vacio(Texto(c, "correo"));
    if (correo == null || !correo.Contains('@'))
    {
        return Resp(false, "Correo no válido", 400);
    }
    if (E.PorCorreo(correo) is { } otro && otro != u)
    {
        return Resp(false, "El correo ya está registrado");
    }
    E.EnviarCodigo("CambioCorreo", "Confirma tu nuevo correo en EvmeTro", u.Id, correo);
    return Resp(true, "Te enviamos un código al nuevo correo");
});

Post("/api/ProcesosIni/ActualizaCorreo", (u, c) =>
{
    string? correo = Vacio(Texto(c, "correo"));
    var codigo = E.CodigoVivo("CambioCorreo", Texto(c, "codigoV"));
    if (codigo == null || codigo.Iduser != u.Id || !string.Equals(codigo.Correo, correo, StringComparison.OrdinalIgnoreCase))
    {
        return Resp(false, "Código inválido o vencido", 400);
    }
    if (E.PorCorreo(codigo.Correo) is { } otro && otro != u)
    {
        return Resp(false, "El correo ya está registrado");
    }
    codigo.Usado = true;
    u.Correo = codigo.Correo;
    u.FechaCambioCorreo = Estado.Ahora();
    return Resp(true, "Correo actualizado correctamente");
});

// ---- Sign-up data ----

Post("/api/InscripcionCysalor/ActualizaDatosF", (u, c) =>
{
    string? documento = Vacio(Texto(c, "documento"));
    if (documento == null)
    {
        return Json(false);
    }
    u.Sexo = Texto(c, "genero");
    u.TipoD = Texto(c, "tipoD");
    u.Documento = documento;
    u.Fecha_Nacimiento = Texto(c, "fechaN");
    u.FechaActualizacion = Estado.Ahora();
    return Json(true);
});

Post("/api/InscripcionCysalor/ActualizaDocumentos", (u, c) =>
{
    u.FechaActualizacionDocumentos = Estado.Ahora();
    return Json(true);
});

Post("/api/InscripcionCysalor/ActualizaFotoP", (u, c) =>
{
    var foto = E.Documentos.LastOrDefault(d => d.Iduser == u.Id && d.Nombre == "Foto de perfil");
    if (foto == null)
    {
        return Json(false);
    }
    u.FotoPerfil = foto.Filename;
    u.FechaActualizacionFotoP = Estado.Ahora();
    return Json(true);
});

Post("/api/InscripcionCysalor/ActualizaCiudadPais", (u, c) =>
{
    u.Pais = Texto(c, "Pais");
    u.Ciudad = Texto(c, "Ciudad");
    return Json(true);
});

Post("/api/InscripcionCysalor/ActualizaMedioTransporte", (u, c) =>
{
    u.Medio_transporte = Texto(c, "Mtransporte");
    return Json(true);
});

Get("/api/InscripcionCysalorConsulta/CargaBancos", (u, r) => Json(E.Bancos));

Post("/api/InscripcionCysalor/ActualizaBanco", (u, c) =>
{
    u.NombreBanco = Vacio(Texto(c, "Banco")) ?? u.NombreBanco;
    return Json(Vacio(Texto(c, "Banco")) != null);
});

Post("/api/InscripcionCysalor/ActualizaCuentaBanco", (u, c) =>
{
    u.CuentaBancaria = Vacio(Texto(c, "CuentaBanco")) ?? u.CuentaBancaria;
    return Json(Vacio(Texto(c, "CuentaBanco")) != null);
});

Post("/api/InscripcionCysalor/ActualizaCCuentaB", (u, c) =>
{
    u.FechaActualizacionCCuentaB = Estado.Ahora();
    return Json(true);
});

Post("/api/InscripcionCysalor/InscripcionCompleta", (u, c) =>
{
    u.Estado_Disponibilidad = "Verificando";
    u.Placa = Vacio(Texto(c, "Placa"))?.ToUpperInvariant() ?? u.Placa;
    return Json(true);
});

Post("/api/Direcciones/Dusuario", (u, c) => Json(E.Direcciones.Where(d => d.Iduser == u.Id).ToList()));

Post("/api/Direcciones/AgregarDireccion", (u, c) =>
{
    if (Nodo(c, "direccion") is not { ValueKind: JsonValueKind.Object } nodo)
    {
        return Resp(false, "Dirección no válida", 400);
    }
    var d = nodo.Deserialize<Direccion>(Estado.Json)!;
    d.Id = E.Direcciones.Count == 0 ? 1 : E.Direcciones.Max(x => x.Id) + 1;
    d.Iduser = u.Id;
    E.Direcciones.Add(d);
    return Resp(true, "Dirección agregada correctamente");
});

Post("/api/Direcciones/Gdusuario", (u, c) =>
{
    var d = E.Direcciones.FirstOrDefault(x => x.Id == Entero(Texto(c, "Id")) && x.Iduser == u.Id);
    return d == null ? Results.NotFound() : Json(d);
});

Post("/api/Direcciones/EditarDireccion", (u, c) =>
{
    int i = E.Direcciones.FindIndex(x => x.Id == Entero(Texto(c, "Id")) && x.Iduser == u.Id);
    if (i < 0)
    {
        return Resp(false, "Dirección no encontrada", 404);
    }
    if (Nodo(c, "direccion") is not { ValueKind: JsonValueKind.Object } nodo)
    {
        return Resp(false, "Dirección no válida", 400);
    }
    var d = nodo.Deserialize<Direccion>(Estado.Json)!;
    d.Id = E.Direcciones[i].Id;
    d.Iduser = u.Id;
    E.Direcciones[i] = d;
    return Resp(true, "Dirección actualizada correctamente");
});

Post("/api/Direcciones/EliminarDireccion", (u, c) =>
{
    int quitadas = E.Direcciones.RemoveAll(x => x.Id == Entero(Texto(c, "Id")) && x.Iduser == u.Id);
    return quitadas == 0 ? Resp(false, "Dirección no encontrada", 404) : Resp(true, "Dirección eliminada correctamente");
});

// ---- Uploads ----

app.MapPost("/api/Upload/UploadFile", async (HttpRequest r) =>
{
    if (Quien(r) is not { } u)
    {
        return Results.Unauthorized();
    }
    if (!r.HasFormContentType)
    {
        return Resp(false, "Se esperaba un formulario multipart", 400);
    }
    var form = await r.ReadFormAsync();
    var archivo = form.Files.GetFile("file");
    string? nombre = Vacio(form["Nombre"].ToString());
    if (archivo == null || archivo.Length == 0 || nombre == null)
    {
        return Resp(false, "Faltan el archivo o su nombre", 400);
    }
    using var memoria = new MemoryStream();
    await archivo.CopyToAsync(memoria);
    var anterior = E.Documentos.FirstOrDefault(d => d.Iduser == u.Id && d.Nombre == nombre);
    var doc = new Documento
    {
        Id = anterior?.Id ?? Guid.NewGuid().ToString(), Nombre = nombre, Iduser = u.Id,
        Filename = Guid.NewGuid().ToString("N") + Path.GetExtension(archivo.FileName).ToLowerInvariant(),
        Modificaciones = form["Modificaciones"].ToString(), Original = archivo.FileName, TipoContenido = archivo.ContentType,
        Tamano = (int)memoria.Length, Fecha = Estado.Ahora(), Datos = memoria.ToArray()
    };
    E.Documentos.RemoveAll(d => d.Iduser == u.Id && d.Nombre == nombre);
    E.Documentos.Add(doc);
    return Json(new { Exito = true, Mensaje = "Archivo subido correctamente", doc.Id, doc.Filename });
});

app.MapGet("/Uploads/{filename}", (string filename) =>
{
    var doc = E.Documentos.FirstOrDefault(d => d.Filename == filename);
    return doc == null ? Results.NotFound() : Results.File(doc.Datos, doc.TipoContenido ?? "application/octet-stream");
});

// ---- Notifications ----

Post("/api/Notificaciones/ListadoNotificaciones", (u, c) => Json(E.Notificaciones
    .Where(n => EsAdmin(u) || n.Iduser == u.Id || n.UsuarioId == u.Id || n.PublicoObjetivo == "Todos")
    .OrderByDescending(n => n.FechaCreacion).ToList()));

Post("/api/Notificaciones/ActualizaNotifica", (u, c) =>
{
    if (Vacio(Texto(c, "Titulo")) is not { } titulo)
    {
        return Resp(false, "Falta el título", 400);
    }
    Notificar(u.Id, titulo, Texto(c, "Mensaje") ?? "", Texto(c, "RutaDestino") ?? "");
    var n = E.Notificaciones[^1];
    n.Tipo = Texto(c, "Tipo");
    n.Importancia = Texto(c, "Importancia");
    n.RepetirCada = TimeSpan.TryParse(Texto(c, "Repetir"), CultureInfo.InvariantCulture, out var cada) && cada > TimeSpan.Zero ? cada : null;
    return Resp(true, "Notificación registrada");
});

// ---- Couriers and deliveries ----

Store? StoreDe(int idv) => E.Stores.FirstOrDefault(s => s.idv == idv.ToString());

app.MapPost("/api/SolbeMex/CargarSolicitudesSolbeMex", (HttpRequest r) =>
{
    if (Quien(r) is not { } u)
    {
        return Results.Unauthorized();
    }
    return u.Capacitado_Aprobado ? Json(E.Stores.Where(s => s.iddomicialiario == null && s.Estado == "Pendiente").ToList()) : Prohibido();
});

Get("/api/SolbeMex/CargarSolicitudesSolbeMexAsig", (u, r) => Json(E.Stores.Where(s => s.iddomicialiario == u.Id && s.Estado == "Asignado").ToList()));

Get("/api/SolbeMexDomiAsig/DatosVenta", (u, r) =>
{
    var v = E.Ventas.FirstOrDefault(x => x.id == Entero(Q(r, "idv")));
    if (v == null)
    {
        return Results.NotFound();
    }
    var s = StoreDe(v.id);
    if (!EsRevisor(u) && (!u.Capacitado_Aprobado || (s?.iddomicialiario != null && s.iddomicialiario != u.Id)))
    {
        return Prohibido();
    }
    var d = E.Direcciones.FirstOrDefault(x => x.Id == v.idd);
    string? direccion = d == null ? null : string.Join(" ", new[] { d.Via, d.N == null ? null : "# " + d.N, d.N2 == null ? null : "- " + d.N2, d.Complemento }.Where(x => !string.IsNullOrWhiteSpace(x)));
    return Json(new
    {
        Ventas = v, User = (Perfil?)E.PorCorreo(v.Username), Barrio = d?.Barrio, Direccion = direccion, Departamento = d?.Departamento,
        DataAdd = d?.Datos_adicionales, TelefonoAdd = d?.Telefono, ListaVentas = v.ListaVentas, Store = s
    });
});

Get("/api/SolbeMex/AsignarDomi", (u, r) =>
{
    var s = E.Stores.FirstOrDefault(x => x.id == Entero(Q(r, "Idstore")));
    if (s == null)
    {
        return Results.NotFound();
    }
    if (!u.Capacitado_Aprobado)
    {
        return Prohibido();
    }
    if (s.iddomicialiario != null || s.Estado != "Pendiente")
    {
        return Json(false);
    }
    s.iddomicialiario = u.Id;
    s.Estado = "Asignado";
    s.FechaAsignado = Estado.Ahora();
    if (E.Ventas.FirstOrDefault(v => v.id.ToString() == s.idv) is { } venta)
    {
        venta.Domiciliario = u.Id;
        venta.Estado = "Asignado";
        if (E.PorCorreo(venta.Username) is { } comprador)
        {
            Notificar(comprador.Id, "Domiciliario asignado", $"{u.NombreCompleto} llevará tu pedido {venta.id}.", "//Cysalor/Domicilios");
        }
    }
    return Json(true);
});

Get("/api/SolbeMexEntrega/NotificarLlegada", (u, r) =>
{
    var v = E.Ventas.FirstOrDefault(x => x.id == Entero(Q(r, "Idv")));
    if (v == null)
    {
        return Results.NotFound();
    }
    if (StoreDe(v.id)?.iddomicialiario != u.Id)
    {
        return Prohibido();
    }
    v.Llegada_Punto_E = true;
    if (E.PorCorreo(v.Username) is { } comprador)
    {
        Notificar(comprador.Id, "Tu domiciliario llegó", $"{u.NombreCompleto} está en el punto de entrega del pedido {v.id}.", "//Cysalor/Domicilios");
    }
    return Json(true);
});

Get("/api/SolbeMexDomiAsig/CargaEstado", (u, r) =>
{
    var linea = E.Ventas.SelectMany(v => v.ListaVentas).FirstOrDefault(l => l.id == Entero(Q(r, "idlv")));
    return linea == null ? Results.NotFound() : Json(linea);
});

Get("/api/SolbeMexEntrega/CargarEstadoStore", (u, r) =>
{
    var s = E.Stores.FirstOrDefault(x => x.id == Entero(Q(r, "IdStore")));
    return s == null ? Results.NotFound() : Json(s);
});

Get("/api/SolbeMexCysalor/ComentarioEntrega", (u, r) =>
{
    var v = E.Ventas.FirstOrDefault(x => x.id == Entero(Q(r, "Idv")));
    if (v == null)
    {
        return Results.NotFound();
    }
    var s = StoreDe(v.id);
    if (s?.iddomicialiario != u.Id)
    {
        return Prohibido();
    }
    if (v.ProductoEntregado)
    {
        return Json(false);
    }
    string ahora = Estado.Ahora();
    v.ComentariosEntrega = Q(r, "Comentario");
    v.ComprobanteEntrega = Q(r, "ComprobanteEntrega");
    v.ProductoEntregado = true;
    v.FechaEntrega = ahora;
    v.Estado = "Entregado";
    foreach (var linea in v.ListaVentas)
    {
        linea.Entregado = true;
        linea.Fechaentrega = ahora;
    }
    s.Estado = "Entregado";
    s.FechaEntregado = ahora;
    u.TotalEntregas++;
    if (E.PorCorreo(v.Username) is { } comprador)
    {
        Notificar(comprador.Id, "Pedido entregado", $"Tu pedido {v.id} fue entregado.", "//Cysalor/Domicilios");
    }
    return Json(true);
});

Get("/api/GesDomi/CargarHSolicitudesSolbeMex", (u, r) => Json(E.Stores.Where(s => s.iddomicialiario == u.Id).ToList()));

Get("/api/Carnet/FotoCarnet", (u, r) => Json(u.FotoPerfil ?? ""));

// ---- Administration ----

Post("/api/Admin/CargarSolicitudesDomi", (u, c) => !EsRevisor(u) ? Prohibido() : Json(E.Usuarios
    .Where(x => x.Estado_Disponibilidad == "Verificando")
    .Select(x => new { x.Id, Nombre = x.NombreCompleto, Imagen = x.FotoPerfil == null ? "" : "https://api.example/Uploads/" + x.FotoPerfil })
    .ToList()));

Post("/api/Admin/CargarSolicitudDomi", (u, c) =>
{
    if (!EsRevisor(u))
    {
        return Prohibido();
    }
    var x = E.PorId(Texto(c, "Id"));
    return x == null ? Results.NotFound() : Json(new { Dperfil = (Perfil)x, DocumentosDs = E.Documentos.Where(d => d.Iduser == x.Id)
        .Select(d => new { d.Id, d.Nombre, Filename = "https://api.example/Uploads/" + d.Filename, d.Iduser, d.Modificaciones }).ToList() });
});

Post("/api/Admin/ActivarDomi", (u, c) =>
{
    if (!EsRevisor(u))
    {
        return Prohibido();
    }
    if (E.PorId(Texto(c, "Id")) is not { } x)
    {
        return Results.NotFound();
    }
    x.Capacitado_Aprobado = true;
    x.Estado_Disponibilidad = "Aprobado";
    Notificar(x.Id, "Solicitud aprobada", "Tu inscripción como domiciliario fue aprobada.", "//Inicio");
    return Json(true);
});

foreach (string nombre in new[] { "Talterix", "Sylara" })
{
    Post("/api/Admin/InfoSuscripcion" + nombre, (u, c) => EsAdmin(u) ? Json(E.Suscripciones[nombre]) : Prohibido());
    Post("/api/Admin/ActualizarSus" + nombre, (u, c) =>
    {
        if (!EsAdmin(u))
        {
            return Prohibido();
        }
        var s = E.Suscripciones[nombre];
        if (Vacio(Texto(c, "Id")) is { } id && id != s.Id)
        {
            return Results.NotFound();
        }
        if (!DateTime.TryParse(Texto(c, "FechaCorte"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var corte) || Vacio(Texto(c, "Precio")) is not { } precio)
        {
            return Json(false, 400);
        }
        s.FechaCorte = corte;
        s.Precio = precio;
        return Json(true);
    });
}

// ---- Transport ----

JsonObject? Vehiculo(string? placa) => E.Vehiculos.FirstOrDefault(v => string.Equals(v["Vehiculos"]?["Placa"]?.ToString(), placa?.Trim(), StringComparison.OrdinalIgnoreCase));

Get("/api/Empresas/CargarEmpresas", (u, r) => Json(E.Empresas));

Get("/api/Consulta/ConsultarVehiculo", (u, r) =>
{
    string? documento = Vacio(Q(r, "DocumentoP"));
    var v = Vehiculo(Q(r, "Placa"));
    bool suyo = documento != null && v != null && (v["Propietarios"]?["Documento"]?.ToString() == documento
        || (v["Conductores"]?.AsArray() ?? []).Any(x => x?["Documento"]?.ToString() == documento));
    return suyo ? Json(v) : Results.NotFound();
});

// Updates address, mobile and e-mail of a driver (Conductores) or owner (Propietarios), by id.
IResult ActualizaPersona(HttpRequest r, string clave, Func<JsonObject, IEnumerable<JsonNode?>> personas)
{
    var encontradas = E.Vehiculos.SelectMany(personas).OfType<JsonObject>().Where(p => p["id"]?.ToString() == Q(r, clave)).ToList();
    foreach (var p in encontradas)
    {
        p["Dirección"] = Q(r, "Direccion");
        p["Celular"] = Q(r, "Celular");
        p["Correo"] = Q(r, "Correo");
    }
    return encontradas.Count == 0 ? Results.NotFound() : Json(true);
}
Get("/api/ProcesosIni/ActualizaDBConductor", (u, r) => ActualizaPersona(r, "Idc", v => v["Conductores"]?.AsArray() ?? []));
Get("/api/ProcesosIni/ActualizaDBPropietario", (u, r) => ActualizaPersona(r, "Idp", v => [v["Propietarios"]]));

Get("/api/Consulta/CodAsingarVehiculo", (u, r) =>
{
    if (Vehiculo(Q(r, "Placa")) is not { } v)
    {
        return Results.NotFound();
    }
    string placa = v["Vehiculos"]!["Placa"]!.ToString();
    string para = Vacio(v["Propietarios"]?["Correo"]?.ToString()) ?? u.Correo;
    return Json(int.Parse(E.EnviarCodigo("Placa", "Código para vincular la placa " + placa, u.Id, para)));
});

Get("/api/Consultas/AsingarVehiculo", (u, r) =>
{
    if (Vehiculo(Q(r, "Placa")) is not { } v)
    {
        return Results.NotFound();
    }
    if (Vacio(v["Asignado"]?.ToString()) is { } asignado && asignado != u.Id)
    {
        return Json(false);
    }
    v["Asignado"] = u.Id;
    u.Placa = v["Vehiculos"]!["Placa"]!.ToString();
    return Json(true);
});

Get("/api/ProcesosCon/ConsultarNumeroP", (u, r) => Json(u.NumeroP ?? ""));

Get("/api/ProcesosIni/ActualizarNumeroP", (u, r) =>
{
    if (Vacio(Q(r, "NumeroP")) is not { } numero)
    {
        return Json(false);
    }
    u.NumeroP = numero;
    return Json(true);
});

// ---- For tests only ----

app.MapGet("/_pruebas/correos", () => Json(E.Correos));
app.MapGet("/_pruebas/estado", () => Json(E));
app.MapPost("/_pruebas/reiniciar", () =>
{
    E = Estado.Cargar(semilla);
    return Json(true);
});
// Patches fields of the user given by Correo: {"Correo": "...", "Campo": valor, ...}.
app.MapPost("/_pruebas/usuario", async (HttpRequest r) =>
{
    var c = await Cuerpo(r);
    int i = E.Usuarios.FindIndex(u => u == E.PorCorreo(Texto(c, "Correo")));
    if (i < 0)
    {
        return Results.NotFound();
    }
    var objeto = JsonSerializer.SerializeToNode(E.Usuarios[i], Estado.Json)!.AsObject();
    foreach (var p in c.EnumerateObject().Where(p => !string.Equals(p.Name, "Correo", StringComparison.OrdinalIgnoreCase)))
    {
        string clave = objeto.Select(k => k.Key).FirstOrDefault(k => string.Equals(k, p.Name, StringComparison.OrdinalIgnoreCase)) ?? p.Name;
        objeto[clave] = JsonNode.Parse(p.Value.GetRawText());
    }
    try
    {
        E.Usuarios[i] = objeto.Deserialize<Usuario>(Estado.Json)!;
    }
    catch (JsonException ex)
    {
        return Results.BadRequest(ex.Message);
    }
    return Json(E.Usuarios[i]);
});

app.Lifetime.ApplicationStarted.Register(() =>
    Console.WriteLine($"[api] escuchando en https://127.0.0.1:{puerto} (certificado {certificado}, semilla {semilla})"));
app.Run();

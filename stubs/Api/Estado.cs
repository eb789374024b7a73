// Stand-in for the EvmeTro app's backend (not the real backend): the in-memory state, its records
// (named and shaped as the app's models read them) and the JWT-shaped tokens.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Api
{
    /// <summary>
    /// The profile as the app's Dperfil reads it.
    /// </summary>
    public class Perfil
    {
        public string Id { get; set; }
        public bool UsarGoogleAuthenticator { get; set; }
        public string? NombreCompleto { get; set; }
        public string? Fecha_Nacimiento { get; set; }
        public string? FechaActualizacion { get; set; }
        public string? FechaActualizacionDocumentos { get; set; }
        public string? FechaActualizacionFotoP { get; set; }
        public string? FechaCambioCorreo { get; set; }
        public string? FechaActualizacionCCuentaB { get; set; }
        public string? TipoD { get; set; }
        public string? Documento { get; set; }
        public string Correo { get; set; }
        public string? Direccion { get; set; }
        public string? Sexo { get; set; }
        public string? Ciudad { get; set; }
        public string? Pais { get; set; }
        public string? Estado_Disponibilidad { get; set; }
        public bool Capacitado_Aprobado { get; set; }
        public bool Bloqueado { get; set; }
        public string? Celular { get; set; }
        public string? Placa { get; set; }
        public string? NumeroP { get; set; }
        public bool Aliado { get; set; }
        public string? UltimoAcceso { get; set; }
        public string? Medio_transporte { get; set; }
        public string? Rol { get; set; }
        public string? CuentaBancaria { get; set; }
        public string? NombreBanco { get; set; }
        public int TotalEntregas { get; set; }
        public int TotalNentregas { get; set; }
        public string? FotoPerfil { get; set; }
    }

    /// <summary>
    /// A user: the profile plus what only the server holds.
    /// </summary>
    public class Usuario : Perfil
    {
        public string Password { get; set; }
        public bool CorreoConfirmado { get; set; }
    }

    /// <summary>
    /// An uploaded document (the app's DocumentosD); the bytes stay out of the JSON.
    /// </summary>
    public class Documento
    {
        public string Id { get; set; }
        public string Nombre { get; set; }
        public string Filename { get; set; }
        public string Iduser { get; set; }
        public string? Modificaciones { get; set; }
        public string? Original { get; set; }
        public string? TipoContenido { get; set; }
        public int Tamano { get; set; }
        public string? Fecha { get; set; }
        [JsonIgnore]
        public byte[] Datos { get; set; } = [];
        /// <summary>
        /// Only in the seed: the file's bytes, moved into Datos on load.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Base64 { get; set; }
    }

    public class Direccion
    {
        public int Id { get; set; }
        public string? Iduser { get; set; }
        public string? Nombre { get; set; }
        public string? NombreContacto { get; set; }
        public string? Departamento { get; set; }
        public string? Ciudad { get; set; }
        public string? Barrio { get; set; }
        public string? Via { get; set; }
        public string? N { get; set; }
        public string? N2 { get; set; }
        public string? Complemento { get; set; }
        public string? Datos_adicionales { get; set; }
        public string? Telefono { get; set; }
    }

    /// <summary>
    /// One record with the fields of both Notificaciones and NotificacionUsuarios, since the app
    /// reads the same list as either.
    /// </summary>
    public class Notificacion
    {
        public int Id { get; set; }
        public int IdNotificacion { get; set; }
        public string? Iduser { get; set; }
        public string? UsuarioId { get; set; }
        public string? Titulo { get; set; }
        public string? Mensaje { get; set; }
        public DateTime FechaCreacion { get; set; }
        public DateTime? FechaEnvio { get; set; }
        public DateTime FechaRecibido { get; set; }
        public DateTime? FechaLectura { get; set; }
        public string? RutaDestino { get; set; }
        public string? Tipo { get; set; }
        public string? Importancia { get; set; }
        public TimeSpan? RepetirCada { get; set; }
        public string? PublicoObjetivo { get; set; }
        public bool Vista { get; set; }
        public bool Leida { get; set; }
    }

    public class Banco
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
    }

    public class Suscripcion
    {
        public string Id { get; set; }
        public DateTime FechaCorte { get; set; }
        public string Precio { get; set; }
    }

    /// <summary>
    /// A delivery request (the app's SolbeMexs and HsolbeMexs); idv is the sale's id.
    /// </summary>
    public class Store
    {
        public int id { get; set; }
        public string idv { get; set; }
        public string? iddomicialiario { get; set; }
        public string Estado { get; set; }
        public string? Ciudad { get; set; }
        public string? FechaCreado { get; set; }
        public string? FechaAsignado { get; set; }
        public string? FechaEntregado { get; set; }
    }

    /// <summary>
    /// A sale (the app's Ventas) with its line items; Username is the buyer's e-mail and idd the
    /// id of the delivery address.
    /// </summary>
    public class Venta
    {
        public int id { get; set; }
        public DateTime DiaVenta { get; set; }
        public DateTime FechaPagoPedido { get; set; }
        public string? FechaRecibidoDespacho { get; set; }
        public string? FechaEntrega { get; set; }
        public string? FechaEntregaCliente { get; set; }
        public int Subtotal { get; set; }
        public int Iva { get; set; }
        public int Total { get; set; }
        public string? Username { get; set; }
        public string? Estado { get; set; }
        public string? Opinion { get; set; }
        public int idd { get; set; }
        public int idds { get; set; }
        public int idmp { get; set; }
        public string? idrecolecto { get; set; }
        public string? ComprobantePago { get; set; }
        public bool ProductoEntregado { get; set; }
        public int PrecioEnvio { get; set; }
        public string? Domiciliario { get; set; }
        public bool Reclamo_activo { get; set; }
        public bool Llegada_Punto_E { get; set; }
        public string? Motivo_reclamo { get; set; }
        public string? Respuesta_reclamo { get; set; }
        public string? Comentarios_Opinion { get; set; }
        public string? Saldo { get; set; }
        public string? ComprobanteEntrega { get; set; }
        public string? ComentariosEntrega { get; set; }
        public List<LineaVenta> ListaVentas { get; set; } = [];
    }

    public class LineaVenta
    {
        public int id { get; set; }
        public int VentaId { get; set; }
        public int ProductoId { get; set; }
        public string? NombreP { get; set; }
        public string? UbicacionR { get; set; }
        public string? Mapa { get; set; }
        public string? Filename { get; set; }
        public int Cantidad { get; set; }
        public bool Entregado { get; set; }
        public string? Fechaentrega { get; set; }
        public bool EntregadoCysalor { get; set; }
        public string? FechaEntregaCysalor { get; set; }
        public bool ReclamoActivo { get; set; }
        public string? FechaIniReclamo { get; set; }
        public string? FechaFinReclamo { get; set; }
        public string? Motivo_reclamo { get; set; }
        public string? Respuesta_reclamo { get; set; }
        public bool Cancelado { get; set; }
        public string? idrecolector { get; set; }
        public string? idrecolectorentrega { get; set; }
        public bool Calificado { get; set; }
        public float Total { get; set; }
    }

    /// <summary>
    /// A mail in the outbox.
    /// </summary>
    public class Correo
    {
        public string Para { get; set; }
        public string Tipo { get; set; }
        public string Asunto { get; set; }
        public string Codigo { get; set; }
        public string Fecha { get; set; }
    }

    /// <summary>
    /// A code sent by mail. Tipo: Confirmacion, Recuperacion, CambioCorreo or Placa.
    /// </summary>
    public class Codigo
    {
        public string Valor { get; set; }
        public string Tipo { get; set; }
        public string Iduser { get; set; }
        public string Correo { get; set; }
        public DateTime Expira { get; set; }
        public bool Usado { get; set; }
    }

    /// <summary>
    /// The whole state. Companies and vehicles are kept as the JSON the app reads
    /// (ModeloVehiculo: Asignado, Vehiculos, Tecno_Mecanica, Preventivas, Propietarios,
    /// Conductores, Fuecs), since the server only looks up a few of their fields.
    /// </summary>
    public class Estado
    {
        public List<Usuario> Usuarios { get; set; } = [];
        public List<Documento> Documentos { get; set; } = [];
        public List<Direccion> Direcciones { get; set; } = [];
        public List<Notificacion> Notificaciones { get; set; } = [];
        public List<Banco> Bancos { get; set; } = [];
        public List<JsonObject> Empresas { get; set; } = [];
        public List<JsonObject> Vehiculos { get; set; } = [];
        public Dictionary<string, Suscripcion> Suscripciones { get; set; } = [];
        public List<Store> Stores { get; set; } = [];
        public List<Venta> Ventas { get; set; } = [];
        public List<Codigo> Codigos { get; set; } = [];
        public List<Correo> Correos { get; set; } = [];

        public static readonly JsonSerializerOptions Json = new()
        {
            PropertyNamingPolicy = null,
            PropertyNameCaseInsensitive = true,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            WriteIndented = false
        };

        public static Estado Cargar(string ruta)
        {
            var estado = JsonSerializer.Deserialize<Estado>(File.ReadAllText(ruta), Json)!;
            estado.Suscripciones = new(estado.Suscripciones, StringComparer.OrdinalIgnoreCase);
            foreach (var d in estado.Documentos.Where(d => d.Base64 != null))
            {
                d.Datos = Convert.FromBase64String(d.Base64!);
                d.Tamano = d.Datos.Length;
                d.Base64 = null;
            }
            return estado;
        }

        public Usuario? PorCorreo(string? correo)
        {
            return Usuarios.FirstOrDefault(u => string.Equals(u.Correo, correo?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public Usuario? PorId(string? id)
        {
            return Usuarios.FirstOrDefault(u => u.Id == id);
        }

        /// <summary>
        /// Puts a mail with a fresh code in the outbox and prints it.
        /// </summary>
        public string EnviarCodigo(string tipo, string asunto, string iduser, string para)
        {
            string valor;
            do
            {
                valor = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            }
            while (Codigos.Any(c => c.Valor == valor && !c.Usado));
            Codigos.Add(new Codigo { Valor = valor, Tipo = tipo, Iduser = iduser, Correo = para, Expira = DateTime.Now.AddMinutes(30) });
            Correos.Add(new Correo { Para = para, Tipo = tipo, Asunto = asunto, Codigo = valor, Fecha = Ahora() });
            Console.WriteLine($"[correo] to: {para} asunto: {asunto} codigo: {valor}");
            return valor;
        }

        /// <summary>
        /// The live (unused, unexpired) code of that type, if any.
        /// </summary>
        public Codigo? CodigoVivo(string tipo, string? valor)
        {
            return Codigos.LastOrDefault(c => c.Tipo == tipo && c.Valor == valor?.Trim() && !c.Usado && c.Expira > DateTime.Now);
        }

        public static string Ahora()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        }
    }

    /// <summary>
    /// JWT-shaped tokens: base64url header.payload.signature (HMAC-SHA256), payload with sub (the
    /// user's id) and exp in Unix seconds, as App.TokenExpirado reads it.
    /// </summary>
    public static class Tokens
    {
        public static byte[] Clave = Encoding.UTF8.GetBytes("evmetro-backend-stand-in");
        public static TimeSpan Vida = TimeSpan.FromHours(8);

        static string B64(byte[] datos)
        {
            return Convert.ToBase64String(datos).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        static byte[] DeB64(string texto)
        {
            texto = texto.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(texto.PadRight(texto.Length + (4 - texto.Length % 4) % 4, '='));
        }

        public static string Emitir(Usuario u)
        {
            var ahora = DateTimeOffset.UtcNow;
            string cabecera = B64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
            string carga = B64(JsonSerializer.SerializeToUtf8Bytes(new
            {
                sub = u.Id,
                email = u.Correo,
                rol = u.Rol,
                iat = ahora.ToUnixTimeSeconds(),
                exp = ahora.Add(Vida).ToUnixTimeSeconds(),
                jti = Guid.NewGuid().ToString("N")
            }));
            return cabecera + "." + carga + "." + B64(HMACSHA256.HashData(Clave, Encoding.ASCII.GetBytes(cabecera + "." + carga)));
        }

        /// <summary>
        /// The user id of a well-signed, unexpired token; null otherwise.
        /// </summary>
        public static string? IdDe(string? token)
        {
            try
            {
                var partes = (token ?? "").Trim().Split('.');
                if (partes.Length != 3)
                {
                    return null;
                }
                var firma = HMACSHA256.HashData(Clave, Encoding.ASCII.GetBytes(partes[0] + "." + partes[1]));
                if (!CryptographicOperations.FixedTimeEquals(firma, DeB64(partes[2])))
                {
                    return null;
                }
                var carga = JsonDocument.Parse(DeB64(partes[1])).RootElement;
                if (DateTimeOffset.FromUnixTimeSeconds(carga.GetProperty("exp").GetInt64()) <= DateTimeOffset.UtcNow)
                {
                    return null;
                }
                return carga.GetProperty("sub").GetString();
            }
            catch
            {
                return null;
            }
        }
    }
}

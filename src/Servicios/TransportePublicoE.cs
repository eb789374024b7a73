/*
 * Client for a transport-management web API, plus date helpers for validity periods. Each request
 * builds its own HttpClient and passes the token and other values as escaped query parameters
 * through Param. Load calls return deserialized records. Update and link calls return the server's
 * bool or int, falling back to false or 0 when the status check fails. CargarEmpresas and
 * CargarVehiculo keep their last parsed result in instance fields. No call catches network
 * exceptions, so they reach the caller. The two date methods share one borrow scheme over days,
 * months and years. The nested classes are the JSON shapes for companies and for a vehicle with
 * its related records.
 */
using Newtonsoft.Json;
using System.Net;
using System.Net.Http.Headers;
namespace EvmeTro.Servicios
{
    public class TransportePublicoE
    {
        /// <summary>
        /// Last company list received with status 200. It is kept between calls, so a later failed
        /// load returns this older list, or null if no load has ever succeeded.
        /// </summary>
        List<Empresas> empresas;
        /// <summary>
        /// Last vehicle parsed from a 200 response; CargarVehiculo does not return it after a
        /// non-200 reply, even though it stays set.
        /// </summary>
        ModeloVehiculo vehiculo;
        /// <summary>
        /// Percent-encodes a query value and turns null into an empty value. For example, "ABC 123"
        /// becomes "ABC%20123" and "#" becomes "%23", so spaces and reserved characters cannot
        /// split the query.
        /// </summary>
        private static string Param(string valor)
        {
            return Uri.EscapeDataString(valor ?? "");
        }
        /// <summary>
        /// Only an exact 200 replaces the field; any other status, including other 2xx codes,
        /// leaves it as it was. Exceptions from SendAsync or from the JSON parse reach the caller.
        /// </summary>
        public async Task<List<Empresas>> CargarEmpresas(string Token)
        {
            string url = "https://api.transportes.example/api/Empresas/CargarEmpresas?Token=" + Param(Token) + "";
            HttpRequestMessage solicitud = new HttpRequestMessage();
            solicitud.Method = HttpMethod.Get;
            solicitud.RequestUri = new Uri(url);
            solicitud.Headers.Add("Accept", "application/json");
            HttpClient cliente = new HttpClient();
            HttpResponseMessage respuesta = await cliente.SendAsync(solicitud);
            if (respuesta.StatusCode == HttpStatusCode.OK)
            {
                var respuestaJsonString = await respuesta.Content.ReadAsStringAsync();
                var respuestaJson = JsonConvert.DeserializeObject<List<Empresas>>(respuestaJsonString);
                empresas = respuestaJson;
            }
            return empresas;
        }
        /// <summary>
        /// Loads a vehicle record by plate and document. A non-200 response returns null.
        /// </summary>
        public async Task<ModeloVehiculo> CargarVehiculo(string Token, string Placa, string DocumentoP)
        {
            // All three values go through Param, so a null plate or document is sent as an empty
            // parameter rather than throwing.
            string url = "https://api.transportes.example/api/Consulta/ConsultarVehiculo?Token=" + Param(Token) + "&Placa=" + Param(Placa) + "&DocumentoP=" + Param(DocumentoP) + "";
            HttpRequestMessage solicitud = new HttpRequestMessage();
            solicitud.Method = HttpMethod.Get;
            solicitud.RequestUri = new Uri(url);
            solicitud.Headers.Add("Accept", "application/json");
            HttpClient cliente = new HttpClient();
            HttpResponseMessage respuesta = await cliente.SendAsync(solicitud);
            if (respuesta.StatusCode == HttpStatusCode.OK)
            {
                var respuestaJsonString = await respuesta.Content.ReadAsStringAsync();
                var respuestaJson = JsonConvert.DeserializeObject<ModeloVehiculo>(respuestaJsonString);
                vehiculo = respuestaJson;
            }
            // Re-tests the status so that a non-200 reply yields null instead of a vehicle kept
            // from an earlier call.
            return respuesta.StatusCode == HttpStatusCode.OK ? vehiculo : null;
        }
        /// <summary>
        /// Sends the update as GET query parameters and returns the bool that the server serializes
        /// in its body; any status other than exactly 200 gives false.
        /// </summary>
        public async Task<bool> ActualizarDConductor(string Token, string Idc, string Direccion, string Celular, string Correo)
        {
            var Resultado = false;
            // Each # is replaced with N° before escaping, so "Cra 7 # 12-30" is sent as "Cra 7 N°
            // 12-30". Direccion must not be null, because Replace is called on it directly.
            string di = Direccion.Replace("#", "N°");
            string url = "https://api.transportes.example/api/ProcesosIni/ActualizaDBConductor?Token=" + Param(Token) + "&Idc=" + Param(Idc) + "&Direccion=" + Param(di) + "&Celular=" + Param(Celular) + "&Correo=" + Param(Correo) + "";
            HttpRequestMessage solicitud = new HttpRequestMessage();
            solicitud.Method = HttpMethod.Get;
            solicitud.RequestUri = new Uri(url);
            solicitud.Headers.Add("Accept", "application/json");
            HttpClient cliente = new HttpClient();
            HttpResponseMessage respuesta = await cliente.SendAsync(solicitud);
            if (respuesta.StatusCode == HttpStatusCode.OK)
            {
                string responseString = await respuesta.Content.ReadAsStringAsync();
                Resultado = JsonConvert.DeserializeObject<bool>(responseString);
            }

            return Resultado;
        }
        /// <summary>
        /// Same flow as ActualizarDConductor, but it calls the owner endpoint with Idp in place of
        /// Idc.
        /// </summary>
        public async Task<bool> ActualizarDPropietario(string Token, string Idp, string Direccion, string Celular, string Correo)
        {
            var Resultado = false;
            string di = Direccion.Replace("#", "N°");
            string url = "https://api.transportes.example/api/ProcesosIni/ActualizaDBPropietario?Token=" + Param(Token) + "&Idp=" + Param(Idp) + "&Direccion=" + Param(di) + "&Celular=" + Param(Celular) + "&Correo=" + Param(Correo) + "";
            HttpRequestMessage solicitud = new HttpRequestMessage();
            solicitud.Method = HttpMethod.Get;
            solicitud.RequestUri = new Uri(url);
            solicitud.Headers.Add("Accept", "application/json");
            HttpClient cliente = new HttpClient();
            HttpResponseMessage respuesta = await cliente.SendAsync(solicitud);
            if (respuesta.StatusCode == HttpStatusCode.OK)
            {
                string responseString = await respuesta.Content.ReadAsStringAsync();
                Resultado = JsonConvert.DeserializeObject<bool>(responseString);
            }

            return Resultado;
        }
        /// <summary>
        /// Returns the int from the body on any 2xx status and 0 otherwise. The BaseAddress does
        /// not change the request, because GetAsync receives the same absolute URL.
        /// </summary>
        public async Task<int> Codvincularplaca(string Token, string Placa)
        {
            int resul = 0;
            string URL = "https://api.transportes.example/api/Consulta/CodAsingarVehiculo?Token=" + Param(Token) + "&Placa=" + Param(Placa) + "";
            var client = new HttpClient { BaseAddress = new Uri(URL) };
            HttpResponseMessage respuesta = await client.GetAsync(URL);
            if (respuesta.IsSuccessStatusCode)
            {
                string responseString = respuesta.Content.ReadAsStringAsync().Result;
                resul = JsonConvert.DeserializeObject<int>(responseString);
            }
            return resul;
        }
        /// <summary>
        /// Returns the server's bool on any 2xx status and false otherwise; like Codvincularplaca,
        /// it checks IsSuccessStatusCode rather than exactly 200.
        /// </summary>
        public async Task<bool> Vincularplaca(string Token, string Placa)
        {
            bool resul = false;
            string URL = "https://api.transportes.example/api/Consultas/AsingarVehiculo?Token=" + Param(Token) + "&Placa=" + Param(Placa) + "";
            var client = new HttpClient { BaseAddress = new Uri(URL) };
            HttpResponseMessage respuesta = await client.GetAsync(URL);
            if (respuesta.IsSuccessStatusCode)
            {
                string responseString = respuesta.Content.ReadAsStringAsync().Result;

                resul = JsonConvert.DeserializeObject<bool>(responseString);
            }
            return resul;
        }
        /// <summary>
        /// Whole years between two dates given in either order, formatted as "N Año(s)". A year is
        /// taken off when the later date has not yet reached the earlier date's month and day.
        /// </summary>
        public string DateDifferenceAño(DateTime pFechaUno, DateTime pFechaDos)
        {
            try
            {
                // Days per month, with February as -1 and resolved from the start date's leap
                // year. In this method any resulting nonzero value only acts as a borrow flag.
                int[] diasMes = { 31, -1, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
                DateTime FechaInicio;
                DateTime FechaFinal;

                // Orders the dates so that FechaInicio is the earlier one, which makes the result
                // independent of argument order.
                if (pFechaUno > pFechaDos)
                {
                    FechaInicio = pFechaDos;
                    FechaFinal = pFechaUno;
                }
                else
                {
                    FechaInicio = pFechaUno;
                    FechaFinal = pFechaDos;
                }
                int Nagnos = 0;
                // A day borrow happens when the start day is greater than the end day.
                if (FechaInicio.Day > FechaFinal.Day)
                {
                    Nagnos = diasMes[FechaInicio.Month - 1];
                }
                if (Nagnos == -1)
                {
                    if (DateTime.IsLeapYear(FechaInicio.Year))
                    {
                        Nagnos = 29;
                    }
                    else
                    {
                        Nagnos = 28;
                    }
                }
                // Collapses the looked-up month length into a borrow of 1.
                if (Nagnos != 0)
                {
                    Nagnos = 1;
                }
                // Borrows a year when the start month plus any day borrow is past the end month.
                // For 2020-03-15 to 2024-03-10 there is a day borrow, 3+1 > 3 gives a year borrow,
                // and 2024-2021 = 3 Año(s); for 2020-03-10 to 2024-03-15 the result is 4.
                if (FechaInicio.Month + Nagnos > FechaFinal.Month)
                {
                    Nagnos = 1;
                }
                else
                {
                    Nagnos = 0;
                }
                Nagnos = (FechaFinal.Year - (FechaInicio.Year + Nagnos));
                return Nagnos.ToString() + " Año(s)";
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Years, months and days between two dates, plus a status word: VIGENTE when pFechaUno is
        /// later than pFechaDos, and VENCIDO when it is earlier or equal. The difference itself is
        /// the same in either order.
        /// </summary>
        public string DateDifference(DateTime pFechaUno, DateTime pFechaDos)
        {
            try
            {
                int[] diasMes = { 31, -1, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
                DateTime FechaInicio;
                DateTime FechaFinal;
                int Ndias, Nmeses;
                string NVigencia = "";

                if (pFechaUno > pFechaDos)
                {
                    NVigencia = "VIGENTE";
                    FechaInicio = pFechaDos;
                    FechaFinal = pFechaUno;
                }
                else
                {
                    NVigencia = "VENCIDO";
                    FechaInicio = pFechaUno;
                    FechaFinal = pFechaDos;
                }
                int Nagnos = 0;
                // The borrowed day count is the length of the start date's month, not the length
                // of the month before the end date.
                if (FechaInicio.Day > FechaFinal.Day)
                {
                    Nagnos = diasMes[FechaInicio.Month - 1];
                }
                if (Nagnos == -1)
                {
                    // February takes its length from the start year, so a start of 2024-02-20
                    // borrows 29 days and a start of 2023-02-20 borrows 28.
                    if (DateTime.IsLeapYear(FechaInicio.Year))
                    {
                        Nagnos = 29;
                    }
                    else
                    {
                        Nagnos = 28;
                    }
                }
                if (Nagnos != 0)
                {
                    // Example: for start 2024-04-20 and end 2025-06-10, 20 > 10, so April's 30
                    // days are borrowed and Ndias = 10 + 30 - 20 = 20.
                    Ndias = FechaFinal.Day + Nagnos - FechaInicio.Day;
                    Nagnos = 1;
                }
                else
                {
                    Ndias = FechaFinal.Day - FechaInicio.Day;
                }
                // Continuing that example, 4 + 1 = 5 is not past 6, so Nmeses = 6 - 5 = 1 and no
                // year is borrowed, giving 1 year. With pFechaUno as the 2025 date, the text is "1
                // Año(s), 1 Mes(es), 20 Día(s) VIGENTE".
                if (FechaInicio.Month + Nagnos > FechaFinal.Month)
                {
                    // Month wrap: from 2023-11-05 to 2024-02-10, Nmeses = 2 + 12 - 11 = 3 with a
                    // year borrow, so the result is 2024 - 2024 = 0 years and 5 days.
                    Nmeses = FechaFinal.Month + 12 - (FechaInicio.Month + Nagnos);
                    Nagnos = 1;
                }
                else
                {
                    Nmeses = FechaFinal.Month - (FechaInicio.Month + Nagnos);
                    Nagnos = 0;
                }
                Nagnos = (FechaFinal.Year - (FechaInicio.Year + Nagnos));
                return Nagnos.ToString() + " Año(s), " + Nmeses.ToString() + " Mes(es), " + Ndias.ToString() + " Día(s) " + NVigencia;
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace, so the catch does not change how the
                // failure reaches the caller.
                throw;
            }
        }
        /// <summary>
        /// JSON shape for a company record. Every member except id is a string, so dates such as
        /// Fecha_Habiltacion arrive as text.
        /// </summary>
        public class Empresas
        {
            public int id { get; set; }
            public string Nombre { get; set; }
            public string Nit { get; set; }
            public string Nombre_Representante { get; set; }
            public string Identificacion_Representante { get; set; }
            public string Resolucion_Habilitacion { get; set; }
            public string Fecha_Habiltacion { get; set; }
            public string Direccion { get; set; }
            public string Telefono { get; set; }
            public string Correo { get; set; }
            public string PaginaWeb { get; set; }
            public string EmpresaSeguros { get; set; }
            public string Territorial { get; set; }
            public string Texto_Facturacion { get; set; }
            public string NInicialhabilitacion { get; set; }
            public string NFinalhabilitacion { get; set; }
            public string RutaLogo { get; set; }
        }
        /// <summary>
        /// Vehicle record. Its DateTime properties are non-nullable, so each date key present in
        /// the JSON must hold a date and not null for Newtonsoft to read it.
        /// </summary>
        public class Vehiculos
        {
            public int id { get; set; }
            public string Placa { get; set; }
            public string Ciudad { get; set; }
            public string Tarjeta_Propiedad { get; set; }
            public DateTime Fecha_Afiliacion { get; set; }
            public string Movil { get; set; }
            public string Marca { get; set; }
            public string Linea { get; set; }
            public string Modelo { get; set; }
            public string Color { get; set; }
            public string Clase_Vehiculo { get; set; }
            public string Tcarroceria { get; set; }
            public string Combustible { get; set; }
            public string Capacidadpsj { get; set; }
            public string Capacidadpkg { get; set; }
            public string Nmotor { get; set; }
            public DateTime FechaMatricula { get; set; }
            public string Vin { get; set; }
            public string Nhomologación { get; set; }
            public string TarjetaOperacion { get; set; }
            public DateTime Fecha_Expedicion { get; set; }
            public DateTime Fecha_Vencimiento { get; set; }
            public DateTime Fecha_Expedicion_P { get; set; }
            public DateTime Fecha_Vencimiento_P { get; set; }
            public string SOAT { get; set; }
            public DateTime Fecha_Expedicion_S { get; set; }
            public DateTime Fecha_Vencimiento_S { get; set; }
            public string Propietarios { get; set; }
            public string Inscrito { get; set; }
            public string Locatario { get; set; }
            public bool Cap_Mixta { get; set; }
            public bool Fuec_Externo { get; set; }
            public string Tipo_Propiedad { get; set; }
            public bool Vehiculo_Escolar { get; set; }
            public string Ciudad_Trabajo { get; set; }
            public string Tipo_Vinculacion { get; set; }
            public string Cilindraje { get; set; }
            public string Estado { get; set; }
            public string Comentarios { get; set; }
            public DateTime Fecha_Entrega_T_O { get; set; }
            public DateTime Fecha_Entrega_P { get; set; }
            public string Cheques { get; set; }
            public string Letras { get; set; }
            public DateTime Preoperacional { get; set; }
            public string Aseguradora { get; set; }
            public DateTime Fecha_Solicitud_TO { get; set; }
            public DateTime Fecha_Llegada_TO { get; set; }
            public string Comentarios_T_O { get; set; }
            public string Poliza_contractual { get; set; }
            public string Poliza_extracontractual { get; set; }
            public DateTime PagoRodamiento { get; set; }
        }
        /// <summary>
        /// Inspection record whose Fecha_Realizado is a DateTime; Preventivas has the same members
        /// but keeps that date as a string.
        /// </summary>
        public class Tecno_Mecanica
        {
            public int id { get; set; }
            public string CDA { get; set; }
            public string Nit { get; set; }
            public DateTime Fecha_Realizado { get; set; }
            public string Kilometraje { get; set; }
            public string Número { get; set; }
            public string Observaciones { get; set; }
            public string Placa { get; set; }
            public string Telefono { get; set; }
            public string Ciudad { get; set; }
            public string Direccion { get; set; }
        }
        public class Preventivas
        {
            public int id { get; set; }
            public string CDA { get; set; }
            public string Nit { get; set; }
            public string Fecha_Realizado { get; set; }
            public string Kilometraje { get; set; }
            public string Número { get; set; }
            public string Observaciones { get; set; }
            public string Placa { get; set; }
            public string Telefono { get; set; }
            public string Ciudad { get; set; }
            public string Direccion { get; set; }
        }
        public class Propietarios
        {
            public int id { get; set; }
            public string TipoD { get; set; }
            public string Documento { get; set; }
            public string CiudadExp { get; set; }
            public string Nombres { get; set; }
            public string Genero { get; set; }
            public string Dirección { get; set; }
            public string Telefono { get; set; }
            public string Correo { get; set; }
            public string Ciudad { get; set; }
            public string RazonSocial { get; set; }
            public string NombreRepresentante { get; set; }
        }
        /// <summary>
        /// FechaI and FechaF are kept as strings, while Generado is read as a DateTime.
        /// </summary>
        public class Fuecs
        {
            public int id { get; set; }
            public string FechaI { get; set; }
            public string FechaF { get; set; }
            public string Placa { get; set; }
            public string IDC { get; set; }
            public string Nfuec { get; set; }
            public string Origen { get; set; }
            public string Destino { get; set; }
            public DateTime Generado { get; set; }
            public string Autor { get; set; }
        }
        /// <summary>
        /// Record in which FeVencimientoLicencia is the only DateTime and NivelRiesgo is an int;
        /// the other dates stay strings.
        /// </summary>
        public class MConductores
        {
            public int id { get; set; }
            public string TipoD { get; set; }
            public string Documento { get; set; }
            public string Nombres { get; set; }
            public string Ndelicencia { get; set; }
            public string Categoria { get; set; }
            public string FeExpedidaLicencia { get; set; }
            public DateTime FeVencimientoLicencia { get; set; }
            public string FechaIngreso { get; set; }
            public string TipoVinculacion { get; set; }
            public string FormacionAcademica { get; set; }
            public string TipoContrato { get; set; }
            public string FechaIniContrato { get; set; }
            public string FechaFinContrato { get; set; }
            public string Genero { get; set; }
            public string Dirección { get; set; }
            public string Celular { get; set; }
            public string Correo { get; set; }
            public string ARL { get; set; }
            public int NivelRiesgo { get; set; }
            public string Pensiones { get; set; }
            public string EPS { get; set; }
            public string Ultimo_M_Reportado { get; set; }
            public string BArl { get; set; }
            public string BPension { get; set; }
            public string BSalud { get; set; }
            public string Reportado_el { get; set; }
            public string Autor { get; set; }
        }
        /// <summary>
        /// Aggregate returned by CargarVehiculo. Its parts are public fields with initial values;
        /// Newtonsoft fills public fields by name, and a key missing from the JSON leaves the empty
        /// object or list in place instead of null.
        /// </summary>
        public class ModeloVehiculo
        {
            public string Asignado { get; set; }
            public Vehiculos Vehiculos = new Vehiculos();
            public Tecno_Mecanica Tecno_Mecanica = new Tecno_Mecanica();
            public Preventivas Preventivas = new Preventivas();
            public Propietarios Propietarios = new Propietarios();
            /// <summary>
            /// Conductores and Fuecs are lists, so one vehicle can carry several of each, while the
            /// other parts hold a single record.
            /// </summary>
            public List<MConductores> Conductores = new List<MConductores>();
            public List<Fuecs> Fuecs = new List<Fuecs>();
        }
    }
}

/*
 * These tests cover what the app shows at startup. Each one either stores a "TokenUser" value or
 * leaves it unset, then calls Encender. It then checks whether the app lands on the login page or
 * on the shell, and that an unusable stored token is emptied.
 */
using System.Text;
using Android.Simulado;

namespace EvmeTro.Tests;

public class PruebasInicio : PruebaTelefono
{
    /// <summary>
    /// Builds a three-part, dot-separated token whose middle part is the payload in base64url:
    /// padding is trimmed and '+' and '/' are swapped. Only that middle part carries test data.
    /// </summary>
    static string TokenCon(string payload) =>
        "e30." + Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".firma";

    [Fact]
    public void Sin_token_muestra_el_login()
    {
        Encender();

        Dispositivo.EsperarPagina<MainPage>();
        Assert.Contains("Iniciar sesion", Dispositivo.Texto());
    }

    [Fact]
    public void Con_token_vigente_muestra_el_shell()
    {
        Dispositivo.Almacen["TokenUser"] = Servidor.Token(Usuario, "Usuario2024");

        Encender();

        Dispositivo.EsperarPagina<Vistas.Inicial.Index>();
        Assert.IsType<AppShell>(Plataforma.Ventana.Page);
    }

    [Fact]
    public void Un_nuevo_arranque_tras_iniciar_sesion_abre_el_shell_del_nuevo_proceso()
    {
        Encender();
        Dispositivo.EsperarPagina<MainPage>();
        Dispositivo.Escribir("Correo electrónico", Usuario);
        Dispositivo.Escribir("Contraseña", "Usuario2024");
        Dispositivo.Tocar("Iniciar sesion");
        Dispositivo.EsperarPagina<Vistas.Inicial.Index>();
        // The current window is kept so the test can show that the second Encender produced a
        // different window rather than reusing this one.
        var anterior = Plataforma.Ventana;

        Encender();

        Dispositivo.Esperar(() => Plataforma.Ventana != anterior && Dispositivo.Pagina is Vistas.Inicial.Index, "el shell del nuevo arranque");
        Dispositivo.EsperarTexto("Hola: Laura Martínez Usuaria");
    }

    [Theory]
    [InlineData("vencido")]
    [InlineData("malformado")]
    public void Con_token_vencido_o_ilegible_muestra_el_login_y_lo_vacia(string caso)
    {
        var vencido = DateTimeOffset.UtcNow.AddMinutes(-1).ToUnixTimeSeconds();
        // The expiry is one minute in the past, so "vencido" stores a well-formed but expired
        // token, while "malformado" stores text with no token structure at all.
        Dispositivo.Almacen["TokenUser"] = caso == "vencido" ? TokenCon("{\"exp\":" + vencido + "}") : "no-es-un-token";

        Encender();

        Dispositivo.EsperarPagina<MainPage>();
        Assert.Equal(string.Empty, Dispositivo.Almacen["TokenUser"]);
    }
}

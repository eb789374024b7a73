/*
 * UI tests for sign-in, registration, password recovery, setting a new password and signing out,
 * each driven on a simulated phone. Each test starts the app through the base class and acts
 * through `Dispositivo`: it taps controls, fills fields by their labels and waits for text or for
 * a page type. It then checks two places: what the app saved locally in `Almacen`, and the records
 * held by the fake `Servidor`. The server's state decides the outcome, since each wrong code or
 * password must leave it unchanged and each valid step must change it.
 */
using Android.Simulado;
using EvmeTro.Vistas.Configuracion.Cysalor;
using EvmeTro.Vistas.Inicial;

namespace EvmeTro.Tests;

public class PruebasSesion : PruebaTelefono
{
    /// <summary>
    /// The registration screen and the new-password screen word the password rule differently. The
    /// waits match exact text, so each screen needs its own constant.
    /// </summary>
    const string ReglaRegistro = "La contraseña debe tener mínimo 8 caracteres, un número y un carácter especial";
    const string ReglaNueva = "Las contraseñas deben de tener mínimo 8 caracteres y tener un número y un carácter especial";

    /// <summary>
    /// Starts the app, waits for the login page and taps `boton`, which must therefore be shown on
    /// `MainPage`. It returns once a page of type `T` is current.
    /// </summary>
    static void IrA<T>(string boton) where T : Microsoft.Maui.Controls.Page
    {
        Encender();
        Dispositivo.EsperarPagina<MainPage>();
        Dispositivo.Tocar(boton);
        Dispositivo.EsperarPagina<T>();
    }

    /// <summary>Taps, waits for the banner with that text and for it to go away.</summary>
    static void Banner(string boton, string texto)
    {
        Dispositivo.Tocar(boton);
        Dispositivo.EsperarTexto(texto);
        // The test waits for the banner to disappear so that the next wait for the same text
        // cannot pass on the old banner. The password-rule loop shows `ReglaRegistro` twice in a
        // row, so without this step the second check would be empty.
        Dispositivo.Esperar(() => !Dispositivo.Texto().Contains(texto), "que se vaya «" + texto + "»");
    }

    [Fact]
    public void Iniciar_sesion_avisa_cada_error_muestra_la_clave_con_el_ojo_y_con_la_correcta_guarda_el_token_y_abre_el_shell()
    {
        Encender();
        Dispositivo.EsperarPagina<MainPage>();

        // With both fields empty, a single tap shows both prompts together.
        Dispositivo.Tocar("Iniciar sesion");
        Dispositivo.EsperarTexto("¿Cual es el correo?");
        Assert.Contains("¿Cual es la contraseña?", Dispositivo.Texto());

        Dispositivo.Escribir("Correo electrónico", "usuario.evmetro.example");
        Dispositivo.Escribir("Contraseña", "Usuario2024");
        Dispositivo.Tocar("Iniciar sesion");
        Dispositivo.EsperarTexto("Ingrese un formato de correo valido...");
        Assert.DoesNotContain("¿Cual es", Dispositivo.Texto());

        // Eleven bullets match the 11 characters of "Usuario2024". The eye button shows the
        // password as plain text and a second tap masks it again.
        Assert.Contains("•••••••••••", Dispositivo.Texto());
        Dispositivo.Tocar("btnTogglePassword");
        Assert.Contains("Usuario2024", Dispositivo.Texto());
        Dispositivo.Tocar("btnTogglePassword");
        Assert.DoesNotContain("Usuario2024", Dispositivo.Texto());

        Dispositivo.Escribir("Correo electrónico", Usuario);
        Dispositivo.Escribir("Contraseña", "Usuario2025");
        Dispositivo.Tocar("Iniciar sesion");
        Dispositivo.EsperarTexto("Usuario o contraseña incorrecta");
        // A rejected login may leave the key absent or store an empty value, but never a non-empty
        // token.
        Assert.False(Dispositivo.Almacen.ContainsKey("TokenUser") && Dispositivo.Almacen["TokenUser"] != "");

        // A slow network: the request times out and the page says so.
        Dispositivo.RedLenta = true;
        // The email field still holds the valid address, so only the password is re-entered.
        Dispositivo.Escribir("Contraseña", "Usuario2024");
        Dispositivo.Tocar("Iniciar sesion");
        Dispositivo.EsperarTexto("Error de conexión con el servidor");
        // The slow network is switched off before the retry, which reuses the field values already
        // typed.
        Dispositivo.RedLenta = false;

        Dispositivo.Tocar("Iniciar sesion");
        Dispositivo.EsperarPagina<Vistas.Inicial.Index>();
        // A successful login replaces the window's root page with the shell instead of pushing a
        // page onto the stack.
        Assert.IsType<AppShell>(Plataforma.Ventana.Page);
        Assert.NotEmpty(Dispositivo.Almacen["TokenUser"]);
        // The shell loads the profile with the stored token: the server knows it as this user.
        Dispositivo.EsperarTexto("Hola: Laura Martínez Usuaria");
        // Opening the flyout shows the same loaded name in the menu header.
        Dispositivo.AbrirMenu();
        Dispositivo.EsperarTexto("Laura Martínez Usuaria");
    }

    [Fact]
    public void Registro_guarda_los_datos_y_el_codigo_del_correo_lo_confirma_inicia_sesion_y_abre_la_inscripcion()
    {
        const string correo = "ana.perez@correo.example";
        // Opens the registration page from the login page.
        IrA<Registro>("Registrarse");

        Dispositivo.Escribir("Nombre completo", "Ana Pérez");
        Dispositivo.Escribir("Correo electrónico", correo);
        Dispositivo.Escribir("Número celular", "3001234567");
        Dispositivo.Escribir("Contraseña", "Clave2024");
        Dispositivo.Escribir("Confirme contraseña", "Clave2024");
        Dispositivo.Tocar("Registrarse");
        // Registration makes a server round trip, so the wait for the confirmation page is given
        // an explicit argument of 40.
        Dispositivo.EsperarPagina<Confir>(40);
        // The email, password and phone are saved locally before confirmation, and the confirm
        // step relies on them to sign in.
        Assert.Equal(correo, Dispositivo.Almacen["Correo"]);
        Assert.Equal("Clave2024", Dispositivo.Almacen["Contraseña"]);
        Assert.Equal("3001234567", Dispositivo.Almacen["Celular"]);
        // The server already holds the new user at this point, with the email not yet confirmed.
        var nuevo = Servidor.Usuario(correo);
        Assert.Equal("Ana Pérez", (string)nuevo["NombreCompleto"]);
        Assert.False((bool)nuevo["CorreoConfirmado"]);

        // A wrong code: the server refuses it (400), so the service's "Error" is shown.
        Dispositivo.Escribir("Confirme el código enviado a su correo", "0");
        Banner("Confirmar", "Error");
        Assert.False((bool)Servidor.Usuario(correo)["CorreoConfirmado"]);

        // The valid code is read from the fake server's record for this address.
        Dispositivo.Escribir("Confirme el código enviado a su correo", Servidor.Codigo(correo));
        Dispositivo.Tocar("Confirmar");
        Dispositivo.EsperarTexto("Correo confirmado correctamente");
        Dispositivo.EsperarPagina<InscripcionDomi>();
        Assert.True((bool)Servidor.Usuario(correo)["CorreoConfirmado"]);
        // A stored token shows that confirming also signed the user in before the enrolment page
        // opened.
        Assert.NotEmpty(Dispositivo.Almacen["TokenUser"]);
    }

    [Fact]
    public void Registro_avisa_en_orden_cada_dato_que_falta_la_regla_de_la_clave_y_el_correo_ya_usado()
    {
        IrA<Registro>("Registrarse");
        // The user count is taken first, so the final check proves no account was created.
        int usuarios = Servidor.Estado()["Usuarios"].Count();

        // Each tap reports only the first problem found, in the order name, email, email format,
        // phone, password, match, rule and email already used.
        Banner("Registrarse", "¿Cuál es su nombre?");
        Dispositivo.Escribir("Nombre completo", "Ana Pérez");
        Banner("Registrarse", "¿Cuál es el correo?");
        Dispositivo.Escribir("Correo electrónico", "ana.correo.example");
        Banner("Registrarse", "No es un correo válido");
        Dispositivo.Escribir("Correo electrónico", Usuario);
        Banner("Registrarse", "¿Cuál es el celular?");
        Dispositivo.Escribir("Número celular", "3001234567");
        Dispositivo.Escribir("Contraseña", "Clave2024");
        // The password is filled in but its confirmation is empty, and this state still yields the
        // password prompt.
        Banner("Registrarse", "¿Cuál es la contraseña?");
        Dispositivo.Escribir("Confirme contraseña", "Clave2025");
        Banner("Registrarse", "Las contraseñas no son iguales");
        // "Clave24" has 7 characters and "ClaveSinNumero" has no digit, so each breaks the rule in
        // a different way.
        foreach (var clave in new[] { "Clave24", "ClaveSinNumero" })
        {
            Dispositivo.Escribir("Contraseña", clave);
            Dispositivo.Escribir("Confirme contraseña", clave);
            Banner("Registrarse", ReglaRegistro);
        }
        // "Clave123" passes the local checks. `Usuario` already exists, so the server's refusal is
        // what appears.
        Dispositivo.Escribir("Contraseña", "Clave123");
        Dispositivo.Escribir("Confirme contraseña", "Clave123");
        Banner("Registrarse", "Error: El correo ya está registrado ?");

        Assert.IsType<Registro>(Dispositivo.Pagina);
        Assert.Equal(usuarios, Servidor.Estado()["Usuarios"].Count());
    }

    [Fact]
    public void Recuperar_contraseña_envia_el_codigo_y_con_el_correcto_pone_la_clave_nueva_y_vuelve_al_inicio()
    {
        IrA<RecuperarContraseña>("¿Ha olvidado su contraseña?");

        Dispositivo.Escribir("Correo electrónico", Usuario);
        Dispositivo.Tocar("Validar correo");
        Dispositivo.EsperarTexto("Te enviamos un código a tu correo");
        // The confirmation text is checked both in the toasts and on the page.
        Assert.Contains("Te enviamos un código a tu correo", Dispositivo.Toasts);
        // The code field replaces the email button once the code has been sent.
        Assert.Contains("Código enviado", Dispositivo.Texto());
        Assert.DoesNotContain("Validar correo", Dispositivo.Texto());

        // A wrong code: the server refuses it (400), so the service's "Error" is shown.
        Dispositivo.Escribir("Código enviado", "0");
        Dispositivo.Tocar("Validar código");
        Dispositivo.EsperarTexto("Error");
        Assert.IsType<RecuperarContraseña>(Dispositivo.Pagina);

        // The real code makes the page move on to `ContraseñaN`.
        Dispositivo.Escribir("Código enviado", Servidor.Codigo(Usuario));
        Dispositivo.Tocar("Validar código");
        Dispositivo.EsperarPagina<ContraseñaN>();
        Dispositivo.Escribir("Nueva contraseña", "Nueva2025");
        Dispositivo.Escribir("Confirme nueva contraseña", "Nueva2025");
        Dispositivo.Tocar("Reestablecer contraseña");
        Dispositivo.EsperarTexto("Contraseña restablecida correctamente");
        Dispositivo.EsperarPagina<MainPage>();

        // The server now stores the new password, the new password yields a token and the old
        // password yields an empty one.
        Assert.Equal("Nueva2025", (string)Servidor.Usuario(Usuario)["Password"]);
        Assert.NotEmpty(Servidor.Token(Usuario, "Nueva2025"));
        Assert.Empty(Servidor.Token(Usuario, "Usuario2024"));
    }

    [Fact]
    public void Recuperar_contraseña_rechaza_un_correo_vacio_mal_formado_o_desconocido()
    {
        IrA<RecuperarContraseña>("¿Ha olvidado su contraseña?");

        // Three kinds of bad input are tried in turn: an empty field, a missing "@" and an address
        // the server does not know.
        Dispositivo.Tocar("Validar correo");
        Dispositivo.EsperarTexto("Ingrese el correo");
        Dispositivo.Escribir("Correo electrónico", "usuario.evmetro.example");
        Dispositivo.Tocar("Validar correo");
        Dispositivo.EsperarTexto("Correo invalido");
        Dispositivo.Escribir("Correo electrónico", "nadie@evmetro.example");
        Dispositivo.Tocar("Validar correo");
        Dispositivo.EsperarTexto("Error al generar token, intente más tarde");

        Assert.Contains("Error al generar token, intente más tarde", Dispositivo.Toasts);
        Assert.DoesNotContain("Código enviado", Dispositivo.Texto());
        // No email was sent for any of the three attempts.
        Assert.Empty(Servidor.Estado()["Correos"]);
    }

    [Fact]
    public void Contraseña_nueva_exige_que_coincidan_y_8_caracteres_con_un_numero()
    {
        // These steps follow the same valid path as the previous test to reach the new-password
        // page.
        IrA<RecuperarContraseña>("¿Ha olvidado su contraseña?");
        Dispositivo.Escribir("Correo electrónico", Usuario);
        Dispositivo.Tocar("Validar correo");
        Dispositivo.EsperarTexto("Te enviamos un código a tu correo");
        Dispositivo.Escribir("Código enviado", Servidor.Codigo(Usuario));
        Dispositivo.Tocar("Validar código");
        Dispositivo.EsperarPagina<ContraseñaN>();

        // The cases cover a password with no digit, a mismatch and one of only 7 characters, and
        // each must show its own message.
        foreach (var (nueva, confirmacion, aviso) in new[]
        {
            ("NuevaSinNumero", "NuevaSinNumero", ReglaNueva),
            ("Nueva2025", "Nueva2026", "Las contraseñas no son iguales"),
            ("Nueva25", "Nueva25", ReglaNueva)
        })
        {
            Dispositivo.Escribir("Nueva contraseña", nueva);
            Dispositivo.Escribir("Confirme nueva contraseña", confirmacion);
            Dispositivo.Tocar("Reestablecer contraseña");
            Dispositivo.EsperarTexto(aviso);
        }

        Assert.IsType<ContraseñaN>(Dispositivo.Pagina);
        // After all the rejected attempts, the server still holds the original password.
        Assert.Equal("Usuario2024", (string)Servidor.Usuario(Usuario)["Password"]);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Cerrar_sesion_confirmado_vacia_lo_guardado_y_muestra_el_login_y_cancelado_sigue_en_el_shell(bool confirmar)
    {
        // Starts the app already signed in as `Usuario`.
        EncenderComo(Usuario, "Usuario2024");
        Dispositivo.EsperarTexto("Hola: Laura Martínez Usuaria");
        Dispositivo.AbrirMenu();
        Dispositivo.EsperarTexto("Laura Martínez Usuaria");
        if (!confirmar)
        {
            // Queues a "no" answer for the confirmation alert. The `true` case queues nothing and
            // still expects the login page, so the alert is accepted when no answer is queued.
            Dispositivo.Respuestas.Enqueue(false);
        }

        Dispositivo.Tocar("Cerrar sesión");
        Dispositivo.EsperarAlerta("¿Estás seguro de que deseas cerrar sesión?");

        if (confirmar)
        {
            Dispositivo.EsperarPagina<MainPage>();
            // Confirming clears the whole local store, not only the token.
            Assert.Empty(Dispositivo.Almacen);
        }
        else
        {
            // Cancelling leaves the shell as root and keeps the token.
            Assert.IsType<AppShell>(Plataforma.Ventana.Page);
            Assert.NotEmpty(Dispositivo.Almacen["TokenUser"]);
        }
    }
}

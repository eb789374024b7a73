/*
 * These tests cover the profile and settings screens. Each one signs in through EncenderComo and
 * waits until the shell has stored "Rol". It then moves through Perfil, the "Actualizar datos"
 * page, Direcciones or Configuraciones by taps, checking banners, alerts, storage and Servidor.
 * Banners are checked with Aviso, which waits for a message to appear and then to vanish, so a
 * repeated message is not confused with the earlier one. Captures queue a fresh photo and wait out
 * the "Cargando..." text. Several tests seed Servidor with Cambiar first, because the 30-day lock
 * and the next step depend on stored dates.
 */
using System.Globalization;
using Android.Simulado;
using Microsoft.Maui.Controls;
using EvmeTro.Vistas.Configuracion;
using EvmeTro.Vistas.Configuracion.ActualizaDatos;
using EvmeTro.Vistas.Configuracion.Cysalor;
using EvmeTro.Vistas.Configuracion.Privacidad;
using Direcciones = EvmeTro.Vistas.Inicial.Direcciones;
using Index = EvmeTro.Vistas.Inicial.Index;

namespace EvmeTro.Tests;

public class PruebasPerfil : PruebaTelefono
{
    /// <summary>Signed in, the shell's profile loaded into storage, the Perfil tab open.</summary>
    static void AbrirPerfil(string correo, string password)
    {
        EncenderComo(correo, password);
        Dispositivo.EsperarPagina<Index>();
        // Waiting for "Rol" in storage, and not only for the page, keeps the taps from running
        // before the profile data is stored.
        Dispositivo.Esperar(() => Dispositivo.Almacen.ContainsKey("Rol"), "el perfil cargado");
        Dispositivo.Tocar("Perfil");
        Dispositivo.EsperarPagina<Perfil>();
    }

    [Theory]
    [InlineData(Admin, "Admin2024", "Andrea Ríos Administradora", "Administrador", true, false)]
    [InlineData(Verificador, "Verifica2024", "Víctor Gómez Verificador", "Verificador", false, true)]
    [InlineData(Usuario, "Usuario2024", "Laura Martínez Usuaria", "Usuario", false, false)]
    public void Perfil_muestra_nombre_rol_y_el_boton_de_su_rol(string correo, string password, string nombre, string rol, bool administrar, bool verificar)
    {
        AbrirPerfil(correo, password);

        Dispositivo.EsperarTexto(nombre);
        // Splitting into lines makes Contains match whole lines only. "Verificador" is also part
        // of the verifier's displayed name, so a plain substring check would pass even without the
        // role line.
        var texto = Dispositivo.Texto().Split('\n');
        Assert.Contains(rol, texto);
        // Only the administrator sees "Administrar", and only the verifier sees "Gestión
        // verificaciones".
        Assert.Equal(administrar, texto.Contains("Administrar"));
        Assert.Equal(verificar, texto.Contains("Gestión verificaciones"));
    }

    [Fact]
    public void Perfil_abre_la_pagina_de_cada_boton()
    {
        AbrirPerfil(Usuario, "Usuario2024");

        // Each button opens its page and Atras returns to Perfil, so every tap starts from the
        // same place.
        Dispositivo.Tocar("Datos basicos y complementarios");
        Dispositivo.EsperarPagina<ActualizaUsuario>();
        Dispositivo.Atras();
        Dispositivo.EsperarPagina<Perfil>();
        Dispositivo.Tocar("Información Bancaria");
        Dispositivo.EsperarPagina<InfoBanca>();
        Dispositivo.Atras();
        Dispositivo.EsperarPagina<Perfil>();
        Dispositivo.Tocar("Direcciones");
        Dispositivo.EsperarPagina<Direcciones>();
        Dispositivo.Atras();
        Dispositivo.EsperarPagina<Perfil>();
        Dispositivo.Tocar("Informes");
        Dispositivo.EsperarPagina<Informes>();
    }

    /// <summary>From the profile to the "Actualizar datos" page and one of its buttons.</summary>
    static void AbrirActualizar(string correo, string password, string boton)
    {
        AbrirPerfil(correo, password);
        Dispositivo.Tocar("Datos basicos y complementarios");
        Dispositivo.EsperarPagina<ActualizaUsuario>();
        // Waiting for the button's text first keeps the tap from running before the button is on
        // screen.
        Dispositivo.EsperarTexto(boton);
        Dispositivo.Tocar(boton);
    }

    [Fact]
    public void InfoBasica_pide_el_nombre_lo_guarda_y_muestra_la_respuesta()
    {
        AbrirActualizar(Usuario, "Usuario2024", "Actualizar nombre");
        Dispositivo.EsperarPagina<InfoBasica>();

        // Tapping Actualizar with the name field still empty shows the question instead of saving.
        Aviso("Actualizar", "¿Cual es el nombre?");
        Dispositivo.Escribir("Nombre completo", "Laura Martínez Gómez");
        Dispositivo.Tocar("Actualizar");

        Dispositivo.EsperarTexto("Nombre actualizado correctamente");
        Assert.Equal("Laura Martínez Gómez", (string)Servidor.Usuario(Usuario)["NombreCompleto"]);
        // The new name is also written to storage under "NombreUser", and the app then returns to
        // ActualizaUsuario.
        Assert.Equal("Laura Martínez Gómez", Dispositivo.Almacen["NombreUser"]);
        Dispositivo.EsperarPagina<ActualizaUsuario>();
    }

    [Fact]
    public void ActualizarCelular_pide_el_numero_y_muestra_si_se_guardo()
    {
        AbrirActualizar(Usuario, "Usuario2024", "Actualizar celular");
        Dispositivo.EsperarPagina<ActualizarCelular>();

        Dispositivo.Tocar("Actualizar");
        Dispositivo.EsperarTexto("¿Cuál es el número celular?");
        // A value made only of spaces is refused with "Error al guardar".
        Dispositivo.Escribir("Número celular", "   ");
        Dispositivo.Tocar("Actualizar");
        Dispositivo.EsperarTexto("Error al guardar");
        Dispositivo.Escribir("Número celular", "3109998877");
        Dispositivo.Tocar("Actualizar");

        // A successful save leads to Index, and the success text is checked only after going back.
        Dispositivo.EsperarPagina<Index>();
        Assert.Equal("3109998877", (string)Servidor.Usuario(Usuario)["Celular"]);
        Dispositivo.Atras();
        Dispositivo.EsperarTexto("Se actualizo la información correctamente");
    }

    [Fact]
    public void ActualizarContraseña_aplica_la_regla_y_al_cambiarla_cierra_la_sesion()
    {
        AbrirActualizar(Usuario, "Usuario2024", "Actualizar contraseña");
        Dispositivo.EsperarPagina<ActualizarContraseña>();

        // Probar fills all three fields before tapping, so each case replaces whatever the
        // previous case typed.
        void Probar(string actual, string nueva, string confirmacion, string mensaje)
        {
            Dispositivo.Escribir("Contraseña actual", actual);
            Dispositivo.Escribir("Nueva contraseña", nueva);
            Dispositivo.Escribir("Confirme nueva contraseña", confirmacion);
            Aviso("Actualizar", mensaje);
        }
        // The cases expect the checks in this order: current password given, new password given,
        // confirmation given, the two matching, the strength rule, and last the current password
        // against the server.
        Probar("", "Nueva2025", "Nueva2025", "Ingrese contraseña actual");
        Probar("Usuario2024", "", "Nueva2025", "Ingrese contraseña nueva");
        Probar("Usuario2024", "Nueva2025", "", "Confirme la contraseña nueva");
        Probar("Usuario2024", "Nueva2025", "Nueva2026", "Las contraseñas no son iguales");
        // A seven-character password and a ten-character one without digits both get the "mínimo 8
        // caracteres" message.
        Probar("Usuario2024", "Nueva25", "Nueva25", "mínimo 8 caracteres");
        Probar("Usuario2024", "NuevaClave", "NuevaClave", "mínimo 8 caracteres");
        Probar("Otra2024x", "Nueva2025", "Nueva2025", "La contraseña actual no es correcta");
        // None of the refused attempts changed the stored password.
        Assert.Equal("Usuario2024", (string)Servidor.Usuario(Usuario)["Password"]);

        // Only the current password is retyped, because the new and confirmation fields still hold
        // "Nueva2025" from the last Probar call.
        Dispositivo.Escribir("Contraseña actual", "Usuario2024");
        Dispositivo.Tocar("Actualizar");
        Dispositivo.EsperarTexto("Contraseña actualizada correctamente", 30);
        Dispositivo.EsperarPagina<MainPage>();
        // Changing the password removes the token from storage and returns to MainPage, and
        // Servidor then accepts the new password.
        Assert.False(Dispositivo.Almacen.ContainsKey("TokenUser"));
        Assert.NotEmpty(Servidor.Token(Usuario, "Nueva2025"));
    }

    [Fact]
    public void ActualizarCorreo_envia_el_codigo_y_con_el_correcto_cambia_el_correo()
    {
        AbrirActualizar(Usuario, "Usuario2024", "Actualizar Correo");
        Dispositivo.EsperarPagina<ActualizarCorreo>();

        Dispositivo.Escribir("Correo electrónico", "laura@nuevo.example");
        Dispositivo.Tocar("Actualizar");
        Dispositivo.EsperarTexto("Código enviado a: laura@nuevo.example", 30);
        Dispositivo.Escribir("Código de confirmación", "000000");
        // A wrong code shows "Código:BadRequest" and leaves the stored address unchanged.
        Aviso("Validar código", "Código:BadRequest");
        Assert.Equal(Usuario, (string)Servidor.Usuario(Usuario)["Correo"]);
        // The correct code is the one Servidor recorded for the new address.
        Dispositivo.Escribir("Código de confirmación", Servidor.Codigo("laura@nuevo.example"));
        Dispositivo.Tocar("Validar código");

        Dispositivo.EsperarTexto("Correo actualizado correctamente.", 30);
        Dispositivo.EsperarPagina<Index>(30);
        Assert.IsType<AppShell>(Plataforma.Ventana.Page);
        // The user is now found under the new address, with FechaCambioCorreo set.
        Assert.NotNull(Servidor.Usuario("laura@nuevo.example")["FechaCambioCorreo"]);
    }

    [Fact]
    public void UltimosD_muestra_lo_guardado_y_al_guardar_abre_DigiUsuarioEdita()
    {
        // en-US is set before the app starts, so the first visit to the page runs under that
        // culture.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
        AbrirActualizar(Admin, "Admin2024", "Actualizar datos complementarios");
        Dispositivo.EsperarPagina<UltimosD>();

        // Seeing the seeded document number shows the stored data has loaded before the fields are
        // read.
        Dispositivo.EsperarTexto("52100200");
        var texto = Dispositivo.Texto();
        Assert.Contains("Femenino", texto);
        Assert.Contains("Cédula de Ciudadanía", texto);
        Dispositivo.Escribir("Número de documento", "52100201");
        Dispositivo.Tocar("Guardar cambios");

        Dispositivo.EsperarPagina<DigiUsuarioEdita>(30);
        var admin = Servidor.Usuario(Admin);
        Assert.Equal("52100201", (string)admin["Documento"]);
        // Only the document number changed; the stored birth date keeps its yyyy-MM-dd value.
        Assert.Equal("1986-04-12", (string)admin["Fecha_Nacimiento"]);
        // The new number is also written to storage under "Documento".
        Assert.Equal("52100201", Dispositivo.Almacen["Documento"]);

        // The phone's language changes: the page still reads when the data was last changed.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("es-CO");
        Dispositivo.Atras();
        Dispositivo.EsperarPagina<UltimosD>();
        Dispositivo.Atras();
        Dispositivo.EsperarPagina<ActualizaUsuario>();
        Dispositivo.Tocar("Actualizar datos complementarios");
        // The save just made counts as the latest change, so reopening the page shows the 30-day
        // lock.
        Dispositivo.EsperarTexto("solo puedes editar tu información sensible una vez cada 30 días");
    }

    /// <summary>Taps (if a button is given), waits for the banner with that message and for it to go.</summary>
    static void Aviso(string boton, string mensaje)
    {
        // With a null button, Aviso only waits for a banner that appears by itself, as on opening
        // Foto_perfil under the lock.
        if (boton != null)
        {
            Dispositivo.Tocar(boton);
        }
        Dispositivo.EsperarTexto(mensaje, 30);
        // Waiting for the banner to vanish stops a following Aviso with the same text, as in the
        // empty-or-no-"@" email test, from matching the old banner.
        Dispositivo.Esperar(() => !Dispositivo.Texto().Contains(mensaje), "el fin del aviso «" + mensaje + "»");
    }

    /// <summary>A small photo file for the camera to hand over.</summary>
    static string Foto()
    {
        // The GUID name gives every capture its own file in the temp folder.
        var ruta = Path.Combine(Path.GetTempPath(), "foto-" + Guid.NewGuid().ToString("N") + ".jpg");
        File.WriteAllBytes(ruta, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, 0xFF, 0xD9 });
        return ruta;
    }

    /// <summary>Hands the camera a photo, taps the capture button and waits until the upload is done.</summary>
    static void Capturar(string boton, string despues)
    {
        Dispositivo.Camara.Enqueue(Foto());
        Dispositivo.Tocar(boton);
        // The capture must first show "Cargando...", then lose it and show the button's new text.
        // A capture that never shows the loading text fails this wait.
        Dispositivo.EsperarTexto("Cargando...", 30);
        Dispositivo.Esperar(() => !Dispositivo.Texto().Contains("Cargando...") && Dispositivo.Texto().Contains(despues), "la carga de «" + boton + "»");
    }

    static string Modificaciones(string correo, string nombre)
    {
        var id = (string)Servidor.Usuario(correo)["Id"];
        // Single requires exactly one document of that name for the user, so capturing the same
        // document again must update it rather than add a second one.
        return (string)Servidor.Estado()["Documentos"].Single(d => (string)d["Iduser"] == id && (string)d["Nombre"] == nombre)["Modificaciones"];
    }

    [Fact]
    public void UltimosD_pide_cada_dato_que_falta()
    {
        AbrirActualizar(Usuario, "Usuario2024", "Actualizar datos complementarios");
        Dispositivo.EsperarPagina<UltimosD>();

        // Choosing the "Genero" entry counts as no gender chosen.
        Dispositivo.Elegir("txtgenero", "Genero");
        Aviso("Guardar cambios", "¿Cuál es el género?");
        Dispositivo.Elegir("txtgenero", "Masculino");
        Aviso("Guardar cambios", "¿Cuál es el tipo de documento?");
        Dispositivo.Elegir("txttipod", "Cédula de Extranjería");
        Aviso("Guardar cambios", "¿Cuál es tu número de identificación?");
        Dispositivo.Escribir("Número de documento", "E-778899");
        Aviso("Guardar cambios", "¿Cuál es tu fecha de nacimiento?");
        // Stopping at the missing birth date leaves FechaActualizacion unset, so nothing was
        // saved.
        Assert.Null((string)Servidor.Usuario(Usuario)["FechaActualizacion"]);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("True")]
    public void DigiUsuarioEdita_sube_ambas_caras_y_continua(string inscripcionDomi)
    {
        // The birth date is set, and an update date 40 days back lies past the 30-day lock. The
        // "InscripcionDomi" storage key decides where Continuar leads.
        Servidor.Cambiar(Usuario, new { Fecha_Nacimiento = "1992-07-15", FechaActualizacion = DateTime.Now.AddDays(-40).ToString("yyyy-MM-ddTHH:mm:ss") });
        if (inscripcionDomi != null)
        {
            Dispositivo.Almacen["InscripcionDomi"] = inscripcionDomi;
        }
        AbrirActualizar(Usuario, "Usuario2024", "Digitalizar Documentos Basicos Esenciales");
        Dispositivo.EsperarPagina<DigiUsuarioEdita>();

        Aviso("✅ Continuar", "Falta Documento Parte Frontal");
        // With camera permission denied, the capture fails with a banner. Permission is restored
        // before the real captures.
        Dispositivo.Permisos = Microsoft.Maui.ApplicationModel.PermissionStatus.Denied;
        Aviso("🪪 Documento DNI (Frontal)", "No se pudo abrir la cámara");
        Dispositivo.Permisos = Microsoft.Maui.ApplicationModel.PermissionStatus.Granted;
        Capturar("🪪 Documento DNI (Frontal)", "Modificar Documento DNI (Frontal)");
        Aviso("✅ Continuar", "Falta Documento Parte Trasera");
        Capturar("🪪 Documento DNI (Trasera)", "Modificar Documento DNI (Trasera)");
        // The first capture registers the document, and a second capture of the same face marks it
        // as modified.
        Assert.StartsWith("Documento Registrado", Modificaciones(Usuario, "Documento DNI (Frontal)"));
        Capturar("Modificar Documento DNI (Frontal)", "Modificar Documento DNI (Frontal)");
        Assert.StartsWith("Documento Modificado", Modificaciones(Usuario, "Documento DNI (Frontal)"));
        Dispositivo.Tocar("✅ Continuar");

        // Without "InscripcionDomi" the flow ends at Index; with "True" it goes on to Foto_perfil.
        if (inscripcionDomi == null)
        {
            Dispositivo.EsperarPagina<Index>(30);
        }
        else
        {
            Dispositivo.EsperarPagina<Foto_perfil>(30);
        }
        Assert.NotNull((string)Servidor.Usuario(Usuario)["FechaActualizacionDocumentos"]);
    }

    [Fact]
    public void DigiUsuario_sube_ambas_caras_y_abre_Foto_perfil()
    {
        EncenderComo(Usuario, "Usuario2024");
        Dispositivo.EsperarPagina<Index>();
        // DigiUsuario is opened through its Shell route on the UI thread, using HiloUi.Ejecutar
        // rather than a tap.
        HiloUi.Ejecutar(() => Shell.Current.GoToAsync("DigiUsuario"));
        Dispositivo.EsperarPagina<DigiUsuario>();

        Aviso("✅ Continuar", "Falta Documento Parte Frontal");
        Capturar("🪪 Documento DNI (Frontal)", "Modificar Documento DNI (Frontal)");
        Capturar("🪪 Documento DNI (Trasera)", "Modificar Documento DNI (Trasera)");
        // Retaking the back face marks that document as modified.
        Capturar("Modificar Documento DNI (Trasera)", "Modificar Documento DNI (Trasera)");
        Assert.StartsWith("Documento Modificado", Modificaciones(Usuario, "Documento DNI (Trasera)"));
        Dispositivo.Tocar("✅ Continuar");

        Dispositivo.EsperarPagina<Foto_perfil>(30);
        Assert.NotNull((string)Servidor.Usuario(Usuario)["FechaActualizacionDocumentos"]);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("True")]
    public void Foto_perfil_sube_la_foto_y_continua(string inscripcionDomi)
    {
        if (inscripcionDomi != null)
        {
            Dispositivo.Almacen["InscripcionDomi"] = inscripcionDomi;
        }
        AbrirActualizar(Usuario, "Usuario2024", "Actualizar foto perfil");
        Dispositivo.EsperarPagina<Foto_perfil>();
        // Waiting for "Actualizar" first keeps the tap from running before the button is shown.
        Dispositivo.EsperarTexto("Actualizar");

        Aviso("Actualizar", "Falta Foto Perfil");
        Capturar("Adjunta foto de perfil", "Modificar Foto perfil");
        // With "InscripcionDomi" set to "True" the next page is MedioTransporte; otherwise it is
        // Index.
        Dispositivo.Tocar("Actualizar");

        if (inscripcionDomi == null)
        {
            Dispositivo.EsperarPagina<Index>(30);
        }
        else
        {
            Dispositivo.EsperarPagina<MedioTransporte>(30);
        }
        var usuario = Servidor.Usuario(Usuario);
        Assert.NotNull((string)usuario["FechaActualizacionFotoP"]);
        var foto = Servidor.Estado()["Documentos"].Single(d => (string)d["Iduser"] == (string)usuario["Id"] && (string)d["Nombre"] == "Foto de perfil");
        // The user's FotoPerfil holds the Filename of the uploaded profile-photo document.
        Assert.Equal((string)foto["Filename"], (string)usuario["FotoPerfil"]);
    }

    [Theory]
    [InlineData(10, true)]
    [InlineData(31, false)]
    public void Los_cambios_sensibles_se_bloquean_30_dias(int dias, bool bloqueado)
    {
        // The same date is written to the three date fields that gate sensitive changes: data,
        // profile photo and email.
        var fecha = DateTime.Now.AddDays(-dias).ToString("yyyy-MM-ddTHH:mm:ss");
        Servidor.Cambiar(Usuario, new { Fecha_Nacimiento = "1992-07-15", FechaActualizacion = fecha, FechaActualizacionFotoP = fecha, FechaCambioCorreo = fecha });
        AbrirActualizar(Usuario, "Usuario2024", "Actualizar datos complementarios");
        Dispositivo.EsperarPagina<UltimosD>();
        const string bloqueo = "solo puedes editar tu información sensible una vez cada 30 días";
        // At 10 days the lock message shows at once. At 31 days, saving goes on to the first
        // missing-field question.
        if (bloqueado)
        {
            Dispositivo.EsperarTexto(bloqueo);
        }
        else
        {
            Aviso("Guardar cambios", "¿Cuál es el género?");
            Assert.DoesNotContain(bloqueo, Dispositivo.Texto());
        }
        Dispositivo.Atras();
        Dispositivo.EsperarPagina<ActualizaUsuario>();
        Dispositivo.Tocar("Actualizar foto perfil");
        Dispositivo.EsperarPagina<Foto_perfil>();
        if (bloqueado)
        {
            // Under the lock the photo page shows its banner by itself and hides the capture
            // button.
            Aviso(null, "La foto de perfil no se puede cambiar si no en 30 dias");
            Assert.DoesNotContain("Adjunta foto de perfil", Dispositivo.Texto());
        }
        else
        {
            Dispositivo.EsperarTexto("Adjunta foto de perfil");
        }
        Dispositivo.Atras();
        Dispositivo.EsperarPagina<ActualizaUsuario>();
        Dispositivo.Tocar("Actualizar Correo");
        Dispositivo.EsperarPagina<ActualizarCorreo>();
        Dispositivo.Escribir("Correo electrónico", "laura@nuevo.example");
        Dispositivo.Tocar("Actualizar");
        // The lock message counts the days left, so the 10-day row gives 30 − 10 = 20. At 31 days
        // the code is sent.
        Dispositivo.EsperarTexto(bloqueado ? "Faltan 20 días." : "Código enviado a: laura@nuevo.example", 30);
    }

    [Fact]
    public void ActualizarCorreo_rechaza_un_correo_vacio_o_sin_arroba()
    {
        AbrirActualizar(Usuario, "Usuario2024", "Actualizar Correo");
        Dispositivo.EsperarPagina<ActualizarCorreo>();

        // The first tap is made with the field empty and the second with an address lacking "@",
        // and both show the same banner.
        Aviso("Actualizar", "Por favor, ingrese un correo válido.");
        Dispositivo.Escribir("Correo electrónico", "laura.nuevo.example");
        Aviso("Actualizar", "Por favor, ingrese un correo válido.");
        // Neither attempt recorded an email of type "CambioCorreo".
        Assert.DoesNotContain(Servidor.Estado()["Correos"], c => (string)c["Tipo"] == "CambioCorreo");
    }

    /// <summary>From the profile to the list of addresses.</summary>
    static void AbrirDirecciones()
    {
        AbrirPerfil(Usuario, "Usuario2024");
        Dispositivo.Tocar("Direcciones");
        Dispositivo.EsperarPagina<Direcciones>();
        // Seeing "Oficina" marks the list as loaded.
        Dispositivo.EsperarTexto("Nombre: Oficina");
    }

    /// <summary>
    /// Reads the user's address names from Servidor in stored order; the seeded ones are Casa, then
    /// Oficina.
    /// </summary>
    static IEnumerable<string> NombresDirecciones() =>
        Servidor.Estado()["Direcciones"].Where(d => (string)d["Iduser"] == (string)Servidor.Usuario(Usuario)["Id"]).Select(d => (string)d["Nombre"]);

    [Fact]
    public void AgregarDireccion_pide_cada_campo_y_la_agrega_a_la_lista()
    {
        AbrirDirecciones();
        Assert.Contains("Nombre: Casa", Dispositivo.Texto());
        Dispositivo.Tocar("+ Agregar");
        Dispositivo.EsperarPagina<AgregarDireccion>();

        var campos = new[]
        {
            ("txtNombre", "Finca", "Falta el nombre"), ("txtNombreContacto", "Laura Martínez", "Falta el nombre de contacto"),
            ("txtDepartamento", "Cundinamarca", "Falta el departamento"), ("txtCiudad", "Chía", "Falta la ciudad"),
            ("txtBarrio", "Centro", "Falta el barrio"), ("txtVia", "Carrera 10", "Falta la vía"),
            ("txtN", "12", "Falta el número principal (N) Dirección"), ("txtN2", "5", "Falta el número secundario (N2) Dirección"),
            ("txtTelefono", "3015556677", "Falta el teléfono")
        };
        // Each Guardar with the field still empty must show that field's message, so the array
        // follows the page's check order. Each value is typed only after its message has shown.
        foreach (var (campo, valor, mensaje) in campos)
        {
            Aviso("Guardar", mensaje);
            Dispositivo.Escribir(campo, valor);
        }
        // Before the final Guardar, nothing has been stored.
        Assert.Equal(new[] { "Casa", "Oficina" }, NombresDirecciones());
        Dispositivo.Tocar("Guardar");

        Dispositivo.EsperarTexto("Dirección agregada correctamente");
        Dispositivo.EsperarPagina<Direcciones>(30);
        Dispositivo.EsperarTexto("Nombre: Finca");
        // The new address is added after the seeded ones.
        Assert.Equal(new[] { "Casa", "Oficina", "Finca" }, NombresDirecciones());
    }

    [Fact]
    public void EditarDireccion_carga_la_elegida_y_guarda_el_cambio()
    {
        AbrirDirecciones();

        // The first Editar opens the address with Id 1, whose neighbourhood is "Chapinero".
        Dispositivo.Tocar("Editar");
        Dispositivo.EsperarPagina<EditarDireccion>();
        Dispositivo.EsperarTexto("Chapinero");
        Assert.Contains("Portería 24 horas", Dispositivo.Texto());
        Dispositivo.Escribir("txtBarrio", "Rosales");
        Dispositivo.Tocar("Actualizar");

        Dispositivo.EsperarTexto("Dirección actualizada correctamente");
        Dispositivo.EsperarPagina<Direcciones>(30);
        var casa = Servidor.Estado()["Direcciones"].Single(d => (int)d["Id"] == 1);
        Assert.Equal("Rosales", (string)casa["Barrio"]);
        // Fields left untouched, such as Complemento, keep their values.
        Assert.Equal("Apto 402", (string)casa["Complemento"]);
    }

    [Fact]
    public void Direcciones_elimina_tras_confirmar_y_conserva_la_fila_si_falla()
    {
        AbrirDirecciones();

        Dispositivo.Respuestas.Enqueue(false);
        Dispositivo.Tocar("Eliminar");
        Dispositivo.EsperarAlerta("¿Deseas eliminar esta dirección?");
        Dispositivo.Tocar("Eliminar");
        Dispositivo.Esperar(() => Dispositivo.Toasts.Contains("✅ Dirección eliminada correctamente"), "el aviso de eliminada");
        Dispositivo.Esperar(() => !Dispositivo.Texto().Contains("Nombre: Casa"), "la fila quitada");
        // Only the tapped row, Casa, is deleted on the server.
        Assert.Equal(new[] { "Oficina" }, NombresDirecciones());

        // Blocking the user makes the server refuse the deletion: the error alert appears, the row
        // stays and no second toast is added.
        Servidor.Cambiar(Usuario, new { Bloqueado = true });
        Dispositivo.Tocar("Eliminar");
        Dispositivo.EsperarAlerta("Error al eliminar");
        Assert.Contains("Nombre: Oficina", Dispositivo.Texto());
        Assert.Single(Dispositivo.Toasts);
    }

    /// <summary>Signed in, the menu's "Configuraciones" open.</summary>
    static void AbrirConfigurar(string correo, string password)
    {
        EncenderComo(correo, password);
        Dispositivo.EsperarPagina<Index>();
        Dispositivo.Esperar(() => Dispositivo.Almacen.ContainsKey("Rol"), "el perfil cargado");
        Dispositivo.AbrirMenu();
        // Configuraciones is reached through the menu opened by AbrirMenu.
        Dispositivo.Tocar("Configuraciones");
        Dispositivo.EsperarPagina<Configurar>();
    }

    [Fact]
    public void Configurar_abre_General_y_sus_botones_la_ayuda_y_las_configuraciones()
    {
        AbrirConfigurar(Usuario, "Usuario2024");

        Dispositivo.Tocar("General");
        Dispositivo.EsperarPagina<General>();
        Dispositivo.Tocar("Soporte (ayuda)");
        Dispositivo.EsperarPagina<Vistas.Inicial.CentroAyuda>();
        Dispositivo.Atras();
        Dispositivo.EsperarPagina<General>();
        Dispositivo.Tocar("Configuraciones");
        // The Configuraciones button on General leads back to Configurar.
        Dispositivo.EsperarPagina<Configurar>();
    }

    /// <summary>Configurar → Seguridad → Privacidad.</summary>
    static void AbrirPrivacidad(string correo, string password)
    {
        AbrirConfigurar(correo, password);
        Dispositivo.Tocar("Seguridad");
        Dispositivo.EsperarPagina<Seguridad>();
        Dispositivo.Tocar("Privacidad");
        Dispositivo.EsperarPagina<Vistas.Configuracion.Privacidad.Privacidad>();
    }

    [Fact]
    public void NumeroP_muestra_el_guardado_rechaza_el_vacio_y_guarda_el_nuevo()
    {
        AbrirPrivacidad(Admin, "Admin2024");
        Dispositivo.Tocar("Número privado");
        Dispositivo.EsperarPagina<NumeroP>();

        Dispositivo.EsperarTexto("3001112299");
        // Saving an empty field shows "Ingrese el número" and leaves the server value as it was.
        Dispositivo.Escribir("txtnumerop", "");
        Dispositivo.Tocar("Guardar");
        Dispositivo.EsperarTexto("Ingrese el número");
        Assert.Equal("3001112299", (string)Servidor.Usuario(Admin)["NumeroP"]);
        // A number with a leading "+" is saved as typed, and the app then returns to Privacidad.
        Dispositivo.Escribir("txtnumerop", "+573009990000");
        Dispositivo.Tocar("Guardar");

        Dispositivo.EsperarPagina<Vistas.Configuracion.Privacidad.Privacidad>(30);
        Assert.Equal("+573009990000", (string)Servidor.Usuario(Admin)["NumeroP"]);
    }

    [Fact]
    public void Privacidad_abre_Tips_y_Emergencias_marca_los_numeros()
    {
        AbrirPrivacidad(Usuario, "Usuario2024");

        Dispositivo.Tocar("Tips seguridad");
        Dispositivo.EsperarPagina<Tips>();
        Dispositivo.Atras();
        Dispositivo.EsperarPagina<Vistas.Configuracion.Privacidad.Privacidad>();
        Dispositivo.Tocar("Emergencias");
        Dispositivo.EsperarPagina<Emergencias>();
        Dispositivo.Tocar("Policia");
        Dispositivo.Tocar("Ambulancia");
        Dispositivo.Tocar("Bomberos");

        // Each tap dials its number, recorded in tap order: Policia 112, Ambulancia 125, Bomberos
        // 126.
        Assert.Equal(new[] { "112", "125", "126" }, Dispositivo.Marcados);
    }
}

/*
 * Menu page for account settings: each button pushes one page onto the navigation stack, and the
 * back button pops this page. On construction it reads two values from secure storage and shows an
 * extra button only when the first is set and the second is not.
 */
using CommunityToolkit.Maui.Views;
using EvmeTro.Vistas.Configuracion.ActualizaDatos;
using System;

namespace EvmeTro.Vistas.Configuracion;

public partial class ActualizaUsuario : ContentPage
{
    public ActualizaUsuario() { 
        
        InitializeComponent();
        // VerificaFecha is not awaited, so the constructor returns before storage is read and the
        // button's visibility can change after the page is on screen.
        VerificaFecha();
    }

    public async void VerificaFecha()
    {

        string Fecha = await SecureStorage.GetAsync("FechaActualizacion");
        string Documentos = await SecureStorage.GetAsync("FechaActualizacionDocumentos");
        // The | operator binds tighter than &&, so this reads as Fecha set and Documentos null or
        // empty; for example, Fecha set and Documentos null shows the button.
        if(Fecha != null && Documentos == null | Documentos == "")
        {

            btndigiusuario.IsVisible = true;
        }


    }

    private void btnvolverlogin_Clicked(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }

    private async void btninfob_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new InfoBasica());
    }

    private void btnmcelular_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new ActualizarCelular());
    }

    private void btnmcontraseña_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new ActualizarContraseña());
    }

    private void btnseguridad_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new UltimosD());
    }

    private void btnfotob_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new Foto_perfil());
    }

    private void btndigiusuario_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new DigiUsuarioEdita());
    }

    private void btncorreo_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new ActualizarCorreo());
    }
}

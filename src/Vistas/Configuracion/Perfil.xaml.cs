/*
 * Shows the signed-in user's profile: it reads the user name and role from SecureStorage into
 * labels and reveals at most one role-specific button. Each button handler plays a short animation
 * on itself and then pushes another page onto the navigation stack.
 */
using EvmeTro.Vistas.Configuracion.Cysalor;
using EvmeTro.Vistas.Gestiones.Administracion;
using EvmeTro.Vistas.Inicial;

namespace EvmeTro.Vistas.Configuracion;

public partial class Perfil : ContentPage
{
    public Perfil()
	{
		InitializeComponent();
        // Carga is async void and not awaited, so the constructor returns first and the labels
        // fill in once the storage reads finish.
        Carga();
    }
    public async void Carga()
    {
        var nombreUser = await SecureStorage.GetAsync("NombreUser");
        var rol = await SecureStorage.GetAsync("Rol");
        if(!string.IsNullOrEmpty(rol))
        {
            Lbrol.Text = rol;
            // Only the exact strings "Administrador" and "Verificador" reveal a button; any other
            // role reveals neither.
            if (rol == "Administrador")
            {
                btnadministrar.IsVisible = true;
            }
            else if (rol == "Verificador")
            {
                btnverificador.IsVisible = true;
            }
        }
        if (!string.IsNullOrEmpty(nombreUser))
        {
            NombreU.Text = nombreUser;
        }
    }

    private async void btnactualizaD_Clicked(object sender, EventArgs e)
    {
        // The animations are awaited so the push happens only after the button returns to its
        // resting state.
        await btnactualizaD.FadeTo(0, 100);
        await btnactualizaD.FadeTo(1, 100);
        await Navigation.PushAsync(new ActualizaUsuario());

    }

    private async void btninfobancaria_Clicked(object sender, EventArgs e)
    {
        // A duration of 0 makes the turn instant; the turn back uses the default length.
        await btninfobancaria.RotateTo(100, 0); // rotar hacia la derecha
        await btninfobancaria.RotateTo(0);
        await Navigation.PushAsync(new InfoBanca());

    }

    private async void btndirecciones_Clicked(object sender, EventArgs e)
    {
        await btndirecciones.TranslateTo(0, 100); // mover hacia abajo
        await btndirecciones.TranslateTo(0, 0);
        await Navigation.PushAsync(new Direcciones());

    }

    private async void btninformes_Clicked(object sender, EventArgs e)
    {
        // Two 1000 ms halves delay navigation by about two seconds.
        await btninformes.RotateYTo(180, 1000); // girar horizontalmente
        await btninformes.RotateYTo(0, 1000);
        await Navigation.PushAsync(new Informes());

    }

    private async void btnadministrar_Clicked(object sender, EventArgs e)
    {
        await btnadministrar.RotateYTo(180, 1000); // girar horizontalmente
        await btnadministrar.RotateYTo(0, 1000);
        await Navigation.PushAsync(new Administrar());
    }

    private async void btnverificador_Clicked(object sender, EventArgs e)
    {
        // This is the same flip as the other role button, before opening Verificar.
        await btnverificador.RotateYTo(180, 1000); // girar horizontalmente
        await btnverificador.RotateYTo(0, 1000);
        await Navigation.PushAsync(new Verificar());
    }

}

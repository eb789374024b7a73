/*
 * Shows one SolicitudesDomi entry, playing its Imagen in VideoPlayer when the name is exactly
 * "Video validación inicial" and otherwise showing it in DocuZoom, with the name in Lbnombredocu.
 */
using static EvmeTro.Servicios.Cysalor.Admin;

namespace EvmeTro.Vistas.Gestiones.Administracion;

public partial class ZoomDocu : ContentPage
{
	public ZoomDocu(SolicitudesDomi domi)
	{
		InitializeComponent();
		// A null entry leaves the page as InitializeComponent built it.
		if (domi != null)
		{
			// The match is exact and case-sensitive, so any other spelling goes to DocuZoom.
			if (domi.Nombre == "Video validación inicial")
			{
				// Configurar el VideoPlayer
				Lbnombredocu.Text = domi.Nombre;
				Lbnombredocu.IsVisible = true;
                VideoPlayer.Source = domi.Imagen;
				DocuZoom.IsVisible = false;
                VideoPlayer.IsVisible = true;
            }
			else
			{
                DocuZoom.IsVisible = true;
                VideoPlayer.IsVisible = false;
                DocuZoom.Source = domi.Imagen;
				Lbnombredocu.Text = domi.Nombre;
				Lbnombredocu.IsVisible = true;
			}
		}
	}
}

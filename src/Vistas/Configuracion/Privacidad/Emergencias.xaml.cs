/*
 * Emergency-contact page whose three button handlers each pass a fixed number to PhoneDialer.Open,
 * which opens the device dialer rather than placing the call. The handlers share no state, and
 * each one catches any exception from the dialer and reports it in an alert.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;

namespace EvmeTro.Vistas.Configuracion.Privacidad;


public partial class Emergencias : ContentPage
{
	public Emergencias()
	{
		InitializeComponent();

		
	}

    private void btnpolici_Clicked(object sender, EventArgs e)
    {
        try
        {
            PhoneDialer.Open("112");

        }
        catch (Exception ex)
        {

            // The alert text is "Error" followed by the exception's full ToString output, so it
            // includes the stack trace.
            DisplayAlert("Estado", "Error" + ex, "ok");
        }
    }

    private void btnambulancia_Clicked(object sender, EventArgs e)
    {

        try
        {
            PhoneDialer.Open("125");
        
        }
        catch (Exception ex)
        {

            DisplayAlert("Estado", "Error" + ex, "ok");
        }
      
    }

    private void btnbomberos_Clicked(object sender, EventArgs e)
    {
        try
        {
            PhoneDialer.Open("126");
        }
        catch (Exception ex)
        {

            DisplayAlert("Estado", "Error" + ex, "ok");
        }
    }
}

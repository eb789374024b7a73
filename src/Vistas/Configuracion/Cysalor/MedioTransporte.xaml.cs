using EvmeTro.Servicios.Cysalor;

namespace EvmeTro.Vistas.Configuracion.Cysalor;

public partial class MedioTransporte : ContentPage
{
	/// <summary>
	/// Index 0 holds a placeholder label, not a real choice; the click handler rejects
	/// SelectedIndex 0, so the real options must stay at index 1 and later.
	/// </summary>
	public System.Collections.ObjectModel.ObservableCollection<string> Items { get; set; }
	private Inscripcion Ins = new Inscripcion();
	public MedioTransporte()
	{
		InitializeComponent();
		// Inicializa la colección de datos
		Items = new System.Collections.ObjectModel.ObservableCollection<string>
		{
			"Medio de transporte", "Caminando", "Bicicleta", "Motocicleta","Carro"
		};

		// Establece el ItemsSource del Picker
		txtmediot.ItemsSource = Items;
	}
	private async Task MostrarBanner(string mensaje, Microsoft.Maui.Graphics.Color colorFondo)
	{
		Banner.BackgroundColor = colorFondo;
		BannerText.Text = mensaje;
		Banner.IsVisible = true;
		await Banner.FadeTo(1, 250, Easing.CubicIn);
		await Task.Delay(3000); // Espera 3 segundos
		await Banner.FadeTo(0, 250, Easing.CubicOut);
		Banner.IsVisible = false;
	}
	private async void btncontinuar_Clicked(object sender, EventArgs e)
	{
		// Validación: verificar si se seleccionó un medio de transporte
		if (txtmediot.SelectedIndex == 0 || string.IsNullOrEmpty(txtmediot.SelectedItem?.ToString()))
		{
			// Muestra el banner con el mensaje de error
			await MostrarBanner("¿Cuál es el medio de transporte? (A pie, Bicicleta, Moto o Carro)", Microsoft.Maui.Graphics.Colors.Red);
			return; // Detiene la ejecución del método
		}
		// Si todo está correcto, continúa con el proceso
		string Token = await SecureStorage.GetAsync("TokenUser");
		string MTransporte = txtmediot.SelectedItem.ToString();

		// The choice is stored on the device before the server call, so it stays saved even when
		// the update fails.
		await SecureStorage.SetAsync("Medio_transporte", MTransporte);

		bool Response = await Ins.ActualizaMedioTransporte(Token, MTransporte);

		if (Response)
		{
			// Navigation waits for the banner to finish, about 3.5 seconds (250 ms fade in, 3000
			// ms wait, 250 ms fade out).
			await MostrarBanner("Bien ya casi terminamos", Microsoft.Maui.Graphics.Colors.Green);
			// Crear una instancia de la página destino
			var paginaDestino = new PreDigitaliza();

			// Navegar a la página
			await Navigation.PushAsync(paginaDestino);
		}
		else
		{
			await MostrarBanner("Error al guardar medio de transporte", Microsoft.Maui.Graphics.Colors.Red);
		}
	}
}

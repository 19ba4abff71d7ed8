/*
 * Shows the company logo on a page without a navigation bar and grows it in an animation. After
 * that, it replaces the application's main page with a navigation page holding a new category
 * master-detail page.
 */
using Xamarin.Forms;

namespace Mercado {
	internal class SplashScreen : ContentPage {
		Image SplashImage { get; set; }

		public SplashScreen() {
			NavigationPage.SetHasNavigationBar(this, false);

			AbsoluteLayout absoluteLayout = new AbsoluteLayout();

			SplashImage = new Image() {
				Source = StorageEmpresa.CaminhoImagemLogo,
				HeightRequest = 110,
				WidthRequest = 110
			};

			AbsoluteLayout.SetLayoutFlags(SplashImage, AbsoluteLayoutFlags.PositionProportional);
			// The proportional position (0.5, 0.45) centers the image horizontally and places it
			// slightly above the vertical middle, with its size taken from the 110-unit requests.
			AbsoluteLayout.SetLayoutBounds(SplashImage, new Rectangle(0.5, 0.45, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

			absoluteLayout.Children.Add(SplashImage);

			BackgroundColor = Stylesheet.SplashBackgroundColor;
			Content = absoluteLayout;
			SplashImage.Scale = 1;
		}

		protected override async void OnAppearing() {
			base.OnAppearing();
			// The logo grows from scale 1 to 2.3 over 2000 ms, and awaiting it means the main page
			// is swapped in only after the animation ends.
			await SplashImage.ScaleTo(2.3, 2000);
			CategoriasMasterDetailPage paginaPrincipal = new CategoriasMasterDetailPage();
			App.paginaPrincipal = paginaPrincipal;
			NavigationPage.SetHasNavigationBar(paginaPrincipal, false);
			Application.Current.MainPage = new NavigationPage(paginaPrincipal);
		}
	}
}

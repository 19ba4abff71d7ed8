/*
 * Sets sizes for the product dialog image and the club logo according to the device type, and
 * builds the logo's image source. AtualizarTamanhoImagem writes the static TamanhoImageClube, and
 * that value stays in effect until the next call.
 */
using System;

namespace Mercado
{
	public class ImagemDialogo
	{
		public static int TamanhoImageClube = 50;

		/// <summary>
		/// The address is built from StorageEmpresa.IdEmpresa and the tamanho path segment. Caching
		/// is off, so each load fetches the logo again.
		/// </summary>
		public static Xamarin.Forms.UriImageSource GetUriImageSourceClube(string tamanho)
		{
			return (new Xamarin.Forms.UriImageSource()
			{
				CachingEnabled = false,
				Uri = new Uri($"https://shop.example/images/clientes/{StorageEmpresa.IdEmpresa}/clube/{ tamanho }/logo.png")
			});
		}

		public static void AtualizarTamanhoImagem(Xamarin.Forms.Image FotoProduto_Dialog_image, Xamarin.Forms.Image Foto_Clube_Image)
		{
			// An idiom not handled below, such as Unsupported, leaves the photo size unchanged.
			// The logo then keeps the previous TamanhoImageClube, which starts at 50.
			switch (Xamarin.Forms.Device.Idiom)
			{
				case Xamarin.Forms.TargetIdiom.Desktop:
					FotoProduto_Dialog_image.HeightRequest = 320;
					FotoProduto_Dialog_image.WidthRequest = 320;
					TamanhoImageClube = 55;
					break;
				case Xamarin.Forms.TargetIdiom.Tablet:
					FotoProduto_Dialog_image.HeightRequest = 300;
					FotoProduto_Dialog_image.WidthRequest = 300;
					TamanhoImageClube = 45;

					// On iOS tablets the 300 set just above is replaced with 400.
					if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
					{
						FotoProduto_Dialog_image.HeightRequest = 400;
						FotoProduto_Dialog_image.WidthRequest = 400;
					}

					break;
				case Xamarin.Forms.TargetIdiom.Phone:
					FotoProduto_Dialog_image.HeightRequest = 260;
					FotoProduto_Dialog_image.WidthRequest = 260;
					TamanhoImageClube = 42;
					break;
				case Xamarin.Forms.TargetIdiom.TV:
					FotoProduto_Dialog_image.HeightRequest = 260;
					FotoProduto_Dialog_image.WidthRequest = 260;
					TamanhoImageClube = 42;
					break;
				case Xamarin.Forms.TargetIdiom.Watch:
					FotoProduto_Dialog_image.HeightRequest = 25;
					FotoProduto_Dialog_image.WidthRequest = 25;
					TamanhoImageClube = 20;
					break;
			}

			// The logo gets twice the chosen size; on a phone 42 gives 84 for both height and
			// width.
			Foto_Clube_Image.HeightRequest = TamanhoImageClube * 2;
			Foto_Clube_Image.WidthRequest = TamanhoImageClube * 2;
		}
	}
}

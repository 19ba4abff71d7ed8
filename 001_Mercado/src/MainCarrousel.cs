/*
 * Steps through MainPage.banners, keeping the current position in Index and wrapping around at
 * both ends. Each call returns a new Image with caching off. If a step fails, the methods fall
 * back to the first banner, or return an Image with no source when there are no banners.
 */
using System;
using Xamarin.Forms;

namespace Mercado
{
	class MainCarrousel
	{
		public int Index { get; private set; }

		public MainCarrousel()
		{
			this.Index = 0;
		}

		/// <summary>
		/// Throws when the list is empty. The carousel starts again at the first banner (a reload of the home).
		/// </summary>
		public Image GetFirstBanner()
		{
			// Resets the position, so the next or back call moves relative to the first banner.
			Index = 0;
			return new Image()
			{
				Source = new UriImageSource
				{
					CachingEnabled = false,
					Uri = new Uri(MainPage.banners[0].UrlImagem)
				}
			};
		}

		public Image GetNextBanner()
		{
			var Imagem = new Image();

			try
			{
				Index++;

				// With 3 banners the position goes 2 → 3 and wraps to 0.
				if (Index == MainPage.banners.Count)
				{
					Index = 0;
				}

				Imagem.Source = new UriImageSource
				{
					CachingEnabled = false,
					Uri = new Uri(MainPage.banners[Index].UrlImagem)
				};
			}
			catch (Exception)
			{
				// Reached when the list is null or empty, or a URL is invalid. Index is not reset,
				// so it may remain out of range.
				if(ValidaExistenciaBannerErrorSetPrimeiroBanner())
				{
					Imagem.Source = new UriImageSource
					{
						CachingEnabled = false,
						Uri = new Uri(MainPage.banners[0].UrlImagem)
					};
				}
			}
			return Imagem;
		}

		public Image GetBackBanner()
		{
			var Imagem = new Image();

			try
			{
				Index--;

				if (Index < 0)
				{
					// With 3 banners the position goes 0 → -1 and wraps to 2. On an empty list it
					// becomes -1, the indexing throws, and the catch returns an Image with no
					// source.
					Index = MainPage.banners.Count - 1;
				}

				Imagem.Source = new UriImageSource
				{
					CachingEnabled = false,
					Uri = new Uri(MainPage.banners[Index].UrlImagem)
				};
			}
			catch (Exception)
			{
				if (ValidaExistenciaBannerErrorSetPrimeiroBanner())
				{
					Imagem.Source = new UriImageSource
					{
						CachingEnabled = false,
						Uri = new Uri(MainPage.banners[0].UrlImagem)
					};
				}
			}


			return Imagem;
		}

		public bool GetIsBanners()
		{
			// Throws if banners is null, unlike the check in
			// ValidaExistenciaBannerErrorSetPrimeiroBanner.
			return MainPage.banners.Count > 0;
		}

		private bool ValidaExistenciaBannerErrorSetPrimeiroBanner()
		{
			if(MainPage.banners != null && MainPage.banners.Count > 0)
			{
				return true;
			}
			return false;
		}
    }
}

/*
 * Fills the product-detail dialog from the page's current produto, and sets up the page and the
 * tap on a grid of offers or sections. ResetDialogProdutoDetalhes and its OnMainThread twin take
 * the same steps. First they set the view for stock on hand, then the labels, then the price
 * layout for the product's kind, and then a default quantity. They end by queuing the total price,
 * the cart icon and the message refresh, the same work that SetProdutoOnDialog does alone. The tap
 * handler checks connectivity and then loads either every offer or one product section.
 */
using Mercado.Models;
using Newtonsoft.Json;
using OneSignalSDK.Xamarin;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
	public partial class MainPage : ContentPage
	{
		#region Atributos
		/// <summary>
		/// Static, so all MainPage instances share these; banners and main stay null until
		/// something assigns them.
		/// </summary>
		public static List<EntidadeBanner> banners = null;
		public static bool IsFist = true;
		public static MainPage main = null;
		public static int pagina = 0;
		#endregion

		#region Produto
		/// <summary>
		/// Queues all of its work onto the UI thread, so it can be called from any thread.
		/// </summary>
		private void ResetDialogProdutoDetalhes()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				Estoque_StackLayout.IsVisible = false;
				Container_PrecoAntigo.IsVisible = ValidaOferta();
				Observacao_Dialog_Container.IsVisible = produto.IsObs;

				// Zero or negative stock counts as out of stock: the note, quantity and add
				// controls are hidden and the price label reads "SEM ESTOQUE".
				if (produto.Estoque <= 0)
				{
					Observacao_Dialog_Container.IsVisible = false;
					QtdTotal_Info_StackLayout.IsVisible = false;
					Botoes_Add_Grid.IsVisible = false;
					Container_PrecoAntigo.IsVisible = false;

					preco_Dialog_Label.TextColor = Stylesheet.ProdSemEstoqueLabelColor;
					preco_Dialog_Label.Text = "SEM ESTOQUE";
				}
				else
				{
					QtdTotal_Info_StackLayout.IsVisible = true;
					Botoes_Add_Grid.IsVisible = true;

					preco_Dialog_Label.TextColor = Stylesheet.PrecoLabelColor;
					preco_Dialog_Label.Text = "R$ " + produto.Preco.ToString("N");

					// The low-stock note is only considered when the product has stock.
					NotaEstoqueBaixo();
				}

				NomeProduto_Dialog_Label.Text = produto.NomeProduto;
				precoAntigo_Dialog_Label.Text = produto.PrecoAntigo;
				Obs_Entry_Dialog.Text = produto.Obs;
				// Removes focus left in the note field by the product shown before.
				Obs_Entry_Dialog.Unfocus();
				SetIconFavorito();

				preco_Dialog_Label.TextColor = Color.Blue;
				precoClube_Dialog_Label.TextColor = Color.Red;
				precoClube_Dialog_Label.FontSize = 18;
				preco_Risco_Dialog_Label.IsVisible = false;

				// Only the first matching flag applies, in this order: special offer, wholesale,
				// exclusive, club. A product flagged both wholesale and club gets the wholesale
				// layout.
				if (produto.IsOfertaEspecial)
				{
					Container_PrecoAntigo.IsVisible = false;					
				}
				else if (produto.IsAtacado)
				{
					// Wholesale prices appear only with stock. Example: with 6 as the formatted
					// quantity, the label reads "Comprando 6, ou mais, cada uma sai por:" above
					// the PrecoAtacado price.
					if (produto.Estoque > 0)
					{
						preco_Dialog_Label.Text = "R$ " + produto.Preco.ToString("N");
						preco_Dialog_Label.TextColor = Color.Red;

						clienteClube_Dialog_Label.Text = "Comprando " + produto.QuantidadeAtacadoFormatada + ", ou mais, cada uma sai por:";
						precoClube_Dialog_Label.Text = "R$ " + produto.PrecoAtacado.ToString("N");
						precoClube_Dialog_Label.TextColor = Color.FromHex("#6000a7");

						GerenciarPrecoAtacado_DialogoProduto();
						Container_PrecoAntigo.IsVisible = true;
						InfoPreco_Clube_Dialog_StackLayout.IsVisible = true;
						precoAntigo_Dialog_Label.IsVisible = false;
					}
				}
				else if (produto.IsExclusivo)
				{
					// A null or empty old price leaves the container as ValidaOferta set it at the
					// start.
					if (produto.PrecoAntigo != null &&
						produto.PrecoAntigo.Length > 0)
					{
						Container_PrecoAntigo.IsVisible = true;
						precoAntigo_Dialog_Label.Text = produto.PrecoAntigo;
					}
				}
				else if (produto.IsClube)
				{
					// The club price appears only when the club price is strictly lower and stock
					// exists. Example: Preco 10.00, PrecoClube 8.50 and stock 3 show both prices;
					// with PrecoClube 10.00 nothing changes. The club image is shown in either
					// case.
					if (produto.Preco > produto.PrecoClube && produto.Estoque > 0)
					{
						precoAntigo_Dialog_Label.Text = produto.PrecoAntigo;
						preco_Dialog_Label.Text = "R$ " + produto.Preco.ToString("N");

						clienteClube_Dialog_Label.Text = ("Cliente " + Storage.NomeDoClubeDaEmpresa + " paga").ToUpper();
						precoClube_Dialog_Label.Text = "R$ " + produto.PrecoClube.ToString("N");

						Container_PrecoAntigo.IsVisible = true;
						InfoPreco_Clube_Dialog_StackLayout.IsVisible = true;
					}

					Foto_Clube_Image.IsVisible = true;
				}

				// This runs after the per-kind branches, so it overrides them. A wholesale item
				// whose Preco equals GetPrecoAntigo() loses the container that the wholesale
				// branch made visible.
				if (produto.Preco == produto.GetPrecoAntigo() ||
					produto.Estoque <= 0)
				{
					Container_PrecoAntigo.IsVisible = false;
				}

				// An unset quantity gets a default: products measured in "g" start at QtdInicial,
				// and all others start at 1.
				if (produto.Qtd == 0)
				{
					if (produto.UnMedida == "g")
					{
						produto.Qtd = produto.QtdInicial;
					}
					else
					{
						produto.Qtd = 1;
					}
				}

				// The thread only posts back to the UI thread. The total and dialog refresh
				// therefore run in a later UI-thread pass, after the field and label assignments
				// above are done.
				new Thread(() =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						produto.CalculaPrecoTotal();
						SetProdutoInDialog_QtdPreco();
						DeletaProduto_Dialog_Image.IsVisible = ManagerCarrinho.IsProdutoCarrinho(produto.IdProdutoGenerico);
						ManagerMensagensSobreTempoDeVidaDoPedido();
						GerenciaMensagemSobreClubeDeVantagens();
					});

				}) { IsBackground = true }.Start();
			});
		}

		/// <summary>
		/// Touches views directly, so callers must already be on the UI thread. Apart from that it
		/// takes the same steps as ResetDialogProdutoDetalhes.
		/// </summary>
		private void ResetDialogProdutoDetalhesOnMainThread()
		{
			Estoque_StackLayout.IsVisible = false;
			Container_PrecoAntigo.IsVisible = ValidaOferta();
			Observacao_Dialog_Container.IsVisible = produto.IsObs;

			if (produto.Estoque <= 0)
			{
				Observacao_Dialog_Container.IsVisible = false;
				QtdTotal_Info_StackLayout.IsVisible = false;
				Botoes_Add_Grid.IsVisible = false;
				Container_PrecoAntigo.IsVisible = false;

				preco_Dialog_Label.TextColor = Stylesheet.ProdSemEstoqueLabelColor;
				preco_Dialog_Label.Text = "SEM ESTOQUE";
			}
			else
			{
				QtdTotal_Info_StackLayout.IsVisible = true;
				Botoes_Add_Grid.IsVisible = true;

				preco_Dialog_Label.TextColor = Stylesheet.PrecoLabelColor;
				preco_Dialog_Label.Text = "R$ " + produto.Preco.ToString("N");

				NotaEstoqueBaixo();
			}

			NomeProduto_Dialog_Label.Text = produto.NomeProduto;
			precoAntigo_Dialog_Label.Text = produto.PrecoAntigo;
			Obs_Entry_Dialog.Text = produto.Obs;
			Obs_Entry_Dialog.Unfocus();
			SetIconFavorito();

			preco_Dialog_Label.TextColor = Color.Blue;
			precoClube_Dialog_Label.TextColor = Color.Red;
			precoClube_Dialog_Label.FontSize = 18;
			preco_Risco_Dialog_Label.IsVisible = false;

			if (produto.IsOfertaEspecial)
			{
				Container_PrecoAntigo.IsVisible = false;
			}
			else if (produto.IsAtacado)
			{
				if (produto.Estoque > 0)
				{
					preco_Dialog_Label.Text = "R$ " + produto.Preco.ToString("N");
					preco_Dialog_Label.TextColor = Color.Red;

					clienteClube_Dialog_Label.Text = "Comprando " + produto.QuantidadeAtacadoFormatada + ", ou mais, cada uma sai por:";
					precoClube_Dialog_Label.Text = "R$ " + produto.PrecoAtacado.ToString("N");
					precoClube_Dialog_Label.TextColor = Color.FromHex("#6000a7");

					GerenciarPrecoAtacado_DialogoProduto();
					Container_PrecoAntigo.IsVisible = true;
					InfoPreco_Clube_Dialog_StackLayout.IsVisible = true;
					precoAntigo_Dialog_Label.IsVisible = false;
				}
			}
			else if (produto.IsExclusivo)
			{
				if (produto.PrecoAntigo != null &&
					produto.PrecoAntigo.Length > 0)
				{
					Container_PrecoAntigo.IsVisible = true;
					precoAntigo_Dialog_Label.Text = produto.PrecoAntigo;
				}
			}
			else if (produto.IsClube)
			{
				if (produto.Preco > produto.PrecoClube && produto.Estoque > 0)
				{
					precoAntigo_Dialog_Label.Text = produto.PrecoAntigo;
					preco_Dialog_Label.Text = "R$ " + produto.Preco.ToString("N");

					clienteClube_Dialog_Label.Text = ("Cliente " + Storage.NomeDoClubeDaEmpresa + " paga").ToUpper();
					precoClube_Dialog_Label.Text = "R$ " + produto.PrecoClube.ToString("N");

					Container_PrecoAntigo.IsVisible = true;
					InfoPreco_Clube_Dialog_StackLayout.IsVisible = true;
				}

				Foto_Clube_Image.IsVisible = true;
			}

			if (produto.Preco == produto.GetPrecoAntigo() ||
				produto.Estoque <= 0)
			{
				Container_PrecoAntigo.IsVisible = false;
			}

			// Like the dispatching version, this writes a default quantity back into produto, so a
			// later open keeps it.
			if (produto.Qtd == 0)
			{
				if (produto.UnMedida == "g")
				{
					produto.Qtd = produto.QtdInicial;
				}
				else
				{
					produto.Qtd = 1;
				}
			}

			// The final refresh is deferred to a later UI-thread pass in the same way as in
			// ResetDialogProdutoDetalhes.
			new Thread(() =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					produto.CalculaPrecoTotal();
					SetProdutoInDialog_QtdPreco();
					DeletaProduto_Dialog_Image.IsVisible = ManagerCarrinho.IsProdutoCarrinho(produto.IdProdutoGenerico);
					ManagerMensagensSobreTempoDeVidaDoPedido();
					GerenciaMensagemSobreClubeDeVantagens();
				});

			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Refreshes only the quantity, total price, cart icon and messages, and leaves the price
		/// layout set by a reset alone. It suits changes to quantity or cart state.
		/// </summary>
		private void SetProdutoOnDialog()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				// The total must be recalculated before SetProdutoInDialog_QtdPreco, so the dialog
				// shows the current quantity's price.
				produto.CalculaPrecoTotal();
				SetProdutoInDialog_QtdPreco();
				DeletaProduto_Dialog_Image.IsVisible = ManagerCarrinho.IsProdutoCarrinho(produto.IdProdutoGenerico);
				ManagerMensagensSobreTempoDeVidaDoPedido();
				GerenciaMensagemSobreClubeDeVantagens();
			});
		}
		#endregion

		private void Init()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				// On UWP only, the navigation bar and back button are hidden and the carousel gets
				// a fixed 350 height, centered with no margin.
				if (Device.RuntimePlatform == Device.UWP)
				{
					NavigationPage.SetHasNavigationBar(this, false);
					NavigationPage.SetHasBackButton(this, false);

					Caroussel_Container.HeightRequest = 350;
					Caroussel_Container.HorizontalOptions = LayoutOptions.CenterAndExpand;
					Caroussel_Container.Margin = new Thickness(0);
				}

				ImagemDialogo.AtualizarTamanhoImagem(FotoProduto_Dialog_image, Foto_Clube_Image);
				BackgroundColor = Stylesheet.BackgroundColor;
				TentarNovamente_Button.BackgroundColor = Stylesheet.DefaultBackgroundColor;
				Load_ActivityIndicator.Color = Stylesheet.DefaultBackgroundColor;
			});
		}

		/// <summary>
		/// Same setup as Init, but it must be called on the UI thread because it does not dispatch.
		/// </summary>
		private void InitOnMainThread()
		{
			if (Device.RuntimePlatform == Device.UWP)
			{
				NavigationPage.SetHasNavigationBar(this, false);
				NavigationPage.SetHasBackButton(this, false);

				Caroussel_Container.HeightRequest = 350;
				Caroussel_Container.HorizontalOptions = LayoutOptions.CenterAndExpand;
				Caroussel_Container.Margin = new Thickness(0);
			}

			ImagemDialogo.AtualizarTamanhoImagem(FotoProduto_Dialog_image, Foto_Clube_Image);
			BackgroundColor = Stylesheet.BackgroundColor;
			TentarNovamente_Button.BackgroundColor = Stylesheet.DefaultBackgroundColor;
			Load_ActivityIndicator.Color = Stylesheet.DefaultBackgroundColor;
		}

		#region Secoes e Ofertas
		/// <summary>
		/// sender must be a ProdutoGridControl, or the cast throws InvalidCastException before any
		/// work is queued.
		/// </summary>
		internal void OfertasGridView_Tapped(object sender, EventArgs e)
		{
			ProdutoGridControl produtoGridControl = ((ProdutoGridControl)sender);

			new Thread(() =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// When offline, an alert is shown and nothing is loaded.
					if (!CrossConnectivity.Current.IsConnected)
					{
						DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
						return;
					}

					if (produtoGridControl.SecaoIsOfertas)
					{
						// A one-shot 250 ms delay: the callback returns false, so the timer does
						// not repeat.
						Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
						{
							RecuperarTodasOfertas_Web(produtoGridControl.CodOfertaSecao);
							return false;
						});
					}
					else
					{
						// StarSecond is called both before and after the new control is built. The
						// control copies the name, color and department of the tapped one, targets
						// PageAba.Second, and is stored in AppData before the section load starts.
						ProdutoGridControlModelView.StarSecond();
						AppData.produtoGridControl = new ProdutoGridControl(produtoGridControl.Nomegrupo, produtoGridControl.Cor, true, PageAba.Second)
						{
							IdDepartamento = produtoGridControl.IdDepartamento,
						};

						ProdutoGridControlModelView.StarSecond();
						RecuperarSecaoProdutoGruposAsync_Web();
					}
				});

			}) { IsBackground = true }.Start();
		}
		#endregion
	}
}

/*
 * Runs the main page's product dialog and the cart requests made from it. SetProdutoInDialog fills
 * the dialog from the shared `produto` field and picks a price layout from its offer flags and
 * stock. The plus and minus buttons change produto.Qtd within stock and per-customer limits. Add,
 * update and remove post a DCProdutoPedido as JSON through the shared `http` BaseServer, and their
 * completion handlers update ManagerCarrinho, ItemContainer and the dialog. UI work is queued by
 * starting a thread that only calls Device.BeginInvokeOnMainThread, so it runs later on the UI
 * thread; OnAppearing uses static flags set by other pages to reload or re-sync the grid.
 */
using System;
using Mercado.Models;
using Plugin.Connectivity;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Forms;

namespace Mercado
{
	public partial class MainPage : ContentPage
	{
		private void Pesquisar_PorDepartamento_Padaria()
		{
			// Runs only when the side menu exists. The menu call reads AppData.produtoGridControl
			// only after Modelo_PorDepartamento_Padaria has run, and the groups are then fetched
			// from the web.
			if (CategoriasMasterDetailPageMaster.menuLateral != null)
			{
				Modelo_PorDepartamento_Padaria();
				CategoriasMasterDetailPageMaster.menuLateral.AbreDepartamento(AppData.produtoGridControl.IdDepartamento, AppData.produtoGridControl.Nomegrupo);
				RecuperarGrupos_Web();
			}
		}

		private void Pesquisar()
		{
			// The extra-categories grid is hidden before the search runs on the current search bar
			// text.
			MaisCategorias_LayoutViewSecond_Grid.IsVisible = false;
			RealizarPesquisaProdutos_Web(Pesquisa_SearchBar.Text);
		}

		private void SetProdutoInDialog_QtdPreco()
		{
			// Both quantity labels get the same formatted value. "N" formats with the current
			// culture's separators and two decimals, so a total of 12.5 shows as "R$ 12.50" or "R$
			// 12,50".
			Qtd_Dialog_Label.Text = produto.QtdFormated;
			PrecoTotal_Dialog_Label.Text = "R$ " + produto.PrecoTotal.ToString("N");
			Qtd_Add_Dialog_Label.Text = produto.QtdFormated;

		}

		/// <summary>
		/// True only for an offer whose current price differs from the old price string after "R$"
		/// is removed and the rest is parsed. For example, Preco 8 and PrecoAntigo "R$10" give
		/// true. A null old price, a product that is not an offer, or an unparsable string (caught)
		/// all give false.
		/// </summary>
		private bool ValidaOferta()
        {
			try
			{
				if (produto.PrecoAntigo == null)
				{
					return false;
				}

				if (produto.IsOferta)
				{
					return produto.Preco != decimal.Parse(produto.PrecoAntigo.Replace("R$", ""));
				}				
			}
			catch (Exception)
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// The order matters because later steps override earlier ones. Defaults are set first,
		/// then the stock branch, then one offer-type branch, then a final old-price check. Finally
		/// Qtd gets its default, and the total is queued so that it uses that quantity.
		/// </summary>
		private void SetProdutoInDialog()
		{
			new System.Threading.Thread(() =>
		  {
			  Device.BeginInvokeOnMainThread(() =>
			  {
					// The low-stock note is hidden here. Only NotaEstoqueBaixo, called in the
					// in-stock branch, can show it again.
					Estoque_StackLayout.IsVisible = false;
					Container_PrecoAntigo.IsVisible = ValidaOferta();
				    Observacao_Dialog_Container.IsVisible = produto.IsObs;

				    // A stock of zero or less hides the observation, quantity, add buttons and old
				    // price, and replaces the price with a text. The offer branches below add to
				    // this only when stock is positive.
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

				    // The club label style and strike line are reset on each opening. The dialog's
				    // labels are reused, so the wholesale styling of the product shown before
				    // would otherwise remain.
				    precoClube_Dialog_Label.TextColor = Color.Red;
				    precoClube_Dialog_Label.FontSize = 18;
				    preco_Risco_Dialog_Label.IsVisible = false;
				    precoAntigo_Dialog_Label.IsVisible = true;

				    // These branches exclude each other and are tested in this order. A product
				    // flagged both as special offer and club gets only the special-offer handling.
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
						        // In the wholesale layout, the normal price is shown in red and
						        // the wholesale unit price in purple. The text names the minimum
						        // quantity that triggers the wholesale price.
						        clienteClube_Dialog_Label.Text = $"Comprando {produto.QuantidadeAtacadoFormatada}, ou mais, cada uma sai por:";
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
					      if (produto.PrecoAntigo != null && produto.PrecoAntigo.Length > 0)
					      {
						        Container_PrecoAntigo.IsVisible = true;
						        precoAntigo_Dialog_Label.Text = produto.PrecoAntigo;
					      }
				    }
				    else if (produto.IsClube)
				    {
					    // The club price is shown only when it is below the normal price and stock
					    // is positive. The club image is shown for every club product in either
					    // case.
					    if(produto.Preco > produto.PrecoClube && produto.Estoque > 0)
					    {
						    precoAntigo_Dialog_Label.Text = produto.PrecoAntigo;
						    preco_Dialog_Label.Text = "R$ " + produto.Preco.ToString("N");
						    clienteClube_Dialog_Label.Text = $"Cliente {Storage.NomeDoClubeDaEmpresa}".ToUpper() + " paga";
						    precoClube_Dialog_Label.Text = "R$ " + produto.PrecoClube.ToString("N");
						
						    Container_PrecoAntigo.IsVisible = true;
						    InfoPreco_Clube_Dialog_StackLayout.IsVisible = true;
					    }

					    Foto_Clube_Image.IsVisible = true;
				    }

				    // This is the final override. The old-price container is hidden whenever the
				    // price equals GetPrecoAntigo() or stock is gone, even if a branch above
				    // showed it.
				    if (produto.Preco == produto.GetPrecoAntigo() || produto.Estoque <= 0)
				    {
					    Container_PrecoAntigo.IsVisible = false;
				    }

				    // A zero quantity becomes one step. Gram products start at QtdInicial and
				    // other units start at 1.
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

				    // This second queued job runs after the current UI callback has finished. It
				    // computes the total with the defaulted quantity, shows the delete icon only
				    // when the product's IdProdutoGenerico is in the cart, and then evaluates both
				    // message flows.
				    new System.Threading.Thread(() =>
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
		  }).Start();

		}

	    /// <summary>
	    /// Acts only on wholesale products. Because it is called after every plus and minus click,
	    /// the enlarged price and strike line follow IsPrecoCompraAtacado as produto.Qtd changes.
	    /// </summary>
	    private void GerenciarPrecoAtacado_DialogoProduto()
        {
			if(produto.IsAtacado)
            {
				if(produto.IsPrecoCompraAtacado())
                {
					precoClube_Dialog_Label.FontSize = 22;
					preco_Risco_Dialog_Label.IsVisible = true;
				}
				else
                {
					precoClube_Dialog_Label.FontSize = 18;
					preco_Risco_Dialog_Label.IsVisible = false;
				}
            }
        }

		private void GerenciaMensagemSobreClubeDeVantagens()
		{
			// Invites to the club only for a club product when the invitation has not been shown
			// yet, the club is active, the user is not a member and a user is logged in (UserID
			// not empty).
			if(produto.IsClube && !Storage.IsMostrouMensagemParticipaClube && Storage.IsClubeDaEmpresaAtivo && !Storage.IsUsuarioParticipaClube && StorageUsuario.UserID != "")
			{
				MensagensSobreClubeDeVantagens();
			}
		}

		private async void MensagensSobreClubeDeVantagens()
		{
			// The flag is set before the alert, so the invitation is not repeated whichever answer
			// is given.
			Storage.IsMostrouMensagemParticipaClube = true;

			// An empty promotional phrase falls back to a generic question built from the club
			// name.
			string mensagemParticipar = Storage.FrasePromocionalClubeDaEmpresa != string.Empty ? Storage.FrasePromocionalClubeDaEmpresa : $"Deseja participar do {Storage.NomeDoClubeDaEmpresa}?";

			bool answer = await DisplayAlert(Storage.NomeDoClubeDaEmpresa, mensagemParticipar + "\n\nDeseja participar?", "Quero participar", "Não agora");

			if (answer)
			{
				// Accepting closes the product dialog before the club terms are fetched. Declining
				// shows how to join later.
				ShowDialogProduto(false);
				RecuperarMensagemTermosClube_Web();
			}
			else
			{
				MensagemDeComoParticiparClubeDepois();
			}
		}

		private async void MensagemDeComoParticiparClubeDepois()
		{
			await DisplayAlert("ATENÇÃO", $"Caso queira participar do {Storage.NomeDoClubeDaEmpresa} em outro momento.\n\nAcesse\n\n- Menu lateral\n- Meus Dados\n- Participar do {Storage.NomeDoClubeDaEmpresa}\n- Leia e aceite os termos\n\nDepois toque no botão ATUALIZAR.", "Ok");
		}

		private void ManagerMensagensSobreTempoDeVidaDoPedido()
		{
			// While the flag is true, each dialog opening shows the order-lifetime confirmation.
			// Otherwise a single end-of-day warning appears if a cart exists and the time is
			// critical.
			if (Storage.IsMensagemTempoVidaPedidoAceite)
			{
				MensagensSobreTempoDeVidaDoPedido();
			}
			else
			{
				if(!IsMensagemCriticaMostradaHoje && TemProdutosNoCarrinho() && IsHorarioCriticoPedido())
				{
					// The flag is set before the alert, which is not awaited, so later dialog
					// openings skip it.
					IsMensagemCriticaMostradaHoje = true;
					DisplayAlert("ATENÇÃO!", "Os produtos adicionados ao carrinho ficam disponíveis para efetivação até a data de hoje.", "Entendi");
				}
			}
		}

		private bool IsHorarioCriticoPedido()
		{
			// The critical window is 23:00 through 23:55 local time. For example, 23:40 gives
			// true, while 23:57 and 22:59 give false.
			if(DateTime.Now.Hour >= 23)
			{
				return DateTime.Now.Minute <= 55 ? true : false;
			}

			return false;
		}

		private bool TemProdutosNoCarrinho()
		{
			// A cart is taken to exist when the stored cart id is positive.
			return StoragePedido.IdCarrinho > 0;
		}

		private async void MensagensSobreTempoDeVidaDoPedido()
		{
			bool answer = await DisplayAlert("ATENÇÃO", "Os produtos adicionados ao carrinho de compras são válidos somente para o mesmo dia.\n\nEm caso de não efetivação do pedido no mesmo dia" + "\n" + "OS PRODUTOS SERÃO PERDIDOS.", "Aceito", "Não");

			if (answer)
			{
				// Accepting sets the flag to false, so ManagerMensagensSobreTempoDeVidaDoPedido
				// takes its end-of-day branch from then on.
				Storage.IsMensagemTempoVidaPedidoAceite = false;
			}
		}

		private void NotaEstoqueBaixo()
		{
			// The note is hidden first so it can be shown only when stock is between 1 and
			// AppData.QuantidadeMinEstoqueAparecer inclusive. With a threshold of 5 and stock of
			// 3, it shows.
			Estoque_StackLayout.IsVisible = false;
		
			if(produto != null)
            {			
				// The returned bool is not used. The call matters for its side effect of clamping
				// a gram quantity to the available stock.
				IsEstoqueValidoComprar();  

				if (produto.Estoque > 0 && produto.Estoque <= AppData.QuantidadeMinEstoqueAparecer)
		        {
					Estoque_StackLayout.IsVisible = true;
					Estoque_Label.Text = $"Temos apenas {produto.EstoqueFormated} no estoque.";
		        }
            }
		}

		private void Obs_Entry_Dialog_Container_Completed(object sender, EventArgs e)
		{
			Obs_Entry_Dialog.Unfocus();
		}

		private void Obs_Entry_Dialog_TextChanged(object sender, TextChangedEventArgs e)
		{
			// produto.Obs follows every keystroke, so GetDCProdutoPedido always sends the text as
			// currently typed.
			produto.Obs = Obs_Entry_Dialog.Text;
		}

		private void BackButton_Pesquisa_OnClicked()
		{
			Title = "Produtos";
			NavigationPage.SetHasNavigationBar(this, true);
			// Both layouts are toggled, which assumes exactly one of them is visible. The second
			// layout's children are then discarded.
			LayoutView_main.IsVisible = !LayoutView_main.IsVisible;
			LayoutView_Second.IsVisible = !LayoutView_Second.IsVisible;
			SecondLayout.Children.Clear();
		}

		//Deleta os produtos do carrinho de compras
		private void RemoveProduto_OnImageClicked()
		{
			// Connectivity is checked here and again after the confirmation, because the
			// connection can drop while the alert is open.
			if (CrossConnectivity.Current.IsConnected)
			{
				OnAlertYesNoClicked();
			}
			else
			{
				DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
			}
		}

		private async void OnAlertYesNoClicked()
		{
			bool answer = await DisplayAlert("Excluir", "Deseja remover este PRODUTO do carrinho de compras?", "Remover", "Cancelar");
			if (answer)
			{
				if (CrossConnectivity.Current.IsConnected)
				{
					// The item to remove is identified by cart id, company product id and branch.
					RemoverProdutoCarrinho(new DCProdutoPedido()
					{
						IdPedido = StoragePedido.IdCarrinho,
						IdProdutoEmpresa = produto.IdProdEmpresa,
						IdFilial = StorageEmpresa.IdFilial
					});

				}
				else
				{
					await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
				}
			}
		}

	    private void RemoverProdutoCarrinho(DCProdutoPedido produtoPedido)
		{

			if (CrossConnectivity.Current.IsConnected)
			{
				DialogProgress(true);
				try
				{
					// The URL is read from the current `http` instance before that field is
					// replaced by a new BaseServer for this request.
					string url = http.GetUrl("Carrinho.svc/RemoverProdutoCarrinho");
					var json = JsonManager.PostSerialize("produtoPedido", produtoPedido, typeof(DCProdutoPedido));

					http = new BaseServer();
                    http.CreateWebClientPOST();

					http.proxy.UploadStringAsync(new Uri(url), "POST", json);

					// The completion handler hides the progress dialog. This catch hides it only
					// when starting the request throws.
					http.proxy.UploadStringCompleted += RemoveProdutoCarrinho_UploadStringCompleted;

				}
				catch
				{
					DialogProgress(false);
					DisplayAlert("Atenção", "Não foi possível remover o produto ao carrinho.", "Ok");
				}
			}
			else
			{
				DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
			}
		}

		private void RemoveProdutoCarrinho_UploadStringCompleted(object sender,
            System.Net.UploadStringCompletedEventArgs e)
		{
			try
			{
				// Reading e.Result throws when the request failed, so network errors also end in
				// the catch. On true, the handler sets quantity to 0, removes the grid highlight
				// and the cart entry (by Id), clears the observation and closes the dialog.
				bool resultRequest = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");
				if (resultRequest)
				{
					produto.Qtd = 0;
					ItemContainer.RemoveBackgroundColor();
					ManagerCarrinho.RemoveProdutoCarrinho(produto.Id);

					Obs_Entry_Dialog.Text = string.Empty;
					ShowDialogProduto(false);
				}
				else
				{
					DisplayAlert("Atenção", "Não foi possível remover o produto ao carrinho.", "Ok");
				}
			}
			catch (Exception)
			{
				DisplayAlert("Atenção", "Não foi possível remover o produto ao carrinho.", "Ok");
			}

			// The progress dialog is hidden on every path, after any alert has been started.
			DialogProgress(false);
		}

		//Fecha Dialog sem alterar quantidades
		private void EscondeDialog_OnImageClicked()
		{
			// Closing the dialog discards unsaved changes by restoring the last confirmed
			// quantity. The grid label is the raw number plus unit, for example 500 and "g" give
			// "500g".
			produto.Qtd = produto.Qtd_Anterior;
			ItemContainer.Quantidade_Label.Text = produto.Qtd_Anterior + produto.UnMedida;
			ShowDialogProduto(false);
		}

		

		private bool IsContainsProdutoCarrinho()
		{
			// This linear search by Id over the cart's products decides whether the add button
			// sends an update or an add.
			bool isProdutoContains = false;
			foreach (var item in ManagerCarrinho.produtoViewModel_Carrinho.Produtos)
			{
				if (item.Id == produto.Id)
				{
					isProdutoContains = true;
					break;
				}
			}
			return isProdutoContains;
		}

		private void Adicionar_Dialog_Clicked(object sender, EventArgs e)
		{

			if (CrossConnectivity.Current.IsConnected)
			{
				// When no user is logged in, control passes to the side menu's user handling and
				// no cart request is made.
				if (StorageUsuario.UserID == "")
				{
					CategoriasMasterDetailPageMaster.menuLateral.GerenciaUsuarioToSendPage();
				}
				else
				{
					new System.Threading.Thread(() =>
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							// A product without a positive company id cannot be sent to the cart
							// service.
							if (produto.IdProdEmpresa > 0)
							{
								DCProdutoPedido produtoDCPedido = GetDCProdutoPedido();

								if (IsContainsProdutoCarrinho())
								{
									AtualizaProdutoCarrinho(produtoDCPedido);
								}
								else
								{
									AddProdutoCarrinho(produtoDCPedido);
								}
							}
							else
							{
								DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível adicionar o produto.\nTente novamente mais tarde.", "Ok");
							}
						});
					})
					{ IsBackground = true }.Start();
				}

			}
			else
			{
				DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
			}
		}

		private DCProdutoPedido GetDCProdutoPedido()
		{
			// int.Parse needs UserID to be numeric. The only caller shown checks first that it is
			// not empty.
			return new DCProdutoPedido()
			{
				IdPedido = StoragePedido.IdCarrinho,
				IdFilial = StorageEmpresa.IdFilial,
				IdUsuario = int.Parse(StorageUsuario.UserID),
				IdProdutoEmpresa = produto.IdProdEmpresa,
				Quantidade = produto.GetQtd(),
				PrecoCompra = produto.PrecoCompra,
				ValorEconomiaClube = produto.GetValorEconomiaClube(),
				Observacao = produto.Obs,
				Difuso = Storage.Difuso,
				Dipositivo = FinalizaPedido_Page.GetTipoDispositivo()
			};
		}

		private bool ProdutoIsClubeUsuarioParticipaClube()
		{
			// True only when the user is a club member, the product is a club product and its club
			// price is positive.
			return Storage.IsUsuarioParticipaClube && produto.IsClube && produto.PrecoClube > 0;
		}

		//Adiciona o produto ao carrinho de compras
		private void AddProdutoCarrinho(DCProdutoPedido produtoPedido)
		{
			if (CrossConnectivity.Current.IsConnected)
			{
				DialogProgress(true);
				try
				{
					// The add endpoint answers with an integer (the cart id). Update and remove
					// answer with a bool.
					string url = http.GetUrl("Carrinho.svc/adicionaProdutoCarrinhoComDifuso");
					var json = JsonManager.PostSerialize("produtoPedido", produtoPedido, typeof(DCProdutoPedido));
					
					http = new BaseServer();
                    http.CreateWebClientPOST();

					http.proxy.UploadStringAsync(new Uri(url), "POST", json);

					http.proxy.UploadStringCompleted += AddProdutoCarrinho_UploadStringCompleted;

				}
				catch (Exception ex)
				{
					DialogProgress(false);
					DisplayAlert("Atenção", "Não foi possível adicionar o produto ao carrinho.", "Ok");
				}
			}
			else
			{
				DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
			}
		}

		private void AddProdutoCarrinho_UploadStringCompleted(object sender, System.Net.UploadStringCompletedEventArgs e)
		{
			try
			{

				// A positive result is the cart id. Storing it lets the first add create the cart
				// that later requests reuse. Zero or less is handled as the time limit being
				// reached.
				int resultRequest = (int)JsonManager.DeserializeObject<int>(e.Result, "result");
				if (resultRequest > 0)
				{
					StoragePedido.IdCarrinho = resultRequest;
					CallbackAddOrUpdateProduto("ITEM ADICIONADO AO CARRINHO");
				}
				else
				{
					SetMessageTempoLimite();
				}

			}
			catch (Exception ex)
			{
				DisplayAlert("Atenção", "Não foi possível adicionar o produto ao carrinho.", "Ok");
			}

			DialogProgress(false);
		}


		private async void SetMessageTempoLimite()
		{
			var answer = await DisplayAlert("TEMPO LIMITE ATINGIDO!", "Não é possível adicionar mais produtos ao carrinho de compras.\n\nDESEJA EFETIVAR SUA COMPRA AGORA?\n\nAo sair do aplicativo sem efetivar o pedido resultará na perda dos produtos adicionados ao carrinho de compras.", "Sim", "Não");

			if (answer)
			{
				// Opens the cart by calling the toolbar handler directly with null arguments.
				CarrinhoButton_ToolbarItem_Clicked(null, null);
			}
		}

        //Atualiza produto do carrinho
        private void AtualizaProdutoCarrinho(DCProdutoPedido produtoPedido)
		{
			if (CrossConnectivity.Current.IsConnected)
			{
				DialogProgress(true);
				try
				{
					string url = http.GetUrl("Carrinho.svc/AtualizaQuantidadeCarrinho");
					var json = JsonManager.PostSerialize("produtoPedido", produtoPedido, typeof(DCProdutoPedido));

					http = new BaseServer();
                    http.CreateWebClientPOST();

					http.proxy.UploadStringAsync(new Uri(url), "POST", json);

					http.proxy.UploadStringCompleted += AtualizaProdutoCarrinho_UploadStringCompleted;

				}
				catch (Exception ex)
				{
					DialogProgress(false);
					DisplayAlert("Atenção", "Não foi possível ATUALIZAR o produto.", "Ok");
				}
			}
			else
			{
				DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
			}
		}

        private void AtualizaProdutoCarrinho_UploadStringCompleted(object sender,
            System.Net.UploadStringCompletedEventArgs e)
		{
			try
			{
				// A false result and an exception show the same alert. The progress dialog is
				// hidden afterwards in both cases.
				bool resultRequest = (bool)JsonManager.DeserializeObject<bool>(e.Result, "result");
				if (resultRequest)
				{
					CallbackAddOrUpdateProduto("ITEM ATUALIZADO NO CARRINHO");
				}
				else
				{
					DisplayAlert("Atenção", "Não foi possível ATUALIZAR o produto.", "Ok");
				}
			}
			catch (Exception ex)
			{
				DisplayAlert("Atenção", "Não foi possível ATUALIZAR o produto.", "Ok");
			}

			DialogProgress(false);
		}

		private void CallbackAddOrUpdateProduto(string mensagemToast)
		{
		 	try
			{
				new System.Threading.Thread(() =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						// Saving Qtd as Qtd_Anterior makes the confirmed quantity the one
						// EscondeDialog restores. The product is passed to
						// ManagerCarrinho.AddProdutoCarrinho after an update as well as after an
						// add.
						produto.Qtd_Anterior = produto.Qtd;
						produto.CalculaPrecoTotal();
						SetValuesContainerItemGrid();
						ManagerCarrinho.AddProdutoCarrinho(produto);
						ItemContainer.SetBackgroundColor();
						ShowDialogProduto(false);

						// The toast is shown only on Android, through the platform IManagerToast
						// service.
						if (Device.RuntimePlatform == "Android")
							DependencyService.Get<IManagerToast>().MessageToastShow(mensagemToast, false);
					});
				})
				{ IsBackground = true }.Start();
			}
			catch (Exception ex){ }
		}

		private void SetValuesContainerItemGrid()
		{
			ItemContainer.SetBackgroundColor();
			ItemContainer.Quantidade_Label.Text = produto.QtdFormated;
		}

		private bool IsEstoqueValidoComprar()
        {
			// For gram products, Qtd is in grams and Estoque is compared in units of 1000 g. With
			// GramagemPadrao 250, Qtd 500 and stock 1, 0.75 < 1 gives true. With stock 0.7, the
			// result is false and Qtd becomes 700. Decimal.ToInt32 truncates toward zero.
			if (produto.UnMedida == "g")
			{
				var quantidadeMais = (produto.GramagemPadrao + produto.Qtd) / 1000m;

				if(quantidadeMais < produto.Estoque)
                {
					return true;
                }
				else
                {
					produto.Qtd = Decimal.ToInt32(produto.Estoque * 1000);
					return false;
                }
			
			}
			else
			{
				// Other units compare the count directly, so Qtd 3 with stock 3 gives false and
				// blocks any further increase.
				return produto.Qtd < produto.Estoque ? true : false;
			}
		}

		private async void Mais_Button_Clicked(object sender, EventArgs e)
		{
			if(IsEstoqueValidoComprar())
            {
				// A QuantPorCliente of 0 means there is no per-customer limit. Otherwise one step
				// is added and the result is clamped. With a limit of 5, Qtd 4 and step 2, Qtd
				// becomes 6 and then 5.
				if (produto.QuantPorCliente == 0 || produto.Qtd < produto.QuantPorCliente)
				{
					produto.Qtd += produto.QtdInicial;

					ReforcoQuantidadeMaxCliente();
					produto.CalculaPrecoTotal();
					SetProdutoInDialog_QtdPreco();
				}
				else
				{
					await DisplayAlert(StorageEmpresa.NomeLoja, $"Este produto tem Limite de venda de {produto.QuantPorCliente}{produto.UnMedida} por cliente", "Entendi");
				}
			}
            else
            {
				// When stock blocks the increase, the display is still refreshed so that a gram
				// quantity clamped by IsEstoqueValidoComprar is shown.
				produto.CalculaPrecoTotal();
				SetProdutoInDialog_QtdPreco();
				await DisplayAlert("Atenção", "Limite de estoque atingido para este produto.", "Ok");
			}

			GerenciarPrecoAtacado_DialogoProduto();
		}

		private void ReforcoQuantidadeMaxCliente()
		{
			if (produto != null && produto.QuantPorCliente > 0 && produto.Qtd > produto.QuantPorCliente)
			{
				produto.Qtd = produto.QuantPorCliente;
			}
		}

		private void Menos_Button_Clicked(object sender, EventArgs e)
		{
			// Decreases only while above one step and never goes below it. With Qtd 3 and step 2,
			// the result 1 is raised to 2. Reaching zero is done with the delete icon.
			if (produto.Qtd > produto.QtdInicial)
			{
				produto.Qtd -= produto.QtdInicial;
				if (produto.Qtd <= produto.QtdInicial)
				{
					produto.Qtd = produto.QtdInicial;
				}

				produto.CalculaPrecoTotal();
				SetProdutoInDialog_QtdPreco();
			}

			GerenciarPrecoAtacado_DialogoProduto();
		}

		public void UptadeDataOnBackPage()
		{
			// Clears every grid highlight, then for each cart product finds the grid containers
			// with the same IdProdutoGenerico and reloads their quantity, step, description, club
			// data and highlight. Gram items use GramagemPadrao as the step and keep their
			// observation; other units use step 1. Exceptions are swallowed.
			new System.Threading.Thread(() =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					try
					{
						RemoveAllBackgroundColorContainer();
						if (ManagerCarrinho.produtoViewModel_Carrinho != null)
						{
							foreach (var model_ in ManagerCarrinho.produtoViewModel_Carrinho.Produtos)
							{
								foreach (var item in ManagerControlsCarrinho.ItemGridContainers)
								{
									if (model_.IdProdutoGenerico == item.id)
									{
										if (model_.UnMedida == "g")
										{
											item.Produto.StartValues("g", model_.Qtd, model_.GramagemPadrao,true);
											item.Produto.Obs = model_.Obs;
										}
										else
										{
											item.Produto.StartValues(model_.UnMedida, model_.Qtd, 1, false);
										}

										item.Produto.Descricao = model_.Descricao;

										item.Produto.IsClube = model_.IsClube;
										item.Produto.PrecoClube = model_.PrecoClube;
										item.SetObjectInControl();
										item.SetBackgroundColor();
									}
								}
							}
						}
					}
					catch (Exception ex) { }
				});
			})
			{ IsBackground = true }.Start();
		}

		private void RemoveAllBackgroundColorContainer()
		{
			if (ManagerControlsCarrinho.ItemGridContainers != null)
			{
				foreach (var item in ManagerControlsCarrinho.ItemGridContainers)
				{
					item.RemoveBackgroundColor();
				}
			}
		}

		protected override void OnDisappearing()
		{
			// Gestures on the master-detail page are disabled while this page is hidden.
			// OnAppearing enables them again.
			if (App.paginaPrincipal != null)
			{
				App.paginaPrincipal.IsGestureEnabled = false;
			}

			base.OnDisappearing();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			new System.Threading.Thread(() =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// After a new order, the home is rebuilt and the flag is cleared, so later
					// appearances only re-sync the grid from the cart.
					if (Pedido_Info_Page.IsNewPedido)
					{
						MainLayout.Children.Clear();
						DialogProgress(true);

						Pedido_Info_Page.IsNewPedido = false;
						AwakeLoadHome();

						if (CategoriasMasterDetailPageMaster.menuLateral != null)
						{
							CategoriasMasterDetailPageMaster.menuLateral.GetDepartamentoOuGrupo();				
						}
					}
					else
					{
						UptadeDataOnBackPage();
					}

					App.paginaPrincipal.IsGestureEnabled = true;

					// Returning from the cart page with its flag set opens order finalization,
					// then clears the flag.
					if (CarrinhoCompras_Page.IsCarrinho)
					{
						LoadPageFinalizaPedido();

						CarrinhoCompras_Page.IsCarrinho = false;
					}
					else
					{
						if (IsNavigation)
						{
							IsNavigation = false;
						}

						if (AppData.isFinalizedPedido)
						{
							//Todos os produtos
							if (Storage.CodigoDepartamento == 0)
							{
								mainScroll.ScrollToAsync(0,0,false);

								AppData.isFinalizedPedido = false;
								Title = "Produtos";
								AppData.StartSecond();
								AppData.StartTerceira();
								ShowDialogProduto(false);
								LayoutView_main.IsVisible = true;
								LayoutView_Second.IsVisible = false;
								MainLayout.IsVisible = true;
							}
							else //Produtos do departamento selecionado
							{
								// Inside a department, a title other than "Produtos" means a
								// search view is open, so it is hidden. Otherwise the paged
								// product list is reset and re-synced.
								if(Title != "Produtos")
                                {
									HideSearchControl();
								}
                                else
                                {
									Title = "Produtos";
									paginacao_ScrollView.ScrollToAsync(0, 0, false);
									ShowDialogProduto(false);
									AppData.StartTerceira();
									LayoutView_main.IsVisible = false;
									SecondLayout.IsVisible = true;
									TerceiraLayout.IsVisible = false;
									ListaSugestoes_Pesquisa_Grid.IsVisible = false;
									paginacao_ScrollView.IsVisible = true;
									UptadeDataOnBackPage();
								}
								
								GerenciarVisibilidadeBanner2(true);
							}
						}
					}
				});
			}) { IsBackground = true }.Start();

			// This separate queued job refreshes company status and the branch bar on every
			// appearance.
			new System.Threading.Thread(() =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					RecuperarStatusEmpresa_Web();
					GetBarraFilialHomeManager();
				});
			}) { IsBackground = true }.Start();
		}


		private void SetColorBarApp()
		{
			// The cast requires the application's MainPage to be a NavigationPage whenever it is
			// set.
			if (Application.Current.MainPage != null)
			{
				((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Stylesheet.DefaultBackgroundColor2;

				if (CategoriasMasterDetailPageMaster.menuLateral != null)
				{
					CategoriasMasterDetailPageMaster.menuLateral.SetColorBarraTituloMenu();
				}

				MaisCategorias_LayoutViewSecond_Grid.BackgroundColor = Stylesheet.DefaultBackgroundColor;
			}		
		}

		private void GetBarraFilialHomeManager()
		{
			// The branch bar is shown only when Storage.IsFilials is true. Its address lines come
			// from parsing the stored company address JSON, once for each label.
			Filial_Barra_Grid.IsVisible = Storage.IsFilials;

			if (Storage.IsFilials)
			{				
				Nome_FilialSelecionada_Label.Text = StorageEmpresa.NomeLoja;
				EnderecoNomeNumero_FilialSelecionada_Label.Text = Endereco.GetEnderecoFromJsonString(Storage.EnderecoEmpresaJson).LogradouroNumero;
				EnderecoBairroCidadeEstado_FilialSelecionada_Label.Text = Endereco.GetEnderecoFromJsonString(Storage.EnderecoEmpresaJson).BairroCidadeEstado;
			}
		}

		public void ManagerInicializacao()
		{
			
				// Does nothing offline. Without a logged-in user, it sets up delivery or pickup,
				// first access and the branch bar. With branches enabled, it then starts the home.
				if (CrossConnectivity.Current.IsConnected)
				{
					if (StorageUsuario.UserID == "")
					{
						ManagerEntregaRetiradaEmLoja();
						ManagerPrimeiraEntrar();
						GetBarraFilialHomeManager();
					}
					if (Storage.IsFilials)
					{
						StartHome();
					}
				}		
		}

		private async void MensagemMenuLateral()
		{
			// The "Trocar de loja" entry is listed only when the app has branches.
			await DisplayAlert("Seja muito bem-vindo(a)", "Acesse o MENU lateral para ver:\n\n" + (Storage.IsFilials ? "-Trocar de loja\n" : string.Empty) + "-Departamentos\n-Horários e Taxas\n-Formas de pagamento\n-Cidades atendidas\n-Receitas\n-Churrasqueiro\n-Suas informações\n", "Ok");
		}
	}
}

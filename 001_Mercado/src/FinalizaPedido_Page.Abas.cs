/*
 * Drives a four-step checkout page: personal data, address and time, payment method, and a summary
 * from which the order is confirmed. Moving between tabs goes through ValidaCamposAbas, which
 * checks the current step and sets abas.isNext. NextAba_ButtonClicked and Icon_OnImageClicked read
 * that flag before asking GerenciaAbas to switch tabs. Steps 2 and 3 write the address, time and
 * local payment into finalizaPedidoModel, which GetPedido later combines with page fields and
 * static storage classes to build the order sent to the server. Totals, coupon discounts and
 * change are computed from the cart held by ManagerCarrinho, and several UI updates are queued
 * onto the main thread from short-lived threads, so they take effect after the calling method
 * returns.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Net.Http;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    public partial class FinalizaPedido_Page : ContentPage
    {
        #region "Resultado Voucher"

        /// <summary>
        /// Recomputes the coupon line and the grand total label from voucherPessoa. The new thread
        /// only queues the work onto the main thread, so the labels change after the caller
        /// returns, not during the call.
        /// </summary>
        private void SetResultadoVoucher()
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A coupon removed or refused since the last summary leaves no discount behind.
                    DescontoVoucher = 0;
                    // The coupon row starts hidden and is shown again only by the Percentual and
                    // Valor branches, so a refused coupon or a free-fee coupon leaves no discount
                    // row.
                    Vouche_Resumo_Grid.IsVisible = false;
                    if (voucherPessoa != null && voucherPessoa.statusVoucher == StatusVoucher.ok)
                    {
                        switch (voucherPessoa.TipoDesconto)
                        {
                            case TipoDesconto.Percentual:
                                {
                                    Vouche_Resumo_Grid.IsVisible = true;
                                    // The percentage is cast to int for display only, so 12.5
                                    // shows as 12% while the discount below still uses 12.5.
                                    Vouche_Text_Label.Text = $"Cupom {(int)voucherPessoa.PercentualDesconto}% desconto";
                                    // The percentage applies to TotalCompra alone, before any fee.
                                    // For example, 100.00 at 10% gives a discount of 10.00.
                                    decimal valorPercentual = TotalCompra * voucherPessoa.PercentualDesconto / 100;
                                    DescontoVoucher = valorPercentual;
                                    Vouche_Resultado_Label.Text = $@"- {valorPercentual.ToString("C")}";

                                    decimal tot = TotalCompra - valorPercentual;

                                    // This branch decides pickup with
                                    // isRetiradaLojaFromFinalizaPedido, while the free-fee branch
                                    // below reads finalizaPedidoModel.isRetiraLoja.
                                    if (isRetiradaLojaFromFinalizaPedido)
                                    {
                                        if (CarrinhoCompras_Page.TaxaConvenienciaRetirada > 0)
                                        {
                                            // Pickup adds the convenience fee only when it is
                                            // positive. Continuing the example, 90.00 plus a 5.00
                                            // fee shows 95.00.
                                            tot += CarrinhoCompras_Page.TaxaConvenienciaRetirada;
                                        }
                                    }
                                    else
                                    {
                                        tot += entidadeTaxaEntrega.TaxaEntrega;
                                    }

                                    // Clamped so the label never shows a negative total.
                                    if (tot < 0)
                                    {
                                        tot = 0;
                                    }
                                    Total_label.Text = tot.ToString("C");
                                    break;
                                }

                            case TipoDesconto.Valor:
                                {
                                    Vouche_Resumo_Grid.IsVisible = true;
                                    Vouche_Resultado_Label.Text = $"- {voucherPessoa.ValorDesconto.ToString("C")}";

                                    DescontoVoucher = voucherPessoa.ValorDesconto;
                                    // A fixed-value coupon is taken from TotalGeral rather than
                                    // from TotalCompra plus a fee. A 20.00 coupon on 15.00 clamps
                                    // to 0.
                                    decimal total = TotalGeral - DescontoVoucher;

                                    if (total < 0)
                                    {
                                        total = 0;
                                    }
                                    Total_label.Text = total.ToString("C");
                                    break;
                                }

                            case TipoDesconto.TaxaEntregaGratis:
                                {
                                    // The fee itself is kept: the coupon is its discount, so removing the
                                    // coupon brings the fee back.
                                    if (finalizaPedidoModel.isRetiraLoja)
                                    {
                                        // DescontoVoucher holds the waived fee, so the discount
                                        // equals whichever fee the order would have paid.
                                        DescontoVoucher = CarrinhoCompras_Page.TaxaConvenienciaRetirada;
                                    }
                                    else
                                    {
                                        DescontoVoucher = entidadeTaxaEntrega.TaxaEntrega;
                                    }

                                    TaxaEntrega_valor_Label.Text = "Grátis!";
                                    // The total shown is the purchase alone, with no fee added.
                                    Total_label.Text = TotalCompra.ToString("C");
                                    break;
                                }
                        }
                    }
                });
            }).Start();
        }

        #endregion "Resultado Voucher"

        /// <summary>
        /// Shows the club-savings row when the user is a club member and the cart reports a
        /// positive saving. For a member with zero saving, the row's visibility is left unchanged.
        /// Like SetResultadoVoucher, the work runs later on the main thread.
        /// </summary>
        private void SetValorEconomiaClube()
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (Storage.IsUsuarioParticipaClube == true)
                    {
                        Decimal economiaClube = ManagerCarrinho.GetValorEconomiaClubeCarrinho();
                        if (economiaClube > 0)
                        {
                            EconomiaClube_Text_Label.Text = "Economia no " + Storage.NomeDoClubeDaEmpresa;
                            // Built as "R$ " plus the number format, not the currency format used
                            // by the other totals.
                            EconomiaClube_valor_Label.Text = "R$ " + economiaClube.ToString("N");
                            EconomiaClube_Grid.IsVisible = true;
                        }
                    }
                    else
                    {
                        EconomiaClube_Grid.IsVisible = false;
                    }
                });
            }).Start();
        }

        #region "Customizar layout troco"

        /// <summary>
        /// Change to hand back in cash: the amount the customer will pay with, less GetValorPagar.
        /// For example, 50.00 against 42.30 gives 7.70.
        /// </summary>
        private Decimal GetTroco()
        {
            if (finalizaPedidoModel.tipoPagamento.SeuTroco <= 0)
            {
                // A negative amount is normalised to zero in the model, so later readers such as
                // GetPedido never see a negative change amount.
                finalizaPedidoModel.tipoPagamento.SeuTroco = 0;
                return 0;
            }
            else
                return finalizaPedidoModel.tipoPagamento.SeuTroco - GetValorPagar();
        }

        /// <summary>
        /// Amount the customer will hand over, used alongside GetTroco.
        /// </summary>
        private Decimal GetValorReceber()
        {
            if (finalizaPedidoModel.tipoPagamento.SeuTroco <= 0)
            {
                // With no cash amount given, the customer is taken to pay exactly the total with
                // fee, less the coupon.
                return GetValorPagar();
            }
            // Aceitar_Button_Clicked only stores amounts of at least GetValorPagar, so this is
            // never below what is due at the time it was accepted.
            return finalizaPedidoModel.tipoPagamento.SeuTroco;
        }

        private void AjustaLayoutTroco()
        {
            // Pulls the observation grid up by 5 units when the change grid is hidden, and resets
            // the margin when it is visible.
            Observacao_Resumo_Grid.Margin = (ValorReceberTroco_Resumo_Grid.IsVisible == true)
                                         ? new Thickness(0, 0, 0, 0) : new Thickness(0, -5, 0, 0);
        }

        #endregion "Customizar layout troco"

        #region "Resumo"

        private void CpfNaNota_Resumo_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Tapping anywhere on the row flips the switch, and the label is refreshed from the
            // new state.
            isCpfNota_Switch.IsToggled = !isCpfNota_Switch.IsToggled;
            SetCpfNaNota_Label(isCpfNota_Switch.IsToggled);
        }

        private void ProdutosCarrinho_Resumo_ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Cart items are read-only on this page, so a tap only explains where to edit them.
            DisplayAlert("VOLTE AO CARRINHO", "Para aditar um produto é necessário voltar ao carrinho de compras", "Entendi");
        }

        #endregion "Resumo"

        #region "Pagamento Online"

        private void NumeroCartao_Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The mask helper returns the Entry to keep, which is assigned back to the field.
            NumeroCartao_Entry = Cliente.MaskNumeroCartao(NumeroCartao_Entry, e);

            // Once the masked number fills MaxLength, focus jumps to the holder name.
            if (NumeroCartao_Entry.Text.Length == NumeroCartao_Entry.MaxLength)
            {
                NomeTitularCartao_Entry.Focus();
            }
        }

        private void DataValidadeCartao_Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Expected shape is "MM?AA" with any separator at index 2. For example, "08/27" is
            // read as month 8 and year 27.
            DataValidadeCartao_Entry = Cliente.MaskValidadeCartao(DataValidadeCartao_Entry, e);

            if (DataValidadeCartao_Entry.Text.Length == DataValidadeCartao_Entry.MaxLength)
            {
                // An invalid date has already raised its alert inside the check, and focus stays
                // on the date field for correction.
                if (IsDataValidadeCartaoValida(DataValidadeCartao_Entry.Text))
                    CodigoSeguranca_Entry.Focus();
                else
                    DataValidadeCartao_Entry.Focus();
            }
        }

        private void CodigoSeguranca_Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Lets only digits into the security code field.
            CodigoSeguranca_Entry = Cliente.MaskSomenteNumeros(CodigoSeguranca_Entry, e);
        }

        /// <summary>
        /// Returns true for a month from 1 to 12 whose two-digit year and month are not before the
        /// current ones. Invalid months and past dates alert before returning false. Text that is
        /// null, too short or not numeric throws inside the try and returns false with no alert.
        /// </summary>
        private bool IsDataValidadeCartaoValida(string dataCartao)
        {
            try
            {
                // Characters 0 and 1 give the month and characters 3 and 4 give the year, so the
                // separator is never checked.
                int m = int.Parse($@"{dataCartao[0]}{dataCartao[1]}");
                int a = int.Parse($@"{dataCartao[3]}{dataCartao[4]}");

                // A month of 00 or 13 is rejected here, before the year is compared.
                if ((m >= 1 && m <= 12))
                {
                    // The card is good through the last day of its month.
                    if (a > DateTime.Now.Year % 100 || (a == DateTime.Now.Year % 100 && m >= DateTime.Now.Month))
                    {
                        return true;
                    }
                    else
                    {
                        DisplayAlert("DATA DE VALIDADE", "Validade do cartão está vencida!", "OK");
                    }
                }
                else
                {
                    DisplayAlert("DATA DE VALIDADE", "MÊS de validade do cartão é inválida!", "OK");
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Checks the card fields in order: number, holder name, expiry, and security code. The
        /// first failure alerts and focuses that field. An expiry failure relies on
        /// IsDataValidadeCartaoValida for its alert and leaves focus unchanged.
        /// </summary>
        private bool IsDadosCartaoValido()
        {
            if (NumeroCartao_Entry.Text.Length > 0)
            {
                if (NomeTitularCartao_Entry.Text.Length > 0)
                {
                    if (IsDataValidadeCartaoValida(DataValidadeCartao_Entry.Text))
                    {
                        if (CodigoSeguranca_Entry.Text.Length > 0)
                        {
                            // A code of one or two digits counts as incomplete. Three or more
                            // digits pass.
                            if (CodigoSeguranca_Entry.Text.Length >= 3)
                            {
                                return true;
                            }
                            else
                            {
                                DisplayAlert("Atenção", "O campo CÓDIGO DE SEGURANÇA do cartão está incompleto!", "OK");
                                CodigoSeguranca_Entry.Focus();
                            }
                        }
                        else
                        {
                            DisplayAlert("Atenção", "O campo CÓDIGO DE SEGURANÇA do cartão está vazio!", "OK");
                            CodigoSeguranca_Entry.Focus();
                        }
                    }
                }
                else
                {
                    DisplayAlert("Atenção", "O campo NOME está vazio!", "Ok");
                    NomeTitularCartao_Entry.Focus();
                }
            }
            else
            {
                DisplayAlert("Atenção", "O campo NÚMERO DO CARTÃO está vazio!", "Ok");
                NumeroCartao_Entry.Focus();
            }

            return false;
        }

        #endregion "Pagamento Online"

        #region "Tratamento valores recebidos cliente

        private void ValorPagar_Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every edit is reformatted through Money.formatText, so the field always holds the
            // formatted money text that Money.GetDecimal later parses.
            ValorPagar_Entry.Text = Money.formatText(ValorPagar_Entry.Text);
        }

        /// <summary>
        /// Closes the cash dialog after storing the amount the customer will pay with. A null or
        /// blank field stores 0, meaning exact payment. A smaller amount keeps the dialog open with
        /// an alert.
        /// </summary>
        private void Aceitar_Button_Clicked(object sender, EventArgs e)
        {
            if (ValorPagar_Entry.Text != null)
            {
                if (ValorPagar_Entry.Text.Trim() == string.Empty)
                {
                    pagamentoSelecionadoNoLocal.SeuTroco = 0;
                    Dialog_infoProduto.IsVisible = false;
                    return;
                }

                // The amount handed over must cover the purchase plus fee, less the coupon; an equal
                // amount is accepted and gives zero change.
                if (Money.GetDecimal(ValorPagar_Entry.Text) >= GetValorPagar())
                {
                    pagamentoSelecionadoNoLocal.SeuTroco = Money.GetDecimal(ValorPagar_Entry.Text);
                    Dialog_infoProduto.IsVisible = false;
                }
                else
                {
                    DisplayAlert("VALOR INVÁLIDO", "DIGITE UM VALOR MAIOR QUE O TOTAL.\nOu\nDeixe o campo vazio caso tenha o valor total do pedido.", "Entendi");
                    ValorPagar_Entry.Focus();
                }
            }
            else
            {
                pagamentoSelecionadoNoLocal.SeuTroco = 0;
                Dialog_infoProduto.IsVisible = false;
            }
        }

        /// <summary>
        /// Purchase plus the applicable fee, with no coupon applied. Pickup always adds the
        /// convenience fee, even when it is zero. Delivery adds the fee from entidadeTaxaEntrega.
        /// </summary>
        private Decimal GetValorCompraSomadoTaxa()
        {
            if (finalizaPedidoModel.isRetiraLoja)
            {
                return ManagerCarrinho.GetPrecoTotalProduto_Carrinho() + CarrinhoCompras_Page.TaxaConvenienciaRetirada;
            }

            if (entidadeTaxaEntrega != null)
            {
                return ManagerCarrinho.GetPrecoTotalProduto_Carrinho() + entidadeTaxaEntrega.TaxaEntrega;
            }

            // A delivery order whose fee entity is not loaded yet totals the products alone.
            return ManagerCarrinho.GetPrecoTotalProduto_Carrinho();
        }

        /// <summary>
        /// What the customer pays: purchase plus fee, less the valid coupon (at least zero).
        /// </summary>
        private Decimal GetValorPagar()
        {
            // Read straight from the cart, independent of the TotalCompra and TotalGeral fields
            // used by SetResultadoVoucher.
            decimal desconto = 0;
            if (voucherPessoa != null && voucherPessoa.statusVoucher == StatusVoucher.ok)
            {
                switch (voucherPessoa.TipoDesconto)
                {
                    // The percentage applies to products only. With products at 80.00, a 7.00 fee
                    // and 10% off, the discount is 8.00 and the customer pays 79.00.
                    case TipoDesconto.Percentual: desconto = ManagerCarrinho.GetPrecoTotalProduto_Carrinho() * voucherPessoa.PercentualDesconto / 100; break;
                    case TipoDesconto.Valor: desconto = voucherPessoa.ValorDesconto; break;
                    // The discount is exactly the fee part of the total, so the result equals the
                    // products total.
                    case TipoDesconto.TaxaEntregaGratis: desconto = GetValorCompraSomadoTaxa() - ManagerCarrinho.GetPrecoTotalProduto_Carrinho(); break;
                }
            }
            // A 100.00 fixed coupon on an 87.00 total yields 0, not -13.00.
            return Math.Max(0, GetValorCompraSomadoTaxa() - desconto);
        }

        private void ValorPagar_Entry_Completed(object sender, EventArgs e)
        {
            // The keyboard's done key acts like the accept button. The event args go unused there,
            // so null is passed.
            Aceitar_Button_Clicked(sender, null);
        }

        #endregion "Tratamento valores recebidos cliente

        #region "Auto resize Main Labels"

        /// <summary>
        /// Runs every time the page is shown, including on return from the address page, and
        /// applies the address stored in the static EnderecosEntrega_Page.EnderecoSelecionado. A
        /// pickup address only updates the layout. A delivery address also triggers the distance
        /// check, a fresh load of time slots and the minimum-order check for its city.
        /// </summary>
        protected override void OnAppearing()
        {
            TelFixo_Entry.Unfocus();

            // Preencher Grid Exibição do endereço
            // A store address chosen for pickup only replaces the address shown, as the branch's
            // main address does.
            if (EnderecosEntrega_Page.EnderecoSelecionado is EntidadeEnderecoResumido enderecoRetirada)
            {
                enderecoSelecionado = CastEntidadeEnderecoResumidoToEntidadeEndereco(enderecoRetirada);
                SetEnderecoLayout();
            }
            else if (EnderecosEntrega_Page.EnderecoSelecionado != null)
            {
                // The progress overlay opens before the server calls below.
                DialogProgress(true);

                enderecoSelecionado = EnderecosEntrega_Page.EnderecoSelecionado as EntidadeEndereco;

                // Validar distancia do endereço selecionado
                if (IsLimeteDistanciaEntrega)
                {
                    var endereco = enderecoSelecionado.EntidadeEnderecoResumido;
                    // The company id is written onto the address summary before it is sent for the
                    // distance check.
                    endereco.CodEmpresa = StorageEmpresa.IdEmpresa;

                    ValidaEnderecoPorDistancia(endereco);
                }

                RecuperaHorarios_Server(enderecoSelecionado.EnderecoId);

                SetEnderecoLayout();

                // Validação valor mínimo região
                IsValorMinimoCompraAtingido = IsValorMinimoPeditoAtingidoPeloEnderecoSelecionado(enderecoSelecionado.IdCidade);
            }

            base.OnAppearing();
        }

        #endregion "Auto resize Main Labels"

        #region "OnBackButtonPressed"

        /// <summary>
        /// Returning true consumes the back press. Priority goes to the cash dialog, then the
        /// completed screen, which pops to the root page, then the card panel, which returns to the
        /// summary. Otherwise the default navigation happens.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Dialog_infoProduto.IsVisible == true)
            {
                Dialog_infoProduto.IsVisible = false;
                return true;
            }

            if (Concluido_Grid.IsVisible == true)
            {
                Navigation.PopToRootAsync();
                return true;
            }

            if (PainelCartao_Grid.IsVisible == true)
            {
                AjusteInicialControlesAbaResumo();
                return true;
            }

            return base.OnBackButtonPressed();
        }

        #endregion "OnBackButtonPressed"

        #region "Construtor e Métodos Iniciais"

        public FinalizaPedido_Page()
        {
            // Starts true so step 2 is not blocked before any delivery address has been checked in
            // OnAppearing.
            IsValorMinimoCompraAtingido = true;
            dataHoraRetirada = new DateTime(2000, 1, 1);

            http = new BaseServer();
            enderecoViewModel = new EnderecoViewModel();

            // Controls must exist before the list template is set and before anything below
            // touches them.
            InitializeComponent();
            Horarios_ListView.ItemTemplate = CreateHorarioTemplate();

            NavigationPage.SetHasBackButton(this, true);
            NavigationPage.SetHasNavigationBar(this, true);

            Concluido_Grid.IsVisible = false;

            // Cleared so that OnAppearing does not pick up an address chosen in an earlier
            // checkout.
            EnderecosEntrega_Page.EnderecoSelecionado = null;
            finalizaPedidoModel = new FinalizaPedidoModel();
            // The tab manager receives the tab container, its icons and indicators, and the info
            // container's background color.
            abas = new GerenciaAbas(AbasPage, InfoIcons, IndicadoresIconsAba, ContainerInfoPedido.BackgroundColor);

            SetValuesUsuario();

            // Both blocks run on the main thread after the constructor returns. They are queued
            // from two separate threads, so their relative order is not fixed. This first block
            // loads the user, the pickup or delivery mode, and payment and coupon data from the
            // server.
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    RecuperarUsuario_Web();
                    Manager_RetirarOrEntrega();
                    RecuperarFormasPagamento_Web();
                    RecuperarStatusModuloVoucher_Web();

                    RecuperarFormasPagamentoOnline_Web();
                });
            })
            { IsBackground = true }.Start();

            // Wires the tab icons, sets the starting state of the controls, and fills the product
            // summary.
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CreateEventsIconsAba();
                    SetColorLayout();
                    RemoveAllBackgroundColorContainer();
                    SetStartValuesControls();

                    isFinalizaPedido_Page = false;

                    SetEventLabels();
                    LoadProdutosResumo();

                    // Label color and margin adjustments are applied on UWP only.
                    if (Device.RuntimePlatform == "UWP")
                    {
                        isCpfNota_Label.BackgroundColor = Color.White;
                        isCpfNota_Label.Margin = new Thickness(-110, 0, 0, 0);

                        IsSalvarDadosCartao__Label.BackgroundColor = Stylesheet.BackgroundColor;
                        IsSalvarDadosCartao__Label.Margin = new Thickness(-110, 0, 0, 0);
                    }
                });
            })
            { IsBackground = true }.Start();
        }

        private void LoadProdutosResumo()
        {
            if (ManagerCarrinho.produtoViewModel_Carrinho != null)
            {
                // Each product row is given 67 units, so 5 products request a height of 335.
                Produtos_ListView.HeightRequest = 67 * ManagerCarrinho.produtoViewModel_Carrinho.Produtos.Count;
                // Clearing the source first forces a rebind even when the cart hands back the same
                // collection instance.
                Produtos_ListView.ItemsSource = null;
                Produtos_ListView.ItemsSource = ManagerCarrinho.produtoViewModel_Carrinho.Produtos;
            }
        }

        private void SetStartValuesControls()
        {
            // The CPF-on-receipt switch starts from the stored choice, treating null as off.
            isCpfNota_Switch.IsToggled = (StoragePedido.IsCpfNota == true);
            Observacao_Entry.Text = string.Empty;
            TelFixo_Entry.Unfocus();
            TelFixo_Entry.Unfocus();
        }

        private void CreateEventsIconsAba()
        {
            // Each icon gets its own tap command that captures that icon, so a tap is routed with
            // the right sender.
            foreach (var item in abas.Icons)
            {
                item.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        Icon_OnImageClicked(item);
                    })
                });
            }
        }

        /// <summary>
        /// Handles a tap on a tab icon. Backward jumps are allowed outright. A jump to or beyond
        /// indexMax first validates the current tab through ValidaCamposAbas, which can clear
        /// isNext. Until the flow is marked concluded, tabs past indexMax stay locked.
        /// </summary>
        private void Icon_OnImageClicked(Image sender)
        {
            NextAba_Button.IsVisible = true;
            // Any direct tab jump leaves card-payment mode and restores the normal advance button.
            RealizarPagamentoOnline_Button.IsVisible = false;

            abas.isNext = true;
            if (abas.Icons.IndexOf(sender) >= abas.indexMax)
            {
                ValidaCamposAbas();
            }

            if (abas.isNext == true)
            {
                NextAba_Button.Text = "AVANÇAR";

                if (abas.isConcluido == true)
                {
                    abas.Icon_OnImageClicked(sender);
                }
                else if (abas.Icons.IndexOf(sender) <= abas.indexMax)
                {
                    abas.Icon_OnImageClicked(sender);
                }
                else
                {
                    DisplayAlert("Atenção", "Você ainda não chegou nesta etapa.\nClique em AVANÇAR para continuar", "Entendi");
                }

                // GetIndexAba is zero-based, so index 3 is the fourth tab, the summary, which is
                // rebuilt on each visit.
                if (abas.GetIndexAba() + 1 == 4)
                {
                    SetResumo();
                    NextAba_Button.Text = "CONCLUIR";
                }
            }
        }

        private void SetColorLayout()
        {
            Aba_Resumo.BackgroundColor = Stylesheet.BackgroundColor;
        }

        private void RemoveAllBackgroundColorContainer()
        {
            // Removendo fundo de seleção
            if (ManagerControlsCarrinho.ItemGridContainers != null)
            {
                // Clears the selection highlight on the cart's item containers, which live in the
                // shared ManagerControlsCarrinho.
                foreach (ItemGridContainer item in ManagerControlsCarrinho.ItemGridContainers)
                {
                    item.RemoveBackgroundColor();
                }
            }
        }

        #endregion "Construtor e Métodos Iniciais"

        #region "Próxima Aba"

        private void ZerarTodasQuantidadesProdutosCarrinho()
        {
            // Sets the quantity to 0 on the product behind every cart item container.
            foreach (ItemGridContainer item in ManagerControlsCarrinho.ItemGridContainers)
            {
                item.Produto.Qtd = 0;
            }
        }

        /// <summary>
        /// Entry point for concluding the order. It requires connectivity and a chosen option for
        /// what to do if a product is missing. Otherwise it prompts for that option instead. The
        /// trimmed observation is stored in the model before the confirmation prompt is shown.
        /// </summary>
        private async void GerenciarConclusaoPedido()
        {
            if (CrossConnectivity.Current.IsConnected == true)
            {
                if (IsMensagemCasoFalteProdutoDoPedidoSelecionada())
                {
                    finalizaPedidoModel.SetObservacao(Observacao_Entry.Text.Trim());
                    MensagemConcluindoPedido(GetMensagemDisplayAlertBotaoConcluirPedido());
                }
                else
                {
                    MensagemCasoFalteProdutoDoPedido();
                }
            }
            else
            {
                await DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tente novamente.", "Ok");
            }
        }

        private string GetMensagemDisplayAlertBotaoConcluirPedido()
        {
            // Only the online pay-now option leads to the card panel, so only it gets the payment
            // wording.
            if (IsPagamentoOnlineSelecionado() && IsPagamentoOnlineSelecionadoPagarAgora())
            {
                return "CONFIRMAR E IR PARA PAGAMENTO";
            }

            return "CONFIRMAR PEDIDO";
        }

        private string GetMensagemMensagemConcluindoPedido()
        {
            string mensagem = "As imagens são meramente ilustrativas.\n\n" +
                              "Produto sujeito a disponibilidade de estoque.";

            // The notes on weighed and returnable products are added only when the department code
            // is 0.
            if (Storage.CodigoDepartamento == 0)
            {
                mensagem += "\n\nOs produtos pesáveis podem sofrer variação de preço." +
                            "\n\nProdutos retornáveis como: Garrafas pet, garrafas de vidro e etc.. São necessário no momento da entrega ou retirada. A indisponibilidade implica em variação no preço do produto.";
            }

            return mensagem;
        }

        private async void MensagemConcluindoPedido(string mensagemBotaoConcluirPedido)
        {
            // DisplayAlert with two buttons returns true for the accept button, whose text comes
            // from the caller.
            bool confirmado = await this.DisplayAlert("CONCLUINDO PEDIDO",
                                                      GetMensagemMensagemConcluindoPedido(),
                                                      mensagemBotaoConcluirPedido, "Não");

            if (confirmado)
            {
                if (IsPagamentoOnlineSelecionado())
                {
                    if (IsPagamentoOnlineSelecionadoPagarAgora())
                    {
                        // With pay-now, the order is not sent yet. The card panel takes over, and
                        // the back button can return to the summary.
                        MostrarPainelCartaoPagamentoOnlineImediato();
                    }
                    else
                    {
                        EnviarPedido_Web();
                    }
                }
                else
                {
                    EnviarPedido_Web();
                }
            }
        }

        /// <summary>
        /// Switches the summary tab into card-entry mode, pre-filling the card from stored data and
        /// swapping the advance button for the payment button.
        /// </summary>
        private void MostrarPainelCartaoPagamentoOnlineImediato()
        {
            Resumo_DadosPedido_Grid.IsVisible = false;
            ListaProdutos_Grid.IsVisible = false;

            NextAba_Button.IsVisible = false;
            SetDadosStorageCartao_Controles();

            RealizarPagamentoOnline_Button.IsVisible = true;

            PainelCartao_Grid.IsVisible = true;
        }

        /// <summary>
        /// Builds the order DTO from storage, page fields and finalizaPedidoModel. It reads
        /// finalizaPedidoModel.horarioEntrega for both pickup and delivery, so step 2 must have
        /// stored a time slot through SetEnderecoHorario before this runs.
        /// </summary>
        private DCPedidoApp GetPedido()
        {
            DCPedidoApp pedidoJson = new DCPedidoApp();

            pedidoJson.IdPedido = StoragePedido.IdCarrinho;
            pedidoJson.IdUsuario = StorageUsuario.GetUserId();
            pedidoJson.NomeUsuario = StorageUsuario.NomeCompleto;
            pedidoJson.EmailUsuario = StorageUsuario.Login;
            pedidoJson.IdFilial = StorageEmpresa.IdFilial;
            pedidoJson.Observacao = Observacao_Entry.Text.Trim();
            // Pickup uses the date of the computed pickup time, while delivery uses the date
            // picker.
            pedidoJson.DataEntrega = (finalizaPedidoModel.isRetiraLoja == true) ? dataHoraRetirada.Date : DataAgendamento_DatePicker.Date;
            pedidoJson.IsRetirarLoja = finalizaPedidoModel.isRetiraLoja;
            pedidoJson.IsCpfNota = StoragePedido.IsCpfNota;
            pedidoJson.IdEnderecoCliente = finalizaPedidoModel.endereco.EnderecoId;
            // A delivery slot is sent as "start - end" text. Pickup sends null.
            pedidoJson.HorarioAgendado = (finalizaPedidoModel.isRetiraLoja == false) ? finalizaPedidoModel.horarioEntrega.FaixaHoraInicial + " - " + finalizaPedidoModel.horarioEntrega.FaixaHoraFinal : null;

            pedidoJson.IdHoraAgendada = finalizaPedidoModel.horarioEntrega.CodHorarioAgendamento;

            // A calculated pickup time takes precedence. Otherwise the time of day of
            // dataHoraRetirada is sent.
            pedidoJson.HoraRetirada = (dataHorarioCalculadoRetirada != null) ? dataHorarioCalculadoRetirada.GetHora() : new TimeSpan(dataHoraRetirada.Hour, dataHoraRetirada.Minute, dataHoraRetirada.Second);

            // Dados do pagamento
            if (pagamentoSelecionadoNoLocal != null)
            {
                pedidoJson.Troco = finalizaPedidoModel.tipoPagamento.SeuTroco;
                pedidoJson.IdformaPagamento = finalizaPedidoModel.tipoPagamento.CodFormaPagamento;
                pedidoJson.NomeFormaPagamento = pagamentoSelecionadoNoLocal.NomeFormaPagamento;
                pedidoJson.UrlImageFormaPagamento = pagamentoSelecionadoNoLocal.UrlFormaPagamento;
            }
            else if (pagamentoOnlineSelecionado != null)
            {
                pedidoJson.IdOperadoraCartao = pagamentoOnlineSelecionado.IdOperadoraCartao;
                pedidoJson.IsPagamentoPreAutorizado = pagamentoOnlineSelecionado.IsPagarAgora;
            }

            // The total is products plus fee without the coupon, which is sent separately in the
            // voucher fields below.
            pedidoJson.Total = GetValorCompraSomadoTaxa();
            pedidoJson.TipoDispositivo = GetTipoDispositivo();
            pedidoJson.id_mensagem_troca_produto = IdMensagemCasoFalteItemPedido;

            // Calcular taxa
            if (finalizaPedidoModel.isRetiraLoja)
            {
                // For pickup, the convenience fee travels in the same TaxaEntrega field.
                pedidoJson.TaxaEntrega = CarrinhoCompras_Page.TaxaConvenienciaRetirada; // Retirada não tem taxa de entrega.
            }
            else
            {
                // A delivery order whose fee entity is not loaded leaves TaxaEntrega at its
                // default.
                if (entidadeTaxaEntrega != null)
                {
                    pedidoJson.TaxaEntrega = entidadeTaxaEntrega.TaxaEntrega;
                }
            }

            // Dados do voucher
            if (voucherPessoa != null && voucherPessoa.statusVoucher == StatusVoucher.ok)
            {
                pedidoJson.IdVoucher = voucherPessoa.Id;
                pedidoJson.TipoVoucher = (int)voucherPessoa.TipoDesconto;
                // Both the value and the percentage are sent regardless of the coupon type, and
                // the type number tells which one applies.
                pedidoJson.ValorVoucher = voucherPessoa.ValorDesconto;
                pedidoJson.PercentualVoucher = voucherPessoa.PercentualDesconto;
            }

            return pedidoJson;
        }

        /// <summary>
        /// Maps the runtime platform to a device code: 1 for Android, 2 for iOS, 3 for UWP, and 0
        /// for any other platform.
        /// </summary>
        public static short GetTipoDispositivo()
        {
            switch (Device.RuntimePlatform)
            {
                case "Android":
                    return 1;

                case "iOS":
                    return 2;

                case "UWP":
                    return 3;
            }
            return 0;
        }

        /// <summary>
        /// Advances one tab when the current tab validates. On the last tab (index 3, so index + 1
        /// &gt;= 4) it goes straight to conclusion without validating.
        /// </summary>
        private void NextAba_ButtonClicked(object sender, EventArgs e)
        {
            if (abas.GetIndexAba() + 1 >= 4)
            {
                GerenciarConclusaoPedido();
                return;
            }

            ValidaCamposAbas();

            if (abas.isNext == true)
            {
                abas.NextAba();

                NextAba_Button.Text = "AVANÇAR";
                // Reaching the penultimate status marks the flow as finished and concluded. After
                // that, Icon_OnImageClicked lets any tab be opened directly.
                if (abas.status == StatusAba.penultima)
                {
                    NextAba_Button.Text = "CONCLUIR PEDIDO";
                    abas.status = StatusAba.FIM;
                    abas.isConcluido = true;
                    SetResumo();
                }
                else if (abas.status == StatusAba.FIM)
                {
                    NextAba_Button.Text = "CONCLUIR PEDIDO";
                    GerenciarConclusaoPedido();
                }
            }

            // The flag is reset so that the next tap must validate again.
            abas.isNext = false;
        }

        /// <summary>
        /// Validates the current tab and sets abas.isNext to true only on a passing branch. Being
        /// offline, or an exception in any case, leaves it false. Tab 4 never passes, because
        /// conclusion goes through GerenciarConclusaoPedido.
        /// </summary>
        private void ValidaCamposAbas()
        {
            abas.isNext = false;
            if (CrossConnectivity.Current.IsConnected == true)
            {
                switch (abas.GetIndexAba() + 1)
                {
                    case 1: // DADOS PESSOAIS
                        {
                            try
                            {
                                // Empty-field alerts come from IsValidateControlsEmpty itself.
                                // Then the CPF and the full name are checked, and only then is the
                                // user updated on the server.
                                if (IsValidateControlsEmpty())
                                {
                                    if (Cliente.IsCpf(Cpf_Entry.Text))
                                    {
                                        if (Cliente.IsValidateNomeCompleto(NomeCompleto_Entry.Text))
                                        {
                                            AtualizarUsuario_Web();
                                            abas.isNext = true;
                                        }
                                        else
                                        {
                                            DisplayAlert("Atenção", "Digite seu NOME COMPLETO.", "Ok");
                                            NomeCompleto_Entry.Focus();
                                        }
                                    }
                                    else
                                    {
                                        DisplayAlert("Atenção", "CPF inválido", "Ok");
                                        Cpf_Entry.Focus();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                DisplayAlert("Usuário", "ERRO", "Ok");
                            }
                            break;
                        }

                    case 2: // Endereço e horarios
                        {
                            try
                            {
                                // Picks the wording "retirada" or "entrega" for the alerts in this
                                // tab.
                                string itemSelecionado = isRetiradaLojaFromFinalizaPedido ? "retirada" : "entrega";

                                if (enderecoSelecionado != null)
                                {
                                    if (IsValorMinimoCompraAtingido)
                                    {
                                        if (horarioSelecionado != null)
                                        {
                                            // The distance rule applies only when the limit is
                                            // enabled. Both paths otherwise do the same voucher
                                            // check and model update.
                                            if (IsLimeteDistanciaEntrega)
                                            {
                                                if (IsEnderecoPorDistaciaPermitido)
                                                {
                                                    // The coupon is checked here, before payment, so the
                                                    // summary and GetValorPagar see its status.
                                                    VerificaCodigoVoucher();
                                                    finalizaPedidoModel.SetEnderecoHorario(isRetiradaLojaFromFinalizaPedido, enderecoSelecionado, horarioSelecionado);
                                                    abas.isNext = true;
                                                }
                                                else
                                                {
                                                    DisplayAlert("Desculpe!", "Não disponibilizamos entrega para o endereço informado.\n\nSelecione outro endereço ou cadastre um novo.", "Ok");
                                                }
                                            }
                                            else
                                            {
                                                VerificaCodigoVoucher();
                                                finalizaPedidoModel.SetEnderecoHorario(isRetiradaLojaFromFinalizaPedido, enderecoSelecionado, horarioSelecionado);
                                                abas.isNext = true;
                                            }
                                        }
                                        else
                                        {
                                            DisplayAlert("Atenção", $"Selecione um HORÁRIO de {itemSelecionado}.", "Ok");
                                        }
                                    }
                                    else
                                    {
                                        DisplayAlert("Atenção", GetMensagemValorPedidoNaoAtingido_Entrega(), "Ok");
                                    }
                                }
                                else
                                {
                                    DisplayAlert("Atenção", $"Selecione um ENDEREÇO de {itemSelecionado}.", "Ok");
                                }
                            }
                            catch (Exception)
                            {
                                DisplayAlert("Horário", "ERRO", "Ok");
                            }
                        }
                        break;

                    case 3: // Forma de pagamento: Maquineta e Viasoft
                        {
                            try
                            {
                                // A local payment is stored in the model together with the CPF
                                // switch. An online selection only needs to exist and is read
                                // later straight from pagamentoOnlineSelecionado.
                                if (pagamentoSelecionadoNoLocal != null)
                                {
                                    finalizaPedidoModel.SetFormaPagamento(pagamentoSelecionadoNoLocal, isCpfNota_Switch.IsToggled);
                                    abas.isNext = true;
                                }
                                else
                                {
                                    if (pagamentoOnlineSelecionado != null)
                                    {
                                        abas.isNext = true;
                                    }
                                    else
                                    {
                                        DisplayAlert("Atenção", "Selecione uma FORMA DE PAGAMENTO.", "Ok");
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                DisplayAlert("Forma de pagamento", "ERRO", "Ok");
                            }
                            break;
                        }

                    case 4:
                        {
                            abas.isNext = false;
                            NextAba_Button.Text = "CONCLUIR PEDIDO";
                        }
                        break;
                }
            }
            else
            {
                DisplayAlert("Sem conexão com a internet", "Ative o Wi-Fi ou os dados da rede celular e tententes novamente.", "Ok");
            }
        }

        private void HomeButton_Clicked(object sender, EventArgs e)
        {
            // This button also concludes the order, with the same connectivity and confirmation
            // checks.
            GerenciarConclusaoPedido();
        }

        #endregion "Próxima Aba"

        #region "Realizado Web: Recuperar Usuário, Atualizar Usuario, //Recuperar Formas de pagamentos, Recuperar Retirar/Entrega e Enviar pedido"

        /// <summary>
        /// Shows or hides the overlay and its spinner together.
        /// </summary>
        private void DialogProgress(bool status)
        {
            Progress_Dialog.IsVisible = status;
            Load_ActivityIndicator.IsRunning = status;
        }

        #endregion "Realizado Web: Recuperar Usuário, Atualizar Usuario, //Recuperar Formas de pagamentos, Recuperar Retirar/Entrega e Enviar pedido"

        #region "Resumo"

        private void DataAgendamento_DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Only the date part is kept, so it can be compared against today's date.
            DateTime selected = new DateTime(DataAgendamento_DatePicker.Date.Date.Year, DataAgendamento_DatePicker.Date.Date.Month, DataAgendamento_DatePicker.Date.Date.Day);
            DateTime current = DateTime.Now;
            // Today counts as valid. Any valid date reloads the slots for the selected address.
            if (selected >= current.Date)
            {
                if (enderecoSelecionado != null)
                {
                    DialogProgress(true);
                    RecuperaHorarios_Server(enderecoSelecionado.EnderecoId);
                }
                else
                {
                    DisplayAlert(StorageEmpresa.NomeLoja, "Não foi possível recuperar os horários...", "Ok");
                }
            }
            else
            {
                // A past date clears the slot list and shows the no-slots layout before alerting.
                LimpaListaHorariosEntrega();
                SetLayoutSemHorariosEntrega();
                DisplayAlert("Atenção", "Selecione uma data válida.", "Ok");
            }
        }

        #endregion "Resumo"

        #region "Caso falt produto"

        private void ComentarioPedido_Button_Clicked(object sender, EventArgs e)
        {
            // The comment is sent only after ValidaComentarioPedido passes.
            if (ValidaComentarioPedido())
            {
                EnviarComentarioPedido_Web();
            }
        }

        /// <summary>
        /// Pairs the placed order's code with the trimmed comment text for sending.
        /// </summary>
        private DCComentarioPedido GetDCComentarioPedido()
        {
            var dC = new DCComentarioPedido();

            dC.CodPedido = this.CodigoPedidoRealizado;
            dC.Comentario = ComentarioPedidoRealizado_Entry.Text.Trim();

            return dC;
        }

        #endregion "Caso falt produto"
    }
}

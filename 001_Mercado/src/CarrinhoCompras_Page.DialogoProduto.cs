/*
 * Fills the shopping-cart page's product dialog from the page's `produto` field, sets the info
 * bar's color, and applies the downloaded minimum delivery and pickup values. Methods ending in
 * _UI queue their work on the main thread through Device.BeginInvokeOnMainThread, so they can be
 * called from other threads. Their twins without the suffix run at once and must already be on the
 * main thread. Filling the dialog first resets panels and colors, then applies the special-offer,
 * wholesale and club rules in that order, so later rules override earlier ones. It ends by
 * recalculating the total and calling SetProdutoInDialog_QtdPreco.
 */
using System;
using System.Net;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    public partial class CarrinhoCompras_Page : ContentPage
    {
        /// <summary>
        /// Queues the color change on the main thread and returns before it runs; any exception is
        /// swallowed, so the bar keeps its previous color.
        /// </summary>
        private void AplicaCorBarraInformacoes_UI()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    BarraInformacaoes_Grid.BackgroundColor = Storage.GetDefaultBackgroundCor1ou2();
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// Runs on the calling thread, so it may only be called from the main thread; otherwise it
        /// matches AplicaCorBarraInformacoes_UI.
        /// </summary>
        private void AplicaCorBarraInformacoes()
        {
            try
            {
                BarraInformacaoes_Grid.BackgroundColor = Storage.GetDefaultBackgroundCor1ou2();
            }
            catch (Exception) { }
        }

        private void PreencheDialogoProduto_UI()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // These three panels are hidden first so that only the branches below can show
                    // them again, and nothing set by an earlier fill of the same controls carries
                    // over.
                    InfoPreco_Clube_Dialog_StackLayout.IsVisible = false;
                    Foto_Clube_Image.IsVisible = false;
                    Estoque_StackLayout.IsVisible = false;

                    //Panel Preço antigo
                    Container_PrecoAntigo.IsVisible = ValidaOferta();

                    //Painel Observacao
                    Observacao_Dialog_Container.IsVisible = produto.IsObs;

                    /** Inicia configurações dos atributos */
                    this.NomeProduto_Dialog_Label.Text = produto.NomeProduto;
                    this.Descricao_Dialog_Label.Text = produto.Descricao;
                    // Format "N" adds group separators and two decimals in the current culture,
                    // e.g. 1234.5 becomes "R$ 1.234,50" under pt-BR or "R$ 1,234.50" under en-US.
                    this.preco_Dialog_Label.Text = "R$ " + produto.Preco.ToString("N");
                    this.precoAntigo_Dialog_Label.Text = produto.PrecoAntigo;
                    this.Obs_Entry_Dialog.Text = produto.Obs;

                    //Nome + Descrição
                    Descricao_Dialog_Label.IsVisible = (produto.NomeProduto != produto.Descricao);

                    //Painel de Observacao
                    Observacao_Dialog_Container.IsVisible = produto.IsObs;

                    /** Fim */
                    NotaEstoqueBaixo();

                    /** Inicio atributos clube / oferta especial */
                    preco_Dialog_Label.TextColor = Color.Blue;
                    precoClube_Dialog_Label.TextColor = Color.Red;
                    precoClube_Dialog_Label.FontSize = 18;
                    preco_Risco_Dialog_Label.IsVisible = false;

                    // A special offer skips the wholesale branch even when IsAtacado is true, but
                    // the club block below still runs and may show the old-price container again.
                    if (produto.IsOfertaEspecial) //Oferta especial
                    {
                        Container_PrecoAntigo.IsVisible = false;
                    }
                    else if (produto.IsAtacado && produto.Estoque > 0)
                    {
                        this.preco_Dialog_Label.Text = "R$ " + produto.Preco.ToString("N");
                        this.preco_Dialog_Label.TextColor = Color.Red;
                        this.clienteClube_Dialog_Label.Text = string.Format("Comprando {0}, ou mais, cada uma sai por:", produto.QuantidadeAtacadoFormatada);
                        this.precoClube_Dialog_Label.Text = "R$ " + produto.PrecoAtacado.ToString("N");
                        this.precoClube_Dialog_Label.TextColor = Color.FromHex("#6000a7");

                        // Runs after the wholesale texts are set, so any label it changes keeps
                        // its value unless the club block below overwrites it.
                        GerenciarPrecoAtacado_DialogoProduto();

                        this.Container_PrecoAntigo.IsVisible = true;
                        this.InfoPreco_Clube_Dialog_StackLayout.IsVisible = true;
                        // The container is shown but the old-price label inside it is hidden,
                        // leaving only the wholesale texts visible.
                        this.precoAntigo_Dialog_Label.IsVisible = false;
                    }

                    /** Clube de cliente */
                    if (produto.IsClube)
                    {
                        // Club texts overwrite any wholesale texts set above. E.g. Preco 10,
                        // PrecoClube 8 and Estoque 3 show "CLIENTE <club name> PAGA" and "R$
                        // 8,00"; the whole line, club name included, is upper-cased.
                        if (produto.Preco > produto.PrecoClube && produto.Estoque > 0)
                        {
                            this.precoAntigo_Dialog_Label.Text = produto.PrecoAntigo;
                            this.preco_Dialog_Label.Text = "R$ " + produto.Preco.ToString("N");
                            this.clienteClube_Dialog_Label.Text = string.Format("Cliente {0} paga", Storage.NomeDoClubeDaEmpresa).ToUpper();
                            this.precoClube_Dialog_Label.Text = "R$ " + produto.PrecoClube.ToString("N");
                            this.Container_PrecoAntigo.IsVisible = true;
                            this.InfoPreco_Clube_Dialog_StackLayout.IsVisible = true;
                        }
                        // The club image is shown for every club product, even when the price test
                        // above fails.
                        Foto_Clube_Image.IsVisible = true;
                    }

                    //Esconde o preco antigo ,caso tenha o mesmo valor do preço atual.
                    if (produto.Preco == produto.GetPrecoAntigo())
                    {
                        Container_PrecoAntigo.IsVisible = false;
                    }

                    // The total is recalculated before SetProdutoInDialog_QtdPreco runs, so
                    // anything that call reads from the product's total is current.
                    produto.CalculaPrecoTotal();
                    SetProdutoInDialog_QtdPreco();

                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// Same steps, in the same order, as PreencheDialogoProduto_UI, but run on the calling
        /// thread; a change to one should be mirrored in the other.
        /// </summary>
        private void PreencheDialogoProduto()
        {
            try
            {
                InfoPreco_Clube_Dialog_StackLayout.IsVisible = false;
                Foto_Clube_Image.IsVisible = false;
                Estoque_StackLayout.IsVisible = false;

                //Panel Preço antigo
                Container_PrecoAntigo.IsVisible = ValidaOferta();

                //Painel Observacao
                Observacao_Dialog_Container.IsVisible = produto.IsObs;

                /** Inicia configurações dos atributos */
                this.NomeProduto_Dialog_Label.Text = produto.NomeProduto;
                this.Descricao_Dialog_Label.Text = produto.Descricao;
                this.preco_Dialog_Label.Text = "R$ " + produto.Preco.ToString("N");
                this.precoAntigo_Dialog_Label.Text = produto.PrecoAntigo;
                this.Obs_Entry_Dialog.Text = produto.Obs;

                //Nome + Descrição
                Descricao_Dialog_Label.IsVisible = (produto.NomeProduto != produto.Descricao);

                //Painel de Observacao
                Observacao_Dialog_Container.IsVisible = produto.IsObs;

                /** Fim */
                NotaEstoqueBaixo();

                /** Inicio atributos clube / oferta especial */
                preco_Dialog_Label.TextColor = Color.Blue;
                precoClube_Dialog_Label.TextColor = Color.Red;
                precoClube_Dialog_Label.FontSize = 18;
                preco_Risco_Dialog_Label.IsVisible = false;

                if (produto.IsOfertaEspecial) //Oferta especial
                {
                    Container_PrecoAntigo.IsVisible = false;
                }
                else if (produto.IsAtacado && produto.Estoque > 0)
                {
                    this.preco_Dialog_Label.Text = "R$ " + produto.Preco.ToString("N");
                    this.preco_Dialog_Label.TextColor = Color.Red;
                    this.clienteClube_Dialog_Label.Text = string.Format("Comprando {0}, ou mais, cada uma sai por:", produto.QuantidadeAtacadoFormatada);
                    this.precoClube_Dialog_Label.Text = "R$ " + produto.PrecoAtacado.ToString("N");
                    this.precoClube_Dialog_Label.TextColor = Color.FromHex("#6000a7");

                    GerenciarPrecoAtacado_DialogoProduto();

                    this.Container_PrecoAntigo.IsVisible = true;
                    this.InfoPreco_Clube_Dialog_StackLayout.IsVisible = true;
                    this.precoAntigo_Dialog_Label.IsVisible = false;
                }

                /** Clube de cliente */
                if (produto.IsClube)
                {
                    if (produto.Preco > produto.PrecoClube && produto.Estoque > 0)
                    {
                        this.precoAntigo_Dialog_Label.Text = produto.PrecoAntigo;
                        this.preco_Dialog_Label.Text = "R$ " + produto.Preco.ToString("N");
                        this.clienteClube_Dialog_Label.Text = string.Format("Cliente {0} paga", Storage.NomeDoClubeDaEmpresa).ToUpper();
                        this.precoClube_Dialog_Label.Text = "R$ " + produto.PrecoClube.ToString("N");
                        this.Container_PrecoAntigo.IsVisible = true;
                        this.InfoPreco_Clube_Dialog_StackLayout.IsVisible = true;
                    }
                    Foto_Clube_Image.IsVisible = true;
                }

                //Esconde o preco antigo ,caso tenha o mesmo valor do preço atual.
                if (produto.Preco == produto.GetPrecoAntigo())
                {
                    Container_PrecoAntigo.IsVisible = false;
                }

                produto.CalculaPrecoTotal();
                SetProdutoInDialog_QtdPreco();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reading e.Result throws when the download failed or was cancelled; that happens inside
        /// the try below and ends in the alert.
        /// </summary>
        private void ProcessaValoresMinimos(DownloadStringCompletedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // The "as" cast yields null when the result is not this type; the null check
                    // below then leaves labels, buttons and static values unchanged, and no alert
                    // appears.
                    valoresMinimo = JsonManager.DeserializeObject<EntidadeValorMinimoEntregaRetirada>(e.Result, "result") as EntidadeValorMinimoEntregaRetirada;

                    if (valoresMinimo != null)
                    {
                        #region Controle Visibilidade Label Avisos Pedido mínimo

                        // Both notice labels and buttons are reset to the default look first, so
                        // only a service that is unavailable now is greyed out below.
                        ValorMinimoEntrega_Label.IsVisible = false;
                        Entrega_Button.BackgroundColor = Stylesheet.DefaultBackgroundColor;

                        ValorMinimoRetirada_Label.IsVisible = false;
                        Retirada_Button.BackgroundColor = Stylesheet.DefaultBackgroundColor;

                        #endregion

                        #region Situação da retirada e entrega a partir de várias cidades

                        // A static field, so its value is shared by every instance of the page; it
                        // is assigned before the visibility method below is called.
                        CarrinhoCompras_Page.ValorMinimiCompraCidadeEntrega = valoresMinimo.ValoresMinimiCompraCidadeEntrega;

                        GerenciarVisibilidadeEnderecoPrincipalParaVariasCidadesEntrega();

                        #endregion

                        #region Controle da Entrega

                        if (valoresMinimo.PermiteEntrega)
                        {
                            // The pickup fee is stored in both branches, whether or not delivery
                            // is allowed.
                            CarrinhoCompras_Page.TaxaConvenienciaRetirada = valoresMinimo.TaxaConvenienciaRetirada;
                        }
                        else
                        {
                            CarrinhoCompras_Page.TaxaConvenienciaRetirada = valoresMinimo.TaxaConvenienciaRetirada;
                            // When delivery is disallowed, the minimum-value label shows "NÃO
                            // DISPONÍVEL" and the button turns grey.
                            ValorMinimoEntrega_Label.Text = "NÃO DISPONÍVEL";
                            ValorMinimoEntrega_Label.IsVisible = true;
                            Entrega_Button.BackgroundColor = Color.Gray;
                        }

                        #endregion

                        #region Controle da Retirada

                        // Pickup is only touched when it is disallowed; when allowed, it keeps the
                        // defaults set by the reset above.
                        if (!valoresMinimo.PermiteRetirada)
                        {
                            ValorMinimoRetirada_Label.Text = "NÃO DISPONÍVEL";
                            ValorMinimoRetirada_Label.IsVisible = true;
                            Retirada_Button.BackgroundColor = Color.Gray;
                        }

                        #endregion
                    }
                }
                catch (Exception)
                {
                    // Any exception in the block, including a failed download or a deserialization
                    // error, leads to this alert instead of a silent failure.
                    DisplayAlert("Atenção", "Não foi possível recuperar os valores para gerenciar a entraga e retirada.\n\nTente novamente mais tarde.", "Ok");
                }
            });
        }
    }
}

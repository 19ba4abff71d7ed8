/*
 * Builds and holds app-wide product grid state. Server section entities become
 * CategoriaGridViewModels in three static per-tab lists (Main, Second, Terceira), and every loaded
 * product is also appended to the shared produtoViewModel. StartMain, StartSecond and
 * StartTerceira create those lists, so each must run before any loader that adds to its list, or
 * the Add call throws on null. Loaders convert products through Cast and GetProduto, then derive
 * offer state: the Second loader sets the IsOferta* flags at once, while the Main loader defers
 * the side-menu offer departments to the UI thread. CastEndAddCarrinho converts cart entities the
 * same way into the cart view model.
 */
using Mercado.Models;
using Mercado.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Mercado
{
    class AppData
    {
       /// <summary>
       /// Only its Nomegrupo and Cor are read here, to title the grids built by the loaders that
       /// take a ready product collection; StartMain replaces it with a new instance.
       /// </summary>
       public static  ProdutoGridControl produtoGridControl;
        /// <summary>
        /// Collects the products of every grid loaded by any loader in one list.
        /// AddListToListViewModel appends without checking for duplicates, while
        /// AddprodutoToListViewModel skips a product whose Id is already present.
        /// </summary>
        public static Produto_ViewModel produtoViewModel;

        /// <summary>
        /// Null until StartMain runs; only StartMain resets it.
        /// </summary>
        public static List<CategoriaGridViewModels> lista_CategoriaGrid_Main;
        /// <summary>
        /// Null until StartSecond runs. The Second, Pesquisa, Favoritos and Scroll loaders all
        /// append here.
        /// </summary>
        public static List<CategoriaGridViewModels> lista_CategoriaGrid_Second ;
        /// <summary>
        /// Null until StartTerceira runs. The Terceiro loader appends here, and so does the Scroll
        /// loader when given PageAba.Tereceira.
        /// </summary>
        public static List<CategoriaGridViewModels> lista_CategoriaGrid_Terceira;

        public static int QuantidadeMinEstoqueAparecer = 15;
        public static byte RowAddPaginacao = 3;

        public static bool isFinalizedPedido = false;


        /// <summary>
        /// These four flags are cleared by StartMain and at the start of the list-taking Second
        /// loader. Only ValidaIsOfertasGrupo sets them back to true.
        /// </summary>
        public static bool IsOfertaGrupo = false;
        public static bool IsOfertaExclusivo = false;
        public static bool IsOfertaClube = false;
        public static bool IsOfertaAtacado = false;


        /// <summary>
        /// Rebuilt by ValidaIsOfertasHome from the leading offer sections of a home load, then
        /// handed to the side menu.
        /// </summary>
        static List<EntidadeDepartamento> departamentosOferta = null;
       
        /// <summary>
        /// Resets the state of a home load: new grid control, new shared product view model, empty
        /// Main list, cleared offer flags and offer departments. The Second and Terceira lists are
        /// left as they are.
        /// </summary>
        public static void StartMain()
        {
            produtoGridControl = null;
            produtoGridControl = new ProdutoGridControl();

            produtoViewModel = null;
            produtoViewModel = new Produto_ViewModel();

            lista_CategoriaGrid_Main = null;
            lista_CategoriaGrid_Main = new List<CategoriaGridViewModels>();

            IsOfertaGrupo = false;
            IsOfertaClube = false;
            IsOfertaExclusivo = false;
            IsOfertaAtacado = false;

            departamentosOferta = new List<EntidadeDepartamento>();
        }

        /// <summary>
        /// Must be called before any loader that adds to the Second list. Calling it again drops
        /// the earlier grids.
        /// </summary>
        public static void StartSecond()
        {
            lista_CategoriaGrid_Second = null;
            lista_CategoriaGrid_Second = new List<CategoriaGridViewModels>();
        }

        /// <summary>
        /// Must be called before Load_CategoriaGridViewModels_Terceiro, or before
        /// Load_CategoriaGridViewModels_Scroll with PageAba.Tereceira.
        /// </summary>
        public static void StartTerceira()
        {
            lista_CategoriaGrid_Terceira = null;
            lista_CategoriaGrid_Terceira = new List<CategoriaGridViewModels>();
        }

        /// <summary>
        /// Appends every product in order with no duplicate check. It does nothing if the view
        /// model or its list is null, but a null Produtos argument throws on Count.
        /// </summary>
        static void AddListToListViewModel(ObservableCollection<Produto> Produtos)
        {
            if (produtoViewModel != null)
            {
                if (produtoViewModel.Produtos != null)
                {
                    for (int c = 0; c < Produtos.Count; c++)
                    {
                        produtoViewModel.Produtos.Add(Produtos[c]);
                    }
                }
            }
        }

        /// <summary>
        /// Scans the shared list linearly and stops at the first item with the same Id. Because
        /// GetProduto sets Id from IdProdutoGenerico, the duplicate check compares generic product
        /// ids.
        /// </summary>
        public static void AddprodutoToListViewModel(Produto produto)
        {
            if (produtoViewModel != null)
            {
                if (produtoViewModel.Produtos != null)
                {

                    bool IsRepetido = false;
                    foreach (var item in produtoViewModel.Produtos)
                    {
                        if (item.Id == produto.Id)
                        {
                            IsRepetido = true;
                            break;
                        }
                    }

                    if (!IsRepetido)
                    {
                        produtoViewModel.Produtos.Add(produto);
                    }
                }
            }
        }

        /// <summary>
        /// A null argument adds nothing and schedules no menu update.
        /// </summary>
        public static void Load_CategoriaGridViewModels_Main(List<EntidadeSecaoProdutos> entidadeSecaoProdutos)
        {
            if (entidadeSecaoProdutos != null)
            {

                for (int c = 0; c < entidadeSecaoProdutos.Count; c++)
                {


                    // Sections with no products get no grid on the home page. ValidaIsOfertasHome
                    // still receives the full list, empty sections included.
                    if (entidadeSecaoProdutos[c].Produtos.Count > 0)
                    {

                        // A null CorSecao keeps the stylesheet default. Any other value is parsed
                        // by Color.FromHex.
                        Color cor = Stylesheet.DefaultBackgroundColor;

                        if (entidadeSecaoProdutos[c].CorSecao != null)
                        {
                            cor = Color.FromHex(entidadeSecaoProdutos[c].CorSecao);
                        }


                        CategoriaGridViewModels categoriaGridViewModels = new CategoriaGridViewModels(new ProdutoGridControl(entidadeSecaoProdutos[c].NomeSecao, cor, true, PageAba.Main));
                        categoriaGridViewModels.ProdutoGrid.IdDepartamento = entidadeSecaoProdutos[c].CodDepartamento;
                        categoriaGridViewModels.ProdutoGrid.IdGrupo = entidadeSecaoProdutos[c].CodGrupo;

                        categoriaGridViewModels.ProdutoGrid.Nomegrupo = entidadeSecaoProdutos[c].NomeSecao;
                        categoriaGridViewModels.ProdutoGrid.Cor = cor;
                        categoriaGridViewModels.ProdutoGrid.SecaoIsOfertas = entidadeSecaoProdutos[c].SecaoIsOfertas;
                        categoriaGridViewModels.ProdutoGrid.CodOfertaSecao = entidadeSecaoProdutos[c].CodOfertaSecao;
                        categoriaGridViewModels.ProdutoGrid.SecaoIsExclusivo = entidadeSecaoProdutos[c].SecaoIsExclusivos;
                        categoriaGridViewModels.ProdutoGrid.SecaoIsClube = entidadeSecaoProdutos[c].SecaoIsClube;
                        categoriaGridViewModels.ProdutoGrid.SecaoIsAtacado = entidadeSecaoProdutos[c].SecaoIsAtacado;

                        // Cast returns an empty collection if any product fails to convert. The
                        // grid is still added in that case, with no products.
                        categoriaGridViewModels.Produtos = Cast(entidadeSecaoProdutos[c].Produtos);

                        AddListToListViewModel(categoriaGridViewModels.Produtos);

                        lista_CategoriaGrid_Main.Add(categoriaGridViewModels);

                    }

                }

                // The offer-menu update is deferred. A background thread only queues
                // ValidaIsOfertasHome onto the UI thread, and that method queues its own work
                // again, so the menu changes after the current UI work returns.
                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ValidaIsOfertasHome(entidadeSecaoProdutos);
                    });

                })) { IsBackground = true }.Start();

            }
        }

        /// <summary>
        /// Collects only the run of offer sections at the head of the list. The loop stops at the
        /// first section with SecaoIsOfertas false, and skips, without stopping, offer sections
        /// that have no products. For example, [Ofertas with 3 products, Clube with 0, Bebidas
        /// non-offer, Ofertas2] yields only the Ofertas department. Any exception is swallowed, so
        /// a failure leaves the menu unchanged.
        /// </summary>
        static void ValidaIsOfertasHome(List<EntidadeSecaoProdutos> secaoProdutos)
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (secaoProdutos != null)
                        {
                            // Two home loads close together (first run) run this twice on one list.
                            departamentosOferta = new List<EntidadeDepartamento>();

                            for (int c = 0; c < secaoProdutos.Count; c++)
                            {
                                if (!secaoProdutos[c].SecaoIsOfertas)
                                {
                                    break;
                                }

                                if (secaoProdutos[c].Produtos.Count > 0)
                                {
                                    departamentosOferta.Add(new EntidadeDepartamento() { IsOferta = true, NomeDepartamento = secaoProdutos[c].NomeSecao, CodOferta = secaoProdutos[c].CodOfertaSecao });
                                }
                            }

                            if (CategoriasMasterDetailPageMaster.menuLateral != null)
                                CategoriasMasterDetailPageMaster.menuLateral.InsertOfertaDepartamentoHome(departamentosOferta);

                        }
                    }
                    catch (Exception)
                    {

                    }
                    
                });
               

            }))
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Clears the four offer flags first, so they describe only this load. Unlike the Main
        /// loader, it adds a grid for every section, empty ones included. A null list leaves the
        /// flags cleared and adds nothing.
        /// </summary>
        public static void Load_CategoriaGridViewModels_Second(List<EntidadeSecaoProdutos> entidadeSecaoProdutos)
        {

            IsOfertaClube = false;
            IsOfertaGrupo = false;
            IsOfertaExclusivo = false;
            IsOfertaAtacado = false;

            if (entidadeSecaoProdutos != null)
            {
                for (int c = 0; c < entidadeSecaoProdutos.Count; c++)
                {

                    Color cor = Stylesheet.DefaultBackgroundColor;

                    if (entidadeSecaoProdutos[c].CorSecao != null)
                    {
                        cor = Color.FromHex(entidadeSecaoProdutos[c].CorSecao);
                    }

                    CategoriaGridViewModels categoriaGridViewModels = new CategoriaGridViewModels(new ProdutoGridControl(entidadeSecaoProdutos[c].NomeSecao, cor, true, PageAba.Second));
                    categoriaGridViewModels.ProdutoGrid.IdDepartamento = entidadeSecaoProdutos[c].CodDepartamento;
                    categoriaGridViewModels.ProdutoGrid.IdGrupo = entidadeSecaoProdutos[c].CodGrupo;
                    categoriaGridViewModels.ProdutoGrid.Nomegrupo = entidadeSecaoProdutos[c].NomeSecao;
                    categoriaGridViewModels.ProdutoGrid.Cor = cor;
                    categoriaGridViewModels.ProdutoGrid.CodOfertaSecao = entidadeSecaoProdutos[c].CodOfertaSecao;
                    categoriaGridViewModels.ProdutoGrid.SecaoIsOfertas = entidadeSecaoProdutos[c].SecaoIsOfertas;
                    categoriaGridViewModels.ProdutoGrid.SecaoIsExclusivo = entidadeSecaoProdutos[c].SecaoIsExclusivos;
                    categoriaGridViewModels.ProdutoGrid.SecaoIsClube = entidadeSecaoProdutos[c].SecaoIsClube;
                    categoriaGridViewModels.ProdutoGrid.SecaoIsAtacado = entidadeSecaoProdutos[c].SecaoIsAtacado;

                    categoriaGridViewModels.Produtos = Cast(entidadeSecaoProdutos[c].Produtos);

                    AddListToListViewModel(categoriaGridViewModels.Produtos);

                    lista_CategoriaGrid_Second.Add(categoriaGridViewModels);
                }

                // Runs after every grid is added, and only when the list is non-null.
                ValidaIsOfertasGrupo(entidadeSecaoProdutos);
            }


        }

        /// <summary>
        /// Only ever sets flags to true; clearing them is the caller's job. Each section sets at
        /// most one flag, by the first matching branch. ATACADO, CLUBE and EXCLUSIVAS match on
        /// CodOfertaSecao alone, while OFERTAS also needs SecaoIsOfertas to be true.
        /// </summary>
        static void ValidaIsOfertasGrupo(List<EntidadeSecaoProdutos> secaoProdutos)
        {

            if (secaoProdutos.Count > 0)
            {

                for (int c = 0; c < secaoProdutos.Count; c++)
                {
                    if (secaoProdutos[c].CodOfertaSecao == (int)Constantes.TipoOfertasSecaoDepartamento.ATACADO)
                    {
                        IsOfertaAtacado = true;
                    }
                    else if (secaoProdutos[c].CodOfertaSecao == (int)Constantes.TipoOfertasSecaoDepartamento.CLUBE)
                    {
                        IsOfertaClube = true;
                    }
                    else if (secaoProdutos[c].CodOfertaSecao == (int)Constantes.TipoOfertasSecaoDepartamento.EXCLUSIVAS)
                    {
                        IsOfertaExclusivo = true;
                    }
                    else if (secaoProdutos[c].SecaoIsOfertas && secaoProdutos[c].CodOfertaSecao == (int)Constantes.TipoOfertasSecaoDepartamento.OFERTAS)
                    {
                        IsOfertaGrupo = true;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps an already converted collection in one grid titled with produtoGridControl's group
        /// name and colour. No department, group or offer fields are set on the grid, and the offer
        /// flags are not touched.
        /// </summary>
        public static void Load_CategoriaGridViewModels_Second(ObservableCollection<Produto> Produtos)
        {

            CategoriaGridViewModels categoriaGridViewModels = new CategoriaGridViewModels(new ProdutoGridControl(produtoGridControl.Nomegrupo, produtoGridControl.Cor, true, PageAba.Second));
            categoriaGridViewModels.Produtos = Produtos;

            AddListToListViewModel(Produtos);

            lista_CategoriaGrid_Second.Add(categoriaGridViewModels);
        }

        /// <summary>
        /// Search variant. A null list throws, because there is no null check before the foreach.
        /// Empty sections are skipped, and IdGrupo is left as constructed. The offer flags stay as
        /// they are.
        /// </summary>
        public static void Load_CategoriaGridViewModels_Second_Pesquisa(List<EntidadeSecaoProdutos> entidadeSecaoProdutos)
        {
            foreach (var secao in entidadeSecaoProdutos)
            {


                if (secao.Produtos.Count > 0)
                {

                    Color cor = Stylesheet.DefaultBackgroundColor;

                    if (secao.CorSecao != null)
                    {
                        cor = Color.FromHex(secao.CorSecao);
                    }

                    // This overload takes an extra false before the tab, unlike the four-argument
                    // constructor the other loaders use.
                    CategoriaGridViewModels categoriaGridViewModels = new CategoriaGridViewModels(new ProdutoGridControl(secao.NomeSecao, cor, true, false, PageAba.Second));
                    categoriaGridViewModels.ProdutoGrid.IdDepartamento = secao.CodDepartamento;
                    categoriaGridViewModels.ProdutoGrid.Nomegrupo = secao.NomeSecao;
                    categoriaGridViewModels.ProdutoGrid.Cor = cor;
                    categoriaGridViewModels.ProdutoGrid.SecaoIsOfertas = secao.SecaoIsOfertas;
                    categoriaGridViewModels.ProdutoGrid.SecaoIsExclusivo = secao.SecaoIsExclusivos;
                    categoriaGridViewModels.ProdutoGrid.CodOfertaSecao = secao.CodOfertaSecao;
                    categoriaGridViewModels.ProdutoGrid.SecaoIsClube = secao.SecaoIsClube;
                    categoriaGridViewModels.ProdutoGrid.SecaoIsAtacado = secao.SecaoIsAtacado;

                    categoriaGridViewModels.Produtos = Cast(secao.Produtos);

                    AddListToListViewModel(categoriaGridViewModels.Produtos);

                    lista_CategoriaGrid_Second.Add(categoriaGridViewModels);
                }

               
            }
        }

        /// <summary>
        /// The grid uses the stylesheet default colour and false as its third argument. It needs
        /// StartTerceira to have run.
        /// </summary>
        public static void Load_CategoriaGridViewModels_Terceiro(ObservableCollection<Produto> Produtos)
        {

            CategoriaGridViewModels categoriaGridViewModels = new CategoriaGridViewModels(new ProdutoGridControl(produtoGridControl.Nomegrupo, Stylesheet.DefaultBackgroundColor, false, PageAba.Tereceira));
            categoriaGridViewModels.Produtos = Produtos;

            AddListToListViewModel(Produtos);

            lista_CategoriaGrid_Terceira.Add(categoriaGridViewModels);


        }

       /// <summary>
       /// Titled "Favoritos" in purple with PageAba.None, yet appended to the Second list, so
       /// StartSecond must have run.
       /// </summary>
       public static void LoadFavoritos_CategoriaGridViewModels_Second(ObservableCollection<Produto> Produtos)
        {

            CategoriaGridViewModels categoriaGridViewModels = new CategoriaGridViewModels(new ProdutoGridControl("Favoritos", Color.Purple, false, PageAba.None));
            categoriaGridViewModels.Produtos = Produtos;

            AddListToListViewModel(Produtos);

            lista_CategoriaGrid_Second.Add(categoriaGridViewModels);
        }

        /// <summary>
        /// The grid is built with PageAba.Tereceira whichever list receives it. For any other aba,
        /// the products still reach the shared view model, but the grid goes into neither list.
        /// </summary>
        public static void Load_CategoriaGridViewModels_Scroll(ObservableCollection<Produto> Produtos, PageAba aba)
        {

            CategoriaGridViewModels categoriaGridViewModels = new CategoriaGridViewModels(new ProdutoGridControl(produtoGridControl.Nomegrupo, Stylesheet.DefaultBackgroundColor, false, PageAba.Tereceira));
            categoriaGridViewModels.Produtos = Produtos;

            AddListToListViewModel(Produtos);

            if (aba == PageAba.Second)
            {
                lista_CategoriaGrid_Second.Add(categoriaGridViewModels);
            }
            else if (aba == PageAba.Tereceira)
            {
                lista_CategoriaGrid_Terceira.Add(categoriaGridViewModels);
            }

        }

        /// <summary>
        /// Any exception yields an empty collection, so one failing item empties the whole section.
        /// A null list gives the same result. An item whose TipoUnidade is neither 1 nor 2 makes
        /// GetProduto throw, because produto stays null.
        /// </summary>
        public static ObservableCollection<Produto> Cast(List<EntidadeProduto> entidadeProdutos)
        {
            try
            {
                ObservableCollection<Produto> produtos = new ObservableCollection<Produto>();
                foreach (EntidadeProduto item in entidadeProdutos)
                {
                    produtos.Add(GetProduto(item));
                }
                return produtos;
            }
            catch (Exception)
            {

                return new ObservableCollection<Produto>();
            }

        }

        /// <summary>
        /// TipoUnidade 1 is counted in units, with the two amounts truncated to int (1.9 becomes
        /// 1). TipoUnidade 2 is converted to grams by multiplying by 1000: GramagemPadrao 0.25
        /// becomes 250, and QuantPorCliente 2.5 becomes 2500. The second constructor argument is 0
        /// here, where CastEndAddCarrinho passes the cart quantity.
        /// </summary>
        public static Produto GetProduto(EntidadeProduto item)
        {
            Produto produto = null;
            if (item.TipoUnidade == 1)
            {
                produto = new Produto("un", 0, 1, false)
                {
                    GramagemPadrao = (int)item.GramagemPadrao,
                    QuantPorCliente = (int)item.QuantPorCliente,
                };


            }
            else if (item.TipoUnidade == 2)
            {
                produto = new Produto("g", 0, (int)(item.GramagemPadrao * 1000), true)
                {
                    GramagemPadrao = (int)(item.GramagemPadrao * 1000),
                    QuantPorCliente = (int)(item.QuantPorCliente * 1000)
                };

            }

            produto.IdProdutoGenerico = item.IdProdutoGenerico;
            // Id mirrors IdProdutoGenerico, which is the key the duplicate check in
            // AddprodutoToListViewModel compares.
            produto.Id = item.IdProdutoGenerico;
            produto.NomeProduto = item.NomeProduto;

            produto.UrlFoto = item.UrlImagem;
            produto.Preco = item.PrecoExibidoDecimal;
            produto.PrecoAntigo = item.PrecoRiscado;
            produto.PrecoClube = item.PrecoClube;
            produto.PrecoAtacado = item.PrecoAtacado;
            produto.QuantidadeAtacado = item.QuantidadeAtacado;
           
            produto.Estoque = item.Estoque;
            produto.IsOferta = item.IsOferta;
            produto.IsExclusivo = item.IsExclusivo;
            produto.IsClube = item.IsClube;
            produto.IsAtacado = item.IsAtacado;
            produto.IsFavorito = false;

            return produto;
        }

        /// <summary>
        /// Converts cart entities and appends them to ManagerCarrinho's view model, then refreshes
        /// MainPage. All of this runs on the UI thread, queued from a background thread. The
        /// collection is enumerated only when that queued work runs, so changes the caller makes to
        /// it before then affect what gets added. Items are appended with no duplicate check.
        /// </summary>
        public static void CastEndAddCarrinho(ObservableCollection<EntidadeProdutoCarrinho> entidadeProdutos)
        {
           
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (EntidadeProdutoCarrinho item in entidadeProdutos)
                    {


                        Produto produto = null;

                        if (item.TipoUnidade == 1)
                        {
                            produto = new Produto("un", (int)item.Quantidade, 1, false)
                            {
                                GramagemPadrao = (int)item.GramagemPadrao,
                                QuantPorCliente = (int)item.QuantPorCliente

                            };
                        }
                        else if (item.TipoUnidade == 2)
                        {
                            // Same kilogram-to-gram scaling as GetProduto, applied to the quantity
                            // too: Quantidade 1.5 becomes 1500.
                            produto = new Produto("g", (int)(item.Quantidade * 1000), (int)(item.GramagemPadrao * 1000), true)
                            {
                                GramagemPadrao = (int)(item.GramagemPadrao * 1000),
                                QuantPorCliente = (int)(item.QuantPorCliente * 1000)

                            };

                        }
                        produto.Id = item.IdProdutoGenerico;
                        produto.IdProdutoGenerico = item.IdProdutoGenerico;
                        produto.IdProdEmpresa = item.IdProdutoEmpresa;
                        produto.UrlFoto = item.UrlImagem;

                        produto.NomeProduto = item.NomeProduto;
                        produto.Descricao = item.DescricaoProduto;
                        // Unlike GetProduto, this uses PrecoProduto rather than
                        // PrecoExibidoDecimal. It also fills IdProdEmpresa, Descricao and Obs, and
                        // does not set IsExclusivo.
                        produto.Preco = item.PrecoProduto;
                        produto.PrecoAntigo = item.PrecoRiscado;
                        produto.PrecoClube = item.PrecoClube;
                        produto.PrecoAtacado = item.PrecoAtacado;
                        produto.Estoque = item.Estoque;
                        produto.QuantidadeAtacado = item.QuantidadeAtacado;
                        produto.IsOferta = item.IsOferta;
                        produto.IsClube = item.IsClube;
                        produto.IsAtacado = item.IsAtacado;
                        produto.Obs = item.Observacao;
                        produto.IsFavorito = false;

                        if (produto != null)
                        {
                            ManagerCarrinho.produtoViewModel_Carrinho.Produtos.Add(produto);
                        }
                    }

                    // Called once after all items are added, and only if the main page exists.
                    if (MainPage.main != null)
                        MainPage.main.UptadeDataOnBackPage();

                });

            }))
            { IsBackground = true }.Start();
        }

    }
}

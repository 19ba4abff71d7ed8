/*
 * Keeps the cart in one static Produto_ViewModel whose ObservableCollection is shared across the
 * app. StartProdutosAddsCarrinho must run first; apart from IsProdutoCarrinho, which checks for
 * null, every member throws without it. Entries are matched by Id, while IsProdutoCarrinho matches
 * by IdProdutoGenerico.
 */
using System.Collections.Generic;
using Mercado.Models;
using Mercado.ViewModels;

namespace Mercado
{
    class ManagerCarrinho
    {
        public static Produto_ViewModel produtoViewModel_Carrinho;


        /// <summary>
        /// Replaces the view model rather than clearing it, so anything still holding the old
        /// collection keeps the old instance.
        /// </summary>
        public static void StartProdutosAddsCarrinho()
        {
            produtoViewModel_Carrinho = null;
            produtoViewModel_Carrinho = new Produto_ViewModel();
            produtoViewModel_Carrinho.Produtos = new System.Collections.ObjectModel.ObservableCollection<Produto>();
        }

        /// <summary>
        /// Restores the quantity of the cart entry with the same Id from produto.Qtd_Anterior. If
        /// no entry matches, nothing changes.
        /// </summary>
        public static void GetUpdateQtdProduto(Produto produto)
        {
            foreach (var item in produtoViewModel_Carrinho.Produtos)
            {
                if (item.Id == produto.Id)
                {
                    item.Qtd = produto.Qtd_Anterior;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns true only when a new entry is added. For an existing Id it copies the quantity
        /// onto the stored entry and returns false. A new entry stores the passed instance itself.
        /// </summary>
        public static bool AddProdutoCarrinho(Produto produto)
        {
            bool inserir = true;

            foreach (var item in produtoViewModel_Carrinho.Produtos)
            {
                if (item.Id == produto.Id)
                {
                    item.Qtd = produto.Qtd;
                    inserir = false;
                    break;
                }
            }
            if (inserir)
            {
                produtoViewModel_Carrinho.Produtos.Add(produto);
                return true;
            }

            return false;
        }

        public static void RemoveProdutoCarrinho(long id)
        {
            for (int index = 0; index < produtoViewModel_Carrinho.Produtos.Count; index++)
            {
                if (id == produtoViewModel_Carrinho.Produtos[index].Id)
                {
                    // The post-decrement makes the loop recheck the slot that the removal shifted
                    // down, so every entry with that id is removed.
                    produtoViewModel_Carrinho.Produtos.RemoveAt(index--);
                }
            }
        }

        public static void RemoveProdutoCarrinho(Produto item)
        {
            // Removes the first entry equal to item and does nothing if none is found.
            produtoViewModel_Carrinho.Produtos.Remove(item);
        }

        public static void RemoveAll()
        {
            for (int index = 0; index < produtoViewModel_Carrinho.Produtos.Count; index++)
            {
                // Quantities are zeroed on the product objects before the collection is replaced.
                // Those same instances therefore show zero wherever else they are used.
                produtoViewModel_Carrinho.Produtos[index].Qtd = 0;
            }

            StartProdutosAddsCarrinho();
        }


        public static int GetCountProduto_Carrinho()
        {
            return produtoViewModel_Carrinho.Produtos.Count;
        }

        /// <summary>
        /// Adds up PrecoTotal over all entries; an empty cart gives 0.
        /// </summary>
        public static decimal GetPrecoTotalProduto_Carrinho()
        {
            decimal valorTotal = 0;

            foreach (var item in produtoViewModel_Carrinho.Produtos)
            {
                valorTotal += item.PrecoTotal;
            }

            return valorTotal;
        }

        public static decimal GetValorEconomiaClubeCarrinho()
        {

            decimal valorTotal = 0;

            foreach (var item in produtoViewModel_Carrinho.Produtos)
            {
                valorTotal += item.GetValorEconomiaClube();
            }

            return valorTotal;
        }

        public static bool IsProdutoCarrinho(long idProdutoGenerico)
        {
            if (produtoViewModel_Carrinho != null)
            {
                if (produtoViewModel_Carrinho.Produtos != null)
                {
                    foreach (var item in produtoViewModel_Carrinho.Produtos)
                    {
                        if(item.IdProdutoGenerico == idProdutoGenerico)
                        {
                            return true;
                        }

                    }
                }
            }

            return false;
        }
    }
}

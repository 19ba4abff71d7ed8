/*
 * Holds one product grid control plus two lists that start empty: an observable product collection
 * and a plain list of EntidadeProduto. The constructor keeps the given grid and never fills either
 * list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Mercado.Models;

namespace Mercado
{
    /// <summary>
    /// Grid de categoria com seus produtos.
    /// </summary>
    class CategoriaGridViewModels
    {
        public ProdutoGridControl ProdutoGrid { get; set; }
        public ObservableCollection<Models.Produto> Produtos { get; set; }
        public List<EntidadeProduto> EntidadeProduto { get; set; }

        public CategoriaGridViewModels(ProdutoGridControl categoriaGrid)
        {
            this.ProdutoGrid = categoriaGrid;
            // ObservableCollection raises change notifications, so bound views update when items
            // are added later.
            this.Produtos = new ObservableCollection<Models.Produto>();
            EntidadeProduto = new List<EntidadeProduto>();
        }
    }
}

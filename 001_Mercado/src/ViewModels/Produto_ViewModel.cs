using Mercado.Models;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Mercado.ViewModels
{
    /// <summary>
    /// Lista de produtos (o carrinho, os produtos de um pedido) com o total e a remoção, como EnderecoViewModel.
    /// </summary>
    class Produto_ViewModel
    {
        public ObservableCollection<Produto> Produtos { get; set; }

        public Produto_ViewModel()
        {
            Produtos = new ObservableCollection<Produto>();
        }

        public Command<Produto> RemoveCommand
        {
            get
            {
                return new Command<Produto>((produto) =>
                {
                    Produtos.Remove(produto);
                });
            }
        }

        /// <summary>
        /// O produto com esse Id (o IdProdutoGenerico), ou null.
        /// </summary>
        public Produto GetProduto(long id)
        {
            foreach (var item in Produtos)
            {
                if (item.Id == id)
                    return item;
            }

            return null;
        }

        public int GetQuantidadeProdutos()
        {
            return Produtos.Count;
        }

        public string QtdFormatedItens
        {
            get { return Produtos.Count == 1 ? " item" : " itens"; }
        }

        public void UptadeValues()
        {
            foreach (var item in Produtos)
            {
                item.CalculaPrecoTotal();
            }
        }

        public decimal GetTotal()
        {
            decimal valorTotal = 0;

            foreach (var item in Produtos)
            {
                valorTotal += item.PrecoTotal;
            }

            return valorTotal;
        }
    }
}

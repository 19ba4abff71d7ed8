/*
 * Wraps a Produto_ViewModel reference in a settable property.
 */
using Mercado.ViewModels;

namespace Mercado
{
    class MainModel
    {
        public Produto_ViewModel produtoViewModel { get; set; }
    }
}

using System.Collections.Generic;
using Xamarin.Forms;

namespace Mercado
{
    /// <summary>
    /// Essa classe tem as listas de ProdutoGridControl (mais de um grid: Ofertas, Lançamentos e etc...).
    /// </summary>
    class ProdutoGridControlModelView
    {
        public static List<ProdutoGridControl> ItemProdutoGridControl_Main { get; set; }
        public static List<ProdutoGridControl> ItemProdutoGridControl_Second { get; set; }

        /// <summary>
        /// Replaces the list with a new empty one, discarding previous grids. The Clear call on the
        /// new list has no effect.
        /// </summary>
        public static void Start()
        {
            ProdutoGridControlModelView.ItemProdutoGridControl_Main = new List<ProdutoGridControl>();
            ProdutoGridControlModelView.ItemProdutoGridControl_Main.Clear();
        }

        /// <summary>
        /// Same reset as Start, for the second list. Until one of these runs, its list is null.
        /// </summary>
        public static void StarSecond()
        {
            ProdutoGridControlModelView.ItemProdutoGridControl_Second = new List<ProdutoGridControl>();
            ProdutoGridControlModelView.ItemProdutoGridControl_Second.Clear();
        }
    }
}

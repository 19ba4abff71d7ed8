/*
 * Keeps a static list of the grid controls for products in the cart. Start creates the list. Add
 * silently skips items before Start is called, while the other members throw
 * NullReferenceException.
 */
using System.Collections.Generic;

namespace Mercado
{
    class ManagerControlsCarrinho
    {
        public static List<ItemGridContainer> ItemGridContainers;

        public static void Start()
        {
            ItemGridContainers = new List<ItemGridContainer>();
        }

        public static void Add(ItemGridContainer item)
        {
            if (ItemGridContainers != null)
            {
                ItemGridContainers.Add(item);
            }
        }

        /// <summary>
        /// Zeroes the product's quantity before dropping the control from the list.
        /// </summary>
        public static void Remove(ItemGridContainer item)
        {
            item.Produto.Qtd = 0;
            ItemGridContainers.Remove(item);
        }

        public static void RemoveAllBackguound()
        {
            foreach (var item in ItemGridContainers)
            {
                item.RemoveBackgroundColor();
            }
        }

        /// <summary>
        /// If no control holds a product with this Id, produto stays null and the assignment below
        /// throws NullReferenceException.
        /// </summary>
        public static void Remove(int idProduto)
        {
            Models.Produto produto = null;
            ItemGridContainer itemRemove = null;

            //Pegar o ItemGrid do produto
            foreach (var item in ItemGridContainers)
            {
                if (idProduto == item.Produto.Id)
                {
                    produto = item.Produto;
                    itemRemove = item;
                    break;
                }
            }

            produto.Qtd = 0;
            // Hides the control's info area before it leaves the list.
            itemRemove.RemoveBackgroundColor();
            ItemGridContainers.Remove(itemRemove);
        }

    }
}

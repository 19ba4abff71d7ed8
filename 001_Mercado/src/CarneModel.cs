/*
 * Splits a planned total amount of meat among the meats the user ticked in the shared barbecue
 * item list. The constructor first collects the matching items in list order and then sets each
 * Carne's Quantidade from planejamento.TotalCarne, so those two calls must stay in that order.
 * GetCarnes returns the resulting list.
 */
using System.Collections.Generic;

namespace Mercado
{
    public class CarneModel
    {
        /// <summary>
        /// Only items whose Nome equals one of these strings exactly, including case and accents,
        /// become Carne entries. IsCarneBovina looks for the name at index 0.
        /// </summary>
        private readonly string[] NomeCarnes = { "Carne Bovina", "Carne Suína", "Frango", "Linguiça", "Peixe" };

        private readonly List<Carne> Carnes = new List<Carne>();

        public CarneModel(Churrasqueiro.Planejamento planejamento)
        {
            GetCarnesSelecionadas();
            GetCalculoCarnes(planejamento);
        }

        private void GetCarnesSelecionadas()
        {
            if (Churrasqueiro.Churrasqueiro_ListaItens_Page.lista != null)
            {
                foreach (Churrasqueiro.ItemChurrasco itemAdicionado in Churrasqueiro.Churrasqueiro_ListaItens_Page.lista)
                {
                    // Collection stops once there are as many entries as known names, so the list
                    // holds at most five. A name ticked twice in the source list is still added
                    // twice.
                    if (Carnes.Count >= NomeCarnes.Length)
                    { break; }

                    if (itemAdicionado.IsCheck)
                    {
                        foreach (var nomeCarne in NomeCarnes)
                        {
                            if (nomeCarne == itemAdicionado.Nome)
                            {
                                Carnes.Add(new Carne() { Nome = itemAdicionado.Nome });
                                break;
                            }
                        }
                    }
                }
            }
        }

        public List<Carne> GetCarnes()
        {
            return Carnes;
        }

        private int GetCount()
        {
            return Carnes.Count;
        }

        private bool IsCarneBovina()
        {
            foreach (Carne carne in Carnes)
            {
                if (carne.Nome == NomeCarnes[0])
                    return true;
            }
            return false;
        }

        public void GetCalculoCarnes(Churrasqueiro.Planejamento planejamento)
        {
            if (GetCount() > 0)
            {
                // If the bovine name appears anywhere in the list, the entry at index 0 gets 60%
                // and the rest share the remaining 40% equally. For example, a TotalCarne of 10
                // with three meats gives 6, 2 and 2. A single meat gets the whole total.
                if (IsCarneBovina())
                {
                    Carnes[0].Quantidade = planejamento.TotalCarne;
                    if (GetCount() > 1)
                    {
                        Carnes[0].Quantidade = planejamento.TotalCarne * (0.6);
                        double divide = (planejamento.TotalCarne - Carnes[0].Quantidade) / (GetCount() - 1);
                        for (int i = 1; i < Carnes.Count; i++)
                        {
                            Carnes[i].Quantidade = divide;
                        }
                    }
                }
                else
                {
                    // Without the bovine name the total is split equally, so 10 over three meats
                    // gives about 3.33 each. The outer check guarantees that GetCount() is at
                    // least one here.
                    double divide = planejamento.TotalCarne / GetCount();
                    for (int i = 0; i < Carnes.Count; i++)
                    {
                        Carnes[i].Quantidade = divide;
                    }
                }
            }
        }
    }
}

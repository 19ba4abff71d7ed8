/*
 * Runs a step-by-step set of tabs. The constructor collects tab Grids, icon Images and indicator
 * StackLayouts from their containers in child order, so position i in Abas, Icons, IndicadorAba
 * and iconDicionario must all describe the same step. index marks the shown tab: only that tab is
 * visible, its indicator is white, and the others take CorIndicador. Icons before index show the
 * check image. NextAba moves forward, and the icon or SetAba calls jump to any tab.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Mercado
{
    partial class GerenciaAbas
    {
        /// <summary>
        /// Default icon per step. It needs at least as many entries as Icons, or SetIconsDefault
        /// throws.
        /// </summary>
        List<string> iconDicionario;

        public StatusAba status;

        int index;
        public int indexMax;

        public bool isConcluido;
        public bool isNext;

        public List<StackLayout> IndicadorAba { get; set; }
        public List<Image> Icons { get; set; }

        List<Grid> Abas { get; set; }

        public Color CorIndicador { get; set; }

        /// <summary>
        /// The order matters: the lists must be filled before the hide calls, and SetFirstAba needs
        /// at least one tab and one indicator.
        /// </summary>
        public GerenciaAbas(StackLayout abasPage, Grid IconsContainer, Grid indicadorAbaContainer, Color corIndicador)
        {
            iconDicionario = new List<string>() { "userData_icon64x.png",
            "localizacao_icon64x.png",
            "pagamento_icon64x.png",
            "shopping_icon64x.png",
            };

            status = StatusAba.outras;

            IndicadorAba = new List<StackLayout>();

            Abas = new List<Grid>();
            Icons = new List<Image>();

            this.CorIndicador = corIndicador;

            LoadAbas(abasPage);
            LoadIcons(IconsContainer);
            LoadIndicadorIcons(indicadorAbaContainer);

            HideAllIndicadoresAbas();
            HideAllAbas();

            SetFirstAba();
        }

        public int GetIndexAba()
        {
            return index;
        }

        /// <summary>
        /// sender must be one of Icons; otherwise IndexOf returns -1 and ShowAba throws.
        /// </summary>
        public void Icon_OnImageClicked(Image sender)
        {
            HideAllIndicadoresAbas();

            status = StatusAba.outras;
            index = Icons.IndexOf(sender);

            HideAllAbas();
            ShowAba();
            SetIconsDefault();
            SetIconYesToIndex();

        }

        /// <summary>
        /// The enum value is used directly as the tab index, so it must fall within Abas and
        /// IndicadorAba.
        /// </summary>
        public void SetAba(NomeAba aba)
        {
            HideAllIndicadoresAbas();

            status = StatusAba.outras;
            index = (int) aba;

            HideAllAbas();
            ShowAba();
            SetIconsDefault();
            SetIconYesToIndex();
        }

        void SetIconsDefault()
        {
            for (int c = 0; c < Icons.Count; c++)
            {
                Icons[c].Source = iconDicionario[c];
            }
        }

        /// <summary>
        /// Marks only the icons before the current one, so the current step keeps its default icon.
        /// </summary>
        void SetIconYesToIndex()
        {
            for (int c = 0; c < index; c++)
            {
                Icons[c].Source = "Yes_64x.png";
            }
        }

        /// <summary>
        /// Every child must be a Grid, because a non-Grid child is added as null and HideAllAbas
        /// would then throw. Icons and indicators, by contrast, filter by type.
        /// </summary>
        void LoadAbas(StackLayout abasPage)
        {
            foreach (var item in abasPage.Children)
            {
                Abas.Add(item as Grid);
            }
        }

        void LoadIcons(Grid IconsContainer)
        {
            foreach (var item in IconsContainer.Children)
            {
                if (item is Image)
                {
                    Icons.Add(item as Image);
                }
            }
        }

        void LoadIndicadorIcons(Grid indicadorAba)
        {

            foreach (var item in indicadorAba.Children)
            {
                if (item is StackLayout)
                {
                    IndicadorAba.Add(item as StackLayout);
                }
            }
        }

        void HideAllAbas()
        {
            foreach (var item in Abas)
            {
                item.IsVisible = false;
            }
        }

        /// <summary>
        /// "Hiding" restores every indicator to CorIndicador; ShowAba or SetFirstAba then whitens
        /// one.
        /// </summary>
        void HideAllIndicadoresAbas()
        {
            Color color = this.CorIndicador;

            foreach (var item in IndicadorAba)
            {
                item.BackgroundColor = color;
            }
        }

        void SetFirstAba()
        {
            Abas[0].IsVisible = true;
            IndicadorAba[0].BackgroundColor = Color.White;
        }

        void SetIconYes()
        {
            Icons[index].Source = "Yes_64x.png";
        }
        void RemoveIconYes()
        {
            Icons[index].Source = iconDicionario[index];
        }

        void HideAba()
        {
            Abas[index].IsVisible = false;
        }

        void ShowAba()
        {
            Abas[index].IsVisible = true;
            IndicadorAba[index].BackgroundColor = Color.White;
        }

        /// <summary>
        /// With 4 tabs, going from index 2 shows tab 3, sets status to penultima, and steps index
        /// back to 2. Later calls keep tab 3 visible while index and indexMax stay at 2.
        /// </summary>
        public void NextAba()
        {
            if (status != StatusAba.FIM)
            {
                HideAllIndicadoresAbas();
                HideAba();
                SetIconYes();
                index++;

                if (index >= Abas.Count - 1)
                {
                    status = StatusAba.penultima;
                    ShowAba();
                    index--;
                }
                else
                {
                    ShowAba();
                }

                // Records the highest index reached by NextAba.
                indexMax = index;
            }
        }
    }

}

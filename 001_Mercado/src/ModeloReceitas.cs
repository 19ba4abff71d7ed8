/*
 * Recipe models: categories, favorites, titled item groups, full recipes and short listings.
 * EntidadeReceita.GetReceitaShare turns a recipe into plain shareable text by walking its Itens
 * groups in order, numbering lines only under a "MODO DE PREPARO" group, and wrapping the body
 * with a header and footer read from StorageEmpresa.
 */
using System;
using System.Collections.Generic;

namespace Mercado
{
    public class EntidadeCategoria
    {
        public int Id { get; set; }
        public string NomeCategoria { get; set; }
        public string UrlFoto { get; set; }
    }
    public class EntidadeFavorito
    {
        public int Id { get; set; }
        public int IdFavorito { get; set; }
        public string NomeReceita { get; set; }
        public string UrlFoto { get; set; }
    }
    /// <summary>
    /// A titled group of text lines; its Nome sets the heading and decides numbering in
    /// GetReceitaShare.
    /// </summary>
    public class EntidadeItemReceita
    {
        public String Nome { get; set; }
        public List<String> itens { get; set; }
    }
    public class EntidadeReceita
    {
        public EntidadeCategoria Categoria { get; set; }
        public int Id { get; set; }
        public String NomeReceita { get; set; }
        public string UrlFoto { get; set; }
        public List<EntidadeItemReceita> Itens { get; set; }
        public String PorcaoUN { get; set; }
        public String TempoPreparo { get; set; }
        public int IdFavorito { get; set; }
        public bool IsFavorito { get; set; }

        /// <summary>
        /// Needs Itens with at least one group and integer text in PorcaoUN and TempoPreparo;
        /// otherwise indexing or short.Parse throws.
        /// </summary>
        public string GetReceitaShare()
        {
            int index = 0;
            string mensagem = string.Empty;
            mensagem += GetTituloApp();
            mensagem += $"\n\n{NomeReceita}\n";
            // Adds a generic INGREDIENTES heading only when the first group is not already titled
            // that, so it is not printed twice.
            if (ManagerNotTitleIngrediente())
            {
                mensagem += "\nINGREDIENTES\n";
            }

            foreach (var i in this.Itens)
            {
                mensagem += $"\n{i.Nome.ToUpper()}\n\n";
                foreach (var itens in i.itens)
                {
                    // index lives across all groups, so two preparation groups of three steps each
                    // are numbered 1 to 3, then 4 to 6.
                    mensagem += $"{SetNumeroIsModoPreparo(ref index, i.Nome)}{itens}\n";
                }

            }
            // Plural follows the parsed count: "1" gives "1 porção" and "4" gives "4 porções"; 0
            // also takes the singular.
            mensagem += $"\nRENDIMENTO: {string.Format(this.PorcaoUN + " porç{0}", short.Parse(this.PorcaoUN) > 1 ? "ões" : "ão")}";
            // Same rule for minutes: "1" gives "1 minuto" and "30" gives "30 minutos".
            mensagem += $"\nTEMPO DE PREPARO: {string.Format(this.TempoPreparo+" minuto{0}", short.Parse(this.TempoPreparo) > 1 ? "s" : string.Empty)}";
            mensagem += this.GetFooterApp();

            return mensagem;
        }

        private string GetTituloApp()
        {
         return "Receita do " + StorageEmpresa.NomeLoja;
        }

        private bool ManagerNotTitleIngrediente()
        {
            // ToUpper makes the title match case-insensitive.
            if (this.Itens[0].Nome.ToUpper() != "INGREDIENTES")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Increments index through ref before formatting it, so the first step prints as "1 - "
        /// and the caller sees the new count.
        /// </summary>
        private string SetNumeroIsModoPreparo(ref int index, string titulo)
        {
            if (titulo.ToUpper() == "MODO DE PREPARO")
            {
                index = index + 1;
                return $"{index} - ";
            }
            return string.Empty;
        }

        private string GetFooterApp()
        {
            return "\n\nEntre no site e veja nossas ofertas\n" + StorageEmpresa.SiteUrl;
        }
    }
    public class EntidadeReceitaResumida
    {
        public int Id { get; set; }
        public string NomeReceita { get; set; }
        public string UrlFoto { get; set; }
        public bool IsFavorito { get; set; }

    }
}

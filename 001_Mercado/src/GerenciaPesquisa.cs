/*
 * Decides whether a search term names a store department or product group by comparing it with
 * fixed word lists. The constructor normalizes the text once, and each Por... method builds its
 * own list and hands it to VerificaIgualdadeDeNomesNaPesquisa. That method does an exact,
 * whole-string comparison and records the result in the two public fields. A caller can run
 * several checks in a row on one instance. IsTermoEncontrado is only ever set to true inside this
 * class, so after any match it stays true for later checks on the same object.
 */
using System;

namespace Mercado
{
    public class GerenciaPesquisa
    {
        /// <summary>
        /// Holds the normalized term used by every comparison. It is a public field, so a value
        /// assigned from outside is not trimmed or upper-cased.
        /// </summary>
        public string TermoPesquisa = "";

        /// <summary>
        /// Ends up at the index of the last element compared, not only of a match. A failed search
        /// on the five-word butcher list leaves it at 4, and an empty list leaves it unchanged.
        /// </summary>
        public int IndexPalavraEncontrada;

        /// <summary>
        /// Only ever set to true in this class. A later check that returns false does not clear it.
        /// </summary>
        public bool IsTermoEncontrado;

        /// <summary>
        /// A null texto throws NullReferenceException here. ToUpper uses the current culture, so "
        /// açougue " becomes "AÇOUGUE". The lists therefore hold both accented and unaccented
        /// upper-case spellings.
        /// </summary>
        public GerenciaPesquisa(string texto)
        {
            this.TermoPesquisa = texto.Trim().ToUpper();
        }

        /// <summary>
        /// Besides the correct spellings, the list holds variant spellings such as "ASOGUE" so that
        /// these also match.
        /// </summary>
        public bool PorDepartamentoAcougue()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "CARNE", "CARNES",  "AÇOUGUE", "ACOUGUE", "ASOGUE" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        /// <summary>
        /// Multi-word entries match only the exact phrase. Trim removes outer spaces only, so
        /// "CARNE  DE BOI" with two inner spaces does not match.
        /// </summary>
        public bool PorGrupoAcougueBovino()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "CARNE BOVINA", "BOVINA", "BOVINAS", "CARNE BOVINO", "BOVINO", "BOVINOS",
                                                 "CARNE DE BOI", "BOI", "BOIS", "CARNE DE VACA", "VACA", "VACAS"};
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        /// <summary>
        /// Each word appears with and without the accent, because the comparison is ordinal and
        /// "SUINO" does not equal "SUÍNO".
        /// </summary>
        public bool PorGrupoAcougueSuino()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "PORCO", "CARNE DE PORCO", "SUINO", "SUÍNO", "CARNE SUINO", "CARNE SUÍNO",
                                                 "SUINA", "SUÍNA", "CARNE SUINA", "CARNE SUÍNA"};
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorDepartamento_Bazar()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "BAZAR" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Jardinagem()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "JARDIM", "JARDINAGEM" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Churrasco()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "CHURRASCO" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Refrigerantes()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "REFRIGERANTE", "REFRIGERANTES" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Cerveja()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "CERVEJA", "CERVEJAS" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Sorvete()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "SORVETE", "SORVETES" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Bomboniere()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "BOMBOM", "CAIXA DE BOMBOM", "BARRA DE CHOCOLATE" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_LeiteCondensado()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "LEITE CONDENSADO" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_CremeDeLeite()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "CREME DE LEITE" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        /// <summary>
        /// Because the match is on the whole term, "LEITE CONDENSADO" matches
        /// PorGrupo_LeiteCondensado and not this group. The order in which a caller runs the checks
        /// does not change which list matches.
        /// </summary>
        public bool PorGrupo_Leite()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "LEITE", "LEITES" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_IogurteBebidaLactea()
        {
            // Only the listed forms match. For example "BEBIDAS LÁCTEAS" is not in the list, so it
            // returns false.
            string[] PALAVRAS_PARA_PESQUISA = { "IOGURTE", "IORGUTE", "IOGURTES", "IORGUTES", "BEBIDA LÁCTEA", "BEBIDAS LÁCTEA", "BEBIDA LACTEA", "BEBIDAS LACTEA", "BEBIDA FERMENTADA", "BEBIDAS FERMENTADA" };

            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Queijo()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "QUEIJO", "QUEIJOS" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Margarina()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "MARGARINA", "MANTEIGA", "MANTEGA" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Requeijao()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "REQUEIJÃO", "REQUEIJAO" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorDepartamentoHigieneBeleza()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "HIGIENE", "BELEZA" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Sabonetes()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "SABONETE", "SABONETES" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_CremeDental()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "CREME DENTAL", "PASTA DE DENTE", "PASTA DENTAL" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_PapelHigienico()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "PAPEL HIGIÊNICO", "PAPEL HIGIENICO" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorDepartamentoHortifruti()
        {
            // Short fragments such as "ORTI" and "FRUTI" must still equal the whole term.
            // "HORTIFRUTIS" matches none of these entries.
            string[] PALAVRAS_PARA_PESQUISA = { "FRUTA", "FRUTAS", "VERDURA", "VERDURAS", "LEGUME", "LEGUMES", "OVO", "OVOS", "HORTA", "ORTA", "HORTIFRUTI", "ORTI", "HORTI", "FRUTI" };

            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorDepartamento_Infantil()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "INFANTIL", "BEBE", "BEBÊ" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorDepartamento_Limpeza()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "LIMPEZA", "LIMPESA", "LIMPAR CASA" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_LavaRoupas()
        {
            // "SABÃO EM PÓ" appears twice. That does no harm, because the loop returns on the
            // first match.
            string[] PALAVRAS_PARA_PESQUISA = { "SABÃO EM PÓ", "SABAO EM PO", "SABAO EM PÓ", "SABÃO EM PÓ", "LAVA ROUPAS", "LAVA-ROUPAS", "LAVAR ROUPAS", "LAVA ROUPA" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Amaciante()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "AMACIANTE", "AMACIANTE DE ROUPA", "AMACIANTE DE ROUPAS" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Detergente()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "DETERGENTE", "DETERGENTES", "LAVA LOUÇA", "LAVA LOUÇAS", "LAVA LOUCA", "LAVA LOUCAS", "LAVA LOUSA", "LAVA LOUSAS" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Alcool()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "ALCOOL", "ÁLCOOL" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Desinfetante()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "DESINFETANTE", "DESINFETANTES" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorDepartamento_MerceariaAlimentos()
        {
            // "MERCADO" is part of this list, so a search for that word is classed as the grocery
            // department.
            string[] PALAVRAS_PARA_PESQUISA = { "MERCEARIA", "MERCADO", "ALIMENTO", "ALIMENTOS" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Feijao()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "FEIJÃO", "FEIJAO" };

            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Acucar()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "AÇÚCAR", "ACUCAR", "AÇUCAR", "ACÚCAR", "ASUCAR", "ASSUCAR" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_CafeCha()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "CAFÉ", "CAFE", "CHÁ", "CHÁS", "CHA", "CHAS" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Macarrao()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "MACARRÃO", "MACARRAO", "MASSA" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_OleoAzeite()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "OLEO", "ÓLEO", "AZEITE" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Achocolatado()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "ACHOCOLATADO" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_MolhoTomate()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "MOLHO DE TOMATE", "MASSA DE TOMATE", "MASTOMATE", "EXTRATO DE TOMATE", "EXTRATO TOMATE" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorGrupo_Orientais()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "ORIENTAL", "ORIENTAIS" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        public bool PorDepartamentoPadaria()
        {
            string[] PALAVRAS_PARA_PESQUISA = { "PADARIA", "PADARIAS" };
            return VerificaIgualdadeDeNomesNaPesquisa(PALAVRAS_PARA_PESQUISA);
        }

        /// <summary>
        /// Scans the list in order and stops at the first equal entry. Example: "BOVINO" against
        /// the bovine list fails at indexes 0 to 3, matches at 4, sets IndexPalavraEncontrada to 4
        /// and IsTermoEncontrado to true, and returns true. A null array throws, and an empty array
        /// returns false.
        /// </summary>
        public bool VerificaIgualdadeDeNomesNaPesquisa(string[] palavrasParaPesquisa)
        {
            for (int i = 0; i < palavrasParaPesquisa.Length; i++)
            {
                // The index is written before the comparison, so on a match the loop exits with it
                // pointing at the matching word.
                this.IndexPalavraEncontrada = i;
                if (TermoPesquisa == palavrasParaPesquisa[i])
                {
                    // The assignment expression sets the flag and yields true as the return value
                    // in one step.
                    return this.IsTermoEncontrado = true;
                }
            }
            // Returning false leaves IsTermoEncontrado as it was, so an earlier match still shows.
            return false;
        }
    }
}

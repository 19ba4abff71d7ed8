/*
 * Holds department colour lookups: a static table of hex colour strings keyed by short codes, and
 * a per-instance name-to-colour map of seven departments, all filled with red.
 * GetColorFromDepartamento returns White for every input.
 */
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Mercado
{
    class DicionarioDepartamento
    {
        Dictionary<string, System.Drawing.Color> NomeColor = new Dictionary<string, System.Drawing.Color>();

        public static Dictionary<short, string> colors = new Dictionary<short, string>() 
        {
           {1, "#F90404"},
                {2, "#239B00"},
                {3, "#004B84"},
                {4, "#36AEA6"},
             };



        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each name added here must be unique.
        /// </summary>
        public DicionarioDepartamento()
        {
            NomeColor.Add("Hortifruti", System.Drawing.Color.Red);
            NomeColor.Add("Açougue", System.Drawing.Color.Red);
            NomeColor.Add("Alimentos Básicos", System.Drawing.Color.Red);
            NomeColor.Add("Congelados", System.Drawing.Color.Red);
            NomeColor.Add("Bebidas", System.Drawing.Color.Red);
            NomeColor.Add("Higiene e Beleza", System.Drawing.Color.Red);
            NomeColor.Add("Limpeza", System.Drawing.Color.Red);
        }

        public System.Drawing.Color GetColorFromDepartamento(string nomeDepartamento)
        {
        
            return System.Drawing.Color.White;
        }

    }

    
}

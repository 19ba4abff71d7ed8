/*
 * Formats typed input as Brazilian currency text and parses such text back to a decimal. The
 * static fields hold the format settings. WorkingText keeps the digits from the last call to
 * formatText.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Mercado
{
    class Money
    {
        public static string WorkingText = string.Empty;
        private static string _preFix = "R$";
        private static Char _thousandsSeparator = '.';
        private static Char _decimalsSeparator = ',';
        private static decimal DecimalPlaces = 2;

        public static String formatText(String Text)
        {
            if (Text != String.Empty)
            {
                int intLenTextoEntrada;
                int intDecimal = 1;
                int intPontoDeMilhar = 0;
                char caracter = ' ';
                char[] charactereTextoEntrada;
                StringBuilder textoSaida = new StringBuilder();


                // Non-digits are stripped first, so the Replace calls that follow find nothing to
                // remove; "R$ 1.234,5" becomes "12345".
                Text = Regex.Replace(Text, @"[^0-9]", "");
                WorkingText = Text.Replace((_preFix != "" ? _preFix : " "), string.Empty)
                .Replace((_thousandsSeparator.ToString() != "" ? _thousandsSeparator.ToString() : " "), string.Empty)
                .Replace((_decimalsSeparator.ToString() != "" ? _decimalsSeparator.ToString() : " "), string.Empty)
                .Trim();


                intLenTextoEntrada = WorkingText.Length;
                charactereTextoEntrada = WorkingText.ToCharArray();

                // Walks the digits right to left, inserting each at the front while intDecimal
                // counts the digits placed. Example "123456": after "56" it adds a comma and sets
                // the thousands mark at 5, and after "234,56" it adds a point, giving "1.234,56".
                // One digit, "5", gets no comma and returns "R$ 5".
                for (int intCount = intLenTextoEntrada - 1; intCount >= 0; intCount--)
                {
                    caracter = (char)charactereTextoEntrada.GetValue(intCount);

                    textoSaida.Insert(0, caracter);

                    // Applies only when DecimalPlaces is 0; with the value 2 set above it never
                    // fires.
                    if ((DecimalPlaces == 0) && (intDecimal == 3))
                        intPontoDeMilhar = intDecimal;

                    if ((intDecimal == DecimalPlaces) && (intCount > 0))
                    {
                        if (_decimalsSeparator != '\0')
                            textoSaida.Insert(0, _decimalsSeparator);

                        intPontoDeMilhar = intDecimal + 3;
                    }
                    else if ((intDecimal == intPontoDeMilhar) && (intCount > 0))
                    {
                        if (_thousandsSeparator != '\0')
                            textoSaida.Insert(0, _thousandsSeparator);

                        intPontoDeMilhar = intDecimal + 3;
                    }

                    intDecimal++;
                }

                if (_preFix != "" && textoSaida.ToString() != "")
                    return _preFix + " " + textoSaida.ToString();
                else
                {
                    if (textoSaida.ToString() != "")
                        return textoSaida.ToString();
                    else
                        return "";
                }
            }
            // Empty input returns empty. Null input passes the check, and Regex.Replace throws
            // ArgumentNullException.
            return string.Empty;
        }

        /// <summary>
        /// decimal.Parse uses the current culture, so "R$ 1.234,56" reads as 1234.56 only where
        /// comma is the decimal separator. Text that is not a number throws FormatException, and
        /// null throws NullReferenceException.
        /// </summary>
        public static decimal GetDecimal(string valueEntry)
        {
            if (valueEntry != string.Empty)
            {
                return decimal.Parse(valueEntry.Replace("R$", "").Trim());
            }
            return 0;
        }
    }
}

/*
 * Encrypts a string to Base64 text and decrypts it back, using AES with a key taken from a fixed
 * string field and a 16-byte IV left at its default contents. Both methods build the same key and
 * IV, so either one undoes the other. Any failure makes either method return null instead of
 * throwing.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;


namespace Mercado
{
    public class Criptografia
    {

        /// <summary>
        /// Used as the key through its UTF-8 bytes. Their count must be a size AES accepts (16, 24
        /// or 32), or setting Key throws and both methods return null.
        /// </summary>
        static string senha = "PLACEHOLDER_ENCRYPTION_KEY_32BYT";
       
        public static string Criptografar(string termo)
        {
            try
            {
                byte[] iv = new byte[16];
                byte[] array;

                using (Aes aes = Aes.Create())
                {
                    aes.Key = Encoding.UTF8.GetBytes(senha);

                    aes.IV = iv;
                    ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter streamWriter = new StreamWriter((Stream)cryptoStream))
                            {
                                streamWriter.Write(termo);
                            }

                            // Read only after the StreamWriter is disposed. Disposing it closes
                            // the CryptoStream, which writes the final padded block;
                            // MemoryStream.ToArray still works after the stream is closed.
                            array = memoryStream.ToArray();
                        }
                    }
                }

                return Convert.ToBase64String(array);
            }
            catch (Exception)
            {

                return null;
            }
        }

        /// <summary>
        /// Invalid Base64, or bytes that fail to decrypt or unpad, end in the catch and give null.
        /// </summary>
        public static string Descriptografar(string texto)
        {
            try
            {

                byte[] iv = new byte[16];
                byte[] buffer = Convert.FromBase64String(texto);

                using (Aes aes = Aes.Create())
                {
                    aes.Key = Encoding.UTF8.GetBytes(senha);
                    aes.IV = iv;
                    ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                    using (MemoryStream memoryStream = new MemoryStream(buffer))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader streamReader = new StreamReader((Stream)cryptoStream))
                            {
                                return streamReader.ReadToEnd();
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {

                return null;
            }

        }


    }
}

/*
 * Wraps JSON serialization behind methods that swallow errors. Plain objects go through
 * Newtonsoft. The overloads that take a root name use DataContractJsonSerializer, wrapped so the
 * output is a single named member inside an outer object. Deserialization strips one such wrapper
 * before parsing. Failures come back as null or as the literal text "Erro PostSerialize", so
 * callers must check the returned value.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Xml;

namespace Mercado
{
    class JsonManager
    {
        public static string PostSerialize(object objeto)
        {
            try
            {
                return JsonConvert.SerializeObject(objeto);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The XML-to-JSON writer turns the "root" element with type="object" into the outer
        /// braces. The serializer writes obj as a member named by root inside them, giving
        /// {"root":{...}} with the given name as the key.
        /// </summary>
        public static string PostSerialize(string root, object obj, Type tipo)
        {
            try
            {
                var jsonStream = new MemoryStream();
                var ser = new DataContractJsonSerializer(tipo, root);
                XmlDictionaryWriter jsonWriter = JsonReaderWriterFactory.CreateJsonWriter(jsonStream);
                jsonWriter.WriteStartElement("root");
                jsonWriter.WriteAttributeString("type", "object");
                ser.WriteObject(jsonWriter, obj);
                jsonWriter.WriteEndElement();
                jsonWriter.Flush();

                // Rewinds the stream so that the reader starts at the first byte written.
                jsonStream.Position = 0;
                return new StreamReader(jsonStream).ReadToEnd();
            }
            catch (Exception)
            {
                return "Erro PostSerialize";
            }
        }

        /// <summary>
        /// Expects input shaped like {"result":...}. It drops the first and last characters and
        /// deletes every "result": key text, so {"result":[1,2]} becomes [1,2]. Nested keys with
        /// the same name are deleted too. A null or empty json throws inside the try, and the
        /// method returns null.
        /// </summary>
        public static object DeserializeObject<T>(string json, string rootElement = "result")
        {
            try
            {
                json = json.Remove(0, 1);
                json = json.Replace($"\"{ rootElement }\":", "");

                json = json.Remove(json.Length - 1);

                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception)
            {
                return null;
            }
        }

        #region ASYNCs

        /// <summary>
        /// Does the same as the synchronous overload; only the closing, flushing and reading steps
        /// are awaited.
        /// </summary>
        public static async Task<string> PostSerializeAsync(string root, object valor, Type tipo)
        {
            try
            {
                var jsonStream = new MemoryStream();
                var serializador = new DataContractJsonSerializer(tipo, root);

                var jsonWriter = JsonReaderWriterFactory.CreateJsonWriter(jsonStream);

                jsonWriter.WriteStartElement("root");
                jsonWriter.WriteAttributeString("type", "object");
                serializador.WriteObject(jsonWriter, valor);

                await jsonWriter.WriteEndElementAsync();
                await jsonWriter.FlushAsync();

                jsonStream.Position = 0;

                return await (new StreamReader(jsonStream)).ReadToEndAsync();
            }
            catch (Exception)
            {
                return "Erro PostSerialize";
            }
        }

        /// <summary>
        /// Parsing runs synchronously, and Task.FromResult only wraps the result. Unlike the
        /// synchronous version, rootElement has no default value.
        /// </summary>
        public static async Task<object> DeserializeObjectAsync<T>(string json, string rootElement)
        {
            try
            {
                json = json.Remove(0, 1);
                json = json.Replace($"\"{ rootElement }\":", "");
                json = json.Remove(json.Length - 1);

                return await Task.FromResult(JsonConvert.DeserializeObject<T>(json));

            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}

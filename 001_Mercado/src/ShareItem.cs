/*
 * Opens the system share sheet through Xamarin.Essentials, sending either plain text or a URI
 * under a fixed Portuguese chooser title.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml.XPath;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace Mercado
{
    public class ShareItem
    {
        public async Task ShareText(string text)
        {
            await Share.RequestAsync(new ShareTextRequest
            {
                Text = text,
                Title = "Opções de compartilhamento"
            });
        }

        /// <summary>
        /// The URI goes as a plain string into the Uri field of a text share request, with no text
        /// body.
        /// </summary>
        public async Task ShareUri(string uri)
        {
            await Share.RequestAsync(new ShareTextRequest
            {
                Uri = uri,
                Title = "Opções de compartilhamento"
            });
        }

       
    }
}

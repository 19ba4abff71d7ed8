/*
 * Keeps an observable list of addresses and a command that removes a given address from that list.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Mercado
{
    class EnderecoViewModel
    {
        public ObservableCollection<Endereco> Enderecos { get; set; }

        public EnderecoViewModel()
        {
            Enderecos = new ObservableCollection<Endereco>();
        }

        public Command<Endereco> RemoveCommand
        {
            get
            {
                // Each read builds a new Command. Removing an address that is not in the list does
                // nothing.
                return new Command<Endereco>((endereco) =>
                {
                    Enderecos.Remove(endereco);
                });
            }
        }
    }
}

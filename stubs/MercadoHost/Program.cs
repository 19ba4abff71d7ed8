// Stand-in for the Android head and the phone's screen: `dotnet run --project stubs/MercadoHost` starts the
// server stand-in and the app, then reads one command a line from standard input and prints the screen after
// the app is idle (the README's Start section has the screen and the commands):
//   show | tap <target> | type <target> [text] | enter <target> | row <list> <i> | rowtap <list> <i> <target>|cell
//   pick <target> <i or text> | toggle <target> | slide <target> <value> | date <target> <yyyy-mm-dd>
//   scroll <target> <y> | refresh <list> | answer <button or option> | back | menu | push <key>=<value> ... | wait <seconds> | quit
// <target> is an x:Name or field name, else the text shown (whole, any case; a tab by its title); quotes group words.
// Lines the phone prints: ALERT, SHEET (while open, after the screen), TOAST, OPEN, SHARE, DIAL, EXIT (the app
// closed itself), ERRO (an exception of the app, or a command a finger can't do).
using System;
using System.Text;

namespace MercadoHost
{
    public static class Program
    {
        public static void Main()
        {
            Console.OutputEncoding = Encoding.UTF8;
            Console.InputEncoding = Encoding.UTF8;
            using (var anfitriao = new Anfitriao())
            {
                Console.Write(anfitriao.Iniciar());
                string linha;
                while ((linha = Console.ReadLine()) != null)
                {
                    if (Console.IsInputRedirected) Console.WriteLine("> " + linha);
                    if (linha.Trim().ToLowerInvariant() == "quit") break;
                    Console.Write(anfitriao.Executar(linha));
                    if (anfitriao.Encerrado) break;
                }
            }
        }
    }
}

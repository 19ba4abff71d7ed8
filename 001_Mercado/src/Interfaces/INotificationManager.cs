/*
 * Declares an empty class holding only a public parameterless constructor.
 */
namespace Mercado.Interfaces
{
    class INotificationManager
    {
        public INotificationManager()
        {
        }
    }
}

/*
 * Central color palette held as public static Color fields, parsed from hex strings when the type
 * initializes. The fields are not readonly, so any assignment changes the color for every later
 * reader. Storage.GetDefaultBackgroundCor1ou2 chooses between the two default background colors.
 */
using Xamarin.Forms;

namespace Mercado
{
    public class Stylesheet
    {
        public static Color DefaultBackgroundColor = Color.FromHex("#00B0DB");
        public static Color DefaultBackgroundColor2 = Color.FromHex("#006399");
        public static Color SplashBackgroundColor = Color.White;
        public static Color BackgroundColor = Color.FromHex("#F1F1F1");
        public static Color ColorDescontoPorcento = Color.FromHex("#CA1F25");
        public static Color ColorQuantidadeCliente = Color.FromHex("#E2E3E5");
        public static Color TextColor = Color.White;
        public static Color PrecoLabelColor = Color.Blue;
        public static Color ProdSemEstoqueLabelColor = Color.Gray;
    }
}

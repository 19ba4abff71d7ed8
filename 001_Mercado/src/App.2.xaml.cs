using System;
using System.Dynamic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mercado
{
    public partial class App : Application
    {
        #region CONSTRUTORES

        //Construtor
        public App()
        {
            InitializeComponent();
            SetMainPage();
        }

        #endregion

        #region METODOS PRIVADOS

        //Ao ser iniciado o app é indicado de qual será a primeira página
        private void SetMainPage()
        {
            // The name returned here decides the first page; only "TelaLoginPage" and "MainPage"
            // are mapped to a page below.
            string pPageName;

            // Repeats the lookup until it returns a non-empty name, so a lookup that keeps
            // returning null or empty keeps the constructor from finishing.
            do
                pPageName = ClassControles.ClassPesquisas.PesquisaUserLogado();
            while (String.IsNullOrEmpty(pPageName));

            // Any other name falls through without a case, leaving MainPage unset.
            switch (pPageName)
            {
                case "TelaLoginPage":
                    MainPage = new NavigationPage(new TelaLoginPage());
                    break;

                case "MainPage":
                    MainPage = new MenuCliente();
                    break;
            }
        }

        #endregion

        #region METODOS SOBREESCRITOS

        //Sobreescrevendo o método que faz as principais execultações ao iniciar um app o mesmo pode ser usado para controlar login O/U inicialização
        protected override void OnStart()
        {
         
        }

        //Sobreescrevendo o método que faz as principais execultações ao ser pausado o app, pode ser usado para lowar recursos nao necessários (:pausa na musica ou evita que faça requisições)
        protected override void OnSleep()
        {
            
        }

        //Sobreescrevendo o método que faz as principais execultações ao ser reiniciado o app é indicado de fazer um reload e nao ficar congelado a luz de home
        protected override void OnResume()
        {
            
        }

        #endregion
    }
}

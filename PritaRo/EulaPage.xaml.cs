using System;
using System.IO;
using Xamarin.Forms;

namespace PritaRo.SourceCode.Eula
{
    /// <summary>
    /// The licence gate FirstAnimationPage shows until the current EULA version is accepted.
    /// </summary>
    public partial class EulaPage : CustomContentPage
    {
        public EulaPage()
        {
            InitializeComponent();
            using (var reader = new StreamReader(GetType().Assembly.GetManifestResourceStream("PritaRo.DataFiles.Eula.EulaGuru.html")))
            {
                EulaWebView.Source = new HtmlWebViewSource { Html = reader.ReadToEnd() };
            }
        }

        void AcceptButton_Clicked(object sender, EventArgs e)
        {
            DatabaseHandler.EulaHandler.SetEulaVersion(FirstAnimationPage.CurrentEulaVersion);
            App.thisApp.MainPage = App.savedMainPage;
        }

        // Declining keeps the gate: the page stays until the licence is accepted.
        async void DeclineButton_Clicked(object sender, EventArgs e)
        {
            await DisplayAlert("Licence", "GURU can be used only after accepting the licence agreement.", "OK");
        }
    }
}

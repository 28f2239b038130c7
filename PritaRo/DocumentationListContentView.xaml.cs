/*
 * A ContentView whose content InitializeComponent builds from its XAML.
 */
using Xamarin.Forms;

namespace PritaRo
{
    public partial class DocumentationListContentView : ContentView
    {
        public DocumentationListContentView()
        {
            InitializeComponent();
        }
    }
}

using Xamarin.Forms;

namespace PritaRo
{
    public partial class MainXMLHandler
    {
        public partial class DocFolder
        {
            /// <summary>
            /// Display color of the folder; a plain property with no change notification.
            /// </summary>
            public Color color { get; set; }
        }
    }
}

using Xamarin.Forms;

namespace PritaRo
{
    /// <summary>
    /// Plain properties with no change notification, so bound views miss later edits.
    /// </summary>
    public class item_for_ui_list
    {
        public string title { get; set; }
        public Color color { get; set; }
        public bool isFolder { get; set; }
        public bool isPdf { get; set; }
    }
}

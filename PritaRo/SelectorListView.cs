using Xamarin.Forms;

namespace PritaRo
{
    /// <summary>
    /// Adds no members to ListView; all behaviour is inherited.
    /// </summary>
    public class SelectorListView : ListView
    {
    }
}

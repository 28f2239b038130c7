/*
 * Adds a public colour field to the partial BoxInfo class.
 */
using Xamarin.Forms;

namespace PritaRo
{
    public partial class BoxInfo
    {
        public Color color;
    }
}

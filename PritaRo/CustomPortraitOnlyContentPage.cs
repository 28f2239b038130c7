/*
 * A ContentPage subclass that adds no members of its own.
 */
using Xamarin.Forms;

namespace PritaRo
{
    public class CustomPortraitOnlyContentPage : ContentPage
    {
    }
}

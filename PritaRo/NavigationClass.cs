/*
 * Small helpers that inspect or unwind the current page's navigation stack.
 */
using System;
using Xamarin.Forms;

namespace PritaRo
{
    public static class NavigationClass
    {
        public static bool CheckIfParentIsRoot(Page currentPage)
        {
            var navStack = currentPage.Navigation.NavigationStack;
            bool toReturn = false;

            // A stack of one or two pages, for example [Root, Current], means the page is the root
            // or sits directly above it.
            if(navStack.Count<=2)
            {
                toReturn = true;
            }

            return toReturn;
        }
        public static void GoToHomePage(Page currentPage)
        {
            // The pop is not awaited, so this returns before the navigation finishes.
            currentPage.Navigation.PopToRootAsync();
        }

    }

}

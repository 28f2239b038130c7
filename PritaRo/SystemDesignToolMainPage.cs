/*
 * Redirects to the design tool: unless CheckIfAlreadyTapped returns true, showing it pushes a
 * StorageToolBasePage and then removes this page, so Back skips it.
 */
using System;
using Xamarin.Forms;

namespace PritaRo
{
    public class SystemDesignToolMainPage : GenericWebPageNoRotation
    {
        ToolbarItem logoutButton = null;

        public SystemDesignToolMainPage()
             : base("System Design Tool", "")
        {
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (CheckIfAlreadyTapped())
            {
                return;
            }

            await Navigation.PushAsync(new StorageToolBasePage("System Design Tool", "https://storagetool.example/app.html"));
            Navigation.RemovePage(this);
        }
    }
}

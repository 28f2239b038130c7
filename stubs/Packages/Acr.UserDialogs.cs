// Stand-in for Acr.UserDialogs: loading dialogs. There is no screen, so showing or hiding one prints a line.
using System;

namespace Acr.UserDialogs
{
    public enum MaskType { Black }

    public interface IProgressDialog
    {
        string Title { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        ProgressDialog loading;

        /// <summary>
        /// Ignores the function; Acr.UserDialogs keeps it to find the activity its dialogs are
        /// shown over.
        /// </summary>
        public static void Init(Func<Android.App.Activity> topActivity) { }

        /// <summary>
        /// onCancel is never called here, as nothing can cancel a printed dialog.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var dialog = new ProgressDialog { Title = title };
            if (show)
                dialog.Show();
            return dialog;
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            HideLoading();
            loading = (ProgressDialog)Loading(title);
        }

        public void HideLoading() => loading?.Hide();

        class ProgressDialog : IProgressDialog
        {
            public string Title { get; set; }
            public bool IsShowing { get; private set; }

            public void Show()
            {
                if (!IsShowing)
                    StandIn.Log.Print("loading shown: " + Title);
                IsShowing = true;
            }

            public void Hide()
            {
                if (IsShowing)
                    StandIn.Log.Print("loading hidden: " + Title);
                IsShowing = false;
            }
        }
    }
}

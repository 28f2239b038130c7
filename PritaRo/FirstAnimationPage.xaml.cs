/*
 * Plays a splash sequence on appearing and then replaces the app's main page, either with the page
 * saved in App.savedMainPage or with a new EulaPage when the stored EULA version is below
 * CurrentEulaVersion. The sequence is five animations chained through their finished callbacks,
 * all under the one handle "animation": the logo grows, a pause, the logo fades out as the second
 * image fades in, a pause, then the second image shrinks and fades. Run in full, that is
 * 1000+800+1000+800+1000 = 4600 ms. A tap on MainLayout calls StopAnimation, which sets the
 * instance's abort flag. Each finished callback checks that flag, so the chain jumps straight to
 * the target page.
 */
using static PritaRo.DatabaseHandler;
using PritaRo.SourceCode.Eula;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstAnimationPage : CustomContentPage
    {
        /// <summary>
        /// Compared with the stored EULA version in OnAppearing: a stored value of 2 is below 3, so
        /// the EulaPage is shown instead of the saved main page.
        /// </summary>
        public const int CurrentEulaVersion = 3;

        /// <summary>
        /// Set true when OnAppearing starts the chain and false when the chain completes or is
        /// aborted.
        /// </summary>
        public static bool animationRunning = false;
        /// <summary>
        /// Static reference to the most recently constructed instance, assigned in the constructor.
        /// </summary>
        public static Page animationPage = null;
        /// <summary>
        /// Per-instance flag that each stage's finished callback checks before starting the next
        /// stage.
        /// </summary>
        public bool toAbortAnimation = false;

        /// <summary>
        /// Expects a FirstAnimationPage; the as-cast yields null for any other page type. The flag
        /// is set before AbortAnimation so the finished callback run by the abort sees it and
        /// switches pages.
        /// </summary>
        public static void StopAnimation(Page page)
        {
            var animationPage = (page as FirstAnimationPage);
            animationPage.toAbortAnimation = true;
            animationPage.AbortAnimation("animation");
        }

        public FirstAnimationPage()
        {
            InitializeComponent();
            animationPage = this;
            // Only Android gets the splash image as the page background.
            if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
            {
                this.BackgroundImageSource = ImageSource.FromFile("Drawable/splash_image.png");
            }
            // Tapping anywhere on MainLayout skips the rest of the sequence.
            TapGestureRecognizer tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += (sender, e) =>
            {
                FirstAnimationPage.StopAnimation(this);
            };
            this.MainLayout.GestureRecognizers.Add(tapRecognizer);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            animationRunning = true;
            // The target page is fixed once, before any stage runs, so every exit path below
            // switches to the same page.
            Page savedMainpageLocal = App.savedMainPage;
            if(DatabaseHandler.EulaHandler.GetEulaVersion() < FirstAnimationPage.CurrentEulaVersion)
            {
                savedMainpageLocal = new EulaPage();
            }
            // Stage 1: the logo scales linearly from 0 to 0.8 over 1000 ms.
            this.Animate(
                "animation",
                new Action<double>((m) =>
                {
                    this.LogoImage.Scale = m;
                }),
                start: 0.0,
                end: 0.8,
                length: 1000,//msec
                easing: Easing.Linear,
                finished: (x, y) =>
                {
                    if(toAbortAnimation)
                    {
                        App.animationActivated = false;
                        App.thisApp.MainPage = savedMainpageLocal;
                        animationRunning = false;
                        return;
                    }
                    // Stage 2 has an empty callback, so it is only an 800 ms pause that can still
                    // be aborted.
                    this.Animate(
                    "animation",
                    new Action<double>((d) =>
                    {

                    }),
                    start: 0.0,
                    end: 1.0,
                    length: 800,//msec
                    easing: Easing.Linear,
                    finished: (a, b) =>
                    {
                        if (toAbortAnimation)
                        {
                            App.animationActivated = false;
                            App.thisApp.MainPage = savedMainpageLocal;
                            animationRunning = false;
                            return;
                        }
                        // Stage 3 runs d from 1 to 0 and cross-fades the two images: at d = 0.25
                        // the logo's opacity is 0.25 and GuruImage's is 0.75.
                        this.Animate(
                        "animation",
                        new Action<double>((d) =>
                        {
                            this.LogoImage.Opacity = d;
                            this.GuruImage.Opacity = 1 - d;
                        }),
                        start: 1.0,
                        end: 0.0,
                        length: 1000,//msec
                        easing: Easing.Linear,
                        finished: (aa, bb) =>
                        {
                            if (toAbortAnimation)
                            {
                                App.animationActivated = false;
                                App.thisApp.MainPage = savedMainpageLocal;
                                animationRunning = false;
                                return;
                            }
                            // Stage 4 is another 800 ms pause with an empty callback.
                            this.Animate(
                            "animation",
                            new Action<double>((d) =>
                            {

                            }),
                            start: 1.0,
                            end: 0.0,
                            length: 800,//msec
                            easing: Easing.Linear,
                            finished: (aaa, bbb) =>
                            {
                                if (toAbortAnimation)
                                {
                                    App.animationActivated = false;
                                    App.thisApp.MainPage = savedMainpageLocal;
                                    animationRunning = false;
                                    return;
                                }
                                // Stage 5: GuruImage shrinks from scale 0.8 to 0 while its opacity
                                // goes from 1.0 down to 0.2 (d + 0.2).
                                this.Animate(
                                "animation",
                                new Action<double>((d) =>
                                {
                                    this.GuruImage.Scale = d;
                                    this.GuruImage.Opacity = d + 0.2;
                                }),
                                start: 0.8,
                                end: 0.0,
                                length: 1000,//msec
                                easing: Easing.Linear,
                                finished: (aaaa, bbbb) =>
                                {
                                    // Unlike the earlier stages, this one switches page on both
                                    // paths; App.animationActivated is cleared only when the
                                    // sequence was aborted.
                                    if (toAbortAnimation)
                                    {
                                        App.animationActivated = false;
                                    }
                                    App.thisApp.MainPage = savedMainpageLocal;
                                    animationRunning = false;
                                }
                                );
                            }
                            );
                        });
                    });
                });
        }
    }
}

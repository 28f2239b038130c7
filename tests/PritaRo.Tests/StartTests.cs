using PritaRo.SourceCode.Eula;
using Xunit;

namespace PritaRo.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheEulaIsAGateUntilAcceptedThenTheHomePageFollows()
        {
            var eula = Phone.WaitFor<EulaPage>();
            Phone.Tap(eula, "Decline");
            Assert.Same(eula, Phone.WaitFor<EulaPage>());
            Assert.Equal(0, Phone.OnMain(() => DatabaseHandler.EulaHandler.GetEulaVersion()));

            Phone.Tap(eula, "Accept");
            Phone.WaitFor<MainHomePage>();
            Assert.Equal(FirstAnimationPage.CurrentEulaVersion, Phone.OnMain(() => DatabaseHandler.EulaHandler.GetEulaVersion()));
            Assert.IsType<RootPage>(Phone.OnMain(() => App.thisApp.MainPage));
        }
    }
}

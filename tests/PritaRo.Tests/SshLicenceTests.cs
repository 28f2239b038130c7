/*
 * Builds an SshHandler on the main thread while its SSH component is locked, and checks that it
 * reports an invalid session, sets its title to the unlock error, and refuses to connect.
 */
using Xunit;

namespace PritaRo.Tests
{
    public class SshLicenceTests
    {
        [Fact]
        public void SshHandlerStaysDisabledWhileTheSshComponentIsNotUnlocked()
        {
            Phone.OnMain(() =>
            {
                var handler = new SshHandler(1000, 1000, 1000) { sshUrl = "127.0.0.1" };
                Assert.False(handler.IsSessionValid());
                Assert.Equal("Unlock Component Error", handler.title);
                Assert.False(handler.Connect(handler.sshUrl, handler.sshPort));
                return 0;
            });
        }
    }
}

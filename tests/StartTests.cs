/*
 * Starts the main form and checks its first state: the welcome panel, every left-menu item, the
 * Unregistered label, and no message boxes.
 */
using System.Windows.Forms;
using EvleTra.ActiveDirectoryJanitor;
using Xunit;

namespace ActiveDirectoryJanitor.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowShowsMenuWelcomeAndUnregistered()
        {
            FormMain main = TestUi.StartMain();

            Assert.True(TestUi.Find<Panel1Welcome>(main).Visible);
            foreach (string item in new[] { "Welcome", "Scan computers", "Scan users", "DomainControllers", "Settings", "Updates", "Purchase", "Register", "Help", "About" })
                Assert.NotNull(TestUi.Find<Control>(main, item));
            Assert.True(TestUi.Find<Label>(main, "lblUnregistered").Visible);
            Assert.Empty(TestUi.Messages);
        }
    }
}

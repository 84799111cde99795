/*
 * Exercises the production screen's app buttons through a Host that runs the view inside the
 * framework frame. Each fact builds a project setup from AppInfo entries and drives the buttons by
 * taps, holds, swipes or signal writes. It then asserts on the button panel, the running state,
 * the messages shown and whether the frame's task bar item blinks. The site services find a
 * running app by assembly and type name, so apps that must run side by side need distinct classes;
 * ThirdApp, FourthApp and FifthApp exist only for that.
 */
namespace DRAVEVIO.Robotics.ProductionScreen.Tests {
    using System.Linq;
    using System.Windows.Forms;
    using Xunit;

    using DRAVEVIO.Robotics.ProductionScreen.Base;

    public class ThirdApp : TestApp {
    }

    public class FourthApp : TestApp {
    }

    public class FifthApp : TestApp {
    }

    /// <summary>
    /// The app buttons, starting, auto-launching and closing apps, and their signals.
    /// </summary>
    public class AppTests {
        /// <summary>
        /// Declares the digital signals alert1 and error1, both starting at 0, for the facts that
        /// name them as an app's alert or error signal.
        /// </summary>
        private const string SIGNALS = "digital alert1 0\ndigital error1 0\n";

        [Fact]
        public void AppButtonsArePagedByIndexAndFollowScrollSwipeAndTheGroupSignal() {
            // Clash reuses index 2, which the ThirdApp entry already holds, and Invalid has index
            // 0; both are expected to be refused together in a single message that lists their
            // names.
            AppInfo clash = Host.App(2, typeof(SecondApp), "Clash"), invalid = Host.App(0, typeof(SecondApp), "Invalid");
            using (Host host = new Host(Host.Setup(new[] { Host.App(1), Host.App(2, typeof(ThirdApp)), clash, invalid, Host.App(9, typeof(FourthApp)) }))) {
                Assert.Equal("Failed to install application\n\n'Clash'\n'Invalid'", host.Messages.Single());
                AppButtonPanel panel = host.Find<AppButtonPanel>();
                Assert.Equal(2, panel.NumberOfPages);
                // Only the two first-page buttons are children of the panel, so App9 is absent
                // here although it is on page 2.
                Assert.Equal(new[] { "App1", "App2" }, host.FindAll<AppButton>(panel).Select(b => b.AppInfo.ApplicationName).OrderBy(n => n));
                Assert.Equal(2, AppButtonPanel.GetPageNumber(ProductionScreen.Apps.Single(b => b.AppInfo.Index == 9)));
                // The scroll arrows are the Tps buttons placed directly on the panel; each app
                // button holds its own Tps button one level down.
                DRAVEVIO.Robotics.Tps.Windows.Forms.Button[] scroll = host.FindAll<DRAVEVIO.Robotics.Tps.Windows.Forms.Button>(panel).Where(b => b.Parent == panel).ToArray();
                // With two pages, either arrow lands on page 2, because the selected page wraps
                // (see the next fact). So which arrow comes first does not matter.
                scroll[0].PerformClick();
                Assert.Equal(2, panel.SelectedPage);
                // The selected page is mirrored to the ProdScrAppPage signal, and writing that
                // signal moves the panel back, so paging works in both directions.
                Assert.Equal("2", host.Signal("ProdScrAppPage"));
                Assert.Equal("App9", host.Find<AppButton>(panel).AppInfo.ApplicationName);
                host.WriteSignal("ProdScrAppPage", 1);
                Assert.Equal(1, panel.SelectedPage);
                Touch.Swipe(panel, 100, 200);
                Assert.Equal(2, panel.SelectedPage);
                // The swipe in the opposite direction starts on an app button rather than on the
                // panel, and it still changes the page.
                Touch.Swipe(host.Find<AppButton>(panel), 100, 10);
                Assert.Equal(1, panel.SelectedPage);
            }
        }

        [Fact]
        public void WithoutEmptySlotsAppsFollowEachOtherInIndexOrder() {
            ProjectInfo setup = Host.Setup(new[] { Host.App(9), Host.App(3, typeof(SecondApp)), Host.App(0, typeof(ThirdApp)), Host.App(5, typeof(FourthApp)), Host.App(7, typeof(FifthApp)), Host.App(11, typeof(SecondApp)) });
            // Packs the apps one after another in index order instead of leaving a slot for each
            // missing index.
            setup.NoEmptyAppSlots = true;
            using (Host host = new Host(setup)) {
                AppButtonPanel panel = host.Find<AppButtonPanel>();
                Assert.Equal(2, panel.NumberOfPages);
                // Four apps fill page 1 (3, 5, 7, 9), so 11 moves on to page 2. Index 0 is left
                // out of the check.
                Assert.Equal(new[] { 1, 1, 1, 1, 2 }, new[] { 3, 5, 7, 9, 11 }.Select(i => AppButtonPanel.GetPageNumber(ProductionScreen.Apps.Single(b => b.AppInfo.Index == i))));
                Assert.Equal(new[] { 3, 5, 7, 9 }, host.FindAll<AppButton>(panel).OrderBy(b => b.Left).Select(b => b.AppInfo.Index));
                // The first packed slot starts 38 pixels from the panel's left edge.
                Assert.Equal(38, ProductionScreen.Apps.Single(b => b.AppInfo.Index == 3).Left);
                // Out-of-range pages wrap: with two pages, 0 selects the last page and 3 selects
                // the first.
                panel.SelectedPage = 0;
                Assert.Equal(2, panel.SelectedPage);
                panel.SelectedPage = 3;
                Assert.Equal(1, panel.SelectedPage);
            }
        }

        [Fact]
        public void ATapStartsRegistersInstallsAndShowsTheAppAndASecondTapActivatesIt() {
            AppInfo info = Host.App(1);
            // The setup's InData is expected to reach the app instance unchanged.
            info.InData = "from the setup";
            using (Host host = new Host(Host.Setup(new[] { info }))) {
                // Created is static and shared by all facts, so it is cleared after the host is
                // built; only the instance made by the tap is then counted.
                TestApp.Created.Clear();
                AppButton button = ProductionScreen.Apps.Single();
                Touch.Tap(button);
                TestApp app = TestApp.Created.Single();
                Assert.True(app.Installed);
                Assert.Equal("from the setup", app.InData);
                Assert.True(host.Frame.SiteServices.IsAppRunning(Host.ASSEMBLY, typeof(TestApp).FullName));
                Assert.Same(host.View, app.Parent);
                // Child index 0 is the front of the WinForms z-order, so the new app sits above
                // the view's other controls.
                Assert.Equal(0, host.View.Controls.GetChildIndex(app));
                Assert.True(button.RunningState);
                Assert.Same(button, AppButtonPanel.VisibleApp);
                int activations = app.Activations;
                // Moves the app off the front so that the second tap has to bring it back. A
                // second tap must reuse the running instance and activate it again rather than
                // create another one.
                host.Find<WidgetPanel>().BringToFront();
                Touch.Tap(button);
                Assert.Single(TestApp.Created);
                Assert.Equal(0, host.View.Controls.GetChildIndex(app));
                Assert.True(app.Activations > activations);
            }
        }

        [Fact]
        public void StartsPastTheRunningLimitAndFailingAppsGiveTheirMessage() {
            using (Host host = new Host(Host.Setup(new[] { Host.App(1), Host.App(2, typeof(SecondApp)), Host.App(3, typeof(ThirdApp)),
                Host.App(4, typeof(FourthApp)), Host.App(5, typeof(FifthApp)), Host.App(6, typeof(FailingApp)), Host.App(7, typeof(FailingInstallApp)) }))) {
                Touch.Tap(ProductionScreen.Apps.Single(b => b.AppInfo.Index == 6));
                // A class that fails to be created gives a message naming it and leaves its button
                // not running.
                Assert.StartsWith("Failed to create application 'FailingApp'.", host.Messages.Single());
                Assert.False(ProductionScreen.Apps.Single(b => b.AppInfo.Index == 6).RunningState);
                AppButton failingInstall = ProductionScreen.Apps.Single(b => b.AppInfo.Index == 7);
                Touch.Tap(failingInstall);
                // Because a failed install is not registered as running, a second tap tries again
                // and gives the message again.
                Touch.Tap(failingInstall);
                Assert.Equal(2, host.Messages.Count(m => m == "Failed to install application 'FailingInstallApp'."));
                Assert.False(host.Frame.SiteServices.IsAppRunning(Host.ASSEMBLY, typeof(FailingInstallApp).FullName));
                // Taps apps 1 to 5 (five apps), while the failing apps were never counted. The
                // fifth tap goes past the limit of four and gets the limit message, and the count
                // stays at the maximum.
                foreach (AppButton button in ProductionScreen.Apps.Where(b => b.AppInfo.Index <= 5)) {
                    Touch.Tap(button);
                }
                Assert.Equal(ProductionScreenSettings.MaxNumberOfRunningApps, AppButtonPanel.NumberOfRunningApps);
                Assert.Equal("Close an application first. The maximum number of running applications is 4", host.Messages.Last());
            }
        }

        [Fact]
        public void AnAutoLaunchAppPreloadsGreyWithTheLoadingAnimationThenIsInstalled() {
            AppInfo info = Host.App(1, typeof(AsyncApp));
            info.AutoLaunch = true;
            // The release gate is closed before the host is built, so the auto-launched app's
            // preloading has to wait. The button keeps its loading look until the gate opens.
            AsyncApp.Release.Reset();
            TestApp.Created.Clear();
            using (Host host = new Host(Host.Setup(new[] { info }))) {
                AsyncApp app = (AsyncApp)TestApp.Created.Single();
                AppLoadingControl loading = host.Find<AppLoadingControl>(ProductionScreen.Apps.Single());
                Assert.True(loading.Visible);
                Assert.False(app.Installed);
                AsyncApp.Release.Set();
                // Installation finishes after the gate opens, off the test's own flow, so the fact
                // polls instead of asserting at once.
                Assert.True(host.WaitFor(() => app.Installed));
                Assert.True(app.Preloaded);
                Assert.False(loading.Visible);
                Assert.True(ProductionScreen.Apps.Single().RunningState);
            }
        }

        [Fact]
        public void AnAutoLaunchAppAlreadyRunningLeavesItsButtonUsable() {
            AppInfo first = Host.App(1, typeof(AsyncApp)), again = Host.App(2, typeof(AsyncApp), "Again");
            // Both entries use AsyncApp, so once the first is running, the second counts as
            // already running under the same assembly and type. Its button is then expected to
            // stay usable and not running.
            first.AutoLaunch = again.AutoLaunch = true;
            // Opened beforehand so that the first app's preload does not block.
            AsyncApp.Release.Set();
            using (Host host = new Host(Host.Setup(new[] { first, again }))) {
                AppButton button = ProductionScreen.Apps.Single(b => b.AppInfo.Index == 2);
                Assert.False(button.RunningState);
                Assert.True(host.Find<DRAVEVIO.Robotics.Tps.Windows.Forms.Button>(button).Enabled);
            }
        }

        [Fact]
        public void ClosingAnAppWhilePreloadingEndsItsLoadingLook() {
            AppInfo info = Host.App(1, typeof(AsyncApp));
            info.AutoLaunch = true;
            AsyncApp.Release.Reset();
            TestApp.Created.Clear();
            using (Host host = new Host(Host.Setup(new[] { info }))) {
                AsyncApp app = (AsyncApp)TestApp.Created.Single();
                AppButton button = ProductionScreen.Apps.Single();
                // A 1200 ms hold opens the app button menu. The TpsLabel in that menu is its close
                // entry, pressed here with a down and an up.
                Touch.Hold(host, button, 1200);
                Control close = host.Find<DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel>(host.Find<AppButtonMenu>());
                Touch.Down(close);
                Touch.Up(close);
                // The gate opens only after the close, so the preload ends for an app that was
                // already shut down. The loading look must still clear and the app must stay
                // uninstalled.
                AsyncApp.Release.Set();
                Assert.True(host.WaitFor(() => !host.Find<AppLoadingControl>(button).Visible));
                Assert.False(app.Installed);
                Assert.True(host.Find<DRAVEVIO.Robotics.Tps.Windows.Forms.Button>(button).Enabled);
            }
        }

        [Fact]
        public void AnAutoLaunchAppOnAPageNotShownPreloadsAndIsInstalled() {
            AppInfo info = Host.App(11, typeof(AsyncApp));
            info.AutoLaunch = true;
            AsyncApp.Release.Set();
            TestApp.Created.Clear();
            using (Host host = new Host(Host.Setup(new[] { Host.App(1), info }))) {
                AsyncApp app = (AsyncApp)TestApp.Created.Single();
                // Index 11 sits on a page not shown, so its button has no parent. Auto-launch is
                // expected to preload and install it anyway.
                Assert.Null(ProductionScreen.Apps.Single(b => b.AppInfo.Index == 11).Parent);
                Assert.True(host.WaitFor(() => app.Installed));
            }
        }

        [Fact]
        public void AHoldOnARunningAppOpensTheMenuAndCloseShutsTheAppDown() {
            using (Host host = new Host(Host.Setup(new[] { Host.App(1) }))) {
                TestApp.Created.Clear();
                AppButton button = ProductionScreen.Apps.Single();
                Touch.Tap(button);
                TestApp app = TestApp.Created.Single();
                Touch.Hold(host, button, 1200);
                AppButtonMenu menu = host.Find<AppButtonMenu>();
                Assert.NotNull(menu);
                // A touch on the view outside the menu dismisses it without closing the app.
                Touch.Down(host.View);
                Assert.Null(host.Find<AppButtonMenu>());
                Touch.Hold(host, button, 1200);
                menu = host.Find<AppButtonMenu>();
                Control close = host.Find<DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel>(menu);
                Touch.Down(close);
                Touch.Up(close);
                Assert.Null(host.Find<AppButtonMenu>());
                Assert.False(app.Installed);
                // Closing from the menu uninstalls, disposes and unregisters the app, and clears
                // the button's running state.
                Assert.True(app.IsDisposed);
                Assert.False(host.Frame.SiteServices.IsAppRunning(Host.ASSEMBLY, typeof(TestApp).FullName));
                Assert.False(button.RunningState);
            }
        }

        [Fact]
        public void AnAppThatClosesItselfCanBeStartedAgain() {
            using (Host host = new Host(Host.Setup(new[] { Host.App(1) }))) {
                TestApp.Created.Clear();
                AppButton button = ProductionScreen.Apps.Single();
                Touch.Tap(button);
                // The app closes itself rather than being closed from the menu. A later tap must
                // then create and install a fresh instance, found as the last one created.
                TestApp.Created.Single().CloseMe();
                Assert.False(button.RunningState);
                Touch.Tap(button);
                Assert.True(button.RunningState);
                Assert.True(TestApp.Created.Last().Installed);
            }
        }

        [Fact]
        public void AppSignalsDrawTheBorderTurnTheArrowsRedAndBlinkTheTaskBarItem() {
            AppInfo info = Host.App(1);
            info.AlertSignalName = "alert1";
            info.ErrorSignalName = "error1";
            // The second app at index 5 sits on a page not shown (as the last fact checks), so the
            // panel has a second page.
            using (Host host = new Host(Host.Setup(new[] { info, Host.App(5, typeof(SecondApp)) }), SIGNALS)) {
                AppButton button = ProductionScreen.Apps.Single(b => b.AppInfo.Index == 1);
                host.WriteSignal("alert1", 1);
                Assert.True(button.IsInAlertState);
                Assert.True(host.Frame.ItemBlinking);
                // The arrow at the left edge of the panel is the one whose image is compared.
                DRAVEVIO.Robotics.Tps.Windows.Forms.Button left = host.FindAll<DRAVEVIO.Robotics.Tps.Windows.Forms.Button>(host.Find<AppButtonPanel>()).First(b => b.Left == 0);
                System.Drawing.Image normal = left.Image;
                host.WriteSignal("error1", 1);
                Assert.True(button.IsInErrorState);
                // An error swaps the arrow image, and clearing it restores the very same image
                // object.
                Assert.NotSame(normal, left.Image);
                Assert.True(host.Frame.ItemBlinking);
                host.WriteSignal("error1", 0);
                // The task bar item keeps blinking while the alert is still set, and it stops only
                // when no signal is left on.
                Assert.True(host.Frame.ItemBlinking);
                host.WriteSignal("alert1", 0);
                Assert.False(host.Frame.ItemBlinking);
                Assert.Same(normal, left.Image);
            }
        }

        [Fact]
        public void AnErrorOfAnAppOnAPageNotShownTurnsTheArrowsRedAndBlinksTheTaskBarItem() {
            AppInfo info = Host.App(5);
            info.ErrorSignalName = "error1";
            using (Host host = new Host(Host.Setup(new[] { Host.App(1, typeof(SecondApp)), info }), SIGNALS)) {
                // The erroring app is off-screen, yet its error must still reach the arrows and
                // the task bar item.
                Assert.Null(ProductionScreen.Apps.Single(b => b.AppInfo.Index == 5).Parent);
                DRAVEVIO.Robotics.Tps.Windows.Forms.Button left = host.FindAll<DRAVEVIO.Robotics.Tps.Windows.Forms.Button>(host.Find<AppButtonPanel>()).First(b => b.Left == 0);
                System.Drawing.Image normal = left.Image;
                host.WriteSignal("error1", 1);
                Assert.NotSame(normal, left.Image);
                Assert.True(host.Frame.ItemBlinking);
                host.WriteSignal("error1", 0);
                Assert.False(host.Frame.ItemBlinking);
            }
        }
    }
}

/*
 * Drives the running screen through Host and checks it by its controls, its open message boxes and
 * the controller file: the memory bar and a tap on it, the close question and both answers, the
 * running watchdog and the force-main signal, and the frame leaving and showing the view again.
 * Each test opens its own Host in a using block, so the folder and frame are released even when an
 * assert fails.
 */
namespace DRAVEVIO.Robotics.ProductionScreen.Tests {
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Xunit;

    using DRAVEVIO.Robotics.Taf.Base;

    /// <summary>
    /// The memory indicator, closing, the watchdog and force-main signals, and leaving
    /// the view and coming back.
    /// </summary>
    public class ScreenTests {
        [Fact]
        public void TheMemoryBarIsColouredByTheFreeShareAndATapShowsTheFigures() {
            using (Host host = new Host()) {
                MemoryIndicatorControl memory = host.Find<MemoryIndicatorControl>();
                int free, used, total;
                DRAVEVIO.Robotics.Dcl.TPU.GetMemoryInfo(out free, out used, out total);
                // Expected colour from the free share: red below a quarter free, orange below
                // half, green otherwise. With free 30 of 100, 120 is not under 100 but 60 is, so
                // orange.
                Color expected = free * 4 < total ? Color.Red : free * 2 < total ? Color.Orange : Color.Green;
                Assert.Equal(expected.ToArgb(), Pixel(memory, 2, 6).ToArgb());
                // A click through the protected OnClick; afterwards the same pixel must differ, as
                // the figures take the place of the coloured bar.
                MethodTap(memory);
                Assert.NotEqual(expected.ToArgb(), Pixel(memory, 2, 6).ToArgb());
            }
        }

        [Fact]
        public void TheCloseButtonAsksAndYesClosesTheViewWhileNoKeepsIt() {
            using (Host host = new Host()) {
                ProductionScreenClose close = host.Find<ProductionScreenClose>();
                Control picture = close.Controls[0];
                Touch.Up(picture);
                Assert.Equal("Do you want to close the Production Screen?", host.Messages.Single());
                host.Answer(DialogResult.No);
                Assert.False(host.View.IsDisposed);
                Assert.Empty(host.Messages);
                Touch.Up(picture);
                ProductionScreen view = host.View;
                // The view is kept before answering because Yes disposes it together with the
                // frame, and closing must also write ProdScrIsRunning back to 0.
                host.Answer(DialogResult.Yes);
                Assert.True(view.IsDisposed);
                Assert.True(host.Frame.IsDisposed);
                Assert.Equal("0", host.Signal("ProdScrIsRunning"));
            }
        }

        [Fact]
        public void TheWatchdogStaysUpButInSystemFailureAndForceMainBringsTheMainScreenBack() {
            using (Host host = new Host(Host.Setup(new[] { Host.App(1) }))) {
                string file = Path.Combine(host.Folder, "controller.cfg");
                // Clears the running flag by editing the file directly; the wait then expects the
                // screen to write 1 again within WaitFor's five seconds.
                File.WriteAllText(file, File.ReadAllText(file).Replace("ProdScrIsRunning 1", "ProdScrIsRunning 0"));
                Assert.True(host.WaitFor(() => host.Signal("ProdScrIsRunning") == "1"));
                Touch.Tap(ProductionScreen.Apps.Single());
                Assert.NotNull(AppButtonPanel.VisibleApp);
                // Force-main must close the open app, reset the signal to 0 and put the app button
                // panel at child index 0, the front of the z-order.
                host.WriteSignal("ProdScrForceMain", 1);
                Assert.Null(AppButtonPanel.VisibleApp);
                Assert.Equal("0", host.Signal("ProdScrForceMain"));
                Assert.Equal(0, host.View.Controls.GetChildIndex(host.Find<AppButtonPanel>()));
                // In SystemFailure the cleared flag must stay 0 even after 1.5 seconds of pumping.
                File.WriteAllText(file, File.ReadAllText(file).Replace("state MotorsOn", "state SystemFailure").Replace("ProdScrIsRunning 1", "ProdScrIsRunning 0"));
                host.Pump(1500);
                Assert.Equal("0", host.Signal("ProdScrIsRunning"));
            }
        }

        [Fact]
        public void LeavingAndComingBackPassesDownAndTheTaskBarMessagesShowTheMainViewOrTheApp() {
            using (Host host = new Host(Host.Setup(new[] { Host.App(1) }, Host.Widget("W", 1, 1, 1)))) {
                TestApp.Created.Clear();
                Touch.Tap(ProductionScreen.Apps.Single());
                TestApp app = TestApp.Created.Single();
                ProductionScreenClose close = host.Find<ProductionScreenClose>();
                Assert.False(TafReflector.CloseButtonActive);
                // Leaving hands the close button to the framework and hides this screen's own;
                // showing again reverses both and re-activates the open app.
                host.Frame.LeaveView();
                Assert.True(TafReflector.CloseButtonActive);
                Assert.False(close.Visible);
                int activations = app.Activations;
                host.Frame.ShowView();
                Assert.False(TafReflector.CloseButtonActive);
                Assert.True(close.Visible);
                Assert.True(app.Activations > activations);
                Assert.NotNull(AppButtonPanel.VisibleApp);
                // A second ShowView while already shown goes back to the main screen.
                host.Frame.ShowView();
                Assert.Null(AppButtonPanel.VisibleApp);
                host.Frame.SiteServices.ActivateApplication(Host.ASSEMBLY, typeof(TestApp).FullName);
                Assert.Same(app, AppButtonPanel.VisibleApp.Application);
                Assert.Equal(0, host.View.Controls.GetChildIndex(app));
                host.Frame.SiteServices.ActivateProdScr();
                Assert.Null(AppButtonPanel.VisibleApp);
            }
        }

        private static void MethodTap(Control control) {
            // Raises the protected Control.OnClick by reflection so the click handlers run without
            // a real mouse.
            typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(control, new object[] { System.EventArgs.Empty });
        }

        private static Color Pixel(Control control, int x, int y) {
            // Renders the control to a bitmap of its own size, so the test sees what is actually
            // drawn.
            using (Bitmap bitmap = new Bitmap(control.Width, control.Height)) {
                control.DrawToBitmap(bitmap, new Rectangle(0, 0, control.Width, control.Height));
                return bitmap.GetPixel(x, y);
            }
        }
    }
}

/*
 * Checks where widgets are placed and stacked, which load and binding problems produce which
 * message, how bound values follow the controller, how dots, arrows, swipes, double taps and the
 * page signal change the page, and how a held widget is moved or, when locked, refused. Widgets
 * are TestWidget, 120 by 60 pixels, placed on a grid of 60-pixel cells counted from 1.
 */
namespace DRAVEVIO.Robotics.ProductionScreen.Tests {
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Xunit;

    using DRAVEVIO.Robotics.ProductionScreen.Base;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;

    /// <summary>
    /// The widgets, their bindings, their pages and moving them.
    /// </summary>
    public class WidgetTests {
        /// <summary>
        /// A digital signal di1 at 0 and a RAPID value, for the binding tests.
        /// </summary>
        private const string CONTROLLER = "digital di1 0\nrapid T_ROB1/MainModule/name Robot\n";

        [Fact]
        public void WidgetsArePlacedByPageCellAndZIndexAndABadOneLeavesTheOthers() {
            WidgetInfo back = Host.Widget("Back", 1, 1, 1), front = Host.Widget("Front", 1, 2, 1), second = Host.Widget("Second", 2, 3, 2);
            back.ZIndex = 5;
            front.ZIndex = 9;
            using (Host host = new Host(Host.Setup(new AppInfo[0], front, Host.Widget("Bad", 1, 5, 1, typeof(NotAWidget)), second, back))) {
                Assert.Equal("Failed to create widget 'Bad'.\n\nThe widget type is not a production screen widget.", host.Messages.Single());
                back = Loaded("Back");
                front = Loaded("Front");
                second = Loaded("Second");
                // Cell (2, 1) gives x = (2 - 1) * 60 = 60 and y = 0; cell (3, 2) gives 120 and 60.
                Assert.Equal(new System.Drawing.Rectangle(60, 0, 120, 60), front.Widget.Bounds);
                Assert.Equal(new System.Drawing.Rectangle(120, 60, 120, 60), second.Widget.Bounds);
                Control page1 = back.Widget.Parent;
                Assert.Same(page1, front.Widget.Parent);
                // A lower child index is nearer the front, so Front, with the higher ZIndex, must
                // come before Back.
                Assert.True(page1.Controls.GetChildIndex(front.Widget) < page1.Controls.GetChildIndex(back.Widget));
                WidgetPanel panel = host.Find<WidgetPanel>();
                panel.SelectedPage = 2;
                // The selected page's container must move in front of page 1.
                Assert.True(panel.Controls.GetChildIndex(second.Widget.Parent) < panel.Controls.GetChildIndex(page1));
            }
        }

        [Fact]
        public void EachWidgetLoadFailureHasItsMessage() {
            // Seventeen widgets on one page, one more than the maximum, with two made to fail
            // loading.
            WidgetInfo[] widgets = Enumerable.Range(1, ProductionScreenSettings.MaxNumberOfWidgets + 1).Select(i => Host.Widget("W" + i, 3, 1, 1)).ToArray();
            widgets[0].AssemblyName = "Missing.dll";
            widgets[1].TypeName = "Missing.Widget";
            using (Host host = new Host(Host.Setup(new AppInfo[0], widgets))) {
                Assert.Equal(new[] {
                    "Too many widgets in the setup. The maximum number of widgets is 16.",
                    "Failed to create widget 'W1'.\n\nThe assembly 'Missing.dll' was not found.",
                    "Failed to create widget 'W2'.\n\nThe type 'Missing.Widget' was not found." }, host.Messages);
                // Sixteen are taken and two of those fail, leaving 14.
                Assert.Equal(14, ProductionScreen.Widgets.Count(w => w.Widget != null));
            }
        }

        [Fact]
        public void ABoundWidgetShowsItsValueAndFollowsItsChanges() {
            WidgetInfo widget = Bound("W", ControllerDataType.Signal, "di1");
            using (Host host = new Host(Host.Setup(new AppInfo[0], widget), CONTROLLER)) {
                widget = Loaded("W");
                Assert.Equal("0", widget.Widget.Text);
                string file = Path.Combine(host.Folder, "controller.cfg");
                // The value changes only in the file; the widget must pick it up within WaitFor's
                // five seconds.
                File.WriteAllText(file, File.ReadAllText(file).Replace("di1 0", "di1 1"));
                Assert.True(host.WaitFor(() => widget.Widget.Text == "1"));
            }
        }

        [Fact]
        public void AnEmptyOrUnknownBindingNameGivesItsMessage() {
            // A null name gives the same Missing message as an empty one, and E binds without a
            // message.
            using (Host host = new Host(Host.Setup(new AppInfo[0], Bound("A", ControllerDataType.Signal, ""), Bound("B", ControllerDataType.Signal, "nosuch"),
                Bound("C", ControllerDataType.RapidData, null), Bound("D", ControllerDataType.RapidData, "T_ROB1/x/y"), Bound("E", ControllerDataType.RapidData, "T_ROB1/MainModule/name")), CONTROLLER)) {
                Assert.Equal(new[] {
                    "Failed to bind value for widget 'A'.\n\nMissing I/O signal: ",
                    "Failed to bind value for widget 'B'.\n\nIllegal I/O signal: nosuch",
                    "Failed to bind value for widget 'C'.\n\nMissing Rapid data: ",
                    "Failed to bind value for widget 'D'.\n\nIllegal Rapid data: T_ROB1/x/y" }, host.Messages);
                Assert.Equal("Robot", Loaded("E").Widget.Text);
            }
        }

        [Fact]
        public void DotsArrowsAndTheGroupSignalChangeThePageBothWays() {
            using (Host host = new Host()) {
                WidgetPanel panel = host.Find<WidgetPanel>();
                TpsLabel title = host.Find<TpsLabel>(panel);
                // Touching the second dot selects page 2 and writes 2 to the group signal.
                Touch.Up(host.FindAll<System.Windows.Forms.PictureBox>(host.Find<SelectedPanelIndicator>()).Single(p => p.Name == "picPanel2"));
                Assert.Equal("Widget page 2", title.Text);
                Assert.Equal("2", host.Signal("ProdScrWidgetPage"));
                host.WriteSignal("ProdScrWidgetPage", 3);
                Assert.Equal("Widget page 3", title.Text);
                // The arrow with Tag 1 steps forward; it stays hidden until the title is touched.
                DRAVEVIO.Robotics.Tps.Windows.Forms.Button right = host.FindAll<DRAVEVIO.Robotics.Tps.Windows.Forms.Button>(panel).Single(b => 1.Equals(b.Tag));
                Assert.False(right.Visible);
                Touch.Down(title);
                Assert.True(right.Visible);
                // Forward from page 3 wraps to page 1, and the arrow hides itself again after a
                // while.
                right.PerformClick();
                Assert.Equal(1, panel.SelectedPage);
                Assert.True(host.WaitFor(() => !right.Visible));
            }
        }

        [Fact]
        public void SwipesDoubleTapsAndSignalValuesWrapOrClampThePage() {
            using (Host host = new Host()) {
                WidgetPanel panel = host.Find<WidgetPanel>();
                WidgetPanelPage page = host.FindAll<WidgetPanelPage>(panel).First();
                // A swipe to the left from page 1 wraps back to page 3; a swipe to the right from
                // 3 wraps to 1.
                Touch.Swipe(page, 300, 200);
                Assert.Equal(3, panel.SelectedPage);
                Touch.Swipe(page, 200, 300);
                Assert.Equal(1, panel.SelectedPage);
                // Double taps near the right edge go forward, in the middle change nothing, and
                // near the left edge go back.
                Touch.Tap(page, 500, 100);
                Touch.Tap(page, 500, 100);
                Assert.Equal(2, panel.SelectedPage);
                Touch.Tap(page, 300, 100);
                Touch.Tap(page, 300, 100);
                Assert.Equal(2, panel.SelectedPage);
                Touch.Tap(page, 50, 100);
                Touch.Tap(page, 50, 100);
                Assert.Equal(1, panel.SelectedPage);
                // Out-of-range signal values are clamped to the first or last page rather than
                // wrapped.
                host.WriteSignal("ProdScrWidgetPage", 7);
                Assert.Equal(3, panel.SelectedPage);
                host.WriteSignal("ProdScrWidgetPage", 0);
                Assert.Equal(1, panel.SelectedPage);
            }
        }

        [Fact]
        public void AHeldWidgetMovesToTheTappedCellAndPage() {
            WidgetInfo a = Host.Widget("A", 1, 1, 1), b = Host.Widget("B", 2, 1, 1);
            a.ZIndex = 3;
            b.ZIndex = 8;
            using (Host host = new Host(Host.Setup(new AppInfo[0], a, b))) {
                a = Loaded("A");
                b = Loaded("B");
                WidgetPanel panel = host.Find<WidgetPanel>();
                DRAVEVIO.Robotics.Tps.Windows.Forms.Button movable = host.FindAll<DRAVEVIO.Robotics.Tps.Windows.Forms.Button>(panel).Single(x => x.Tag == null);
                movable.PerformClick();
                Assert.True(ProductionScreen.IsWidgetsMovable);
                // Holding for 1.7 seconds while moving is enabled starts the reorganize panel for
                // that widget.
                Touch.Hold(host, a.Widget, 1700);
                Assert.True(WidgetReorganizePanel.Instance.Active);
                Touch.Up(host.FindAll<System.Windows.Forms.PictureBox>(host.Find<SelectedPanelIndicator>()).Single(p => p.Name == "picPanel2"));
                // Releasing at (250, 70) on page 2 picks cell (250 / 60 + 1, 70 / 60 + 1) = (5,
                // 2), and bounds (240, 60).
                Touch.Up(WidgetReorganizePanel.Instance, 250, 70);
                Assert.Equal(new System.Drawing.Point(5, 2), a.Position);
                Assert.Equal(new System.Drawing.Rectangle(240, 60, 120, 60), a.Widget.Bounds);
                Assert.Same(b.Widget.Parent, a.Widget.Parent);
                // Z-indexes are renumbered from 0, and the moved widget goes on top of B.
                Assert.Equal(new[] { 0, 1 }, new[] { b.ZIndex, a.ZIndex });
                ProjectInfo saved = new ProjectInfo();
                saved.LoadProjectFromFile(host.SetupFile);
                Assert.Equal(2, saved.Widgets.Single(w => w.WidgetName == "A").PageId);
                Assert.True(host.WaitFor(() => !WidgetReorganizePanel.Instance.Active));
                // After reorganizing ends, page 2, now holding A, is in front of the panel.
                Assert.Same(a.Widget.Parent, panel.Controls.OfType<WidgetPanelPage>().First());
                movable.PerformClick();
                Assert.False(ProductionScreen.IsWidgetsMovable);
                Assert.True(((WidgetPanelPage)a.Widget.Parent).RemoveWidget(saved.Widgets.Single(w => w.WidgetName == "A")));
                Assert.Null(a.Widget.Parent);
            }
        }

        [Fact]
        public void ALockedWidgetBlinksItsLockAndTapsReachWidgetsThatDoNotMove() {
            WidgetInfo locked = Host.Widget("Locked", 1, 1, 1);
            locked.PositionLocked = true;
            using (Host host = new Host(Host.Setup(new AppInfo[0], locked))) {
                TestWidget widget = (TestWidget)Loaded("Locked").Widget;
                // Down and up on the inner button must reach it both before and after moving is
                // enabled.
                Touch.Down(widget.Button);
                Touch.Up(widget.Button);
                Assert.Equal(1, widget.Clicks);
                ProductionScreen.IsWidgetsMovable = true;
                Touch.Down(widget.Button);
                Touch.Up(widget.Button);
                Assert.Equal(2, widget.Clicks);
                // A long press on a locked widget shows its lock and never starts reorganizing.
                Touch.Hold(host, widget, 1700);
                Assert.True(host.Find<WidgetLockControl>(widget.Parent).Visible);
                Assert.False(WidgetReorganizePanel.Instance.Active);
            }
        }

        /// <summary>
        /// Reads the live entry, since the screen works on its own copies of the setup's widgets.
        /// </summary>
        private static WidgetInfo Loaded(string name) {
            return ProductionScreen.Widgets.Single(w => w.WidgetName == name);
        }

        /// <summary>
        /// Adds one binding of the Text property to a widget at cell (1, 1) of page 1.
        /// </summary>
        private static WidgetInfo Bound(string name, ControllerDataType type, string data) {
            WidgetInfo widget = Host.Widget(name, 1, 1, 1);
            widget.ControllerBindings.Add(new ControllerBinding { Property = "Text", DataType = type, DataName = data });
            return widget;
        }
    }
}

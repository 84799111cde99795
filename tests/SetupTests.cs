/*
 * Checks how the screen starts from its setup file: the default setup written on a first start, a
 * setup file's apps, widgets, bindings and page titles, an unreadable file, a save and load round
 * trip, and the merging of configuration files placed in tps/. Merge tests build a setup and an
 * add-in as ProjectInfo objects, turn the add-in into XML through a temporary file, and let Host
 * write both before the program starts.
 */
namespace DRAVEVIO.Robotics.ProductionScreen.Tests {
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Xunit;

    using DRAVEVIO.Robotics.ProductionScreen.Base;

    /// <summary>
    /// A second app type, so an added app differs by type from TestApp.
    /// </summary>
    public class SecondApp : TestApp {
    }

    /// <summary>
    /// The start, the setup file and the merging of new configurations.
    /// </summary>
    public class SetupTests {
        /// <summary>
        /// One app in slot 1, one widget bound to RAPID data T_ROB1/MainModule/counter, and three
        /// page titles; the first title replaces the default page name.
        /// </summary>
        internal const string EXAMPLE = @"<?xml version=""1.0""?>
<ProductionSetup NoEmptyAppSlots=""false"" Grid=""true"" Separator=""false"">
  <Apps>
    <App Index=""1"" ApplicationName=""Counter"" ImageName=""ProdScrIcon32.png"" AssemblyName=""ProductionScreen.Tests.dll"" TypeName=""DRAVEVIO.Robotics.ProductionScreen.Tests.TestApp"" />
  </Apps>
  <Widgets>
    <Widget WidgetName=""Counter"" AssemblyName=""ProductionScreen.Tests.dll"" TypeName=""DRAVEVIO.Robotics.ProductionScreen.Tests.TestWidget"" PageId=""1"" ZIndex=""0"">
      <Position><X>1</X><Y>1</Y></Position>
      <ControllerBindings>
        <Binding Property=""Text"" DataType=""RapidData"" DataName=""T_ROB1/MainModule/counter"" />
      </ControllerBindings>
    </Widget>
  </Widgets>
  <WidgetPages><Title>Cell</Title><Title>Robot</Title><Title>Process</Title></WidgetPages>
</ProductionSetup>";

        [Fact]
        public void FirstStartCreatesTheSetupAndShowsTheWidgetAreaAndTheAppArea() {
            using (Host host = new Host()) {
                Assert.True(File.Exists(host.SetupFile));
                Assert.True(Directory.Exists(Path.Combine(host.Root, "tps")));
                Assert.Same(host.View, ProductionScreen.Instance);
                WidgetPanel widgets = host.Find<WidgetPanel>();
                // Without a setup, page 1 carries the default title.
                Assert.Equal("Widget page 1", host.Find<DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel>(widgets).Text);
                Assert.NotNull(host.Find<SelectedPanelIndicator>(widgets));
                Assert.NotNull(host.Find<MemoryIndicatorControl>(widgets));
                Assert.NotNull(host.Find<AppButtonPanel>());
                // The close control is the only TpsForm directly on the frame and the movable
                // button is the panel button with no Tag; they must not overlap on screen.
                Control close = host.Frame.Controls.OfType<DRAVEVIO.Robotics.Tps.Windows.Forms.TpsForm>().Single();
                Control movable = host.FindAll<DRAVEVIO.Robotics.Tps.Windows.Forms.Button>(widgets).Single(x => x.Tag == null);
                Assert.False(close.RectangleToScreen(close.ClientRectangle).IntersectsWith(movable.RectangleToScreen(movable.ClientRectangle)));
                Assert.Equal("1", host.Signal("ProdScrIsRunning"));
                Assert.Empty(host.Messages);
            }
        }

        [Fact]
        public void TheSetupFileBringsUpItsAppsAndWidgets() {
            // The extra controller line gives counter the value 7, which the bound widget must
            // show as its text.
            using (Host host = new Host(EXAMPLE, "rapid T_ROB1/MainModule/counter 7\n")) {
                Assert.Empty(host.Messages);
                Assert.Equal("Counter", ProductionScreen.Apps.Single().AppInfo.ApplicationName);
                TestWidget widget = host.Find<TestWidget>();
                Assert.Equal("7", widget.Text);
                Assert.Equal("Cell", host.Find<DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel>(host.Find<WidgetPanel>()).Text);
            }
        }

        [Fact]
        public void ASetupThatCannotBeReadGivesTheLoadFailureMessage() {
            // Truncated XML must yield the load failure box, parented on the frame, and no widget
            // panel at all.
            using (Host host = new Host("<ProductionSetup><Apps>")) {
                Assert.Equal(new[] { "Failed to load the production screen setup." }, host.Messages);
                Assert.Same(host.Frame, DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMessageBox.Open.Single().Parent);
                Assert.Null(host.Find<WidgetPanel>());
            }
        }

        [Fact]
        public void ASavedSetupLoadsAsItWasSaved() {
            ProjectInfo saved = Host.Setup(new[] { Host.App(2) }, Host.Widget("W", 3, 4, 2));
            // The widget sits on page 3, so the loaded setup has three titles: the renamed second
            // and defaults for the others.
            saved.WidgetPages[1] = "Second";
            saved.NoEmptyAppSlots = true;
            saved.Widgets[0].ControllerBindings.Add(new ControllerBinding { Property = "Text", DataType = ControllerDataType.Signal, DataName = "di1" });
            string file = Path.GetTempFileName();
            Assert.True(saved.SaveProjectToFile(file));
            ProjectInfo loaded = new ProjectInfo();
            Assert.True(loaded.LoadProjectFromFile(file));
            File.Delete(file);
            Assert.Equal(new[] { "Widget page 1", "Second", "Widget page 3" }, loaded.WidgetPages);
            Assert.True(loaded.NoEmptyAppSlots);
            Assert.Equal(saved.Apps[0].ToString(), loaded.Apps.Single().ToString());
            Assert.Equal(saved.Widgets[0].ToString(), loaded.Widgets.Single().ToString());
            Assert.Equal("di1", loaded.Widgets[0].ControllerBindings.Single().DataName);
            // The file was deleted above, so loading it again must fail.
            Assert.False(new ProjectInfo().LoadProjectFromFile(file));
        }

        [Fact]
        public void NewConfigurationsAreMergedShownAndSavedAndASecondStartFindsNothingNew() {
            ProjectInfo setup = Host.Setup(new[] { Host.App(1) }, Host.Widget("W1", 1, 1, 1));
            // The added app asks for slot 1, which the setup already uses, so the merge must move
            // it; the message names that one change.
            string addin = Xml(Host.Setup(new[] { Host.App(1, typeof(SecondApp), "Added") }, Host.Widget("W2", 2, 1, 1)));
            using (Host host = new Host(setup, "", "addin.xml", addin)) {
                Assert.Equal(new[] { "App1", "Added" }, ProductionScreen.Apps.Select(b => b.AppInfo.ApplicationName));
                Assert.Equal(new[] { "W1", "W2" }, ProductionScreen.Widgets.Where(w => w.Widget != null).Select(w => w.WidgetName).OrderBy(n => n));
                Assert.Equal("The new configuration was merged with these changes:\nAn application was moved to a free position.\n", host.Messages.Single());
                Assert.Contains("W2", File.ReadAllText(host.SetupFile));
                // A merged file is removed from tps/ and its content saved into the setup, so the
                // restart below finds nothing new and shows no message.
                Assert.False(File.Exists(Path.Combine(host.Root, "tps", "addin.xml")));
                host.Start();
                Assert.Empty(host.Messages);
                Assert.Equal(2, ProductionScreen.Apps.Count);
            }
        }

        [Fact]
        public void EachMergeProblemIsListedAndItsEntryDroppedOrMoved() {
            // Fifteen apps fill slots 1 to 15. In the add-in, Y asks for taken slot 3 and is
            // expected at 16, X then finds no free slot and is dropped, and a second Y is dropped;
            // W2 lands on W1's cell, W3 has an unknown type, and W4 appears twice.
            ProjectInfo setup = Host.Setup(Enumerable.Range(1, 15).Select(i => Fake(i)).ToArray(), NoSize(Host.Widget("W1", 1, 1, 1)));
            string addin = Xml(Host.Setup(new[] { Fake(3, "Y"), Fake(16, "X"), Fake(1, "Y") },
                NoSize(Host.Widget("W2", 1, 1, 1)), Missing(Host.Widget("W3", 1, 5, 1)),
                Host.Widget("W4", 1, 1, 2), Host.Widget("W4", 2, 1, 1)));
            using (Host host = new Host(setup, "", "addin.xml", addin)) {
                string message = host.Messages.Single();
                foreach (string problem in new[] { "moved to a free position", "no free position", "configured twice; the second",
                    "A widget was configured twice", "overlapped another widget", "could not be loaded" }) {
                    Assert.Contains(problem, message);
                }
                ProjectInfo merged = new ProjectInfo();
                merged.LoadProjectFromFile(host.SetupFile);
                Assert.Equal(16, merged.Apps.Single(a => a.TypeName == "Y").Index);
                Assert.DoesNotContain(merged.Apps, a => a.TypeName == "X");
                Assert.Equal(new[] { "W1", "W4" }, merged.Widgets.Select(w => w.WidgetName).OrderBy(n => n));
                // Of the two W4 entries the first, on page 1, is the one kept.
                Assert.Equal(1, merged.Widgets.Single(w => w.WidgetName == "W4").PageId);
            }
        }

        /// <summary>
        /// An app whose type name names no real type, so it only fills a slot.
        /// </summary>
        private static AppInfo Fake(int index, string type = null) {
            AppInfo app = Host.App(index);
            app.TypeName = type ?? "Fake.App" + index;
            return app;
        }

        private static WidgetInfo Missing(WidgetInfo widget) {
            widget.TypeName = "Missing.Widget";
            return widget;
        }

        private static WidgetInfo NoSize(WidgetInfo widget) {
            widget.Size = System.Drawing.Size.Empty;
            return widget;
        }

        /// <summary>
        /// Serialises through a temporary file because ProjectInfo here writes only to a path.
        /// </summary>
        private static string Xml(ProjectInfo setup) {
            string file = Path.GetTempFileName();
            setup.SaveProjectToFile(file);
            string xml = File.ReadAllText(file);
            File.Delete(file);
            return xml;
        }
    }
}

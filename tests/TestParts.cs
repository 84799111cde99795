namespace DRAVEVIO.Robotics.ProductionScreen.Tests {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    using DRAVEVIO.Robotics.ProductionScreen.Base;
    using DRAVEVIO.Robotics.Tps.Taf;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;

    /// <summary>
    /// A widget two cells wide with a button that counts its clicks.
    /// </summary>
    public class TestWidget : WidgetScreenForm {
        public readonly System.Windows.Forms.Button Button = new System.Windows.Forms.Button();
        public int Clicks;

        public TestWidget() {
            Size = new Size(120, 60);
            Button.Bounds = new Rectangle(5, 5, 50, 30);
            Button.Click += delegate { Clicks++; };
            Controls.Add(Button);
        }
    }

    /// <summary>
    /// A control that is not a widget.
    /// </summary>
    public class NotAWidget : TpsControl {
    }

    /// <summary>
    /// An app: a pendant view that records what the screen does with it.
    /// </summary>
    [TpsView(TpsViewType = TpsViewType.Main)]
    public class TestApp : TpsForm, ITpsViewSetup, ITpsViewActivation {
        public static readonly List<TestApp> Created = new List<TestApp>();
        public object InData;
        public bool Installed;
        public int Activations;

        public TestApp() {
            Created.Add(this);
        }

        public bool Install(object sender, object data) {
            Installed = true;
            InData = data;
            return true;
        }

        public void Uninstall() {
            Installed = false;
        }

        public void Activate() {
            Activations++;
        }

        public void Deactivate() {
        }
    }

    /// <summary>
    /// An app that preloads in the background until the test releases it.
    /// </summary>
    public class AsyncApp : TestApp, IProdScrAsync {
        public static readonly ManualResetEvent Release = new ManualResetEvent(false);
        public bool Preloaded;

        public void PreloadAsync(object site, object inData) {
            Release.WaitOne(5000);
        }

        public void PreloadAsyncDone(object site, object inData) {
            Preloaded = true;
        }
    }

    /// <summary>
    /// An app whose install fails.
    /// </summary>
    public class FailingInstallApp : TestApp, ITpsViewSetup {
        public new bool Install(object sender, object data) {
            throw new InvalidOperationException("no install for the test");
        }
    }

    public class FailingApp : TpsForm {
        public FailingApp() {
            throw new InvalidOperationException("no licence for the test");
        }
    }
}

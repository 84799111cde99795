namespace DRAVEVIO.Robotics.ProductionScreen.Base {
    using System;

    using DRAVEVIO.Robotics.Tps.Windows.Forms;

    /// <summary>
    /// An app that preloads in the background when it is launched automatically: PreloadAsync runs
    /// on a worker thread, PreloadAsyncDone on the UI thread before the app is installed.
    /// </summary>
    public interface IProdScrAsync {
        void PreloadAsync(object site, object inData);

        void PreloadAsyncDone(object site, object inData);
    }

    /// <summary>
    /// Names an assembly whose TAC types are registered with an app as blocked.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class ProdScreenAttribute : Attribute {
        private string _blockedAssembly;

        public ProdScreenAttribute(string blockedAssembly) {
            _blockedAssembly = blockedAssembly;
        }

        public string BlockedAssembly {
            get { return _blockedAssembly; }
        }
    }

    internal interface IProdScrAttentionAPI {
        void EnableButtonBlink(object sender);

        void DisableButtonBlink(object sender);

        void ReleaseFocus(TpsControl app);

        void TearDown();
    }

    internal interface IProdScrOpListenerAPI {
        void TearDown();
    }
}

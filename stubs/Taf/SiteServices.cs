// Stand-in for the pendant's application framework services: the launch services (a registry of
// the apps the view registers) and the attention services (showing the view, blinking its item).
namespace DRAVEVIO.Robotics.WinCore.TPAppFwk {
    using System.Collections.Generic;
    using DRAVEVIO.Robotics.Taf.Base;
    using DRAVEVIO.Robotics.Tps.Taf;
    using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;

    public class SiteServices : ITpsViewLaunchServices, IProdScrLaunchServices, IProdScrAttentionServices {
        private MainFrame _frame;
        private object _prodScr;
        private Dictionary<object, object[]> _apps = new Dictionary<object, object[]>();

        internal SiteServices(MainFrame frame) {
            _frame = frame;
        }

        #region IProdScrLaunchServices BEGIN
        public void RegisterProdScr(object prodScr) {
            _prodScr = prodScr;
        }

        public void RegisterApp(object app, string assembly, string type, out object cookie) {
            cookie = new object();
            _apps.Add(cookie, new object[] { app, assembly, type });
        }

        public void UnregisterApp(object cookie) {
            if (cookie != null) {
                _apps.Remove(cookie);
            }
        }

        public bool IsAppRunning(string assembly, string type) {
            return FindApp(assembly, type) != null;
        }

        /// <summary>
        /// Shows a registered app: the view is asked to show it with CREATEDBYTAF.
        /// </summary>
        public void ActivateApplication(string assembly, string type) {
            object app = FindApp(assembly, type);
            if (app != null) {
                TafReflector.Post("PRODUCTION SCREEN", "CREATEDBYTAF", app);
            }
        }

        private object FindApp(string assembly, string type) {
            foreach (object[] entry in _apps.Values) {
                if ((string)entry[1] == assembly && (string)entry[2] == type) {
                    return entry[0];
                }
            }
            return null;
        }
        #endregion IProdScrLaunchServices END

        #region IProdScrAttentionServices BEGIN
        public bool IsActiveApplication(object application) {
            return application != null && application == _prodScr && _frame.ViewShown;
        }

        public bool ActivateProdScr() {
            _frame.ActivateView();
            TafReflector.Post("TASK BAR ITEM", "ACTIVATEDBYTAF", _prodScr);
            return true;
        }

        public bool DeactivateProdScr() {
            _frame.LeaveView();
            return true;
        }

        public bool ActivateBlink() {
            _frame.Blink(true);
            return true;
        }

        public bool DeactivateBlink() {
            _frame.Blink(false);
            return true;
        }
        #endregion IProdScrAttentionServices END
    }
}

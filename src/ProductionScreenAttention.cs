namespace DRAVEVIO.Robotics.ProductionScreen {
    using DRAVEVIO.Robotics.ProductionScreen.Base;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;

    /// <summary>
    /// Draws the user's attention to the screen for its apps: the task bar item blinks while an
    /// app reports a fault, and an app that shuts down gives back its focus.
    /// </summary>
    internal class ProductionScreenAttention : IProdScrAttentionAPI {
        public void EnableButtonBlink(object sender) {
            ProductionScreen.Instance.EnableBlink();
        }

        public void DisableButtonBlink(object sender) {
            ProductionScreen.Instance.DisableBlink();
        }

        public void ReleaseFocus(TpsControl app) {
            ProductionScreen.Instance.ReleaseFocusOnApp(app);
        }

        /// <summary>
        /// Stops the blinking when the screen goes.
        /// </summary>
        public void TearDown() {
            ProductionScreen.Instance.DisableBlink();
        }
    }
}

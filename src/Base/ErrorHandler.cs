namespace DRAVEVIO.Robotics.ProductionScreen.Base {
    using System;

    /// <summary>
    /// Writes the screen's errors to the error output, one line each.
    /// </summary>
    internal static class ErrorHandler {
        internal static void AddErrorMessage(string module, string message) {
            Console.Error.WriteLine("{0}: {1}", module, message);
        }

        internal static void AddErrorMessage(string module, Exception e) {
            AddErrorMessage(module, e.GetType().Name + ": " + e.Message);
        }

        internal static void AddErrorMessage(string module, string message, Exception e) {
            AddErrorMessage(module, message + " " + e.GetType().Name + ": " + e.Message);
        }
    }

    internal static class ExceptionHandler {
        internal static void HandleException(object sender, string location, Exception e) {
            ErrorHandler.AddErrorMessage(location, e);
        }

        internal static void GenerateException(string module, string location, Exception e) {
            ErrorHandler.AddErrorMessage(module, location + " failed.", e);
        }
    }

    /// <summary>
    /// A widget or app assembly of a version that the screen cannot use.
    /// </summary>
    internal class ProductionScreenVersionException : Exception {
    }

    /// <summary>
    /// A widget or app type that is not of the kind the screen needs.
    /// </summary>
    internal class ProductionScreenTypeException : Exception {
    }
}

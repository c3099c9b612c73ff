/*
 * Turns a bool into the display text Yes or No.
 */
namespace LandeBex.Misc {
    public static class BoolExtensions {
        public static string ToYesNoString(this bool value) {
            return value ? "Yes" : "No";
        }
    }
}

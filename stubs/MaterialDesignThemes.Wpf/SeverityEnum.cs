// Stand-in for MaterialDesignThemes.Wpf.Enums.SeverityEnum (a modified MaterialDesignThemes build):
// the severity a snackbar message is shown with.
namespace MaterialDesignThemes.Wpf.Enums
{
    public enum SeverityEnum
    {
        Default,
        Info,
        Success,
        Warning,
        Error
    }
}

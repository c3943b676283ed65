// Stand-in for MvvmCross' IMvxLogProvider. The app only receives it in view model constructors
// and hands it to MvxNavigationViewModel; no log member is called, so it has none.
namespace MvvmCross.Logging
{
    public interface IMvxLogProvider
    {
    }

    public class MvxLogProvider : IMvxLogProvider
    {
    }
}

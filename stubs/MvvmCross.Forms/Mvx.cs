// Stand-in for MvvmCross' static Mvx entry point: the IoC container the app registers into.
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        public static IMvxIoCProvider IoCProvider => MvxIoCProvider.Instance;
    }
}

// Stand-in for MvvmCross' MvxActivityResultParameters: what an activity got back from one it started for
// a result.
using Android.App;
using Android.Content;

namespace MvvmCross.Platforms.Android.Views.Base
{
    public class MvxActivityResultParameters
    {
        public MvxActivityResultParameters(int requestCode, Result resultCode, Intent data)
        {
            RequestCode = requestCode;
            ResultCode = resultCode;
            Data = data;
        }

        public int RequestCode { get; }

        public Result ResultCode { get; }

        public Intent Data { get; }
    }
}

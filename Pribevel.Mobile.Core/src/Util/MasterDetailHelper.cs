/*
 * Controls the slide-out menu of the app's MvvmCross master-detail page from anywhere in the core
 * code. Each public method first finds that page, either as the application's main page or as the
 * current page of a navigation page that is the main page, and does nothing when neither exists.
 * Changes are posted to the UI thread with Device.BeginInvokeOnMainThread, so callers may run on
 * any thread. Locking on a tablet sets Split behavior, after which the hide and show methods stop
 * changing IsPresented until unlocking restores Popover.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using MvvmCross.Forms.Views;

namespace Pribevel.Mobile.Core.Util
{
    class MasterDetailHelper
    {
        public static void HideMasterDetailMenuIfNeeded()
        {
            var masterDetailPage = GetMasterDetailPage();
            // Hides only when the menu is open and the behavior lets it slide; in a docked split
            // layout IsPresented is left untouched.
            if (masterDetailPage != null && CanChangePresentation(masterDetailPage.MasterBehavior) && masterDetailPage.IsPresented)
            {
                Device.BeginInvokeOnMainThread(() => { masterDetailPage.IsPresented = false; });
            }
        }

        public static void ShowMasterDetailMenuIfNeeded()
        {
            var masterDetailPage = GetMasterDetailPage();
            if (masterDetailPage != null && CanChangePresentation(masterDetailPage.MasterBehavior) && masterDetailPage.IsPresented == false)
            {
                Device.BeginInvokeOnMainThread(() => { masterDetailPage.IsPresented = true; });
            }
        }

        public static void LockMenuOnTablet()
        {
            // Phones and other idioms are skipped, so these calls do nothing off tablets.
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                var masterDetailPage = GetMasterDetailPage();
                if (masterDetailPage != null)
                {
                    Device.BeginInvokeOnMainThread(() => { masterDetailPage.MasterBehavior = MasterBehavior.Split; });
                }
            }
        }

        public static void UnlockMenuOnTablet()
        {
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                var masterDetailPage = GetMasterDetailPage();
                if (masterDetailPage != null)
                {
                    Device.BeginInvokeOnMainThread(() => { masterDetailPage.MasterBehavior = MasterBehavior.Popover; });
                }
            }
        }

        private static MvxMasterDetailPage GetMasterDetailPage()
        {
            MvxMasterDetailPage masterDetailPage =
                (Application.Current.MainPage as MvxMasterDetailPage);
            if (masterDetailPage != null)
                return masterDetailPage;

            // Covers a master-detail page pushed onto a navigation stack that is itself the main
            // page; only the stack's current page is checked, not the pages below it.
            var detailPage = (Application.Current.MainPage as NavigationPage);
            if (detailPage != null)
            {
                if (detailPage.CurrentPage is MvxMasterDetailPage)
                {
                    return detailPage.CurrentPage as MvxMasterDetailPage;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true only for Default and Popover: Split and SplitOnPortrait hit the first case,
        /// and SplitOnLandscape is excluded in the default branch.
        /// </summary>
        private static bool CanChangePresentation(MasterBehavior masterBehavior)
        {
            switch (masterBehavior)
            {
                case MasterBehavior.Split:
                case MasterBehavior.SplitOnPortrait:
                    return false;
                default:
                    return masterBehavior != MasterBehavior.SplitOnLandscape;
            }
        }
    }
}

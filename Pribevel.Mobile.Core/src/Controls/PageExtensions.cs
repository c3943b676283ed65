using System;
using MvvmCross.Forms.Views;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Controls
{
    public static class PageExtensions
    {
        /// <summary>
        /// True when the page is an MvvmCross page whose view model is of the given type.
        /// </summary>
        public static bool IsViewModelTypeOf(this Page page, Type viewModelType)
        {
            return page is IMvxPage mvxPage && viewModelType.IsInstanceOfType(mvxPage.ViewModel);
        }
    }
}

/*
 * Carries the image id that is handed to a view model as its navigation parameter.
 */
using Pribevel.Cameras.NeoSpectra;
using Pribevel.Imaging;
using Pribevel.Mobile.Core.Helper;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Models;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Store;
using Pribevel.Store.Extensions;
using Pribevel.Utils;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Windows;
using Xamarin.Essentials;

namespace Pribevel.Mobile.Core.ViewModels
{
    public class EnviViewModelParamters
    {
        /// <summary>
        /// Left at Guid.Empty unless the caller sets it.
        /// </summary>
        public Guid ImageId { get; set; }
    }
}

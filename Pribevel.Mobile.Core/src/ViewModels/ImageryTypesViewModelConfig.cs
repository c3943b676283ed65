/*
 * Holds three identifiers, for a dataset, a current imagery type and a current image type, as a
 * plain settable data object.
 */
using System;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Models;
using Pribevel.Mobile.Core.Profiles;
using Pribevel.Mobile.Core.Services;
using Pribevel.Profiles;
using Pribevel.Utils;
using Pribevel.Utils.IO;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.ViewModels
{
    public class ImageryTypesViewModelConfig
    {
        /// <summary>
        /// Each Guid property stays Guid.Empty until it is set.
        /// </summary>
        public Guid DatasetId { get; set; }
        public Guid CurrentImageryTypeId { get; set; }
        public Guid CurrentImageTypeId { get; set; }
    }
}

/*
 * Carries the id of one image as a navigation parameter.
 */
using System;

namespace Pribevel.Mobile.Core.ViewModels
{
    public class ImageViewModelParamters
    {
        public Guid ImageId { get; set; }
    }
}

/*
 * Carries a ruler length and an image's pixel width and height as plain settable doubles. Nothing
 * here validates them, and unset values stay 0.
 */
using Pribevel.Mobile.Core.Helper;
using Pribevel.Mobile.Core.Messaging;
using Pribevel.Mobile.Core.Services;
using Pribevel.Mobile.Core.Util;
using Pribevel.Mobile.Core.ViewModels;
using Pribevel.Utils;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using SkiaSharp;

namespace Pribevel.Mobile.Core.ViewModels
{
	public class ImageMenuScaleViewModelConfig
	{
		public double   RulerLength { get; set; }
		public double   ImagePixelWidth { get; set; }
		public double   ImagePixelHeight { get; set; }
	}
}

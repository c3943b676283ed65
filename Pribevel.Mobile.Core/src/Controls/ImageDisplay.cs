/*
 * Shows an image source as either a picture or a spectrum plot, depending on the MIME type its
 * loaded data reports. Setting ImgSource clears the view, loads the data asynchronously and then
 * builds the content. Bitmap types go to an SfImage. ENVI data is turned into an OxyPlot line
 * chart by MakePlotModel, which buffers the whole data stream with ReadToEnd. After each await,
 * the loader compares ImgSource with the source it started from, so a newer assignment is not
 * overwritten by an older load.
 */
using Pribevel.Imaging;
using Microsoft.AppCenter.Crashes;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using System;
using Xamarin.Forms;
using System.IO;
using Pribevel.Mobile.Core.Helper;
using System.Threading.Tasks;
using Pribevel.Utils.IO;
using Newtonsoft.Json;

namespace Pribevel.Mobile.Core.Controls
{
    public class ImageDisplay : ContentView
    {
        public static readonly BindableProperty ImgSourceProperty = BindableProperty.Create(
       propertyName: "ImgSource",
       returnType: typeof(ImageSource),
       declaringType: typeof(ImageDisplay),
       defaultValue: null,
       defaultBindingMode: BindingMode.OneWay,
       validateValue: null,
       propertyChanged: ImgSourceChanged);

        /// <summary>
        /// Bindings and styles set the value through SetValue and skip the CLR setter, so this
        /// callback is the path that starts a refresh in those cases.
        /// </summary>
        private static void ImgSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                (bindable as ImageDisplay)?.ImageSourceChanged();
            }
            catch (Exception)
            {
            }
        }

        public ImageDisplay() { }

        public ImageSource ImgSource
        {
            get { return (ImageSource)GetValue(ImgSourceProperty); }
            set
            {
                SetValue(ImgSourceProperty, value);
                ImageSourceChanged();
            }
        }

        private async Task ImageSourceChanged()
        {
            // Clearing first means nothing is shown while loading, and nothing at all for sources
            // or MIME types that are not handled below.
            Content = null;
            if(ImgSource != null)
            {
                // Only StoreDatabaseImageSource is rendered, because the MIME type comes from its
                // loaded data; any other ImageSource leaves Content empty.
                if(ImgSource is StoreDatabaseImageSource iSource)
                {
                    var mb = await iSource.GetImage();
                    // If ImgSource was replaced during the await, this load is stale and must not
                    // set Content.
                    if (!ReferenceEquals(ImgSource, iSource))
                    {
                        return;
                    }
                    // string.Equals is ordinal and case-sensitive here, so "IMAGE/JPEG" would
                    // match neither branch and leave the view empty.
                    if(mb.MimeType.Equals("image/jpeg") || mb.MimeType.Equals("image/bmp") ||
                       mb.MimeType.Equals("image/png") || mb.MimeType.Equals("image/tiff") ||
                       mb.MimeType.Equals("image/cr2"))
                    {
                        var image = new SfImage();
                        image.Source = ImgSource;
                        // Takes the shared style from the application resources under the key
                        // "image"; the cast yields null if that entry is not a Style.
                        image.Style = Application.Current.Resources["image"] as Style;
                        Content = image;
                    } else if (mb.MimeType.Equals("image/envi"))
                    {
                       var model = await MakePlotModel(mb);
                       // The plot build awaits again, so staleness is checked a second time before
                       // Content is replaced.
                       if (!ReferenceEquals(ImgSource, iSource))
                       {
                           return;
                       }

                       
                        // MakePlotModel returns null on any failure, in which case the PlotView is
                        // shown with no model.
                        var plot = new OxyPlot.Xamarin.Forms.PlotView()
                        {
                            Model = model,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            
                        };
                        
                        
                        Content = plot;
                        
                    }
                }

            }
        }

        /// <summary>
        /// Returns every byte of the stream from its start, growing a buffer by doubling, and
        /// restores the original position afterwards. For non-seekable streams it reads from the
        /// current position and cannot rewind.
        /// </summary>
        public static byte[] ReadToEnd(System.IO.Stream stream)
        {
            long originalPosition = 0;

            if (stream.CanSeek)
            {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                // Each Read fills only the free tail of the buffer, so short reads just loop until
                // Read returns 0.
                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // A full buffer does not prove the stream has ended, so one byte is probed.
                    // For a 5000-byte stream, the buffer fills at 4096, the probe succeeds, the
                    // buffer grows to 8192 holding 4097 bytes, and later reads bring the total to
                    // 5000.
                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }

                }

                byte[] buffer = readBuffer;
                // A buffer that is exactly full, as with a 4096-byte stream, is returned without
                // copying. Otherwise it is trimmed, and an empty stream gives a zero-length array.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }

        /// <summary>
        /// Plots one value per ENVI wavelength, with wavelength on the x axis, and returns null if
        /// any step outside the per-point reads throws.
        /// </summary>
        public static async Task<PlotModel> MakePlotModel(IMultibandImage multiband)
        {
            try
            {
                LineSeries values = new LineSeries()
                {
                    XAxisKey = "xAxis",
                    YAxisKey = "yAxis"
                    
                };

                // Metadata values may arrive already typed or as other objects whose text is
                // parsed, so both forms are accepted for data type and byte order.
                int type = multiband.MetaData["ENVI"]["data type"] is int ? (int)multiband.MetaData["ENVI"]["data type"] : int.Parse(multiband.MetaData["ENVI"]["data type"].ToString());
                int endian = multiband.MetaData["ENVI"]["byte order"] is int ? (int)multiband.MetaData["ENVI"]["byte order"] : int.Parse(multiband.MetaData["ENVI"]["byte order"].ToString());

                double[] wavelengths;
                if(multiband.MetaData["ENVI"]["wavelength"] is double[])
                {
                    wavelengths = multiband.MetaData["ENVI"]["wavelength"] as double[];
                }
                else
                {
                    // A wavelength list that is not already a double[] is taken to be JSON array
                    // text, for example "[450.5, 460.0]".
                    wavelengths = JsonConvert.DeserializeObject<double[]>(multiband.MetaData["ENVI"]["wavelength"].ToString());
                }

                using (var stream = await multiband.GetFullStreamAsync())
                {
                    // The data is copied fully into memory so the reader works on a seekable
                    // stream with a known Length.
                    using (var msStream = new MemoryStream(ReadToEnd(stream)))
                    {
                        BinaryReader msReader = new BinaryReader(msStream);
                        for (int i = 0; i < wavelengths.Length; i++)
                        {


                            // Data shorter than the wavelength list ends the plot early instead of
                            // throwing at end of stream.
                            if (msReader.BaseStream.Position == msReader.BaseStream.Length)
                            {
                                break;
                            }

                            try
                            {
                                // The endian flag is true only when byte order is 1. A value that
                                // fails to read is left out and the loop moves on to the next
                                // wavelength.
                                var val = msReader.ReadDoublesFromEnvi(type, endian == 1);
                                values.Points.Add(new DataPoint(wavelengths[i], val));
                            }
                            catch (Exception)
                            {
                            }

                        }
                    }
                }

                var model = new PlotModel();
                model.Series.Add(values);
                // Both axes use the keys that the series refers to, have panning and zooming
                // turned off, and are drawn in white.
                model.Axes.Add(new LinearAxis()
                {
                    Key = "xAxis",
                    Position = AxisPosition.Bottom,
                    Title = "Wavelength",
                    IsPanEnabled = false,
                    IsZoomEnabled = false,
                    AxislineColor = OxyColor.FromRgb(255, 255, 255),
                    TextColor = OxyColor.FromRgb(255, 255, 255),
                    TitleColor = OxyColor.FromRgb(255, 255, 255),
                    ExtraGridlineColor = OxyColor.FromRgb(255, 255, 255),
                    TicklineColor = OxyColor.FromRgb(255, 255, 255),
                    MajorGridlineColor = OxyColor.FromRgb(255, 255, 255),
                    MinorGridlineColor = OxyColor.FromRgb(255, 255, 255),
                    MinorTicklineColor = OxyColor.FromRgb(255, 255, 255)


                }) ;
                model.Axes.Add(new LinearAxis()
                {
                    Key = "yAxis",
                    Position = AxisPosition.Left,
                    Title = "Absorbance",
                    IsPanEnabled = false,
                    IsZoomEnabled = false,
                    AxislineColor = OxyColor.FromRgb(255, 255, 255),
                    TextColor = OxyColor.FromRgb(255, 255, 255),
                    TitleColor = OxyColor.FromRgb(255, 255, 255),
                    ExtraGridlineColor = OxyColor.FromRgb(255, 255, 255),
                    TicklineColor = OxyColor.FromRgb(255, 255, 255),
                    MajorGridlineColor = OxyColor.FromRgb(255, 255, 255),
                    MinorGridlineColor = OxyColor.FromRgb(255, 255, 255),
                    MinorTicklineColor = OxyColor.FromRgb(255, 255, 255)
                });



                return model;
            }
            catch (Exception)
            {
                
                return null;
            }
        }
    }

    
}

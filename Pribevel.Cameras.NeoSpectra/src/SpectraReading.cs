namespace Pribevel.Cameras.NeoSpectra
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Pribevel.Cameras;
    using Pribevel.Imaging;

    public class SpectraReading
    {
        /// <summary>
        /// Arbitrary y unit Reflectance (%R) Available
        /// </summary>
        /// <value>The raw.</value>
        public double[] YReading { get; private set; }

        /// <summary>
        /// Arbitrary x unit (nM) Available
        /// </summary>
        /// <value>The wavelength.</value>
        public double[] XReading { get; private set; }

        public NSPacketResponse ResponsePacket { get; set; }

        /// <summary>
        /// When IsNM is true the x values are converted with SwitchNM_CM and stored in the other
        /// unit.
        /// </summary>
        public SpectraReading(double[] yReading, double[] xReading, bool IsNM = true)
        {
            this.YReading = yReading;
            if (IsNM)
            {
                this.XReading = SwitchNM_CM(xReading);
            }
            else
            {
                this.XReading = xReading;
            }
        }

        public string ToString()
        {
            return "dbReading{" + "yReading=" + string.Join(",", YReading)
                            + ", xReading=" + string.Join(",", XReading)
                            + "}";
        }

        /// <summary>
        /// Gets the ENVI header info.
        /// https://www.harrisgeospatial.com/docs/ENVI_Header_Format.html
        /// Values are calculated based on the data provided
        /// </summary>
        /// <returns>The metadata.</returns>
        public Dictionary<string, Dictionary<string, object>> GetMetadata() => new Dictionary<string, Dictionary<string, object>> {
            {
                "ENVI",  new Dictionary<string, object>() {
                    { "samples" , 1                     },
                    { "bands" , XReading.Length         },
                    { "lines" , 1                       },
                    { "byte order" , 0                  },
                    { "data type", 5                    },
                    { "file type", "ENVI Standard"      },
                    { "header offset", 0                },
                    { "interleave", "BIP"               },
                    { "wavelength units", "nm"          },
                    { "wavelength", XReading            },

                }
            }
        };

        /// <summary>
        /// Converts the reading to a ENVI file format
        /// Since its a spectral signature there are no ROWS or COLS
        /// Only bands
        /// </summary>
        /// <returns>The header.</returns>
        public string ENVIHeader()
        {
            var envi = "ENVI\nsamples = 1"
                   + "\nbands = " + XReading.Length.ToString()
                   + "\nlines = 1"
                   + "\nbyte order = 0"
                   + "\ndata type = 5"
                   + "\nfile type = ENVI Standard"
                   + "\nheader offset = 0"
                   + "\ninterleave =  BIP"//or BSQ or BIL - we use BIP
                   + "\nwavelength units = nm"
                   + "\nwavelength = { " + string.Join(", ", XReading) + "}";

            return envi;
        }

        /// <summary>
        /// Converts between nm and cm-1 in either direction, since 1E7 / x is its own inverse; for
        /// example 1000 nm gives 10000 cm-1. A zero entry gives infinity.
        /// </summary>
        public static double[] SwitchNM_CM(double[] data)
        {
            var _data = new double[data.Length];

            for (var i = 0; i < _data.Length; i++)
            {
                _data[i] = (double)(1E7) / data[i];
            }
            return _data;
        }

        /// <summary>
        /// Absorbance is -log10 of reflectance taken as a fraction: 0.1 gives 1 and 1 gives 0. Zero
        /// gives infinity and negatives give NaN.
        /// </summary>
        public static double[] ConvertRefltoAbs(double[] data)
        {
            var _data = new double[data.Length];

            for (int i = 0; i < _data.Length; i++)
            {
                _data[i] = -Math.Log10(data[i]);
            }
            return _data;
        }

        /// <summary>
        /// Inverse of ConvertRefltoAbs: an absorbance of 2 gives 0.01.
        /// </summary>
        public static double[] ConvertAbstoRefl(double[] data)
        {
            var _data = new double[data.Length];

            for (int i = 0; i < _data.Length; i++)
            {
                _data[i] = Math.Pow(10, -data[i]);
            }
            return _data;
        }

        /// <summary>
        /// Gets the payload by converting the y reading into one byte array
        /// </summary>
        /// <returns>The data byte array.</returns>
        /// <param name="getAbs">Whether to convert the reflectance to absorbance first.</param>
        public byte[] GetBinary(bool getAbs = false)
        {
            if (getAbs)
            {
                return ConvertRefltoAbs(YReading).SelectMany(value => BitConverter.GetBytes(value)).ToArray();
            }
            else
            {
                return YReading.SelectMany(value => BitConverter.GetBytes(value)).ToArray();
            }
        }
    }
}

namespace Pribevel.Cameras.Multiview
{
    using System;
    using Pribevel.Cameras.NeoSpectra;

    /// <summary>
    /// Sample readings for the simulated scanner: 257 points over 1350 to 2550 nm, given as
    /// wavenumbers (cm-1) like the device sends them, with a reflectance whose level and water-band
    /// depth at 1940 nm are drawn at random for each reading.
    /// </summary>
    public static class NSSamples
    {
        static readonly Random random = new Random();

        public static SpectraReading GetRandomReading()
        {
            const int points = 257;
            var wavenumbers = new double[points];
            var reflectance = new double[points];
            double level = 0.3 + 0.5 * random.NextDouble();
            double depth = 0.2 * random.NextDouble();

            for (int i = 0; i < points; i++)
            {
                double wavelength = 1350 + 1200.0 * i / (points - 1);
                wavenumbers[i] = 1E7 / wavelength;
                reflectance[i] = level - depth * Math.Exp(-Math.Pow((wavelength - 1940) / 60, 2));
            }

            return new SpectraReading(reflectance, wavenumbers, true);
        }
    }
}

namespace Pribevel.Imaging
{
    /// <summary>
    /// Logical sensor slot a capture is taken from; Unknown when no slot matches.
    /// </summary>
    public enum SensorSources
    {
        Unknown,
        RGB1,
        RGB2,
        RGB3,
        DepthField1,
        Spectral,
        CoreTray
    }
}

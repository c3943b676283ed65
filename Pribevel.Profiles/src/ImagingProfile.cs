namespace Pribevel.Profiles
{
    /// <summary>
    /// Base of the old (v1) capture profiles, kept so their stored rows can still be read.
    /// </summary>
    public class ImagingProfile : BaseProfile
    {
    }
}

/*
 * ImagingProfile plus CreateCloudCollections, which defaults to true.
 */
using Pribevel.Profiles;

namespace Pribevel.Mobile.Core.Profiles.Migrations.Models
{
    public class CaptureProfilev1 : ImagingProfile
    {
        public bool CreateCloudCollections { get; set; } = true;
    }
}

/*
 * Picks one image: the imagery by id, then its image type.
 */
using System;

namespace Pribevel.Shared.IO.Client
{
    public class ImageQueryParameters
    {
        public Guid imageryId { get; set; }

        public Guid imageTypeId { get; set; }
    }
}

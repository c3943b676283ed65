/*
 * Local record of a feature type, naming its definition and feature and holding its shape and
 * colour as strings.
 */
using System;

namespace Pribevel.Store.Models
{
    public class LocalFeatureTypeModel
    {
        public Guid Id { get; set; } = Guid.Empty;

        public Guid FeatureTypeId { get; set; } = Guid.Empty;

        public string DefinitionName { get; set; }

        public string FeatureName { get; set; }

        public string Shape { get; set; }

        public string Colour { get; set; }
    }
}

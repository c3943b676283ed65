/*
 * Reads an imagery's box start and end numbers from its attributes under the box-number
 * definition. It returns null instead of throwing when the imagery, its attributes or the value is
 * missing.
 */
using Pribevel.Store.Models;
using Pribevel.Utils;

namespace Pribevel.Store.Extensions
{
    public static class ImageryExtensions
    {
        public static int? BoxStart(this LocalImageryModel imagery)
        {
            if (imagery == null) return null;
            var attributes = imagery.AttributeValues;
            if (attributes == null) return null;

            // A number comes back only if the stored value's text parses as an int, so a stored 12
            // gives 12, while 12.5 or non-numeric text gives null.
            return attributes.GetBoxStart();
        }

        public static int? BoxEnd(this LocalImageryModel imagery)
        {
            if (imagery == null) return null;
            var attributes = imagery.AttributeValues;
            if (attributes == null) return null;

            return attributes.GetBoxEnd();
        }

        public static int? GetBoxStart(this LocalAttributes attributes)
        {
            if (attributes == null) return null;

            return attributes.GetIntAttribute(
                BoxNumberAttributeTypes.BoxDefinitionString,
                BoxNumberAttributeTypes.BoxStartString);

        }

        public static int? GetBoxEnd(this LocalAttributes attributes)
        {
            if (attributes == null) return null;

            return attributes.GetIntAttribute(
                BoxNumberAttributeTypes.BoxDefinitionString,
                BoxNumberAttributeTypes.BoxEndString);
        }
    }
}

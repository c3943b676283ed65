/*
 * Links a named attribute definition to the imagery type it belongs to by Id.
 */
using System;

namespace Pribevel.Store.Models
{
    public class LocalAttributeDefinitionModel
    {
        public Guid Id { get; set; }
        public Guid ImageryTypeId { get; set; }
        public string Name { get; set; }
    }
}

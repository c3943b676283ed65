/*
 * Describes a named attribute under an attribute definition, with its value type taken from
 * AttributeType.ValueType.
 */
using System;
using Pribevel.Shared.IO.Classes;

namespace Pribevel.Store.Models
{
    public class LocalAttributeTypeModel
    {
        public Guid Id { get; set; }
        public Guid AttributeDefinitionId { get; set; }
        public string Name { get; set; }
        public AttributeType.ValueType DataType { get; set; }
    }
}

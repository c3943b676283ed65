/*
 * Local record of a named image type belonging to an imagery type.
 */
using System;

namespace Pribevel.Store.Models
{
    public class LocalImageTypeModel
    {
        public Guid Id { get; set; } = Guid.Empty;

        public Guid ImageryTypeId { get; set; } = Guid.Empty;

        public string Name { get; set; }
    }
}

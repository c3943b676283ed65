using System;

namespace Pribevel.Profiles
{
    /// <summary>
    /// Base of every stored profile; the profile's own properties travel as JSON beside these.
    /// </summary>
    public class BaseProfile : IBaseProfile
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool ReadOnly { get; set; }
        public bool Hidden { get; set; }
    }
}

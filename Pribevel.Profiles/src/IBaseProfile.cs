/*
 * Common identity and visibility flags shared by profile objects, and the type that ProfileSaved
 * reports.
 */
using System;

namespace Pribevel.Profiles
{
    public interface IBaseProfile
    {
        Guid Id { get; set; }
        string Name { get; set; }
        bool ReadOnly { get; set; }
        bool Hidden { get; set; }
    }
}

/*
 * Computes the next ImageryIncrementResult from existing imagery and an interval length,
 * optionally from a given start depth, steered by four flags.
 */
using Pribevel.Store.Models;
using System.Collections.Generic;

namespace Pribevel.Store.Services
{
    public interface IImageryIncrementService
    {        
        bool AllowBoxNumberRange { get; set; }
        bool Increment { get; set; }
        bool UseBoxNumbers { get; set; }
        bool TryAdjacentFirst { get; set; }

        ImageryIncrementResult Next(IEnumerable<LocalImageryModel> imagery, double intervalLength, double? currentStartDepth = null);
    }
}

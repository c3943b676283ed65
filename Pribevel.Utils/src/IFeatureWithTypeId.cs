/*
 * Describes a feature identified by a type Guid and shaped by a settable list of points.
 */
using System;
using System.Collections.Generic;
using Pribevel.Shared.IO.Classes;
using Pribevel.Shared.IO.Interfaces;

namespace Pribevel.Utils
{
	public interface IFeatureWithTypeId
	{
		Guid FeatureTypeId { get; set; }

		List<IPoint> Points { get; set; }
	}
}

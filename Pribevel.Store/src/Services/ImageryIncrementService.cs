/*
 * Computes the depth interval that follows the chosen imagery record, or precedes it when
 * Increment is false, plus optional box numbers. When TryAdjacentFirst is on and a current start
 * depth is given, it looks for the record starting there and shortens intervalLength to fit any
 * gap next to it. If no such record has a gap beside it, the outermost record in the step
 * direction is used. The chosen record's depths and box attributes each go through
 * IncrementHelper.Next.
 */
using System.Linq;
using System.Collections.Generic;

using Pribevel.Utils;
using Pribevel.Utils.Models;
using Pribevel.Utils.Helpers;
using Pribevel.Store.Models;
using Pribevel.Store.Extensions;

namespace Pribevel.Store.Services
{
	public class ImageryIncrementService : IImageryIncrementService
	{
		public bool Increment { get; set; } = true;
		public bool TryAdjacentFirst { get; set; } = true;
		public bool UseBoxNumbers { get; set; } = false;
		public bool AllowBoxNumberRange { get; set; } = false;

		public ImageryIncrementResult Next(IEnumerable<LocalImageryModel> imagery, double intervalLength, double? currentStartDepth = null)
		{
			var result = new ImageryIncrementResult();
			var singleResult = default(LocalImageryModel);
			var startDepth = default(double?);
			var endDepth = default(double?);

			if (TryAdjacentFirst && currentStartDepth.HasValue)
			{
				var sorted = imagery.OrderBy(x => x.StartDepth).ToList();

				for (var i = 0; i < sorted.Count; i++)
				{
					// A match with no gap beside it leaves singleResult null and the loop goes on,
					// so the fallback below may still be used.
					if (sorted[i].StartDepth == currentStartDepth)
					{
						if (Increment)
						{
							var nextIndex = i + 1;

							// Last interval. Cannot apply increment
							if (nextIndex >= sorted.Count)
							{
								singleResult = sorted[i];
								break;
							}

							// Only a strict gap counts; touching or overlapping intervals, or null
							// depths, fail this test.
							if (sorted[i].EndDepth < sorted[nextIndex].StartDepth)
							{
								singleResult = sorted[i];

								// Example: current ends at 10, next starts at 12, intervalLength
								// 5; the gap of 2 is smaller, so intervalLength becomes 2. A
								// length of 0 always takes the whole gap.
								if (intervalLength == 0 || (sorted[nextIndex].StartDepth - sorted[i].EndDepth) < intervalLength)
								{
									intervalLength = sorted[nextIndex].StartDepth.Value - sorted[i].EndDepth.Value;
								}
								break;
							}
						}
						else
						{
							var nextIndex = i - 1;

							// Last interval. Cannot apply increment
							if (nextIndex < 0)
							{
								singleResult = sorted[i];
								break;
							}

							// Mirror of the forward case: the gap lies between the previous end
							// and the current start.
							if (sorted[nextIndex].EndDepth < sorted[i].StartDepth)
							{
								singleResult = sorted[i];

								if (intervalLength == 0 || (sorted[i].StartDepth - sorted[nextIndex].EndDepth) < intervalLength)
								{
									intervalLength = sorted[i].StartDepth.Value - sorted[nextIndex].EndDepth.Value;
								}
								break;
							}
						}
					}
				}
			}

			if (singleResult == null)
			{
				// Increment picks the record with the greatest EndDepth, otherwise the smallest
				// StartDepth; empty imagery gives null and all results stay null.
				singleResult = Increment ? imagery.OrderByDescending(x => x.EndDepth).FirstOrDefault() : imagery.OrderBy(x => x.StartDepth).FirstOrDefault();
			}

			(startDepth, endDepth) = GetNextDepth(singleResult?.StartDepth, singleResult?.EndDepth, intervalLength);

			result.StartDepth = startDepth;
			result.EndDepth = endDepth;

			if (UseBoxNumbers)
			{
				var candidateBoxStart = GetBoxNumber(singleResult, BoxNumberAttributeTypes.BoxStartString);
				var candidateBoxEnd = GetBoxNumber(singleResult, BoxNumberAttributeTypes.BoxEndString);

				// Box numbers come from the same record as the depths and are set only when both
				// attributes are present.
				if (candidateBoxStart.HasValue && candidateBoxEnd.HasValue)
				{
					var nextRange = IncrementHelper.Next(new IncrementOptions<int>(candidateBoxStart.Value, candidateBoxEnd.Value)
					{
						Increment = Increment,
						ApplyOverlap = false,
						IsScalar = !AllowBoxNumberRange,
					});

					result.BoxStart = nextRange.Start;
					result.BoxEnd = nextRange.End;
				}
			}

			return result;
		}

		/// <summary>
		/// Returns null when the record or its attribute values are missing.
		/// </summary>
		private static int? GetBoxNumber(LocalImageryModel imagery, string boxNumberType)
		{
			if (imagery == null)
			{
				return null;
			}

			var attributes = imagery.AttributeValues;

			if (attributes == null)
			{
				return null;
			}

			return attributes.GetIntAttribute(BoxNumberAttributeTypes.BoxDefinitionString, boxNumberType);
		}

		/// <summary>
		/// Both depths must be present, otherwise both results are null; intervalLength may already
		/// be shortened to fit a gap.
		/// </summary>
		private (double? nextStart, double? nextEnd) GetNextDepth(double? lastStartDepth, double? lastEndDepth, double intervalLength)
		{
			if (lastStartDepth.HasValue && lastEndDepth.HasValue)
			{
				var next = IncrementHelper.Next(new IncrementOptions<double>(lastStartDepth.Value, lastEndDepth.Value)
				{
					Increment = Increment,
					RequiredLength = intervalLength,
				});

				return (next.Start, next.End);
			}

			return (null, null);
		}
	}
}

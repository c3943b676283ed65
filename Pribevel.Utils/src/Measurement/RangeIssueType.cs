namespace Pribevel.Utils.Measurement
{
	/// <summary>
	/// Classifies how a target range relates to another range: a gap after or before it, an
	/// overlap, equality or containment.
	/// </summary>
	public enum RangeIssueType
	{
		GapAfter,
		GapBefore,
		Overlap,
		TargetEqualToRange,
		TargetContainedInRange
	}
}

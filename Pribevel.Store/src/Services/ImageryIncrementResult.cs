/*
 * Next depth interval and optional box range; null fields mean nothing was computed.
 */
namespace Pribevel.Store.Services
{
	public class ImageryIncrementResult
	{
		public double? StartDepth { get; set; }
		public double? EndDepth { get; set; }
		public int? BoxStart { get; set; }
		public int? BoxEnd { get; set; }
	}
}

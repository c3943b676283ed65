/*
 * Names where imagery belongs by workspace, dataset, imagery type, image type and collection. It
 * also holds an imagery name, an optional depth range, an optional X, Y, Z position, and Clone for
 * copying.
 */
namespace Pribevel.Utils
{
	public interface INamedImageryTarget
	{
		string WorkspaceTargetName { get; set; }

		string DatasetTargetName { get; set; }

		string ImageryTypeTargetName { get; set; }

		string ImageTypeTargetName { get; set; }

		string CollectionTargetName { get; set; }

		string ImageryName { get; set; }

		double? StartDepth { get; set; }

		double? EndDepth { get; set; }

		double? X { get; set; }

		double? Y { get; set; }

		double? Z { get; set; }

		INamedImageryTarget Clone();
	}
}

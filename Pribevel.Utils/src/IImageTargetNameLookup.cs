/*
 * Resolves workspace, dataset, imagery type, image type and collection Guids to their names
 * asynchronously, with one lookup for each kind of target.
 */
namespace Pribevel.Utils
{
	using System;
	using System.Threading.Tasks;

	public interface IImageTargetNameLookup
	{
		Task<string> GetWorkspaceNameByIdAsync(Guid id);

		Task<string> GetDatasetNameByIdAsync(Guid id);

		Task<string> GetImageryTypeNameByIdAsync(Guid id);

		Task<string> GetImageTypeNameByIdAsync(Guid id);

		Task<string> GetCollectionNameByIdAsync(Guid id);
	}
}

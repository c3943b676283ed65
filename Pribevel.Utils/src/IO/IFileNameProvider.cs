namespace Pribevel.Utils.IO
{
	/// <summary>
	/// Supplies a file name both with and without its extension.
	/// </summary>
	public interface IFileNameProvider
	{
		string FileName { get; }

		string FileNameWithoutExtension { get; }
	}
}

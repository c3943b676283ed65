namespace Pribevel.Utils.Services
{
	using Pribevel.Utils.Caching;

	/// <summary>
	/// A disposable holder that exposes an ICacheClient through its Cache property.
	/// </summary>
	public interface ICacheProvider : System.IDisposable
	{
		ICacheClient Cache { get; }
	}
}

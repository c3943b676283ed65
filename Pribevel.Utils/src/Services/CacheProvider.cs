namespace Pribevel.Utils.Services
{
	using Pribevel.Utils.Caching;

	/// <summary>
	/// Owns one CacheClient over the client provider, and disposes it with itself.
	/// </summary>
	public class CacheProvider : ICacheProvider
	{
		public ICacheClient Cache { get; }

		public CacheProvider(IPribevelClientProvider clientProvider)
		{
			Cache = new CacheClient(clientProvider);
		}

		public void Dispose()
		{
			Cache.Dispose();
		}
	}
}

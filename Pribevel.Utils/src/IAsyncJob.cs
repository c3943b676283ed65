/*
 * Represents a unit of work that runs asynchronously and can be stopped through a cancellation
 * token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Utils
{
    public interface IAsyncJob
    { 
        Task RunAsync(CancellationToken cancellationToken);
	}
}

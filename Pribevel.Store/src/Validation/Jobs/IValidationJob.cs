using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Store.Validation.Jobs
{
    // Interface used by the validation mechanisms.
    public interface IValidationJob
    {
        /// <summary>
        /// Cancellation is passed on each run, and the job reports only a bool.
        /// </summary>
        Task<bool> RunAsync(CancellationToken cancellationToken);
    }
}

/*
 * Single entry point that runs validation with options and a cancellation token, returning a bool.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Store.Validation
{
    //Manages the validation process.
    public interface IValidationManager
    {
        Task<bool> ValidateAsync(ValidationManagerOptions options, CancellationToken cancellationToken);
    }
}

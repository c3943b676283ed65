using System;
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Store.Validation
{
    //Result from IValidator.ValidateAsync
    public interface IValidatorResult
    {
        bool IsValid { get; }
        bool HasError{ get; }
        Exception Exception{ get; }
    }

    //Validator is tasked with validating a single image. To achieve this it must
    //compare the image to another image through different means (local store, cloud)
    public interface IValidator<T> where T : IValidatorResult
    {

        /// <summary>
        /// Because T must be an IValidatorResult, any result exposes IsValid, HasError and
        /// Exception.
        /// </summary>
        Task<T> ValidateAsync(CancellationToken cancellationToken);
    }
}

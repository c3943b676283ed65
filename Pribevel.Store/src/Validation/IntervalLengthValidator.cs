/*
 * Classifies the length of a target depth interval against optional minimum and maximum lengths.
 * The length is the absolute difference of the two depths, so their order doesn't matter. The
 * minimum is checked first, so with min 10 and max 5, a length of 7 fails both and is reported as
 * IsShort. If either depth is missing, or neither bound is given, a default result is returned;
 * its Result is InRange, so it counts as valid.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Pribevel.Utils;

namespace Pribevel.Store.Validation
{
    public class IntervalLengthValidatorOptions
    {
        public double? TargetStartDepth { get; set; }
        public double? TargetEndDepth { get; set; }
        public double? IntervalMinLength { get; set; }
        public double? IntervalMaxLength { get; set; }
    }

    public class IntervalLengthValidatorResult : IValidatorResult
    {
        public enum IntervalLengthResult
        {
            InRange,
            IsLong,
            IsShort,
        }

        /// <summary>
        /// InRange is the enum's first member and so its default value. Any result that never sets
        /// Result, including one built from a caught exception, reports IsValid true.
        /// </summary>
        public bool IsValid => Result == IntervalLengthResult.InRange;

        public bool HasError => Exception != null;

        public Exception Exception { get; set; }

        public double? MaxLength { get; set; }

        public double? MinLength { get; set; }

        public double ActualLength { get; set; }

        public IntervalLengthResult Result { get; set; }
    }
    
    public class IntervalLengthValidator : IValidator<IntervalLengthValidatorResult>
    {
        private readonly IntervalLengthValidatorOptions _options;

        public IntervalLengthValidator(IntervalLengthValidatorOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public Task<IntervalLengthValidatorResult> ValidateAsync(CancellationToken cancellationToken)
        {
            try
            {
                if (_options.TargetStartDepth != null && _options.TargetEndDepth != null)
                {
                    if (_options.IntervalMinLength != null || _options.IntervalMaxLength != null)
                    {
                        var actualLength = GetActualLength();

                        var result = IntervalLengthValidatorResult.IntervalLengthResult.InRange;

                        // Both bounds are exclusive. With min 1.0 and max 3.0, lengths 1.0 and 3.0
                        // are rejected and 2.0 is InRange.
                        if (!MeetsMinimumLengthRequirement(actualLength))
                        {
                            result = IntervalLengthValidatorResult.IntervalLengthResult.IsShort;
                        }
                        else if (!MeetsMaxLengthRequirement(actualLength))
                        {
                            result = IntervalLengthValidatorResult.IntervalLengthResult.IsLong;
                        }
                        
                        // MinLength and MaxLength are copied over as given, so a bound that wasn't
                        // set stays null in the result.
                        return Task.FromResult(new IntervalLengthValidatorResult
                        {
                            Result = result,
                            ActualLength = actualLength,
                            MinLength = _options.IntervalMinLength,
                            MaxLength = _options.IntervalMaxLength,
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                return Task.FromResult(new IntervalLengthValidatorResult
                {
                    Exception = ex
                });
            }

            return Task.FromResult(new IntervalLengthValidatorResult());
        }

        private double GetActualLength()
        {
            // For example, start 12.5 and end 10.0 give a length of 2.5, the same as start 10.0
            // and end 12.5.
            return Math.Abs(_options.TargetEndDepth.Value - _options.TargetStartDepth.Value);
        }

        private bool MeetsMinimumLengthRequirement(double length)
        {
            // A missing bound always passes, so a single given bound decides the outcome on its
            // own.
            if (_options.IntervalMinLength.HasValue)
            {
                return length > _options.IntervalMinLength;
            }
            
            return true;
        }

        private bool MeetsMaxLengthRequirement(double length)
        {
            if (_options.IntervalMaxLength.HasValue)
            {
                return length < _options.IntervalMaxLength;
            }
            
            return true;
        }
    }
}

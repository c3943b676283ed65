/*
 * Checks whether a named collection exists in a given workspace and dataset by running the cache
 * provider's collection search, and reports the answer as a result instead of throwing. The three
 * names are checked as non-blank when the validator is constructed. ValidateAsync then requires an
 * online, signed-in client before DoValidation runs the search. Any exception, including the
 * offline case and cancellation, is caught and returned in the result's Exception with IsValid
 * false.
 */
using Pribevel.Telemetry;
using Pribevel.Utils;
using Pribevel.Utils.Caching;
using Pribevel.Utils.Exceptions;
using Pribevel.Utils.Helpers;
using Pribevel.Utils.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pribevel.Store.Validation
{
    public class CloudCollectionExistsValidatorOptions
    {
        public string WorkspaceName { get; set; }
        public string DatasetName { get; set; }
        public string CollectionName { get; set; }

        /// <summary>
        /// Throws through the Ensure helper when any of the three names is null, empty or
        /// whitespace; the validator constructor calls this, so bad options fail at construction
        /// rather than during validation.
        /// </summary>
        public void ThrowOnMissingProperties()
        {
            Ensure.String.IsNotNullOrWhiteSpace(WorkspaceName, nameof(WorkspaceName));
            Ensure.String.IsNotNullOrWhiteSpace(DatasetName, nameof(DatasetName));
            Ensure.String.IsNotNullOrWhiteSpace(CollectionName, nameof(CollectionName));
        }
    }

    public class CloudCollectionExistsValidatorResult : IValidatorResult
    {
        public string WorkspaceName { get; set; }
        public string DatasetName { get; set; }
        public string CollectionName { get; set; }
        public bool IsValid { get; set; }
        /// <summary>
        /// HasError depends only on Exception, so a result can be invalid without an error when the
        /// collection simply was not found.
        /// </summary>
        public bool HasError => Exception != null;
        public Exception Exception { get; set; }
    }

    public class CloudCollectionExistsValidator : IValidator<CloudCollectionExistsValidatorResult>
    {
        private readonly IPribevelClientProvider _clientProvider;
        private readonly ICacheProvider _cacheProvider;
        private readonly CloudCollectionExistsValidatorOptions _options;

        public CloudCollectionExistsValidator(IPribevelClientProvider clientProvider, ICacheProvider cacheProvider, CloudCollectionExistsValidatorOptions options)
        {
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            options.ThrowOnMissingProperties();
        }

        public async Task<CloudCollectionExistsValidatorResult> ValidateAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Offline or signed-out users get an PribevelOfflineException stored in the result,
                // with IsValid left false.
                if (!await _clientProvider.IsOnlineAndSignedIn(false))
                {
                    throw new PribevelOfflineException();
                }

                return await DoValidation(cancellationToken);
            }
            catch (Exception e)
            {
                // The names are copied from the options so that a failed result still says which
                // collection it concerns.
                return new CloudCollectionExistsValidatorResult()
                {
                    WorkspaceName = _options.WorkspaceName,
                    DatasetName = _options.DatasetName,
                    CollectionName = _options.CollectionName,
                    Exception = e
                };
            }
        }

        private async Task<CloudCollectionExistsValidatorResult> DoValidation(CancellationToken cancellationToken)
        {
            var results = await _cacheProvider.Cache.SearchForCollections(new CollectionCacheQuery()
            {
                WorkspaceName = _options.WorkspaceName,
                DatasetName = _options.DatasetName,
                Name = _options.CollectionName
            },
            cancellationToken);

            // Valid when the search yields at least one match; several matches count the same as
            // one, and no match gives IsValid false with no Exception.
            return new CloudCollectionExistsValidatorResult()
            {
                WorkspaceName = _options.WorkspaceName,
                DatasetName = _options.DatasetName,
                CollectionName = _options.CollectionName,
                IsValid = results.FirstOrDefault() != null
            };
        }

        private void LogEvent(string name)
        {
            var properties = new Dictionary<string, string>()
            {
                { "Validator", nameof(CloudCollectionExistsValidator) },
                { "Workspace", _options.WorkspaceName },
                { "Dataset", _options.DatasetName },
                { "Collection", _options.CollectionName }
            };
            // The null-conditional call means no event is sent when no logger instance exists.
            TelemetryLogger.Instance?.LogEvent(name, properties);
        }
    }
}

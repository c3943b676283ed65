/*
 * Builds a parameterised SQL query for local images and their imagery, with filter clauses that
 * are added only on request. Call AddDbImageModelSelectParams or Append first, then the Add…Query
 * methods, then read GetQueryString and GetQueryParameters. Every "?" placeholder is added
 * together with its value, so the parameter array keeps the same order as the placeholders in the
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Pribevel.Store.DB
{
    using Newtonsoft.Json;

    public class QueryBuilder
    {
        readonly StringBuilder _queryBuilder;
        /// <summary>
        /// Set once the first condition is written, so that later conditions join with AND instead
        /// of starting a second WHERE.
        /// </summary>
        bool whereQueryAdded;
        readonly ICollection<object> _queryParams;

        public QueryBuilder()
        {
            _queryBuilder = new StringBuilder();
            _queryParams = new List<object>();
            whereQueryAdded = false;
        }

        public void Append(string value)
        {
            _queryBuilder.Append(value);
        }

        /// <summary>
        /// Writes the SELECT list unconditionally; pass false to supply your own FROM clause
        /// through Append.
        /// </summary>
        public void AddDbImageModelSelectParams(bool includDefaultFromStatement = true)
        {
            _queryBuilder.Append("SELECT I.Id AS [ImageId], I.ImageryId, IM.WorkspaceId, IM.DatasetId, IM.CollectionId, IM.ImageryTypeId, IM.ImageryName, IM.StartDepth, IM.EndDepth, IM.AttributeValues, IM.LabelValues, ");
            _queryBuilder.Append("IM.X, IM.Y, IM.Z, IM.UploadStatus AS ImageryUploadStatus, IM.UploadError AS ImageryUploadError, IM.ImageryDateUtc, ");
            _queryBuilder.Append("I.ImageTypeId, I.Filename, I.ThumbnailFilename, I.MimeType, I.SensorType, I.CaptureTimestampUtc, I.UploadStatus, I.UploadError, I.ParentId, I.MetaDataValues ");

            if (includDefaultFromStatement)
            {
                _queryBuilder.Append("FROM LocalImage AS I INNER JOIN LocalImagery AS IM ON I.ImageryId = IM.Id ");
            }
        }

        /// <summary>
        /// The include delegate is checked before the null test, and a null value adds nothing, so
        /// an unset filter leaves the query unchanged.
        /// </summary>
        public void AddAndEqualsQuery(Func<bool> include, string field, object queryParam)
        {
            if (include() && queryParam != null)
            {
                _queryBuilder.Append(!whereQueryAdded
                                   ? " WHERE "
                                   : " AND ");

                _queryBuilder.Append($"{field} = ?");

                _queryParams.Add(queryParam);

                whereQueryAdded = true;
            }
        }

        /// <summary>
        /// A null or empty set is skipped entirely, because "IN ()" would not be valid SQL.
        /// </summary>
        public void AddAndInQuery(Func<bool> include, string field, IEnumerable<string> values)
        {
            if (include() && values != null && values.Any())
            {
                _queryBuilder.Append(!whereQueryAdded
                                   ? " WHERE "
                                   : " AND ");

                // The values are copied into a list so they are enumerated only once for both the
                // placeholders and the parameters.
                var valueList = values.ToList();

                // For values ["a","b"] this writes "field IN (?,?)" and then adds "a" and "b" to
                // the parameter list in that order.
                _queryBuilder.Append($"{field} IN ({string.Join(",", valueList.Select(x => "?"))})");

                foreach (var value in valueList)
                {
                    _queryParams.Add(value);
                }

                whereQueryAdded = true;
            }
        }

        public string GetQueryString() => _queryBuilder.ToString();

        public object[] GetQueryParameters() => _queryParams.ToArray();
    }
}

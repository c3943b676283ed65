// Stand-in for the Pribevel cloud server's storage: the seed (accounts, the user context tree,
// survey stations, profiles) and what clients send (collections, imagery, images, attributes).
// Image bytes are files under the data folder; the rest is kept in state.json beside them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace PribevelCloud
{
    public class CloudStore
    {
        private readonly object _gate = new object();
        private readonly string _dataFolder;
        private readonly string _statePath;
        private readonly Dictionary<string, Account> _sessions = new Dictionary<string, Account>();
        private readonly State _state;

        public Seed Seed { get; }

        public CloudStore(string seedPath, string dataFolder)
        {
            Seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), JsonSerializerOptions.Web);
            _dataFolder = dataFolder;
            Directory.CreateDirectory(Path.Combine(_dataFolder, "images"));
            _statePath = Path.Combine(_dataFolder, "state.json");
            _state = File.Exists(_statePath)
                ? JsonSerializer.Deserialize<State>(File.ReadAllText(_statePath), JsonSerializerOptions.Web)
                : new State();
        }

        public (string, Account) SignIn(string userName, string password)
        {
            var account = Seed.Accounts.FirstOrDefault(a => string.Equals(a.UserName, userName, StringComparison.OrdinalIgnoreCase) && a.Password == password);
            if (account == null)
            {
                return (null, null);
            }

            var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
            lock (_gate)
            {
                _sessions[token] = account;
            }
            return (token, account);
        }

        public void SignOut(string token)
        {
            lock (_gate)
            {
                _sessions.Remove(token);
            }
        }

        public Account AccountOf(string token)
        {
            lock (_gate)
            {
                return _sessions.TryGetValue(token, out var account) ? account : null;
            }
        }

        /// <summary>
        /// Names compare ignoring case. The second value names the level that was not found.
        /// </summary>
        public (SeedDataset, string) FindDataset(string workspaceName, string datasetName)
        {
            var workspace = Seed.Workspaces.FirstOrDefault(w => SameName(w.Name, workspaceName));
            if (workspace == null)
            {
                return (null, "NoWorkspaceFound");
            }
            var dataset = workspace.Datasets.FirstOrDefault(d => SameName(d.Name, datasetName));
            return dataset == null ? (null, "NoDatasetFound") : (dataset, null);
        }

        /// <summary>
        /// match "like" takes * as any run of characters; otherwise the name must be equal. A
        /// missing name gives every collection of the dataset.
        /// </summary>
        public List<StoredCollection> SearchCollections(SeedDataset dataset, string name, string match)
        {
            Func<string, bool> matches = string.IsNullOrEmpty(name)
                ? _ => true
                : match == "like"
                    ? n => Regex.IsMatch(n, "^" + Regex.Escape(name).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase)
                    : n => SameName(n, name);

            lock (_gate)
            {
                return _state.Collections.Where(c => c.DatasetId == dataset.Id && matches(c.Name)).ToList();
            }
        }

        /// <summary>
        /// Gives the existing collection of that name, or a new one.
        /// </summary>
        public StoredCollection AddCollection(SeedDataset dataset, string name)
        {
            lock (_gate)
            {
                var collection = _state.Collections.FirstOrDefault(c => c.DatasetId == dataset.Id && SameName(c.Name, name));
                if (collection == null)
                {
                    collection = new StoredCollection { Id = Guid.NewGuid(), DatasetId = dataset.Id, Name = name };
                    _state.Collections.Add(collection);
                    Save();
                }
                return collection;
            }
        }

        /// <summary>
        /// Workspace and dataset must exist, and the imagery type when named. A missing collection
        /// or imagery type name does not filter, nor does a missing name, depth or coordinate.
        /// </summary>
        public (List<StoredImagery>, string) SearchImagery(ImageryQuery query)
        {
            var (dataset, error) = FindDataset(query.WorkspaceName, query.DatasetName);
            if (dataset == null)
            {
                return (null, error);
            }
            SeedImageryType imageryType = null;
            if (!string.IsNullOrEmpty(query.ImageryTypeName))
            {
                imageryType = dataset.ImageryTypes.FirstOrDefault(t => SameName(t.Name, query.ImageryTypeName));
                if (imageryType == null)
                {
                    return (null, "NoImageryTypeFound");
                }
            }

            lock (_gate)
            {
                var collectionIds = _state.Collections
                    .Where(c => c.DatasetId == dataset.Id && (string.IsNullOrEmpty(query.CollectionName) || SameName(c.Name, query.CollectionName)))
                    .Select(c => c.Id)
                    .ToHashSet();

                return (_state.Imagery.Where(i => collectionIds.Contains(i.CollectionId)
                    && (imageryType == null || i.ImageryTypeId == imageryType.Id)
                    && (query.Name == null || SameName(i.Name, query.Name))
                    && (query.StartDepth == null || i.StartDepth == query.StartDepth)
                    && (query.EndDepth == null || i.EndDepth == query.EndDepth)
                    && (query.X == null || i.X == query.X)
                    && (query.Y == null || i.Y == query.Y)
                    && (query.Z == null || i.Z == query.Z)).ToList(), null);
            }
        }

        /// <summary>
        /// With an id, updates that imagery; with keys, updates the imagery that has exactly those
        /// keys or creates it. Features and attribute values are replaced by the ones sent.
        /// </summary>
        public (StoredImagery, string) UpdateImagery(ImageryUpdate update)
        {
            lock (_gate)
            {
                StoredImagery imagery;
                if (update.Id.HasValue)
                {
                    imagery = _state.Imagery.FirstOrDefault(i => i.Id == update.Id.Value);
                    if (imagery == null)
                    {
                        return (null, "NoImageryFound");
                    }
                    imagery.Name = update.Name;
                    imagery.StartDepth = update.StartDepth;
                    imagery.EndDepth = update.EndDepth;
                    imagery.X = update.X;
                    imagery.Y = update.Y;
                    imagery.Z = update.Z;
                }
                else
                {
                    var keys = update.Keys ?? new ImageryQuery();
                    string error;
                    (imagery, error) = FindOrCreateImagery(keys.WorkspaceName, keys.DatasetName, keys.CollectionName, keys.ImageryTypeName,
                        i => i.Name == keys.Name && i.StartDepth == keys.StartDepth && i.EndDepth == keys.EndDepth && i.X == keys.X && i.Y == keys.Y && i.Z == keys.Z,
                        () => new StoredImagery { Name = keys.Name, StartDepth = keys.StartDepth, EndDepth = keys.EndDepth, X = keys.X, Y = keys.Y, Z = keys.Z });
                    if (imagery == null)
                    {
                        return (null, error);
                    }
                }

                imagery.Features = update.FeatureDefinitions;
                imagery.Attributes = (update.AttributeDefinitions ?? new List<AttributeValues>())
                    .ToDictionary(a => a.Name, a => a.AttributeValuesOf ?? new JsonObject());
                Save();
                return (imagery, null);
            }
        }

        /// <summary>
        /// Stores the bytes as the image of that image type in the imagery named by the upload,
        /// creating the imagery when missing and replacing an earlier image of the same type.
        /// </summary>
        public async Task<(StoredImage, string)> AddImage(ImageUpload upload, string contentType, Stream data)
        {
            var bytes = new MemoryStream();
            await data.CopyToAsync(bytes);

            lock (_gate)
            {
                var (imagery, error) = FindOrCreateImagery(upload.WorkspaceName, upload.DatasetName, upload.CollectionName, upload.ImageryTypeName,
                    i => SameName(i.Name, upload.Name) && i.StartDepth == upload.StartDepth && i.EndDepth == upload.EndDepth,
                    () => new StoredImagery { Name = upload.Name, StartDepth = upload.StartDepth, EndDepth = upload.EndDepth });
                if (imagery == null)
                {
                    return (null, error);
                }
                var imageryType = FindDataset(upload.WorkspaceName, upload.DatasetName).Item1.ImageryTypes.First(t => t.Id == imagery.ImageryTypeId);
                var imageType = imageryType.ImageTypes.FirstOrDefault(t => SameName(t.Name, upload.ImageTypeName));
                if (imageType == null)
                {
                    return (null, "NoImageTypeFound");
                }

                foreach (var old in _state.Images.Where(i => i.ImageryId == imagery.Id && i.ImageTypeId == imageType.Id).ToList())
                {
                    _state.Images.Remove(old);
                    File.Delete(ImagePath(old.Id));
                }

                var image = new StoredImage
                {
                    Id = Guid.NewGuid(),
                    ImageryId = imagery.Id,
                    ImageTypeId = imageType.Id,
                    MimeType = upload.MimeType ?? contentType,
                    FileName = Path.GetFileName(upload.ImageFileName),
                    FileSize = bytes.Length,
                    Checksum = Convert.ToBase64String(MD5.HashData(bytes.ToArray()))
                };
                File.WriteAllBytes(ImagePath(image.Id), bytes.ToArray());
                _state.Images.Add(image);
                Save();
                return (image, null);
            }
        }

        public bool SetImageAttributes(Guid imageId, string group, JsonNode attributes)
        {
            lock (_gate)
            {
                var image = _state.Images.FirstOrDefault(i => i.Id == imageId);
                if (image == null)
                {
                    return false;
                }
                image.Attributes[group] = attributes;
                Save();
                return true;
            }
        }

        public StoredImage FindImage(Guid imageId)
        {
            lock (_gate)
            {
                return _state.Images.FirstOrDefault(i => i.Id == imageId);
            }
        }

        public StoredImage FindImage(Guid imageryId, Guid imageTypeId)
        {
            lock (_gate)
            {
                return _state.Images.FirstOrDefault(i => i.ImageryId == imageryId && i.ImageTypeId == imageTypeId);
            }
        }

        public string ImagePath(Guid imageId) => Path.Combine(_dataFolder, "images", imageId.ToString("N"));

        /// <summary>
        /// The imagery as the client reads it, with its images and attribute values.
        /// </summary>
        public object ToReply(StoredImagery imagery)
        {
            lock (_gate)
            {
                return new
                {
                    id = imagery.Id,
                    collectionId = imagery.CollectionId,
                    imageryTypeId = imagery.ImageryTypeId,
                    name = imagery.Name,
                    startDepth = imagery.StartDepth,
                    endDepth = imagery.EndDepth,
                    x = imagery.X,
                    y = imagery.Y,
                    z = imagery.Z,
                    images = _state.Images.Where(i => i.ImageryId == imagery.Id)
                        .Select(i => new { imageTypeId = i.ImageTypeId, mimeType = i.MimeType, checksum = i.Checksum }).ToList(),
                    attributeDefinitions = imagery.Attributes.Select(a => new { name = a.Key, attributes = a.Value }).ToList()
                };
            }
        }

        public async Task SaveSupportPackage(string message, IFormFile file)
        {
            var folder = Path.Combine(_dataFolder, "support");
            Directory.CreateDirectory(folder);
            var name = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff");
            await File.WriteAllTextAsync(Path.Combine(folder, name + ".txt"), message ?? string.Empty);
            if (file != null)
            {
                using var target = File.Create(Path.Combine(folder, name + "-" + Path.GetFileName(file.FileName)));
                await file.CopyToAsync(target);
            }
        }

        /// <summary>
        /// Called inside the lock. The collection must exist; the imagery type must be in the
        /// dataset.
        /// </summary>
        private (StoredImagery, string) FindOrCreateImagery(string workspaceName, string datasetName, string collectionName, string imageryTypeName,
            Func<StoredImagery, bool> sameKeys, Func<StoredImagery> create)
        {
            var (dataset, error) = FindDataset(workspaceName, datasetName);
            if (dataset == null)
            {
                return (null, error);
            }
            var collection = _state.Collections.FirstOrDefault(c => c.DatasetId == dataset.Id && SameName(c.Name, collectionName));
            if (collection == null)
            {
                return (null, "NoCollectionFound");
            }
            var imageryType = dataset.ImageryTypes.FirstOrDefault(t => SameName(t.Name, imageryTypeName));
            if (imageryType == null)
            {
                return (null, "NoImageryTypeFound");
            }

            var imagery = _state.Imagery.FirstOrDefault(i => i.CollectionId == collection.Id && i.ImageryTypeId == imageryType.Id && sameKeys(i));
            if (imagery == null)
            {
                imagery = create();
                imagery.Id = Guid.NewGuid();
                imagery.CollectionId = collection.Id;
                imagery.ImageryTypeId = imageryType.Id;
                _state.Imagery.Add(imagery);
            }
            return (imagery, null);
        }

        private void Save()
        {
            File.WriteAllText(_statePath, JsonSerializer.Serialize(_state, JsonSerializerOptions.Web));
        }

        private static bool SameName(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    public class Seed
    {
        public List<Account> Accounts { get; set; } = new List<Account>();
        public List<SeedWorkspace> Workspaces { get; set; } = new List<SeedWorkspace>();
        public List<SeedSurveyStation> SurveyStations { get; set; } = new List<SeedSurveyStation>();
        public List<SeedProfile> Profiles { get; set; } = new List<SeedProfile>();
    }

    public class Account
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public Guid UserId { get; set; }
    }

    public class SeedWorkspace
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool Readonly { get; set; }
        public List<SeedDataset> Datasets { get; set; } = new List<SeedDataset>();
    }

    public class SeedDataset
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<SeedImageryType> ImageryTypes { get; set; } = new List<SeedImageryType>();
    }

    public class SeedImageryType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string GeometryType { get; set; }
        public string ContentType { get; set; }
        public List<SeedImageType> ImageTypes { get; set; } = new List<SeedImageType>();
        public List<SeedAttributeDefinition> AttributeDefinitions { get; set; } = new List<SeedAttributeDefinition>();
    }

    public class SeedImageType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class SeedAttributeDefinition
    {
        public string Name { get; set; }
        public List<SeedAttributeType> AttributeTypes { get; set; } = new List<SeedAttributeType>();
    }

    public class SeedAttributeType
    {
        public string Name { get; set; }
        public string DataType { get; set; }
    }

    public class SeedSurveyStation
    {
        public string Workspace { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class SeedProfile
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public JsonObject Definition { get; set; }
    }

    public class State
    {
        public List<StoredCollection> Collections { get; set; } = new List<StoredCollection>();
        public List<StoredImagery> Imagery { get; set; } = new List<StoredImagery>();
        public List<StoredImage> Images { get; set; } = new List<StoredImage>();
    }

    public class StoredCollection
    {
        public Guid Id { get; set; }
        public Guid DatasetId { get; set; }
        public string Name { get; set; }
    }

    public class StoredImagery
    {
        public Guid Id { get; set; }
        public Guid CollectionId { get; set; }
        public Guid ImageryTypeId { get; set; }
        public string Name { get; set; }
        public double? StartDepth { get; set; }
        public double? EndDepth { get; set; }
        public double? X { get; set; }
        public double? Y { get; set; }
        public double? Z { get; set; }
        public JsonNode Features { get; set; }
        public Dictionary<string, JsonObject> Attributes { get; set; } = new Dictionary<string, JsonObject>();
    }

    public class StoredImage
    {
        public Guid Id { get; set; }
        public Guid ImageryId { get; set; }
        public Guid ImageTypeId { get; set; }
        public string MimeType { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string Checksum { get; set; }
        public Dictionary<string, JsonNode> Attributes { get; set; } = new Dictionary<string, JsonNode>();
    }

    public record SignInRequest(string UserName, string Password, string Product, string Version);

    public record CollectionQuery(string WorkspaceName, string DatasetName, string Name, string Match);

    public record CollectionUpdate(string WorkspaceName, string DatasetName, string Name);

    public record SurveyStationQuery(string WorkspaceName, string Category);

    /// <summary>
    /// Also the keys of an imagery update.
    /// </summary>
    public class ImageryQuery
    {
        public string WorkspaceName { get; set; }
        public string DatasetName { get; set; }
        public string CollectionName { get; set; }
        public string ImageryTypeName { get; set; }
        public string Name { get; set; }
        public double? StartDepth { get; set; }
        public double? EndDepth { get; set; }
        public double? X { get; set; }
        public double? Y { get; set; }
        public double? Z { get; set; }
    }

    public class ImageryUpdate
    {
        public ImageryQuery Keys { get; set; }
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public double? StartDepth { get; set; }
        public double? EndDepth { get; set; }
        public double? X { get; set; }
        public double? Y { get; set; }
        public double? Z { get; set; }
        public JsonNode FeatureDefinitions { get; set; }
        public List<AttributeValues> AttributeDefinitions { get; set; }
    }

    public class AttributeValues
    {
        public string Name { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("attributeValues")]
        public JsonObject AttributeValuesOf { get; set; }
    }

    public class ImageUpload
    {
        public string WorkspaceName { get; set; }
        public string DatasetName { get; set; }
        public string CollectionName { get; set; }
        public string ImageryTypeName { get; set; }
        public string ImageTypeName { get; set; }
        public string Name { get; set; }
        public double? StartDepth { get; set; }
        public double? EndDepth { get; set; }
        public string ImageFileName { get; set; }
        public string MimeType { get; set; }
    }
}

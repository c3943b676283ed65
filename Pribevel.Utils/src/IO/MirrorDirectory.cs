/*
 * Describes a mirror folder nested as BasePath, Workspace, DataSet, Collection and ImageryType,
 * each passed through an Ensure string check at construction. Directory joins them with
 * Path.Combine on every read, and Create makes the full chain, including missing parents, without
 * failing if it already exists.
 */
using System;
using System.IO;


namespace Pribevel.Utils.IO
{
    public class MirrorDirectory : IDirectoryProvider
    {
        public string BasePath { get; }

        public string Workspace { get; }

        public string DataSet { get; }

        public string Collection { get; }

        public string ImageryType { get; }

        public string Directory => Path.Combine(BasePath, Workspace, DataSet, Collection, ImageryType);

        public MirrorDirectory(string basePath, string workspace, string dataSet, string collection, string imageryType)
        {
            BasePath = Ensure.String.IsNotNullOrWhiteSpace(basePath);
            Workspace = Ensure.String.IsNotNullOrWhiteSpace(workspace);
            DataSet = Ensure.String.IsNotNullOrWhiteSpace(dataSet);
            Collection = Ensure.String.IsNotNullOrWhiteSpace(collection);
            ImageryType = Ensure.String.IsNotNullOrWhiteSpace(imageryType);
        }

        public void Create()
        {
            System.IO.Directory.CreateDirectory(Directory);
        }
    }
}

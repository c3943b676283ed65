/*
 * Per-collection image count and total byte size; the list starts empty, so entries can be added
 * without a null check.
 */
using System;
using System.Collections.Generic;

namespace Pribevel.Store.Services
{
	public sealed class RemoteUploadEstimate
	{
		public List<CollectionEstimate> CollectionEstimates { get; set; } = new List<CollectionEstimate>();

		public sealed class CollectionEstimate
		{
			public Guid CollectionId { get; set; }
			public string CollectionName { get; set; }
			public int ImagesCount { get; set; }
			public long ImagesSizeBytes { get; set; }
		}
	}
}

namespace Pribevel.Utils
{
	/// <summary>
	/// Names of the collection settings attribute definition and its fields.
	/// </summary>
	public class CollectionAttributeTypes
	{
		public static readonly string CollectionSettingsDefinition = "Collection Settings";

		/// <summary>
		/// The deepest depth to capture in the collection.
		/// </summary>
		public static readonly string MaxDepthType = "MaxDepth";
	}
}

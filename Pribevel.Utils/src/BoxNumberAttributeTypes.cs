namespace Pribevel.Utils
{
	/// <summary>
	/// Names of the attribute definition that holds an imagery's core box numbers, and of its
	/// first and last box fields.
	/// </summary>
	public class BoxNumberAttributeTypes
	{
		public static readonly string BoxDefinitionString = "Box Numbers";
		public static readonly string BoxStartString = "BoxStart";
		public static readonly string BoxEndString = "BoxEnd";
	}
}

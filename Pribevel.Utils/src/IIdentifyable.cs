/*
 * An interface visible only inside this assembly, for objects that carry a string id and a user
 * id.
 */
namespace Pribevel.Utils
{
	internal interface IIdentifyable
	{
		string Id { get; set; }

		string UserId { get; set; }
	}
}

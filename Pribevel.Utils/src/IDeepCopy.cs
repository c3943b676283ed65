/*
 * Lets a type produce an independent copy of itself, returned as T.
 */
namespace Pribevel.Utils
{
	public interface IDeepCopy<T>
	{
		T DeepCopy();
	}
}

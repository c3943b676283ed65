/*
 * Provides publish-subscribe messaging keyed by payload type, where a subscriber can remove one
 * handler or all of its handlers.
 */
namespace Pribevel.Utils
{
	using System;
	using System.Threading.Tasks;

	public interface IEventService
	{
		void Publish<T>(T data);

		Task PublishAsync<T>(T data);

		void Subscribe<T>(object subscriber, Action<T> handler);

		void Unsubscribe(object subscriber);

		void Unsubscribe<T>(object subscriber, Action<T> handler);
	}
}

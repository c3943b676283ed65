using Pribevel.Mobile.Core.Services;
using Pribevel.Tests.App;
using Xunit;

namespace Pribevel.Tests.Core
{
    [Collection(AppCollection.Name)]
    public class EventServiceTests
    {
        private class Ping
        {
            public int Value { get; set; }
        }

        [Fact]
        public void Publish_ReachesSubscribersUntilTheyUnsubscribe()
        {
            var publisher = new PubSubEventService();
            var subscriberService = new PubSubEventService();
            var subscriber = new object();
            var received = 0;
            subscriberService.Subscribe<Ping>(subscriber, ping => received += ping.Value);

            publisher.Publish(new Ping { Value = 2 });
            subscriberService.Unsubscribe(subscriber);
            publisher.Publish(new Ping { Value = 5 });

            Assert.Equal(2, received);
        }
    }
}

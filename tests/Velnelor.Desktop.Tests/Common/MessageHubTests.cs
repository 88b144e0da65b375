/*
 * Checks that the message hub delivers each published message to every subscriber of its type
 * whose filter accepts it, and that unsubscribing a recipient or disposing a subscription token
 * stops delivery.
 */
using TinyMessenger;
using Velnelor.Desktop.Common.Messaging;

namespace Velnelor.Desktop.Tests.Common;

public class MessageHubTests
{
    [Fact]
    public void DeliversToSubscribersThatAcceptTheMessageUntilTheyUnsubscribe()
    {
        var hub = new MessageHub();
        var recipient = new object();
        var received = new List<string>();
        hub.Subscribe<GenericTinyMessage<string>>(m => received.Add("all:" + m.Content));
        hub.Subscribe<GenericTinyMessage<string>>(recipient, m => received.Add("long:" + m.Content), m => m.Content.Length > 1);
        var token = hub.Subscribe<GenericTinyMessage<int>>(m => received.Add("int"));

        hub.Publish(new GenericTinyMessage<string>(this, "a"));
        hub.Publish(new GenericTinyMessage<string>(this, "bb"));
        hub.UnsubscribeAll(recipient);
        token.Dispose();
        hub.Publish(new GenericTinyMessage<string>(this, "cc"));
        hub.Publish(new GenericTinyMessage<int>(this, 1));

        // "a" has length 1, so only the unfiltered subscriber gets it; "bb" reaches both; after
        // unsubscribing, "cc" reaches only the first, and the int message reaches nobody.
        Assert.Equal(new[] { "all:a", "all:bb", "long:bb", "all:cc" }, received);
    }
}

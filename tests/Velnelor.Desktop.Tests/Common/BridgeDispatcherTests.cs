/*
 * Checks that the bridge dispatcher calls a listener's [BridgeMethod] method by name with
 * positional arguments and returns its value, and that an unknown name gives a failed result whose
 * message names it.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Velnelor.Desktop.Common.Communication.JsBridge;

namespace Velnelor.Desktop.Tests.Common;

public class BridgeDispatcherTests
{
    public class Listener
    {
        [BridgeMethod]
        public string Greet(string name, int times) => string.Concat(Enumerable.Repeat("hi " + name + ";", times));
    }

    [Fact]
    public async Task DispatchesToABridgeMethodAndAnUnknownNameFails()
    {
        var dispatcher = new BridgeDispatcher(new Listener(), NullLogger.Instance);

        // The arguments bind in order, so name is "ann" and times is 2, and Greet repeats "hi
        // ann;" twice.
        var result = await dispatcher.DispatchAsync("Greet", new object[] { "ann", 2 });
        var unknown = await dispatcher.DispatchAsync("Missing", Array.Empty<object>());

        Assert.True(result.IsSuccess);
        Assert.Equal("hi ann;hi ann;", result.Value);
        Assert.False(unknown.IsSuccess);
        Assert.Contains("Missing", unknown.ErrorMessage);
    }
}

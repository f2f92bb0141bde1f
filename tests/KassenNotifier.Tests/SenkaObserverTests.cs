/*
 * Serves a fixed JSON list of two battlefields from a local HttpListener. It checks that a
 * SenkaObserver emits the Attacker and Defenseer figures only for the battlefield name passed to
 * Start.
 */
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using Evreren.Library.Http;

namespace KassenNotifier.Tests;

public class SenkaObserverTests
{
    [Fact]
    public async Task EmitsFiguresOfTheNamedBattlefieldOnly()
    {
        // Binding to port 0 lets the system pick a free port. The port is read and then released
        // for HttpListener to use.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var served = 0;
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                var page = Encoding.UTF8.GetBytes("""[{"FieldName":"長篠合戦","Attacker":12345,"Defenseer":6789},{"FieldName":"川中島合戦","Attacker":100,"Defenseer":200}]""");
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(page);
                context.Response.Close();
                Interlocked.Increment(ref served);
            }
        });
        // Save writes into the temporary configuration folder set by the module initializer, and
        // both observers read this Url from there.
        new SenkaConfig { Url = $"http://127.0.0.1:{port}/senka.json" }.Save();

        var missing = new List<(int, int)>();
        var missingObserver = new SenkaObserver();
        missingObserver.GetFromWebObservable.Subscribe(missing.Add);
        // The page contains no entry with this name, so this observer is expected to emit nothing.
        missingObserver.Start("桶狭間合戦");

        var observer = new SenkaObserver();
        var senka = observer.GetFromWebObservable.FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();
        observer.Start("長篠合戦");

        Assert.Equal((12345, 6789), await senka);
        // The loop waits for at least two answered requests. The extra 500 ms then gives the
        // responses time to be parsed before checking that nothing was emitted for the absent
        // battlefield.
        while (Volatile.Read(ref served) < 2)
        {
            await Task.Delay(50);
        }
        await Task.Delay(500);
        Assert.Empty(missing);
    }
}

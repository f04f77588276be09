/*
 * Exercises the IxdaraPoint client against a PointTerminal stub on loopback ports chosen by the
 * system; the test class itself serves as the client's log so messages can be checked. Each test
 * builds a client through Point, which puts the host, ports and socket timeout into HostSettings.
 * Tests send XML TRANSACTION documents on the main or secondary port. The terminal echoes the
 * function and command in its reply text and records each request, decrypted where needed, so
 * tests can check both sides. Cases cover connection reuse, the AES exchange, cancelling a pending
 * read, connection failures and timeouts, and MAC counters.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Ixdara.Point.Standard;
using Stubs.Servers;
using Xunit;

public class PointTests : ILogService, IDisposable
{
    /// <summary>
    /// A single base64 key serves as the terminal's AES key, the client's SymmetricKey and, in the
    /// MAC test, the HMAC key.
    /// </summary>
    private const string Key = "AAECAwQFBgcICQoLDA0ODw==";
    /// <summary>
    /// Port 0 lets the system pick free ports, read back through MainPort and SecondaryPort. xUnit
    /// creates one instance per test, so each test gets its own terminal, which Dispose stops.
    /// </summary>
    private readonly PointTerminal terminal = new PointTerminal(0, 0, Key);
    private readonly List<string> log = new List<string>();

    void ILogService.Log(LoggingLevel level, string message)
    {
        // Every message is kept so tests can look for progress lines.
        lock (log) log.Add(message);
    }

    public void Dispose()
    {
        terminal.Dispose();
    }

    /// <summary>
    /// timeoutSeconds goes into SocketTimeout; the timeout test passes 1 so it fails quickly.
    /// </summary>
    private IxdaraPoint Point(int mainPort, int secondaryPort, int timeoutSeconds = 5)
    {
        var settings = new HostSettings();
        settings.Values[SettingType.HostIp] = "127.0.0.1";
        settings.Values[SettingType.PortNumber] = mainPort.ToString();
        settings.Values[SettingType.SecondaryPortNumber] = secondaryPort.ToString();
        settings.Values[SettingType.SocketTimeout] = timeoutSeconds.ToString();
        return new IxdaraPoint(settings, this);
    }

    private static XDocument Request(string function, string command) =>
        new XDocument(new XElement("TRANSACTION", new XElement("FUNCTION_TYPE", function), new XElement("COMMAND", command)));

    [Fact]
    public async Task ARequestOnTheMainPortGetsTheTerminalsReply()
    {
        // false sends on the main port. The terminal answers RESULT OK and SUCCESS, and its reply
        // text echoes the function and command.
        var reply = await Point(terminal.MainPort, terminal.SecondaryPort).SendAsync(Request("SESSION", "START"), false);

        Assert.Equal(("SESSION START processed", "OK", "SUCCESS"), (reply.Root.Element("RESPONSE_TEXT").Value, reply.Root.Element("RESULT").Value, reply.Root.Element("TERMINATION_STATUS").Value));
    }

    [Fact]
    public async Task TheSecondaryConnectionIsReusedLogsProgressAndIsClosedAfterAMainReply()
    {
        var point = Point(terminal.MainPort, terminal.SecondaryPort);

        // true sends on the secondary port. Two sends in a row must share one connection.
        await point.SendAsync(Request("SECURITY", "STATUS"), true);
        await point.SendAsync(Request("DEVICE", "VERSION"), true);
        Assert.Equal(1, terminal.SecondaryConnections);
        // The secondary reply's text is logged as a progress update.
        Assert.Contains("Progress update(SEC): DEVICE VERSION processed", log);

        // A reply on the main port closes the secondary connection, so the next secondary send
        // opens a second one.
        await point.SendAsync(Request("SESSION", "START"), false);
        await point.SendAsync(Request("SECURITY", "STATUS"), true);
        Assert.Equal(2, terminal.SecondaryConnections);
    }

    [Fact]
    public async Task TheEncryptedExchangeRoundTripsAndAnEmptyPayloadIsAValidationFailure()
    {
        var point = Point(terminal.MainPort, terminal.SecondaryPort);
        // With a key set, the client wraps the request in an ETRANSACTION, which the terminal
        // decrypts with the same key.
        point.SymmetricKey = Key;

        var reply = await point.SendAsync(Request("PAYMENT", "CAPTURE"), false);

        Assert.Equal("PAYMENT CAPTURE processed", reply.Root.Element("RESPONSE_TEXT").Value);
        // The terminal records the decrypted inner request, so finding a TRANSACTION here shows it
        // was read after decryption.
        Assert.Equal("TRANSACTION", terminal.Requests[^1].Name);
        // A terminal without a key answers with an empty PAYLOAD, which the client must reject as
        // a validation failure.
        using var keyless = new PointTerminal(0, 0, null);
        var unreadable = Point(keyless.MainPort, keyless.SecondaryPort);
        unreadable.SymmetricKey = Key;
        var error = await Assert.ThrowsAsync<EAException>(() => unreadable.SendAsync(Request("PAYMENT", "CAPTURE"), false));
        Assert.Equal(EAException.EAErrorCode.ApiValidationFailure, error.ErrorCode);
    }

    [Fact]
    public async Task CancellingAPendingMainReadIsACommunicationFailureAndWithoutOneDoesNothing()
    {
        // Delays the main reply by three seconds so there is a pending read to cancel.
        terminal.ReplyDelay = 3000;
        var point = Point(terminal.MainPort, terminal.SecondaryPort);
        // Cancelling before anything has been sent must not throw.
        point.CancelMainPort();

        var pending = point.SendAsync(Request("PAYMENT", "CAPTURE"), false);
        // Waits up to two seconds for the terminal to record the request, so the cancel below hits
        // a read that is already waiting for the reply.
        for (var i = 0; i < 100 && terminal.Requests.Count == 0; i++)
        {
            Thread.Sleep(20);
        }
        point.CancelMainPort();

        Assert.Equal(EAException.EAErrorCode.CommunicationFailure, (await Assert.ThrowsAsync<EAException>(() => pending)).ErrorCode);
        // A further cancel after the failure must also be harmless.
        point.CancelMainPort();
    }

    [Fact]
    public async Task NoListenerIsAConnectionFailureAndNoAnswerInTimeAConnectionTimeout()
    {
        // Binding port 0 and stopping at once gives a port that nothing listens on, so connects to
        // it are refused.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        var closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        var refused = await Assert.ThrowsAsync<EAException>(() => Point(closedPort, closedPort).SendAsync(Request("SESSION", "START"), false));
        Assert.Equal(EAException.EAErrorCode.ConnectionFailure, refused.ErrorCode);

        // A listener that never accepts, its queue filled: further connects get no answer.
        var full = new TcpListener(IPAddress.Loopback, 0);
        full.Start(0);
        var fullPort = ((IPEndPoint)full.LocalEndpoint).Port;
        // This client fills the queue, so the secondary connect below waits past the one-second
        // SocketTimeout.
        using var filler = new TcpClient("127.0.0.1", fullPort);
        // The main port is the live terminal; only the secondary port, which this true send uses,
        // is the full one.
        var timedOut = await Assert.ThrowsAsync<EAException>(() => Point(terminal.MainPort, fullPort, 1).SendAsync(Request("SECURITY", "STATUS"), true));
        Assert.Equal(EAException.EAErrorCode.ConnectionTimeout, timedOut.ErrorCode);
        full.Stop();
    }

    [Fact]
    public async Task MacElementsCarryTheLabelTheNextCounterAndItsMac()
    {
        var point = Point(terminal.MainPort, terminal.SecondaryPort);
        point.MacLabel = "P_7";
        point.MAC = Key;
        // The client sends the next counter, 6, and keeps it as its new value.
        point.MacCounter = 5;

        var reply = await point.SendAsync(Request("SESSION", "START"), false);

        var sent = terminal.Requests[^1];
        // Expected MAC, traced: HMAC-SHA256 keyed with the key's bytes over the UTF-8 text of the
        // counter, "6", then encoded as base64.
        var expectedMac = Convert.ToBase64String(HMACSHA256.HashData(Convert.FromBase64String(Key), Encoding.UTF8.GetBytes("6")));
        Assert.Equal(("P_7", "6", expectedMac), (sent.Element("MAC_LABEL").Value, sent.Element("COUNTER").Value, sent.Element("MAC").Value));
        // The terminal echoes COUNTER, so the reply carries the 6 that was sent.
        Assert.Equal((6, "6"), (point.MacCounter, reply.Root.Element("COUNTER").Value));
    }
}

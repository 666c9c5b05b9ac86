/*
 * Starts a LoopbackListener on a local port and sends it browser-like requests through one shared
 * HttpClient. It then checks the page sent back and the listener's Done, Query and Error. Start's
 * first two arguments are the pages for a code redirect and for an error redirect. A timeout of 0
 * ends the wait at once with "timeout".
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using FolderLift;
using Xunit;

// The browser's redirect after sign-in, sent by an HTTP client as the window's listener gets it.
public class LoopbackListenerTests
{
    static readonly HttpClient Browser = new HttpClient();

    static HttpResponseMessage Get(LoopbackListener l, string pathAndQuery) =>
        Browser.GetAsync("http://127.0.0.1:" + l.Port + pathAndQuery).Result;

    [Fact]
    public void SkipsTheFaviconThenAnswersTheRedirectWithItsCode()
    {
        using var l = LoopbackListener.Start("ok", "failed", 120);
        // A favicon request gets 404 and leaves the listener waiting.
        Assert.Equal(HttpStatusCode.NotFound, Get(l, "/favicon.ico").StatusCode);
        Assert.False(l.Done);

        // QueryValue matches "Code" by the name "code" and decodes the value: %2F becomes "/" and
        // "+" becomes a space, giving "a/b c".
        Assert.Equal("ok", Get(l, "/?state=1&Code=a%2Fb+c").Content.ReadAsStringAsync().Result);
        // Done may be set only after the page is sent, so poll for up to five seconds.
        Assert.True(SpinWait.SpinUntil(() => l.Done, 5000));
        Assert.Equal("a/b c", LoopbackListener.QueryValue(l.Query, "code"));
        Assert.Equal("", l.Error);
    }

    [Fact]
    public void WaitsPastConnectionsThatSendNothingForTheRedirect()
    {
        using var l = LoopbackListener.Start("ok", "failed", 120);
        using var silent = new TcpClient("127.0.0.1", l.Port); // stays open, so its read times out
        // Neither the silent connection nor the one closed early may end the wait.
        new TcpClient("127.0.0.1", l.Port).Dispose(); // closes before sending a request
        Assert.Equal("ok", Get(l, "/?code=1").Content.ReadAsStringAsync().Result);
        Assert.Equal("1", LoopbackListener.QueryValue(l.Query, "code"));
    }

    [Fact]
    public void AnswersAnErrorRedirectWithTheErrorPage()
    {
        using var l = LoopbackListener.Start("ok", "failed", 120);
        Assert.Equal("failed", Get(l, "/?error=access_denied").Content.ReadAsStringAsync().Result);
        Assert.Equal("access_denied", LoopbackListener.QueryValue(l.Query, "error"));
    }

    [Fact]
    public void EndsWithTimeoutWhenNoRedirectComes()
    {
        using var l = LoopbackListener.Start("ok", "failed", 0);
        Assert.True(SpinWait.SpinUntil(() => l.Done, 5000));
        Assert.Equal("timeout", l.Error);
    }
}

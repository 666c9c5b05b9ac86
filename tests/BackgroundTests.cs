/*
 * Runs Scanner's folder listing and tree analysis through Background's callback methods, the way
 * the window calls them, and checks what reaches the callback. Wait hands the call a callback,
 * blocks until it fires and returns its state, result and error. Tree builds a fresh temporary
 * folder tree for each test.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FolderLift;
using Xunit;

// Scanner through Background, as the window calls it.
public class BackgroundTests
{
    static (object state, object result, string error) Wait(System.Action<System.Action<object, object, string>> call)
    {
        var done = new TaskCompletionSource<(object, object, string)>();
        call((s, r, e) => done.SetResult((s, r, e)));
        // The test fails if the callback has not fired within ten seconds.
        Assert.True(done.Task.Wait(10000));
        return done.Task.Result;
    }

    static string Tree()
    {
        string root = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(root, "B/deep"));
        Directory.CreateDirectory(Path.Combine(root, "a"));
        File.WriteAllBytes(Path.Combine(root, "one"), new byte[3]);
        File.WriteAllBytes(Path.Combine(root, "a/.hidden"), new byte[5]);
        File.WriteAllBytes(Path.Combine(root, "B/deep/two"), new byte[7]);
        // B/loop links back to root, so Analyze would cycle forever if it followed links.
        Directory.CreateSymbolicLink(Path.Combine(root, "B/loop"), root);
        return root;
    }

    [Fact]
    public void ListsSubfoldersSortedOrHandsOnTheError()
    {
        string root = Tree();
        var (state, result, error) = Wait(done => Background.ListDirectories(root, "st", done));
        Assert.Null(error);
        Assert.Equal("st", state);
        // Sorting ignores case, so "a" comes before "B". The file "one" and the nested B/deep are
        // not listed.
        Assert.Equal(new[] { Path.Combine(root, "a"), Path.Combine(root, "B") }, (string[])result);

        (_, result, error) = Wait(done => Background.ListDirectories(Path.Combine(root, "none"), null, done));
        Assert.Null(result);
        Assert.NotEmpty(error);
    }

    [Fact]
    public void AnalyzesTheTreeWithoutEnteringLinksAndStopsWhenCancelled()
    {
        string root = Tree();
        var (_, result, error) = Wait(done => Background.Analyze(root, CancellationToken.None, null, done));
        Assert.Null(error);
        var stats = (FolderStats)result;
        // Three files: one, a/.hidden and B/deep/two, with 3 + 5 + 7 = 15 bytes. Four folders: a,
        // B, deep and the link loop, which is counted but not entered.
        Assert.Equal((root, 3L, 4L, 15L), (stats.Path, stats.Files, stats.Folders, stats.Bytes));

        (_, result, error) = Wait(done => Background.Analyze(root, new CancellationToken(true), null, done));
        Assert.Null(result);
        // An already-cancelled token reports the cancellation message as the error, with no
        // result.
        Assert.Equal(new System.OperationCanceledException().Message, error);
    }
}

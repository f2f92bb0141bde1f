/*
 * Writes Shift-JIS chat logs into temporary folders and waits for LogObserver to report jin
 * captures and charges. Each test uses a 50 ms polling value and checks that exactly one change is
 * reported.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using Evreren.Library.LogObserver;

namespace KassenNotifier.Tests;

public class LogObserverTests
{
    /// <summary>
    /// Code page 932 is not built into .NET Core, so it has to come from CodePagesEncodingProvider.
    /// The logs are written in Shift-JIS to match the files the observer reads.
    /// </summary>
    private static readonly Encoding ShiftJis = CodePagesEncodingProvider.Instance.GetEncoding(932)!;

    /// <summary>
    /// The 10-second timeout turns a missing emission into a failed test instead of a hang.
    /// </summary>
    private static Task<T> First<T>(IObservable<T> source) => source.FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();

    [Fact]
    public async Task ReadsJinAndChargeLinesWrittenAfterStart()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var log = Path.Combine(folder, "chat.txt");
        // This line exists before the observer starts, so it is expected not to appear among the
        // reported changes.
        File.WriteAllText(log, "[20:14:00] 味方が敵中先陣を制圧しました\r\n", ShiftJis);

        // The first folder does not exist. The observer is expected to skip it and use the second
        // one.
        var observer = new LogObserver(new[] { Path.Combine(folder, "none"), folder }, 50);
        var jin = First(observer.JinChangedObservable);
        var totsugeki = First(observer.TotsugekiObservable);
        File.AppendAllText(log, "[20:15:03] 味方が敵左先陣を制圧しました\r\n[20:15:04] 敵が味方中に突撃しました\r\n[20:15:05] 足軽：よろしく\r\n", ShiftJis);

        // Only the capture line is reported as a jin change and only the charge line as a charge.
        // The plain chat line produces neither.
        Assert.Equal(new KeyValuePair<string, Jin>("敵左先", Jin.Attacker), Assert.Single((await jin).GetChanges()));
        Assert.Equal(new KeyValuePair<string, Jin>("味方中", Jin.Defenseer), Assert.Single((await totsugeki).GetChanges()));
    }

    [Fact]
    public async Task ReadsNewerFileFromItsStartAndLaterLineWins()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var old = Path.Combine(folder, "old.txt");
        File.WriteAllText(old, "味方が敵右後陣を制圧しました\r\n", ShiftJis);
        // The older file's write time is pushed one minute back so that new.txt is clearly the
        // most recent log.
        File.SetLastWriteTimeUtc(old, DateTime.UtcNow.AddMinutes(-1));

        var observer = new LogObserver(new[] { folder }, 50);
        var jin = First(observer.JinChangedObservable);
        File.WriteAllText(Path.Combine(folder, "new.txt"), "味方が味方左中陣を制圧しました\r\n敵が味方左中陣を制圧しました\r\n", ShiftJis);

        // Both lines refer to the same jin, and the later one sets the final side, so only
        // Defenseer is reported.
        Assert.Equal(new KeyValuePair<string, Jin>("味方左中", Jin.Defenseer), Assert.Single((await jin).GetChanges()));
    }

    [Fact]
    public void MissingChatLogFoldersThrow()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // Construction is expected to throw when none of the given folders exist.
        Assert.Throws<DirectoryNotFoundException>(() => new LogObserver(new[] { Path.Combine(folder, "a"), Path.Combine(folder, "b") }, 50));
    }
}

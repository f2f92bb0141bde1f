/*
 * Polls the newest .txt chat log in the given folders and publishes the camp captures and charges
 * found in newly appended complete lines. currentFile and position carry the read offset from one
 * timer tick to the next. Each tick emits at most one event of each kind, and none when nothing
 * matched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Text.RegularExpressions;

namespace Evreren.Library.LogObserver;

/// <summary>
/// 信オンのチャットログ（TEXT 形式、Shift_JIS）を一定間隔で読み、陣の制圧と突撃を通知する
/// </summary>
public class LogObserver
{
    /// <summary>
    /// Group 1 is the capturing side and groups 2 to 4 give the camp. For example, 味方が敵左先陣を制圧しました
    /// gives the key 敵左先 and Jin.Attacker.
    /// </summary>
    private static readonly Regex JinRegex = new("(味方|敵)が(敵|味方)(左|中|右)(先|中|後)陣を制圧しました");

    private static readonly Regex TotsugekiRegex = new("(味方|敵)が(敵|味方)(左|中|右)に突撃しました");

    private readonly Subject<JinChangedEventArgs> _JinChangedSubject = new();

    private readonly Subject<TotsugekiOccuredEventArgs> _TotsugekiSubject = new();

    private readonly string[] folders;

    private readonly Encoding encoding;

    private string? currentFile;

    private long position;

    public IObservable<JinChangedEventArgs> JinChangedObservable => this._JinChangedSubject.AsObservable();

    public IObservable<TotsugekiOccuredEventArgs> TotsugekiObservable => this._TotsugekiSubject.AsObservable();

    public LogObserver(string[] folders, int intervalMilliseconds)
    {
        // Missing folders are dropped. The constructor throws only if none remain, and the message
        // names every folder it was given.
        this.folders = folders.Where(Directory.Exists).ToArray();
        if (this.folders.Length == 0)
        {
            throw new DirectoryNotFoundException(string.Join(", ", folders));
        }

        // Code page 932 is not built into .NET Core, so the provider has to be registered before
        // GetEncoding.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        this.encoding = Encoding.GetEncoding(932);

        // 起動前の行は読まない
        this.currentFile = this.GetNewestFile();
        this.position = this.currentFile == null ? 0 : new FileInfo(this.currentFile).Length;

        Observable
            .Interval(TimeSpan.FromMilliseconds(intervalMilliseconds))
            .Subscribe(_ => this.Read());
    }

    private string? GetNewestFile()
    {
        // Compares last write times across all folders, so the log most recently written wins
        // whatever its folder. Returns null when no folder holds a .txt file.
        return this.folders
            .SelectMany(folder => Directory.GetFiles(folder, "*.txt"))
            .OrderBy(File.GetLastWriteTimeUtc)
            .LastOrDefault();
    }

    private void Read()
    {
        var file = this.GetNewestFile();
        if (file == null)
        {
            return;
        }
        // A newly newest file has not been seen yet, so it is read from its start.
        if (file != this.currentFile)
        {
            this.currentFile = file;
            this.position = 0;
        }

        byte[] bytes;
        // Shared access lets the writing process keep appending to or replacing the log while it
        // is open here.
        using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
        {
            stream.Position = this.position;
            bytes = new byte[stream.Length - this.position];
            stream.ReadExactly(bytes);
        }

        // 書きかけの行は次回に読む
        var length = Array.LastIndexOf(bytes, (byte)'\n') + 1;
        // For example, 100 new bytes with the last newline at index 79 give a length of 80, and
        // the 20 trailing bytes are read again on the next tick. With no newline at all, position
        // stays unchanged.
        this.position += length;

        var jins = new Dictionary<string, Jin>();
        var totsugekis = new Dictionary<string, Jin>();
        foreach (var line in this.encoding.GetString(bytes, 0, length).Split('\n'))
        {
            var jin = JinRegex.Match(line);
            if (jin.Success)
            {
                // A later line for the same key overwrites an earlier one, so each event holds
                // only the final state.
                jins[jin.Groups[2].Value + jin.Groups[3].Value + jin.Groups[4].Value] = ToJin(jin);
                continue;
            }
            var totsugeki = TotsugekiRegex.Match(line);
            if (totsugeki.Success)
            {
                totsugekis[totsugeki.Groups[2].Value + totsugeki.Groups[3].Value] = ToJin(totsugeki);
            }
        }

        if (jins.Count > 0)
        {
            this._JinChangedSubject.OnNext(new JinChangedEventArgs(jins));
        }
        if (totsugekis.Count > 0)
        {
            this._TotsugekiSubject.OnNext(new TotsugekiOccuredEventArgs(totsugekis));
        }
    }

    private static Jin ToJin(Match match) => match.Groups[1].Value == "味方" ? Jin.Attacker : Jin.Defenseer;
}

/*
 * Backs one field page: eighteen NomalJinViewModel cells (front, middle and rear rows by left,
 * center and right columns for each side), six flag counters and two KonidaViewModel items, plus
 * point, ratio and timer text for the view. Two LogObserver streams read chat logs and either flip
 * cells or start flag timers, a SenkaObserver pushes both point totals, and user commands set or
 * nudge two disappearance times. Point, ratio and time changes are throttled into Recalculation,
 * which derives the two next-times; cell and Konida changes feed CalculateKeizoku. A one-second
 * timer refreshes every child and retires next-times that have passed, and several commands format
 * this state as clipboard text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Reactive.Bindings;
using Evreren.KassenNotifier.Define;
using Evreren.KassenNotifier.Utility;
using Evreren.KassenNotifier.View.Control;
using Evreren.Library.Http;
using Evreren.Library.LogObserver;
using Evreren.Library.Type;

namespace Evreren.KassenNotifier.ViewModel.Page;

public class JintoriViewModel
{
    /// <summary>
    /// Assigned in the constructor; it stays null when the LogObserver constructor throws
    /// DirectoryNotFoundException.
    /// </summary>
    private readonly LogObserver logObserver;

    /// <summary>
    /// The nine Attacker* cells form the attacking side's grid, named by row (Front, Middle, Rear)
    /// and column; JinChanged can flip their IsAttacker flags later.
    /// </summary>
    public NomalJinViewModel AttackerFrontLeft { get; }

    public NomalJinViewModel AttackerFrontCenter { get; }

    public NomalJinViewModel AttackerFrontRight { get; }

    public NomalJinViewModel AttackerMiddleLeft { get; }

    public NomalJinViewModel AttackerMiddleCenter { get; }

    public NomalJinViewModel AttackerMiddleRight { get; }

    public NomalJinViewModel AttackerRearLeft { get; }

    public NomalJinViewModel AttackerRearCenter { get; }

    public NomalJinViewModel AttackerRearRight { get; }

    /// <summary>
    /// The Defenseer* cells are the defending side's grid; CalculateKeizoku counts them together
    /// with the attacker cells row by row.
    /// </summary>
    public NomalJinViewModel DefenseerFrontLeft { get; }

    public NomalJinViewModel DefenseerFrontCenter { get; }

    public NomalJinViewModel DefenseerFrontRight { get; }

    public NomalJinViewModel DefenseerMiddleLeft { get; }

    public NomalJinViewModel DefenseerMiddleCenter { get; }

    public NomalJinViewModel DefenseerMiddleRight { get; }

    public NomalJinViewModel DefenseerRearLeft { get; }

    public NomalJinViewModel DefenseerRearCenter { get; }

    public NomalJinViewModel DefenseerRearRight { get; }

    /// <summary>
    /// Flag counters get a DisapearedTime from TotsugekiOccured and are refreshed once a second by
    /// RedrawJin.
    /// </summary>
    public FlagCountViewModel AttackersLeftFlagCount { get; } = new();

    public FlagCountViewModel AttackersCenterFlagCount { get; } = new();

    public FlagCountViewModel AttackersRightFlagCount { get; } = new();

    public FlagCountViewModel DefenseersLeftFlagCount { get; } = new();

    public FlagCountViewModel DefenseersCenterFlagCount { get; } = new();

    public FlagCountViewModel DefenseersRightFlagCount { get; } = new();

    /// <summary>
    /// Each Konida item's IsClose shifts the CalculateKeizoku total by 20 and triggers a recount
    /// when it changes.
    /// </summary>
    public KonidaViewModel AttackersKonida { get; } = new();

    public KonidaViewModel DefenseersKonida { get; } = new();

    /// <summary>
    /// Raw point text; the Zip check in the constructor reverts any value that is not an integer,
    /// and SenkaFromWeb overwrites it with fetched totals.
    /// </summary>
    public ReactiveProperty<string> AttackersPointLetter { get; } = new("0");

    public ReactiveProperty<string> DefenseersPointLetter { get; } = new("0");

    public Nation AttackerSide { get; }

    public Nation DefenseerSide { get; }

    public ReactiveProperty<string> TotalPointLetter { get; } = new("0");

    /// <summary>
    /// Set by TotsuNow1Command or shifted a minute at a time; null means no time is known. Changes
    /// reach Recalculation through the throttled merge.
    /// </summary>
    public ReactiveProperty<DateTime?> TotsuDisapearedTime1 { get; } = new();

    public ReactiveProperty<DateTime?> TotsuDisapearedTime2 { get; } = new();

    public ReactiveProperty<string> TotsuDisapearedTimeText1 { get; } = new("--:--");

    public ReactiveProperty<string> TotsuDisapearedTimeText2 { get; } = new("--:--");

    /// <summary>
    /// Derived by Recalculation; RedrawJin clears it once DateTime.Now passes it.
    /// </summary>
    public ReactiveProperty<DateTime?> TotsuNextTime1 { get; } = new();

    public ReactiveProperty<DateTime?> TotsuNextTime2 { get; } = new();

    public ReactiveProperty<string> TotsuNextTimeText1 { get; } = new("--:--");

    public ReactiveProperty<string> TotsuNextTimeText2 { get; } = new("--:--");

    public ReactiveProperty<Nation> FunkiSide { get; } = new(Nation.Tokugawa);

    public ReactiveProperty<string> FunkiScale { get; } = new("1");

    /// <summary>
    /// Part of the throttled merge, so any change recalculates, although the ratio itself comes
    /// from the two point texts.
    /// </summary>
    public ReactiveProperty<double> SenkaRate { get; } = new(0.5);

    /// <summary>
    /// GetRatio's result truncated to two decimals by Recalculation.
    /// </summary>
    public ReactiveProperty<string> SenkaRateText { get; } = new("1");

    /// <summary>
    /// Each OpenMenuCommand execution pushes true through this stream.
    /// </summary>
    public IObservable<bool> OpenMenu => this._OpenMenuSubject.AsObservable();

    /// <summary>
    /// Side and per-minute amount from CalculateKeizoku, updated whenever a cell or Konida flag
    /// changes.
    /// </summary>
    public ReactiveProperty<Nation> KeizokuSide { get; } = new(Nation.Oda);

    public ReactiveProperty<string> KeizokuText { get; } = new("0");

    public ReactiveCommand TotsuNow1Command { get; } = new();

    public ReactiveCommand TotsuNow2Command { get; } = new();

    public ReactiveCommand<string> TotsuShift1Command { get; } = new();

    public ReactiveCommand<string> TotsuShift2Command { get; } = new();

    public ReactiveCommand CopyJinyouCommand { get; } = new();

    public ReactiveCommand CopyExtraCommand { get; } = new();

    public ReactiveCommand CalcurateTotsuTimeCommand { get; } = new();

    public ReactiveCommand OpenMenuCommand { get; } = new();

    private readonly Subject<bool> _OpenMenuSubject = new();

    /// <summary>
    /// Read by CopyJinyou: when false, the attacker front cells are left out of the copied layout.
    /// </summary>
    public bool IsGround { get; set; }

    /// <summary>
    /// Whether the user is on the attacking side; it decides which grid the chat-log keys map to,
    /// which way GetRatio divides and which side wins a Keizoku tie.
    /// </summary>
    private bool IsAttacker { get; }

    public JintoriViewModel(string fieldName, Nation attacker, Nation defenseer, bool isAttacker, bool isGround)
    {
        IsAttacker = isAttacker;
        AttackerSide = attacker;
        DefenseerSide = defenseer;
        IsGround = isGround;

        try
        {
            // Both candidate chat log folders under My Documents are handed to a single
            // LogObserver.
            string nobun = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                @"TecmoKoei\Nobunaga Online HD\ChatLog");
            string normalClient = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                @"KOEI\Nobunaga Online\ChatLog");

            logObserver = new LogObserver(new[] { nobun, normalClient }, 5000);
            logObserver.JinChangedObservable.Subscribe(e => JinChanged(e));
            logObserver.TotsugekiObservable.Subscribe(e => TotsugekiOccured(e));
        }
        catch (DirectoryNotFoundException)
        {
            // Shutdown does not stop this constructor, so construction continues with logObserver
            // left null.
            MessageBox.Show("信オンのチャットログを \"TEXT\" で有効にしてください");
            Application.Current.Shutdown();
        }

        // The first argument is true for every attacker-grid cell and false for every
        // defender-grid cell.
        AttackerFrontLeft = new(true, attacker, defenseer);
        AttackerFrontCenter = new(true, attacker, defenseer);
        AttackerFrontRight = new(true, attacker, defenseer);
        AttackerMiddleLeft = new(true, attacker, defenseer);
        AttackerMiddleCenter = new(true, attacker, defenseer);
        AttackerMiddleRight = new(true, attacker, defenseer);
        AttackerRearLeft = new(true, attacker, defenseer);
        AttackerRearCenter = new(true, attacker, defenseer);
        AttackerRearRight = new(true, attacker, defenseer);
        DefenseerFrontLeft = new(false, attacker, defenseer);
        DefenseerFrontCenter = new(false, attacker, defenseer);
        DefenseerFrontRight = new(false, attacker, defenseer);
        DefenseerMiddleLeft = new(false, attacker, defenseer);
        DefenseerMiddleCenter = new(false, attacker, defenseer);
        DefenseerMiddleRight = new(false, attacker, defenseer);
        DefenseerRearLeft = new(false, attacker, defenseer);
        DefenseerRearCenter = new(false, attacker, defenseer);
        DefenseerRearRight = new(false, attacker, defenseer);
        
        // The fetched totals go to SenkaFromWeb, which writes the point texts and so triggers
        // Recalculation.
        var senkaObserver = new SenkaObserver();
        senkaObserver.GetFromWebObservable.Subscribe(e => SenkaFromWeb(e));
        senkaObserver.Start(fieldName);

        CopyJinyouCommand.Subscribe(_ => CopyJinyou());
        CopyExtraCommand.Subscribe(_ => CopyExtra());
        CalcurateTotsuTimeCommand.Subscribe(_ => CalcurateTotsuTime());

        // Each point text is zipped with itself shifted by one, so every new value arrives paired
        // with the one before it; a value that int.TryParse rejects is put back, e.g. typing "12a"
        // after "120" restores "120". All five sources then pass through a 200 ms Throttle, so a
        // burst of edits causes a single Recalculation once input settles.
        Observable
            .Merge(
                AttackersPointLetter
                    .Zip(AttackersPointLetter.Skip(1))
                    .Do(v =>
                    {
                        if (!int.TryParse(v.Item2, out _))
                        {
                            AttackersPointLetter.Value = v.Item1;
                        }
                    })
                    .Select(_ => true),
                DefenseersPointLetter
                    .Zip(DefenseersPointLetter.Skip(1))
                    .Do(v =>
                    {
                        if (!int.TryParse(v.Item2, out _))
                        {
                            DefenseersPointLetter.Value = v.Item1;
                        }
                    })
                    .Select(_ => true),
                SenkaRate.Select(_ => true),
                TotsuDisapearedTime1.Select(_ => true),
                TotsuDisapearedTime2.Select(_ => true)
            )
            .Throttle(TimeSpan.FromMilliseconds(200))
            .Subscribe(_ =>
            {
                Recalculation();
            });

        // Starting one second after construction and then every second, RedrawJin refreshes the
        // children and expires next-times that have passed.
        Observable
            .Timer(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1))
            .Subscribe(_ =>
            {
                RedrawJin();
            });

        // The Now commands stamp the current time, which flows on to the text and to
        // Recalculation.
        TotsuNow1Command.Subscribe(() => TotsuDisapearedTime1.Value = DateTime.Now);
        TotsuNow2Command.Subscribe(() => TotsuDisapearedTime2.Value = DateTime.Now);

        // Text is HH:mm with the colon escaped, or empty when the time is cleared.
        TotsuDisapearedTime1.Subscribe(v => TotsuDisapearedTimeText1.Value = v?.ToString("HH\\:mm") ?? "");
        TotsuDisapearedTime2.Subscribe(v => TotsuDisapearedTimeText2.Value = v?.ToString("HH\\:mm") ?? "");

        TotsuNextTime1.Subscribe(v => TotsuNextTime1Changed(v));
        TotsuNextTime2.Subscribe(v => TotsuNextTime2Changed(v));

        TotsuShift1Command.Subscribe(item => TotsuShift1(item));
        TotsuShift2Command.Subscribe(item => TotsuShift2(item));

        // A change to any of the 18 cell IsAttacker flags or the two IsClose flags recomputes the
        // Keizoku side and amount.
        Observable
            .Merge(new List<IObservable<bool>>()
            {
                AttackerFrontLeft.IsAttacker,
                AttackerFrontCenter.IsAttacker,
                AttackerFrontRight.IsAttacker,
                AttackerMiddleLeft.IsAttacker,
                AttackerMiddleCenter.IsAttacker,
                AttackerMiddleRight.IsAttacker,
                AttackerRearLeft.IsAttacker,
                AttackerRearCenter.IsAttacker,
                AttackerRearRight.IsAttacker,
                DefenseerFrontLeft.IsAttacker,
                DefenseerFrontCenter.IsAttacker,
                DefenseerFrontRight.IsAttacker,
                DefenseerMiddleLeft.IsAttacker,
                DefenseerMiddleCenter.IsAttacker,
                DefenseerMiddleRight.IsAttacker,
                DefenseerRearLeft.IsAttacker,
                DefenseerRearCenter.IsAttacker,
                DefenseerRearRight.IsAttacker,
                AttackersKonida.IsClose,
                DefenseersKonida.IsClose,
            })
            .Subscribe(_ =>
            {
                (var keizokuIsAttacker, var num) = CalculateKeizoku();
                KeizokuSide.Value = keizokuIsAttacker ? this.AttackerSide : this.DefenseerSide;
                KeizokuText.Value = num.ToString();
            });

        this.OpenMenuCommand.Subscribe(_ => this._OpenMenuSubject.OnNext(true));
    }

    /// <summary>
    /// Point totals arrive as integers, so their text always passes the validation in the
    /// constructor.
    /// </summary>
    private void SenkaFromWeb((int attackerSenka, int defenseerSenka) e)
    {
        AttackersPointLetter.Value = e.attackerSenka.ToString();
        DefenseersPointLetter.Value = e.defenseerSenka.ToString();
    }

    /// <summary>
    /// Maps a next-time to text: "--:--" when unknown, the end marker when GetIsInterval matches
    /// its hour, and HH:mm otherwise.
    /// </summary>
    private void TotsuNextTime1Changed(DateTime? v)
    {
        if (v == null)
        {
            TotsuNextTimeText1.Value = "--:--";
            return;
        }
        if (this.GetIsInterval(v.Value))
        {
            // 一時間休憩
            TotsuNextTimeText1.Value = "終了";
            return;
        }
        TotsuNextTimeText1.Value = v.Value.ToString("HH\\:mm");
    }

    /// <summary>
    /// Same mapping as TotsuNextTime1Changed, for the second timer.
    /// </summary>
    private void TotsuNextTime2Changed(DateTime? v)
    {
        if (v == null)
        {
            TotsuNextTimeText2.Value = "--:--";
            return;
        }
        if (this.GetIsInterval(v.Value))
        {
            // 一時間休憩
            TotsuNextTimeText2.Value = "終了";
            return;
        }
        TotsuNextTimeText2.Value = v.Value.ToString("HH\\:mm");
    }

    /// <summary>
    /// Moves the first disappearance time by one minute: "up" adds a minute and any other string
    /// subtracts one. Nothing happens while the time is unset, and a change re-runs Recalculation.
    /// </summary>
    private void TotsuShift1(string item)
    {
        if (TotsuDisapearedTime1.Value == null)
        {
            return;
        }

        var diff = (item == "up" ? 1 : -1);

        TotsuDisapearedTime1.Value = TotsuDisapearedTime1.Value.Value.Add(TimeSpan.FromMinutes(diff));
    }

    /// <summary>
    /// Second-timer twin of TotsuShift1.
    /// </summary>
    private void TotsuShift2(string item)
    {
        if (TotsuDisapearedTime2.Value == null)
        {
            return;
        }

        var diff = (item == "up" ? 1 : -1);

        TotsuDisapearedTime2.Value = TotsuDisapearedTime2.Value.Value.Add(TimeSpan.FromMinutes(diff));
    }

    /// <summary>
    /// Builds one row per column: defender cells ordered rear, middle, front, then a full-width
    /// space, then attacker cells front, middle, rear. The attacker columns are mirrored, so the
    /// left defender row is paired with the right attacker row. Without IsGround, the attacker
    /// front letter is replaced by three full-width spaces.
    /// </summary>
    private void CopyJinyou()
    {
        var line1 = $"{DefenseerRearLeft.GetPasteLetter()}{DefenseerMiddleLeft.GetPasteLetter()}{DefenseerFrontLeft.GetPasteLetter()}　{(this.IsGround ? AttackerFrontRight.GetPasteLetter() : "　　　")}{AttackerMiddleRight.GetPasteLetter()}{AttackerRearRight.GetPasteLetter()}";
        var line2 = $"{DefenseerRearCenter.GetPasteLetter()}{DefenseerMiddleCenter.GetPasteLetter()}{DefenseerFrontCenter.GetPasteLetter()}　{(this.IsGround ? AttackerFrontCenter.GetPasteLetter() : "　　　")}{AttackerMiddleCenter.GetPasteLetter()}{AttackerRearCenter.GetPasteLetter()}";
        var line3 = $"{DefenseerRearRight.GetPasteLetter()}{DefenseerMiddleRight.GetPasteLetter()}{DefenseerFrontRight.GetPasteLetter()}　{(this.IsGround ? AttackerFrontLeft.GetPasteLetter() : "　　　")}{AttackerMiddleLeft.GetPasteLetter()}{AttackerRearLeft.GetPasteLetter()}";

        // The three rows are joined with two ASCII spaces into one line of clipboard text.
        Clipboard.SetText($"{line1}  {line2}  {line3}");
    }

    /// <summary>
    /// Copies the Keizoku result as one line holding the winning side's description and the
    /// per-minute amount from CalculateKeizoku.
    /// </summary>
    private void CopyExtra()
    {
        (var keizokuIsAttacker, var num) = this.CalculateKeizoku();
        Clipboard.SetText($"継続：＄{(keizokuIsAttacker ? AttackerSide : DefenseerSide).GetDescription()}{num}/分");
    }

    /// <summary>
    /// Scores each row by how many of its six cells hold IsAttacker, minus 3 as the even point,
    /// weighted 30 for rear, 20 for middle and 10 for front. The Konida term counts an attacker
    /// item whose IsClose is false and a defender item whose IsClose is true, minus 1, times 20.
    /// Example: rear 5, middle 3, front 2 and both Konida terms true give 60 + 0 - 10 + 20 = 70.
    /// </summary>
    private (bool, double) CalculateKeizoku()
    {
        var diffRear = (new[] {
            AttackerRearCenter,
            AttackerRearLeft,
            AttackerRearRight,
            DefenseerRearCenter,
            DefenseerRearLeft,
            DefenseerRearRight,
        }.Count(v => v.IsAttacker.Value) - 3) * 30;
        var diffMiddle = (new[] {
            AttackerMiddleCenter,
            AttackerMiddleLeft,
            AttackerMiddleRight,
            DefenseerMiddleCenter,
            DefenseerMiddleLeft,
            DefenseerMiddleRight,
        }.Count(v => v.IsAttacker.Value) - 3) * 20;
        var diffFront = (new[] {
            AttackerFrontCenter,
            AttackerFrontLeft,
            AttackerFrontRight,
            DefenseerFrontCenter,
            DefenseerFrontLeft,
            DefenseerFrontRight,
        }.Count(v => v.IsAttacker.Value) - 3) * 10;

        var diffKonida = (new[]
        {
            !AttackersKonida.IsClose.Value,
            DefenseersKonida.IsClose.Value
        }.Count(v => v) - 1) * 20;

        var total = diffRear + diffMiddle + diffFront + diffKonida;

        // A positive total goes to the attacker side and a zero total to the user's own side; the
        // amount is twice the absolute total, so 70 becomes (true, 140).
        return (total > 0 || (total == 0 && this.IsAttacker), Math.Abs(total * 2));
    }

    /// <summary>
    /// A timer counts only when it is set and GetIsInterval does not match its hour. With both
    /// timers counted, the earlier one is listed first. The ratio is the raw GetRatio value, not
    /// the truncated SenkaRateText.
    /// </summary>
    private void CalcurateTotsuTime()
    {
        var isT1Enabled = TotsuNextTime1.Value != null && !this.GetIsInterval(TotsuNextTime1.Value.Value);
        var isT2Enabled = TotsuNextTime2.Value != null && !this.GetIsInterval(TotsuNextTime2.Value.Value);

        var ratio = this.GetRatio();

        if (isT1Enabled && isT2Enabled)
        {
            if (TotsuNextTime1.Value < TotsuNextTime2.Value)
            {
                Clipboard.SetText($"凸予定　① {TotsuNextTimeText1.Value}　② {TotsuNextTimeText2.Value}　戦果比 {ratio}");
            }
            else
            {
                Clipboard.SetText($"凸予定　① {TotsuNextTimeText2.Value}　② {TotsuNextTimeText1.Value}　戦果比 {ratio}");
            }
        }
        else if (isT1Enabled)
        {
            Clipboard.SetText($"凸予定　{TotsuNextTimeText1.Value}　戦果比 {ratio}");
        }
        else if (isT2Enabled)
        {
            Clipboard.SetText($"凸予定　{TotsuNextTimeText2.Value}　戦果比 {ratio}");
        }
        else
        {
            Clipboard.SetText("凸情報はありません");
        }
    }

    /// <summary>
    /// Called every second by the timer; it refreshes all twenty-six child view models, then
    /// retires each next-time whose moment has passed.
    /// </summary>
    private void RedrawJin()
    {
        this.AttackerFrontLeft.Reflesh();
        this.AttackerFrontCenter.Reflesh();
        this.AttackerFrontRight.Reflesh();
        this.AttackerMiddleLeft.Reflesh();
        this.AttackerMiddleCenter.Reflesh();
        this.AttackerMiddleRight.Reflesh();
        this.AttackerRearLeft.Reflesh();
        this.AttackerRearCenter.Reflesh();
        this.AttackerRearRight.Reflesh();
        this.DefenseerFrontLeft.Reflesh();
        this.DefenseerFrontCenter.Reflesh();
        this.DefenseerFrontRight.Reflesh();
        this.DefenseerMiddleLeft.Reflesh();
        this.DefenseerMiddleCenter.Reflesh();
        this.DefenseerMiddleRight.Reflesh();
        this.DefenseerRearLeft.Reflesh();
        this.DefenseerRearCenter.Reflesh();
        this.DefenseerRearRight.Reflesh();
        this.AttackersKonida.Reflesh();
        this.DefenseersKonida.Reflesh();
        this.AttackersLeftFlagCount.Reflesh();
        this.AttackersCenterFlagCount.Reflesh();
        this.AttackersRightFlagCount.Reflesh();
        this.DefenseersLeftFlagCount.Reflesh();
        this.DefenseersCenterFlagCount.Reflesh();
        this.DefenseersRightFlagCount.Reflesh();

        // 凸情報が終了後、整理された状態に再描画する
        if (TotsuNextTime1.Value != null && DateTime.Now > TotsuNextTime1.Value)
        {
            // Clearing the disappearance time also clears its text and, through the throttle,
            // re-runs Recalculation. Setting the next-time to null makes TotsuNextTime1Changed
            // write "--:--", so the marker text must be assigned afterwards or it would be
            // overwritten.
            TotsuDisapearedTime1.Value = null;
            TotsuNextTime1.Value = null;
            TotsuNextTimeText1.Value = "沸き";
        }
        if (TotsuNextTime2.Value != null && DateTime.Now > TotsuNextTime2.Value)
        {
            TotsuDisapearedTime2.Value = null;
            TotsuNextTime2.Value = null;
            TotsuNextTimeText2.Value = "沸き";
        }
    }

    /// <summary>
    /// Each change from the chat log names one cell by key, together with a Jin value. The first
    /// nine keys address the grid of the side the user is not on, and the last nine address the
    /// user's own grid. When the user attacks, the flag is stored as is; when the user defends, it
    /// is negated, so Jin.Attacker clears the flag.
    /// </summary>
    private void JinChanged(JinChangedEventArgs e)
    {
        foreach ((string key, Jin value) in e.GetChanges())
        {
            var isAttacker = value == Jin.Attacker;
            switch (key)
            {
                case "敵左先":
                    if (this.IsAttacker)
                    {
                        this.DefenseerFrontLeft.IsAttacker.Value = isAttacker;
                    }
                    else
                    {
                        this.AttackerFrontLeft.IsAttacker.Value = !isAttacker;
                    }
                    break;
                case "敵中先":
                    if (this.IsAttacker)
                    {
                        this.DefenseerFrontCenter.IsAttacker.Value = isAttacker;
                    }
                    else
                    {
                        this.AttackerFrontCenter.IsAttacker.Value = !isAttacker;
                    }
                    break;
                case "敵右先":
                    if (this.IsAttacker)
                    {
                        this.DefenseerFrontRight.IsAttacker.Value = isAttacker;
                    }
                    else
                    {
                        this.AttackerFrontRight.IsAttacker.Value = !isAttacker;
                    }
                    break;
                case "敵左中":
                    if (this.IsAttacker)
                    {
                        this.DefenseerMiddleLeft.IsAttacker.Value = isAttacker;
                    }
                    else
                    {
                        this.AttackerMiddleLeft.IsAttacker.Value = !isAttacker;
                    }
                    break;
                case "敵中中":
                    if (this.IsAttacker)
                    {
                        this.DefenseerMiddleCenter.IsAttacker.Value = isAttacker;
                    }
                    else
                    {
                        this.AttackerMiddleCenter.IsAttacker.Value = !isAttacker;
                    }
                    break;
                case "敵右中":
                    if (this.IsAttacker)
                    {
                        this.DefenseerMiddleRight.IsAttacker.Value = isAttacker;
                    }
                    else
                    {
                        this.AttackerMiddleRight.IsAttacker.Value = !isAttacker;
                    }
                    break;
                case "敵左後":
                    if (this.IsAttacker)
                    {
                        this.DefenseerRearLeft.IsAttacker.Value = isAttacker;
                    }
                    else
                    {
                        this.AttackerRearLeft.IsAttacker.Value = !isAttacker;
                    }
                    break;
                case "敵中後":
                    if (this.IsAttacker)
                    {
                        this.DefenseerRearCenter.IsAttacker.Value = isAttacker;
                    }
                    else
                    {
                        this.AttackerRearCenter.IsAttacker.Value = !isAttacker;
                    }
                    break;
                case "敵右後":
                    if (this.IsAttacker)
                    {
                        this.DefenseerRearRight.IsAttacker.Value = isAttacker;
                    }
                    else
                    {
                        this.AttackerRearRight.IsAttacker.Value = !isAttacker;
                    }
                    break;
                case "味方左先":
                    if (this.IsAttacker)
                    {
                        this.AttackerFrontLeft.IsAttacker.Value = isAttacker;
                    }
                    else
                    {
                        this.DefenseerFrontLeft.IsAttacker.Value = !isAttacker;
                    }
                    break;
                case "味方中先":
                    if (this.IsAttacker)
                    {
                        this.AttackerFrontCenter.IsAttacker.Value = isAttacker;
                    }
                    else
                    {
                        this.DefenseerFrontCenter.IsAttacker.Value = !isAttacker;
                    }
                    break;
                case "味方右先":
                    if (this.IsAttacker)
                    {
                        this.AttackerFrontRight.IsAttacker.Value = isAttacker;
                    }
                    else
                    {
                        this.DefenseerFrontRight.IsAttacker.Value = !isAttacker;
                    }
                    break;
                case "味方左中":
                    if (this.IsAttacker)
                    {
                        this.AttackerMiddleLeft.IsAttacker.Value = isAttacker;
                    }
                    else
                    {
                        this.DefenseerMiddleLeft.IsAttacker.Value = !isAttacker;
                    }
                    break;
                case "味方中中":
                    if (this.IsAttacker)
                    {
                        this.AttackerMiddleCenter.IsAttacker.Value = isAttacker;
                    }
                    else
                    {
                        this.DefenseerMiddleCenter.IsAttacker.Value = !isAttacker;
                    }
                    break;
                case "味方右中":
                    if (this.IsAttacker)
                    {
                        this.AttackerMiddleRight.IsAttacker.Value = isAttacker;
                    }
                    else
                    {
                        this.DefenseerMiddleRight.IsAttacker.Value = !isAttacker;
                    }
                    break;
                case "味方左後":
                    if (this.IsAttacker)
                    {
                        this.AttackerRearLeft.IsAttacker.Value = isAttacker;
                    }
                    else
                    {
                        this.DefenseerRearLeft.IsAttacker.Value = !isAttacker;
                    }
                    break;
                case "味方中後":
                    if (this.IsAttacker)
                    {
                        this.AttackerRearCenter.IsAttacker.Value = isAttacker;
                    }
                    else
                    {
                        this.DefenseerRearCenter.IsAttacker.Value = !isAttacker;
                    }
                    break;
                case "味方右後":
                    if (this.IsAttacker)
                    {
                        this.AttackerRearRight.IsAttacker.Value = isAttacker;
                    }
                    else
                    {
                        this.DefenseerRearRight.IsAttacker.Value = !isAttacker;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Starts a 20-minute flag timer for the column named by the key. Jin.Attacker selects the
    /// user's side and any other value selects the opposite side. Left keys set the Right counters
    /// and right keys set the Left counters; an unknown key falls to the default branch and also
    /// sets a Left counter.
    /// </summary>
    private void TotsugekiOccured(TotsugekiOccuredEventArgs e)
    {
        foreach ((string key, Jin value) in e.GetChanges())
        {
            var isAttacker = value == Jin.Attacker ? this.IsAttacker : !this.IsAttacker;
            switch (key)
            {
                case "敵左":
                case "味方左":
                    if (isAttacker)
                    {
                        this.AttackersRightFlagCount.DisapearedTime.Value = DateTime.Now.AddMinutes(20);
                    }
                    else
                    {
                        this.DefenseersRightFlagCount.DisapearedTime.Value = DateTime.Now.AddMinutes(20);
                    }
                    break;
                case "敵中":
                case "味方中":
                    if (isAttacker)
                    {
                        this.AttackersCenterFlagCount.DisapearedTime.Value = DateTime.Now.AddMinutes(20);
                    }
                    else
                    {
                        this.DefenseersCenterFlagCount.DisapearedTime.Value = DateTime.Now.AddMinutes(20);
                    }
                    break;
                case "敵右":
                case "味方右":
                default:
                    if (isAttacker)
                    {
                        this.AttackersLeftFlagCount.DisapearedTime.Value = DateTime.Now.AddMinutes(20);
                    }
                    else
                    {
                        this.DefenseersLeftFlagCount.DisapearedTime.Value = DateTime.Now.AddMinutes(20);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Returns the time elapsed since the start of the current window (10:00-13:59:59,
    /// 15:00-18:59:59 or 20:00-23:59:59 today), or null outside them; at 16:30 it returns 1:30. The
    /// bounds are built by formatting today's date and parsing it back with a time appended.
    /// </summary>
    private TimeSpan? GetKeika()
    {
        var current = DateTime.Now;

        var day = current.ToString("yyyy/MM/dd");

        if (DateTime.Parse(day + " 10:00") <= current && current <= DateTime.Parse(day + " 13:59:59"))
        {
            return current - DateTime.Parse(day + " 10:00");
        }

        if (DateTime.Parse(day + " 15:00") <= current && current <= DateTime.Parse(day + " 18:59:59"))
        {
            return current - DateTime.Parse(day + " 15:00");
        }

        if (DateTime.Parse(day + " 20:00") <= current && current <= DateTime.Parse(day + " 23:59:59"))
        {
            return current - DateTime.Parse(day + " 20:00");
        }

        return null;
    }

    /// <summary>
    /// Maps a point total to a step: above 90000 gives 6, above 50000 gives 5, above 20000 gives 4,
    /// above 5000 gives 3, and anything else gives 1. The bounds are exclusive, so exactly 5000
    /// gives 1 and 30000 gives 4; no total yields 2.
    /// </summary>
    private double GetFunkiScale(double totalPoint)
    {
        if (totalPoint > 90000)
        {
            return 6;
        }

        if (totalPoint > 50000)
        {
            return 5;
        }

        if (totalPoint > 20000)
        {
            return 4;
        }

        if (totalPoint > 5000)
        {
            return 3;
        }

        return 1;
    }

    /// <summary>
    /// Ratio of the user's side's points to the other side's: attackers over defenders when
    /// IsAttacker, otherwise the inverse. Unparsable or zero points on either side give 1, which
    /// also avoids dividing by zero; 3000 against 2000 as attacker gives 1.5.
    /// </summary>
    private double GetRatio()
    {
        if (
            (!double.TryParse(AttackersPointLetter.Value, out var attackersPoint) ||
            (!double.TryParse(DefenseersPointLetter.Value, out var defenseersPoint))) ||
            attackersPoint == 0 || defenseersPoint == 0
        )
        {
            return 1;
        }

        return this.IsAttacker ? (attackersPoint / defenseersPoint) : (defenseersPoint / attackersPoint);
    }

    private void Recalculation()
    {
        var ratio = this.GetRatio();

        // Truncates rather than rounds to two decimals: 1.2389 becomes 123.89, then 123, then
        // 1.23.
        SenkaRateText.Value = (Math.Truncate(ratio * Math.Pow(10, 2)) / Math.Pow(10, 2)).ToString();

        var now = DateTime.Now;

        var done = false;

        // Within the first hour after one of the three start times on Time, the second timer is
        // fixed at that start plus one hour and done is set, so a disappearance time cannot move
        // it. During the first 30 minutes, the first timer is fixed at start plus 30 and the
        // method returns before the ratio-based step.
        if (Time.Jin1Start < now && now < Time.Jin1Start.AddHours(1))
        {
            done = true;
            TotsuNextTime2.Value = Time.Jin1Start.Add(new(1, 0, 0));

            if (now < Time.Jin1Start.AddMinutes(30))
            {
                TotsuNextTime1.Value = Time.Jin1Start.AddMinutes(30);
                return;
            }
        }
        else if (Time.Jin2Start < now && now < Time.Jin2Start.AddHours(1))
        {
            done = true;
            TotsuNextTime2.Value = Time.Jin2Start.Add(new(1, 0, 0));

            if (now < Time.Jin2Start.AddMinutes(30))
            {
                TotsuNextTime1.Value = Time.Jin2Start.AddMinutes(30);
                return;
            }
        }
        else if (Time.Jin3Start < now && now < Time.Jin3Start.AddHours(1))
        {
            done = true;
            TotsuNextTime2.Value = Time.Jin3Start.Add(new(1, 0, 0));

            if (now < Time.Jin3Start.AddMinutes(30))
            {
                TotsuNextTime1.Value = Time.Jin3Start.AddMinutes(30);
                return;
            }
        }

        // The delay in minutes is ratio × 90, clamped to 45-90: ratio 0.8 gives 72, 0.4 gives 45
        // and 1.5 gives 90.
        var time = Math.Min(90, Math.Max(45, (ratio * 0.9 * 100)));

        if (TotsuDisapearedTime1.Value != null)
        {
            // Only a set disappearance time yields a next-time; an unset one leaves the previous
            // next-time as it was.
            TotsuNextTime1.Value = TotsuDisapearedTime1.Value.Value.AddMinutes(time);
        }
        if (!done && TotsuDisapearedTime2.Value != null)
        {
            TotsuNextTime2.Value = TotsuDisapearedTime2.Value.Value.AddMinutes(time);
        }
    }

    /// <summary>
    /// True for hours before 10 and for the 14 and 19 o'clock hours, which lie outside the windows
    /// GetKeika checks; such times are shown as the end marker and left out when copying.
    /// </summary>
    private bool GetIsInterval(DateTime time)
    {
        return time.Hour switch
        {
            < 10 or 14 or 19 => true,
            _ => false,
        };
    }
}

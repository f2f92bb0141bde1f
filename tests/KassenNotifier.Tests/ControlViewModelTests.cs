/*
 * Drives two control view models through their commands and checks the formatted countdown text.
 * Reflesh is called after each click so that IsClose and CountDown reflect the new state.
 */
using Evreren.KassenNotifier.View.Control;
using Evreren.Library.Type;

namespace KassenNotifier.Tests;

public class ControlViewModelTests
{
    [Fact]
    public void KonidaClosesForFiftyMinutesAndReopens()
    {
        var konida = new KonidaViewModel();
        konida.ClickKonidaCommand.Execute();
        konida.Reflesh();
        Assert.True(konida.IsClose.Value);
        // The seconds digit is left open because a few seconds may pass between the click and
        // Reflesh, so a fifty-minute close reads 49:5x.
        Assert.Matches(@"^49:5\d$", konida.CountDown.Value);

        // "up" adds one minute and "down" removes it again, so 49:5x becomes 50:5x and then 49:5x.
        konida.CountDownShiftCommand.Execute("up");
        Assert.Matches(@"^50:5\d$", konida.CountDown.Value);
        konida.CountDownShiftCommand.Execute("down");
        Assert.Matches(@"^49:5\d$", konida.CountDown.Value);

        konida.ClickKonidaCommand.Execute();
        konida.Reflesh();
        Assert.False(konida.IsClose.Value);
        Assert.Equal("--:--", konida.CountDown.Value);
    }

    [Fact]
    public void JinChangesHandsAndItsTimerEnds()
    {
        var jin = new NomalJinViewModel(true, Nation.Oda, Nation.Tokugawa);
        // With no timer running, the paste text is the owner's name followed by four dashes.
        Assert.Equal("＄織田----", jin.GetPasteLetter());

        jin.ClickJinCommand.Execute();
        Assert.Equal(Nation.Tokugawa, jin.Seiryoku.Value);
        Assert.Matches(@"^＄徳川4:5\d$", jin.GetPasteLetter());

        jin.ClickJinCommand.Execute();
        Assert.False(jin.IsAttacker.Value);
        Assert.Equal("＄徳川----", jin.GetPasteLetter());

        // 時間切れは Reflesh でタイマーを終える
        jin.IsAttacker.Value = true;
        // The expiry time is set one second in the past so that Reflesh treats the timer as ended.
        // IsAttacker is expected to stay as it was.
        jin.NextTime.Value = DateTime.Now.AddSeconds(-1);
        jin.Reflesh();
        Assert.True(jin.IsAttacker.Value);
        Assert.Null(jin.NextTime.Value);
        Assert.Equal(string.Empty, jin.PopupTime.Value);
    }
}

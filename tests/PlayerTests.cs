using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace BGMPlayer.Tests
{
    // テストのプロセスがランチャーになる
    public class PlayerTests
    {
        private static readonly string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BGMPlayer.exe");

        private static Process Start(string file, string args)
        {
            return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
        }

        private static Process StartPlayer()
        {
            Process player = Start("mono", "\"" + exe + "\"");
            Task<string> line = player.StandardOutput.ReadLineAsync();
            Assert.True(line.Wait(60000));
            Assert.Contains("bgm.mp3", line.Result);
            return player;
        }

        [Fact]
        public void PlaysWhileLauncherRuns()
        {
            Process player = StartPlayer();
            Assert.False(player.WaitForExit(4000));
            player.Kill();
        }

        [Fact]
        public void EndsWhenLauncherEnds()
        {
            Process launcher = Start("sh", "-c \"mono '" + exe + "' & sleep 2\"");
            Task<string> output = launcher.StandardOutput.ReadToEndAsync();
            Assert.True(output.Wait(60000));
            Assert.Contains("bgm.mp3", output.Result);
        }

        [Fact]
        public void SecondStartEndsFirstPlayer()
        {
            Process first = StartPlayer();
            Process second = StartPlayer();
            Assert.True(first.WaitForExit(30000));
            Assert.False(second.WaitForExit(3000));
            second.Kill();
        }
    }
}

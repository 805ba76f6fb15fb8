/*
 * Runs the built game as a separate dotnet process, feeds it a scripted first-run session on
 * standard input and checks the screens it prints. Each run gets its own data folder under the
 * temp path, so no earlier save affects it. The server address uses a free port, and no server is
 * started on it in this test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The program started as the README starts it, fed the README's first-run commands on standard input.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void ANewPlayerCalibratesReachesTheMainMenuAndWinsALevel()
        {
            // Ten taps on the calibration background, each followed by 1.5 seconds of waiting.
            var taps = Enumerable.Repeat("press ClickableBackground\nwait 1.5\n", 10);
            // The first show prints the main menu. The last one prints the screen after 45 seconds
            // of auto-played level.
            string commands = "wait 4\npress StartCalibration\nwait 1.7\n" + string.Concat(taps) + "press Next\nshow\n"
                + "press PlayStory\ncall ChooseLevels SelectLevel monday\npress StartLevel\nwait 2\n"
                + "call AutoPlayer Enable true\npress TapToStart\nwait 45\nshow\nquit\n";

            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = AppContext.BaseDirectory
            };
            start.Environment["UNITY_DATA_PATH"] = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid());
            start.Environment["GAME_SERVER_ADDRESS"] = "http://127.0.0.1:" + Launch.FreePort();
            using var game = Process.Start(start);
            // Input is closed after writing, so the game reaches the end of its commands. Output
            // is read to the end before WaitForExit, so a full output pipe cannot block both
            // sides.
            game.StandardInput.Write(commands);
            game.StandardInput.Close();
            string output = game.StandardOutput.ReadToEnd();
            game.WaitForExit();

            // The first MainMenu screen printed is checked. The last printed screen is the one
            // after the level.
            string menu = output.Substring(output.IndexOf("screen MainMenu"));
            Assert.Contains("PlayStory=Story mode", menu);
            string won = output.Substring(output.LastIndexOf("screen "));
            Assert.Contains("popup YouWinPopup", won);
            // The points must start with a digit from 1 to 9, so a score of 0 fails.
            Assert.Matches("LevelPoints=[1-9]", won);
        }
    }
}

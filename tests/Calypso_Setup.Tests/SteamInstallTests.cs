/*
 * Drives Form1's Steam install from end to end against a local PatchServer. Each test writes files
 * into a temporary server folder, may place SHB.exe in a temporary game folder, then calls
 * ClickSteam, which shows the form on a shared STA thread and lets a WinForms timer answer each
 * dialog. After the form closes, the tests check the dialog titles in captions, the paths the
 * server was asked for, the files written under the game folder and the progress bar. The expected
 * file list is read from the string literals in an embedded copy of Form1.cs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Calypso_Setup.Tests
{
    // The Steam button's install, driven through Form1 under Xvfb: a timer plays the user.
    public class SteamInstallTests : IDisposable
    {
        /// <summary>
        /// After a full install, the progress bar's Maximum and its final Value must both equal
        /// this.
        /// </summary>
        private const int TotalFileSize = 491520;

        // Mono's WinForms posts every await's continuation to the first thread that ran it, so all tests share one
        private static readonly BlockingCollection<Action> uiThread = StartUiThread();

        private readonly string gameFolder = NewFolder();
        private readonly string serverFolder = NewFolder();
        private readonly string[] fileURLs = ReadFileURLs();
        /// <summary>
        /// Holds the titles of the dialogs the timer answered, in order. The first is the folder
        /// picker's, so the tests compare from the second on.
        /// </summary>
        private readonly List<string> captions = new List<string>();
        private ProgressBar progressBar;

        public SteamInstallTests()
        {
            // The folder picker opens at the current directory
            Directory.SetCurrentDirectory(gameFolder);
        }

        public void Dispose()
        {
            // Moves off the game folder before deleting it, then deletes the server folder, both
            // with their contents.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(gameFolder, true);
            Directory.Delete(serverFolder, true);
        }

        [Fact]
        public void InstallWritesEveryListedFileAndSaysDone()
        {
            File.WriteAllBytes(Path.Combine(gameFolder, "SHB.exe"), new byte[] { 1 });
            Dictionary<string, byte[]> served = ServeFiles(fileURLs);

            using (StartServer())
            {
                ClickSteam(false);
            }

            // Only one dialog follows the picker, titled Done.
            Assert.Equal(new[] { "Done" }, captions.Skip(1));
            Assert.Equal(728, fileURLs.Length);
            Assert.Equal(fileURLs.Length, GameFiles().Count);
            foreach (string fileURL in fileURLs)
            {
                Assert.Equal(served[fileURL], File.ReadAllBytes(Path.Combine(gameFolder, fileURL)));
            }
            Assert.Equal(TotalFileSize, progressBar.Maximum);
            Assert.Equal(progressBar.Maximum, progressBar.Value);
        }

        [Fact]
        public void FolderWithoutExeIsRefused()
        {
            ServeFiles(fileURLs);

            using (PatchServer server = StartServer())
            {
                ClickSteam(false);
                // Without SHB.exe in the picked folder, nothing is requested and an Error dialog
                // follows the picker.
                Assert.Empty(server.Requests);
            }

            Assert.Equal(new[] { "Error" }, captions.Skip(1));
            Assert.Empty(GameFiles());
        }

        [Fact]
        public void FailedDownloadStopsTheInstall()
        {
            File.WriteAllBytes(Path.Combine(gameFolder, "SHB.exe"), new byte[] { 1 });
            // Entry 100 is left off the server. The server then logs entries 0 through 100, which
            // is 101 requests in list order, so downloads run one at a time and stop at the first
            // 404, and the game folder keeps exactly entries 0 to 99.
            int missing = 100;
            ServeFiles(fileURLs.Where((fileURL, index) => index != missing));

            using (PatchServer server = StartServer())
            {
                ClickSteam(false);
                Assert.Equal(fileURLs.Take(missing + 1).Select(ToUrlPath), server.Requests);
            }

            Assert.Equal(new[] { "Error" }, captions.Skip(1));
            Assert.Equal(fileURLs.Take(missing).Select(fileURL => Path.GetFullPath(Path.Combine(gameFolder, fileURL))).OrderBy(file => file), GameFiles().OrderBy(file => file));
        }

        [Fact]
        public void CancelledPickerDoesNothing()
        {
            File.WriteAllBytes(Path.Combine(gameFolder, "SHB.exe"), new byte[] { 1 });
            ServeFiles(fileURLs);

            using (PatchServer server = StartServer())
            {
                ClickSteam(true);
                Assert.Empty(server.Requests);
            }

            // Only the picker's title is recorded, because cancelling it ends the run with no
            // request and no file.
            Assert.Single(captions);
            Assert.Empty(GameFiles());
        }

        // Shows Form1, clicks Steam, and answers each dialog: the first is the folder picker
        private void ClickSteam(bool cancelPicker)
        {
            var ended = new ManualResetEventSlim();
            uiThread.Add(() =>
            {
                var form = new Form1();
                var steamButton = (Button)form.Controls.Find("steamButton", true).Single();
                progressBar = (ProgressBar)form.Controls.Find("progressBar1", true).Single();
                var answered = new HashSet<Form>();
                var watch = Stopwatch.StartNew();
                // Stays at -1 until the install has ended, which is marked by answering a dialog
                // after the picker or by cancelling the picker, and from then on it counts ticks.
                int ticksSinceEnd = -1;
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (sender, e) =>
                {
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (dialog == form || !dialog.Visible || !answered.Add(dialog))
                        {
                            continue;
                        }
                        captions.Add(dialog.Text);
                        // The first visible form other than Form1 to be answered is taken as the
                        // picker. It is cancelled when cancelPicker is set and otherwise accepted
                        // at its starting folder, which is the game folder.
                        bool picker = answered.Count == 1;
                        (picker && cancelPicker ? dialog.CancelButton : dialog.AcceptButton).PerformClick();
                        if (!picker || cancelPicker)
                        {
                            ticksSinceEnd = 0;
                        }
                    }

                    // Close once the install has ended and no further dialog came, or on a hang
                    if ((ticksSinceEnd >= 0 && ++ticksSinceEnd > 5) || watch.Elapsed > TimeSpan.FromSeconds(60))
                    {
                        // The count reaches 1 on the answering tick, so this runs five ticks
                        // later, about 500 ms at a 100 ms interval. Closing every open form ends
                        // Application.Run below.
                        timer.Stop();
                        foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
                        {
                            open.Close();
                        }
                    }
                };
                // Starting the timer before the click lets its ticks run inside any modal loop
                // that the click opens.
                form.Shown += (sender, e) =>
                {
                    timer.Start();
                    steamButton.PerformClick();
                };
                Application.Run(form);
                // Releases the test thread waiting below once the form's message loop has ended.
                ended.Set();
            });
            ended.Wait();
        }

        /// <summary>
        /// A single background thread runs the queued actions one at a time for the life of the
        /// process, in the STA apartment that WinForms' folder dialog requires.
        /// </summary>
        private static BlockingCollection<Action> StartUiThread()
        {
            var work = new BlockingCollection<Action>();
            var thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }

        private PatchServer StartServer()
        {
            // Listens on the prefix read from the DownloadUrl app setting.
            return new PatchServer(serverFolder, ConfigurationManager.AppSettings["DownloadUrl"]);
        }

        // Puts each entry in the server's folder with bytes of its own, 700 each
        private Dictionary<string, byte[]> ServeFiles(IEnumerable<string> entries)
        {
            // The fixed seed gives the same bytes on every run. Each entry is keyed by its list
            // form, while its file sits at its URL form.
            var random = new Random(1);
            var served = new Dictionary<string, byte[]>();
            foreach (string entry in entries)
            {
                byte[] data = new byte[700];
                random.NextBytes(data);
                string file = Path.Combine(serverFolder, ToUrlPath(entry));
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, data);
                served[entry] = data;
            }
            return served;
        }

        private List<string> GameFiles()
        {
            // SHB.exe is left out, so only the files the install wrote are counted.
            return Directory.GetFiles(gameFolder, "*", SearchOption.AllDirectories).Where(file => Path.GetFileName(file) != "SHB.exe").ToList();
        }

        private static string ToUrlPath(string entry)
        {
            // List entries separate folders with a doubled slash, and collapsing it gives the path
            // the server is asked for.
            return entry.Replace("//", "/");
        }

        // The entries of steamButton_Click's list, from Form1.cs
        private static string[] ReadFileURLs()
        {
            using (var reader = new StreamReader(typeof(SteamInstallTests).Assembly.GetManifestResourceStream("Form1.cs")))
            {
                // Takes every double-quoted literal beginning with SHB_Data//, in source order,
                // and the request-order check above depends on that order.
                return Regex.Matches(reader.ReadToEnd(), "\"(SHB_Data//[^\"]+)\"").Cast<Match>().Select(match => match.Groups[1].Value).ToArray();
            }
        }

        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}

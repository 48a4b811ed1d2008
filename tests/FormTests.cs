/*
 * Each test runs on a fresh class instance with its own temporary folder and a freshly shown form,
 * and parallel test runs are switched off for the whole assembly because the tests share
 * Application.OpenForms and the thread's synchronization context. The constructor installs
 * PumpContext before it builds the form, so that the callbacks the form's background work posts
 * back are queued and then run on the test thread inside Wait. Dialogs answers any window that
 * opens during an action from a Windows Forms timer, which ticks only while something pumps
 * messages. Outputs are checked either with the program's own NetCDF helper, through Read, or with
 * ncdump.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KDF_LM.Tests
{
    /// <summary>
    /// Drives the form as a user would: controls found by name, Run clicked, the output file read
    /// back. Input files are made from CDL text with ncgen.
    /// </summary>
    public class FormTests : IDisposable
    {
        // Each scan as mass, intensity pairs. With CH2 at 0.03 % the masses 142.1722 and 156.1878
        // match, 100, 149.0233 and 73 do not.
        private static readonly double[][] Scans =
        {
            new[] { 100, 500, 142.1722, 200, 149.0233, 50 },
            new[] { 142.1722, 100, 156.1878, 400 },
            new[] { 73, 1000, 149.0233, 20 },
        };

        /// <summary>
        /// Set as the thread's synchronization context in the constructor and drained by Wait.
        /// </summary>
        private readonly PumpContext pump = new PumpContext();
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder; input,
        /// .cdl and output names therefore never clash between tests, and Dispose removes the
        /// folder with everything in it.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "kdf_" + Guid.NewGuid().ToString("N"))).FullName;
        private frmKDF_LM form;

        public FormTests()
        {
            // This has to come before the form is built, or creating its controls would install a
            // WindowsFormsSynchronizationContext in place of the PumpContext set on the next line.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            SynchronizationContext.SetSynchronizationContext(pump);
            form = new frmKDF_LM();
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void StartOpensTheWindowAndExitClosesIt()
        {
            // The tested form is closed first so that, once the program's own window is closed,
            // Application.OpenForms can be empty, as the last assert requires.
            form.Close();
            string title = null;
            // The invoked entry point has to pump messages for the timer in Dialogs to tick; the
            // first new window it finds is the program's main window, whose title is read before
            // the Close menu item is clicked.
            Dialogs(() => typeof(frmKDF_LM).Assembly.EntryPoint.Invoke(null, null), main =>
            {
                title = main.Text;
                ((MenuStrip)main.Controls.Find("menuStrip1", true)[0]).Items["mnuClose"].PerformClick();
            });
            Assert.Equal("KDF LM v1.1.1", title);
            Assert.Empty(Application.OpenForms.Cast<Form>());
        }

        [Fact]
        public void BrowseAddsEachChosenFileOnALineAndCancelEmptiesTheBox()
        {
            string a = MakeCdf("a.cdf", Scans), b = MakeCdf("b.cdf", Scans);
            Dialogs(() => Get<Button>("btnInput").PerformClick(), dialog =>
            {
                // The file name box is taken to be the combo box whose text is still empty; two
                // quoted, space-separated paths select both files at once.
                dialog.Controls.OfType<ComboBox>().First(c => c.Text == "").Text = "\"" + a + "\" \"" + b + "\"";
                dialog.Controls.OfType<Button>().First(c => c.Text == "Open").PerformClick();
            });
            // The trailing empty line shows that each chosen file is added followed by a line
            // break.
            Assert.Equal(new[] { a, b, "" }, Get<TextBox>("txbInput").Lines);

            Dialogs(() => Get<Button>("btnInput").PerformClick(), dialog => dialog.DialogResult = DialogResult.Cancel);
            Assert.Equal("", Get<TextBox>("txbInput").Text);
        }

        [Fact]
        public void MolecularTypeShowsItsMassDefectsAndScaleFactors()
        {
            Get<RadioButton>("rdbCH2").Checked = true;
            // The expected texts use the double's default ToString, so they follow the current
            // culture, as the labels are expected to.
            Assert.Equal(0.015650064140000808.ToString(), Get<Label>("lblMassDefect").Text);
            Assert.Equal(0.998883386495212.ToString(), Get<Label>("lblKDScale").Text);

            Get<RadioButton>("rdbCBr").Checked = true;
            // CBr shows one value for each of the labels 79 and 81, on two lines joined by \n.
            Assert.Equal("79: " + (-0.08166289999999776) + "\n81: " + (-0.0837094000000036), Get<Label>("lblMassDefect").Text);
            Assert.Equal("79: " + 1.000898200545729 + "\n81: " + 1.0009009119871173, Get<Label>("lblKDScale").Text);
        }

        [Fact]
        public void ThresholdCheckBoxEnablesAndDisablesTheThresholdBox()
        {
            Assert.False(Get<TextBox>("txbThreshold").Enabled);
            Get<CheckBox>("chbThreshold").Checked = true;
            Assert.True(Get<TextBox>("txbThreshold").Enabled);
            Get<CheckBox>("chbThreshold").Checked = false;
            Assert.False(Get<TextBox>("txbThreshold").Enabled);
        }

        /// <summary>
        /// Traced for Extract: scan 0 keeps only 142.1722 of its three masses, scan 1 keeps both,
        /// scan 2 keeps none, and the empty scan 3 keeps none, giving 1, 2, 0, 0. Erase keeps the
        /// rest: 100 and 149.0233 from scan 0, and 73 and 149.0233 from scan 2.
        /// </summary>
        [Theory]
        [InlineData("rdbExtract", "Extracted", new[] { 1, 2, 0, 0 }, new[] { 142.1722, 142.1722, 156.1878 })]
        [InlineData("rdbErase", "Erased", new[] { 2, 0, 2, 0 }, new[] { 100, 149.0233, 73, 149.0233 })]
        [InlineData("rdbFind", "Found", new[] { 0, 2, 0, 0 }, new[] { 142.1722, 156.1878 })]
        public void RunKeepsThePeaksTheModeSelects(string mode, string modeName, int[] pointCount, double[] masses)
        {
            // The last scan has no peaks and is written as an empty scan in every mode.
            Run(MakeCdf("run.cdf", Scans.Concat(new[] { new double[0] }).ToArray()), mode);

            Assert.Equal("Completed!", Status());
            Assert.Equal("", Get<TextBox>("txbInput").Text);
            // The output is written beside the input and is named from the input's base name, the
            // molecular type, the mode word and IE_ with the tolerance; with no threshold set, a
            // space is left before .cdf.
            var output = Read(Path.Combine(dir, "run CH2 " + modeName + " IE_0.03 .cdf"));
            Assert.Equal(pointCount, output["point_count"].dInt);
            // scan_index must be the running sum of point_count, starting at 0; for Extract, the
            // counts 1, 2, 0, 0 give 0, 1, 3, 3.
            Assert.Equal(new[] { 0, pointCount[0], pointCount[0] + pointCount[1], pointCount[0] + pointCount[1] + pointCount[2] }, output["scan_index"].dInt);
            // mass_values is a float variable, so it comes back in dSingle and the expected masses
            // are cast to float.
            Assert.Equal(masses.Select(m => (float)m), output["mass_values"].dSingle);
            float[] intensities = output["intensity_values"].dSingle;
            // Each scan's total_intensity must equal the sum of that scan's kept intensities; for
            // Extract, scan 0 gives 200 where the input held 750, so the totals are recomputed
            // after filtering.
            Assert.Equal(Enumerable.Range(0, 4).Select(s => intensities.Skip(output["scan_index"].dInt[s]).Take(pointCount[s]).Sum()), output["total_intensity"].dSingle);
        }

        [Fact]
        public void RunMatchesEveryScaleFactorOfTheMolecularType()
        {
            // At 0.001 % the three CCl2 factors do not overlap: 199.8481 lies on the 35,35 factor
            // alone and 199.8414 on the 37,37 factor alone.
            Run(MakeCdf("ccl2.cdf", new[] { new[] { 199.8481, 10, 100, 20, 199.8414, 30 } }), tolerance: "0.001", type: "rdbCCl2");

            var output = Read(Path.Combine(dir, "ccl2 CCl2 Extracted IE_0.001 .cdf"));
            Assert.Equal(new[] { 199.8481f, 199.8414f }, output["mass_values"].dSingle);
        }

        [Fact]
        public void RunNamesTheOutputAfterTheSettingsAndKeepsTheGlobalAttributes()
        {
            Get<CheckBox>("chbThreshold").Checked = true;
            Get<TextBox>("txbThreshold").Text = "300";
            Run(MakeCdf("name.cdf", Scans), "rdbErase", "rdbSiMePh", "0.07");

            string output = Path.Combine(dir, "name SiMePh Erased IE_0.07 TH_300.cdf");
            // ncdump -h prints the header as CDL, so the asserts also check the written types:
            // numbers appear without quotes and text in quotes.
            string header = Process.Start(new ProcessStartInfo("ncdump", "-h \"" + output + "\"") { UseShellExecute = false, RedirectStandardOutput = true }).StandardOutput.ReadToEnd();
            // The input holds 0. and "0" for these two attributes; the expected values are the
            // first and the last scan_acquisition_time that MakeCdf gives the three scans (1.5,
            // 2.5, 3.5), and the second one is kept as text.
            Assert.Contains(":actual_delay_time = 1.5 ;", header);
            Assert.Contains(":actual_run_time_length_ext = \"3.5\" ;", header);
            Assert.Contains(":dataset_origin = \"test\" ;", header);
        }

        [Fact]
        public void RunReadsEveryDataSegmentOfANetCdf4Input()
        {
            // The .nc name makes MakeCdf write a netCDF-4 file whose second data segment uses
            // variables suffixed with _1.
            Run(MakeCdf("seg.nc", Scans, new[] { new[] { 170.2035, 7 }, new[] { 100, 8, 184.2191, 9 } }));

            var output = Read(Path.Combine(dir, "seg CH2 Extracted IE_0.03 .cdf"));
            // The three counts of the first segment are followed by the second segment's: 170.2035
            // is kept, and in the next scan only 184.2191 is kept.
            Assert.Equal(new[] { 1, 2, 0, 1, 1 }, output["point_count"].dInt);
            Assert.Equal(new[] { 142.1722f, 142.1722f, 156.1878f, 170.2035f, 184.2191f }, output["mass_values"].dSingle);
            // MakeCdf's time counter runs on across the segments, so the merged output carries the
            // times 4.5 and 5.5 for the second segment's scans.
            Assert.Equal(new[] { 1.5f, 2.5f, 3.5f, 4.5f, 5.5f }, output["scan_acquisition_time"].dSingle);
        }

        [Theory]
        [InlineData("abc", false, "", "Please choose Tolerance value(%).")]
        [InlineData("0.03", true, "3.5", "Please input value for threshold.")]
        public void RunRefusesAToleranceOrThresholdItCannotUse(string tolerance, bool threshold, string thresholdText, string message)
        {
            // "3.5" is refused as a threshold in the second case, while the other tests accept
            // "300".
            string input = MakeCdf("bad.cdf", Scans);
            Get<CheckBox>("chbThreshold").Checked = threshold;
            Get<TextBox>("txbThreshold").Text = thresholdText;

            var shown = Dialogs(() => Run(input, tolerance: tolerance), Reply(DialogResult.OK));

            Assert.Equal(new[] { message }, shown);
            // Only the input and its .cdl text are left, so a refused run writes no output;
            // ordinal ordering keeps the comparison stable.
            Assert.Equal(new[] { "bad.cdf", "bad.cdl" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
        }

        [Fact]
        public void ThresholdRunKeepsEachPeakOnce()
        {
            Get<CheckBox>("chbThreshold").Checked = true;
            Get<TextBox>("txbThreshold").Text = "300";
            Run(MakeCdf("th.cdf", Scans));

            var output = Read(Path.Combine(dir, "th CH2 Extracted IE_0.03 TH_300.cdf"));
            int[] index = output["scan_index"].dInt, count = output["point_count"].dInt;
            // Peaks are sorted by mass so the check does not depend on their order within a scan.
            var scans = Enumerable.Range(0, 3).Select(s => output["mass_values"].dSingle.Skip(index[s]).Take(count[s]).OrderBy(m => m)).ToArray();
            // With a threshold of 300, Extract keeps the matching peaks and also the peaks at or
            // above 300: scan 0 keeps 100 (500) and 142.1722 (200) but drops 149.0233 (50). In
            // scan 1, 156.1878 (400) both matches and passes the threshold, yet it appears only
            // once, so the total is 100 + 400 = 500.
            Assert.Equal(new[] { 100f, 142.1722f }, scans[0]);
            Assert.Equal(new[] { 142.1722f, 156.1878f }, scans[1]);
            Assert.Equal(new[] { 73f }, scans[2]);
            Assert.Equal(new[] { 700f, 500f, 1000f }, output["total_intensity"].dSingle);
        }

        [Theory]
        [InlineData(DialogResult.No, "Completed!", true)]
        [InlineData(DialogResult.Yes, "Canceled!", false)]
        public void CancelStopsTheRunOnlyWhenConfirmed(DialogResult answer, string status, bool written)
        {
            // 20000 scans make the first file slow enough that Cancel is clicked while the run is
            // still going; the masses cycle through 100 to 149.
            var scans = Enumerable.Range(0, 20000).Select(s => new[] { 100.0 + s % 50, 10, 142.1722, 20, 73, 30 }).ToArray();
            // Run is not used here, so the form's starting choices apply; the expected output
            // names show these to be CCl2, Extract and 0.03.
            string input = MakeCdf("big.cdf", scans) + "\r\n" + MakeCdf("next.cdf", Scans);

            var shown = Dialogs(() =>
            {
                Get<TextBox>("txbInput").Text = input + "\r\n";
                Get<Button>("btnRun").PerformClick();
                // The confirmation box opens from this click and is answered by Reply. No lets
                // both files be written; Yes stops the run before either output exists.
                Get<Button>("btnCancel").PerformClick();
                Wait();
            }, Reply(answer));

            Assert.Equal(new[] { "Are you sure you want to cancel this operation?" }, shown);
            Assert.Equal(status, Status());
            Assert.Equal(written, File.Exists(Path.Combine(dir, "big CCl2 Extracted IE_0.03 .cdf")));
            Assert.Equal(written, File.Exists(Path.Combine(dir, "next CCl2 Extracted IE_0.03 .cdf")));
            Assert.True(Get<Button>("btnRun").Enabled && Get<Button>("btnInput").Enabled && !Get<Button>("btnCancel").Enabled);
        }

        [Fact]
        public void RunShowsWhyAFileFailedAndStopsTheList()
        {
            // The missing file comes first in the list, so the error has to stop the run before
            // next.cdf is processed.
            string missing = Path.Combine(dir, "missing.cdf"), input = missing + "\r\n" + MakeCdf("next.cdf", Scans);

            var shown = Dialogs(() => Run(input), Reply(DialogResult.OK));

            Assert.Equal(new[] { "Error while opening Netcdf file for data input " + missing }, shown);
            Assert.Equal("Error!", Status());
            Assert.False(File.Exists(Path.Combine(dir, "next CH2 Extracted IE_0.03 .cdf")));
            Assert.True(Get<Button>("btnRun").Enabled && Get<Button>("btnInput").Enabled && !Get<Button>("btnCancel").Enabled);
        }

        private T Get<T>(string name) where T : Control
        {
            // The search covers nested controls, and a name with no match throws.
            return (T)form.Controls.Find(name, true)[0];
        }

        private string Status()
        {
            return Get<StatusStrip>("statusStrip2").Items["lblStatus"].Text;
        }

        /// <summary>
        /// The input is given a trailing line break, as the Browse button leaves it.
        /// </summary>
        private void Run(string input, string mode = "rdbExtract", string type = "rdbCH2", string tolerance = "0.03")
        {
            Get<RadioButton>(mode).Checked = true;
            Get<RadioButton>(type).Checked = true;
            Get<ComboBox>("cmbTolerance").Text = tolerance;
            Get<TextBox>("txbInput").Text = input + "\r\n";
            Get<Button>("btnRun").PerformClick();
            Wait();
        }

        private void Wait()
        {
            var waited = Stopwatch.StartNew();
            do
            {
                // A run that never re-enables Run fails the test after a minute instead of hanging
                // it.
                Assert.True(waited.Elapsed < TimeSpan.FromMinutes(1), "The run did not end.");
                // DoEvents lets Dialogs' timer tick and lets the form handle its messages;
                // pump.Run then executes what the background work has posted.
                Application.DoEvents();
                Thread.Sleep(5);
                pump.Run();
            }
            while (!Get<Button>("btnRun").Enabled);
        }

        /// <summary>
        /// Runs action, handing each window that opens meanwhile (besides the tested form) to the
        /// next handler, and returns the texts of the message boxes among them.
        /// </summary>
        private List<string> Dialogs(Action action, params Action<Form>[] handlers)
        {
            var shown = new List<string>();
            // The tested form starts out as handled, so only windows that open later are handed to
            // the handlers.
            var handled = new HashSet<Form> { form };
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !handled.Contains(f));
                if (dialog == null) return;
                handled.Add(dialog);
                // A window whose type has a private instance field msgbox_text is counted as a
                // message box, and that field's value is recorded.
                var text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null) shown.Add((string)text.GetValue(dialog));
                // Handler index is the number of new windows so far minus one, capped at the last
                // handler: with a single handler, every window gets it.
                handlers[Math.Min(handled.Count - 2, handlers.Length - 1)](dialog);
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
            return shown;
        }

        private static Action<Form> Reply(DialogResult answer)
        {
            // Setting DialogResult on a modal form closes it with that answer.
            return box => box.DialogResult = answer;
        }

        /// <summary>
        /// Writes an ANDI-MS file of the given scans (mass, intensity pairs), one data segment per
        /// array, with a char and a short variable beside them, and returns its path.
        /// </summary>
        private string MakeCdf(string name, params double[][][] segments)
        {
            var dims = new StringBuilder("\terror_number = 1 ;\n\t_64_byte_string = 64 ;\n");
            var vars = new StringBuilder("\tchar error_log(error_number, _64_byte_string) ;\n\tshort a_d_coaddition_factor(scan_number) ;\n\tint actual_scan_number(scan_number) ;\n");
            // These two variables lie on the first segment's scan_number, so they take one value
            // per scan of segments[0] only.
            var data = new StringBuilder(" error_log = \"none\" ;\n a_d_coaddition_factor = " + Join(segments[0].Select(s => 1.0)) + " ;\n actual_scan_number = " + Join(segments[0].Select((s, i) => (double)i)) + " ;\n");
            // Shared by every segment, so the times go on rising 1.5, 2.5, … across segments.
            double time = 1.5;
            for (int g = 0; g < segments.Length; g++)
            {
                string seg = g == 0 ? "" : "_" + g;
                double[][] scans = segments[g];
                // point_number is the number of mass, intensity pairs; an empty scan adds 0.
                dims.AppendFormat("\tscan_number{0} = {1} ;\n\tpoint_number{0} = {2} ;\n", seg, scans.Length, scans.Sum(s => s.Length / 2));
                foreach (string v in new[] { "double scan_acquisition_time", "double total_intensity", "int scan_index", "int point_count" })
                    vars.AppendFormat("\t{0}{1}(scan_number{1}) ;\n", v, seg);
                vars.AppendFormat("\tfloat mass_values{0}(point_number{0}) ;\n\tfloat intensity_values{0}(point_number{0}) ;\n", seg);
                data.AppendFormat(" scan_acquisition_time{0} = {1} ;\n", seg, Join(scans.Select(s => time++)));
                data.AppendFormat(" total_intensity{0} = {1} ;\n", seg, Join(scans.Select(s => s.Where((x, i) => i % 2 == 1).Sum())));
                int start = 0;
                // start += n yields the new sum, and subtracting n gives the sum before this scan;
                // pair counts of 3, 2, 2 give 0, 3, 5.
                data.AppendFormat(" scan_index{0} = {1} ;\n", seg, Join(scans.Select(s => (double)(start += s.Length / 2) - s.Length / 2)));
                data.AppendFormat(" point_count{0} = {1} ;\n", seg, Join(scans.Select(s => (double)(s.Length / 2))));
                data.AppendFormat(" mass_values{0} = {1} ;\n", seg, Join(scans.SelectMany(s => s.Where((x, i) => i % 2 == 0))));
                data.AppendFormat(" intensity_values{0} = {1} ;\n", seg, Join(scans.SelectMany(s => s.Where((x, i) => i % 2 == 1))));
            }
            // The .cdl text is kept beside the input, which is why the refused-run test finds
            // bad.cdl.
            string cdl = Path.Combine(dir, Path.GetFileNameWithoutExtension(name) + ".cdl"), path = Path.Combine(dir, name);
            File.WriteAllText(cdl, "netcdf x {\ndimensions:\n" + dims + "variables:\n" + vars +
                "\n// global attributes:\n\t:dataset_origin = \"test\" ;\n\t:actual_delay_time = 0. ;\n\t:actual_run_time_length_ext = \"0\" ;\ndata:\n" + data + "}\n");
            // A name ending in .nc gives a netCDF-4 file; any other name gives the 64-bit offset
            // classic format.
            var ncgen = Process.Start(new ProcessStartInfo("ncgen", "-k " + (name.EndsWith(".nc") ? "nc4" : "64-bit-offset") + " -o \"" + path + "\" \"" + cdl + "\"") { UseShellExecute = false });
            ncgen.WaitForExit();
            Assert.Equal(0, ncgen.ExitCode);
            return path;
        }

        /// <summary>
        /// Runs what the form posts back from its worker (progress, the end of a run) on the test
        /// thread. The WindowsFormsSynchronizationContext that Mono's controls would install posts
        /// it to the first thread that used one, which need not be the one a test runs on.
        /// </summary>
        private sealed class PumpContext : SynchronizationContext
        {
            /// <summary>
            /// Post only queues the call; Send is left to the base class, which runs the callback
            /// at once on the caller's thread.
            /// </summary>
            private readonly ConcurrentQueue<Tuple<SendOrPostCallback, object>> posted = new ConcurrentQueue<Tuple<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state)
            {
                posted.Enqueue(Tuple.Create(d, state));
            }

            public void Run()
            {
                while (posted.TryDequeue(out var call)) call.Item1(call.Item2);
            }
        }

        private static string Join(IEnumerable<double> values)
        {
            // The invariant culture keeps a '.' decimal point in the CDL text, whatever the
            // current culture.
            return string.Join(", ", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>Reads every variable of a netCDF file through the program's own helper.</summary>
        private static Dictionary<string, NetCDF.NetCDF.NcData> Read(string path)
        {
            // Mode 0 opens the file read-only.
            Assert.Equal(0, NetCDFInterop.NetCDF.nc_open(path, 0, out int ncid));
            var header = new NetCDF.NetCDF.NcHeader();
            NetCDF.NetCDF.readHeader(path, ncid, ref header);
            var variables = new Dictionary<string, NetCDF.NetCDF.NcData>();
            for (int i = 0; i < header.nbVars; i++)
            {
                var data = new NetCDF.NetCDF.NcData();
                // error_log is a char variable, so readSlice leaves every array of its NcData
                // null; the short a_d_coaddition_factor comes back in dInt.
                NetCDF.NetCDF.readVariable(path, ncid, i, ref header, ref data);
                variables[header.Vars[i].name] = data;
            }
            NetCDFInterop.NetCDF.nc_close(ncid);
            return variables;
        }
    }
}

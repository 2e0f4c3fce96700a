/*
 * Tests the plate-output dialog end to end by opening it modally and acting inside its message
 * loop. Run and Answer use a WinForms timer on the test thread to reach each dialog while it is
 * open and to rethrow any failed assertion. Get and Raise use reflection to reach the dialog's
 * private controls and to fire the events a user's action would fire. The constructor points the
 * settings location at a fresh temporary folder, and Dispose deletes that folder, so saved
 * settings do not carry over from one test to another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using PlateSepaOutCS;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace Tests
{
    /// <summary>
    /// Drives the real dialog as the calling program and the user do. Each test keeps its settings in
    /// an application-data folder of its own under a temporary folder, never in the user's own.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// A random name under the system temp folder, so that concurrent or leftover runs cannot
        /// share a settings file.
        /// </summary>
        private readonly string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string config;

        public MainFormTests()
        {
            config = Path.Combine(temp, "config");
            Directory.CreateDirectory(temp);
            // Under Mono on Linux, the application-data special folder resolves to
            // XDG_CONFIG_HOME, so MainFormSetting's file lands at
            // config/PlateSepaOutCS/MainFormSetting.xml, as the unreadable-settings test relies
            // on.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        }

        public void Dispose()
        {
            // Recursive, so the settings file and any helper files a test created go with it.
            Directory.Delete(temp, true);
        }

        private static MainForm NewForm(params string[] plates)
        {
            var form = new MainForm();
            foreach (string plate in plates)
            {
                form.AddPlateName(plate);
            }
            return form;
        }

        /// <summary>
        /// Reads a private field by name; a renamed field makes GetField return null and the cast
        /// line throw.
        /// </summary>
        private static T Get<T>(MainForm form, string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// One cell value per row in row order, e.g. column 0 gives the tick states and column 1
        /// the plate names.
        /// </summary>
        private static object[] Column(DataGridView grid, int column)
        {
            return grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells[column].Value).ToArray();
        }

        // Calls a control's protected event method, as the control does when the user acts on it.
        private static void Raise(Control control, string method, EventArgs args)
        {
            // Invoke dispatches virtually, so the TextBox or PictureBox override and every handler
            // attached to the matching event run.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
        }

        // Runs show; each form of the given type that opens meanwhile is handed once to answer, from a
        // timer on this thread. A form whose answer throws is closed, and the exception rethrown here.
        private static List<Form> Answer(string typeName, Action<Form> answer, Action show)
        {
            var found = new List<Form>();
            Exception error = null;
            var timer = new Timer { Interval = 10 };
            timer.Tick += (s, e) =>
            {
                // ShowDialog pumps this thread's messages, so the tick runs while show is blocked;
                // Except(found) keeps a form that is still open from being answered twice.
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == typeName).Except(found).ToList())
                {
                    found.Add(open);
                    try
                    {
                        answer(open);
                    }
                    catch (Exception ex)
                    {
                        // Only the first failure is kept, and closing that form ends its modal
                        // loop so show can return.
                        error = error ?? ex;
                        open.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                show();
            }
            finally
            {
                // Stops the timer before a nested or later Answer starts its own, so no stale tick
                // keeps answering forms.
                timer.Dispose();
            }
            if (error != null)
            {
                // Rethrows with the original stack trace, so the test reports the failing
                // assertion and not this line.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            return found;
        }

        // Shows the dialog as the caller does, runs act in it, closes it if act left it open.
        private static DialogResult Run(MainForm form, Action act)
        {
            Answer(nameof(MainForm), open =>
            {
                act();
                // When act ended with a button that sets DialogResult, ShowDialog is already
                // returning; otherwise the dialog is closed here so the test does not hang.
                if (open.DialogResult == DialogResult.None)
                {
                    open.Close();
                }
            }, () => form.ShowDialog());
            return form.DialogResult;
        }

        [Fact]
        public void ListsEachPlateTicked()
        {
            using (var form = NewForm("CYAN", "MAGENTA", "YELLOW"))
            {
                var grid = Get<DataGridView>(form, "dataGridViewPlate");
                Run(form, () =>
                {
                    Assert.Equal(new object[] { "CYAN", "MAGENTA", "YELLOW" }, Column(grid, 1));
                    Assert.Equal(new object[] { true, true, true }, Column(grid, 0));
                });
            }
        }

        [Fact]
        public void NextDialogOpensWithTheFolderAcceptedByOk()
        {
            using (var first = NewForm("CYAN"))
            {
                Run(first, () =>
                {
                    // A folder that exists; OK saves it through MainFormSetting.Write, and the
                    // second dialog reads it back when it opens.
                    Get<TextBox>(first, "textBoxOutFolder").Text = temp;
                    Get<Button>(first, "buttonOK").PerformClick();
                });
            }
            using (var second = NewForm("CYAN"))
            {
                Run(second, () => Assert.Equal(temp, Get<TextBox>(second, "textBoxOutFolder").Text));
            }
        }

        [Fact]
        public void UnreadableSettingsLeaveTheBoxEmptyAndOkStillCloses()
        {
            string file = Path.Combine(config, "PlateSepaOutCS", "MainFormSetting.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Content that XmlSerializer cannot parse, so MainFormSetting.Read returns null
            // instead of a setting.
            File.WriteAllText(file, "not xml");
            using (var form = NewForm("CYAN"))
            {
                var box = Get<TextBox>(form, "textBoxOutFolder");
                DialogResult result = Run(form, () =>
                {
                    Assert.Equal("", box.Text);
                    box.Text = temp;
                    Get<Button>(form, "buttonOK").PerformClick();
                });
                Assert.Equal(DialogResult.OK, result);
            }
            // Even after a successful OK, the unreadable file keeps its content.
            Assert.Equal("not xml", File.ReadAllText(file));
        }

        [Fact]
        public void BrowseOpensAtTheBoxFolderAndOkPutsTheChosenFolderInTheBox()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            using (var form = NewForm("CYAN"))
            {
                var box = Get<TextBox>(form, "textBoxOutFolder");
                var browser = Get<FolderBrowserDialog>(form, "outFolderBrowserDialog");
                Run(form, () =>
                {
                    box.Text = temp;
                    // Cancel runs first: the box keeps temp, so the second browse opens at temp
                    // again, and OK then replaces the box with the home folder.
                    foreach (var choice in new[] { Tuple.Create("Cancel", temp), Tuple.Create("OK", home) })
                    {
                        string button = choice.Item1;
                        Answer("DialogForm", dialog =>
                        {
                            // Each browse opens with the box's current folder preselected.
                            Assert.Equal(temp, browser.SelectedPath);
                            // Mono's browser shows folders under the home folder; the test chooses that.
                            var tree = dialog.Controls.OfType<TreeView>().Single();
                            tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(node => node.Text == "Personal");
                            dialog.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
                        }, Get<Button>(form, "buttonOutFolderRef").PerformClick);
                        Assert.Equal(choice.Item2, box.Text);
                    }
                });
            }
        }

        [Fact]
        public void DropAcceptsAnExistingFolderOnly()
        {
            string file = Path.Combine(temp, "plate.txt");
            File.WriteAllText(file, "");
            // Builds a file-drop payload with the given paths, allowing every effect and starting
            // at None, so the assertions see only what the box sets.
            Func<string[], DragEventArgs> drag = paths => new DragEventArgs(
                new DataObject(DataFormats.FileDrop, paths), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
            using (var form = NewForm("CYAN"))
            {
                var box = Get<TextBox>(form, "textBoxOutFolder");
                Run(form, () =>
                {
                    Assert.True(box.AllowDrop);
                    // The folder is listed before a file; the drop is still accepted and the box
                    // takes the folder.
                    DragEventArgs folder = drag(new[] { temp, file });
                    Raise(box, "OnDragEnter", folder);
                    Assert.Equal(DragDropEffects.Copy, folder.Effect);
                    Raise(box, "OnDragDrop", folder);
                    Assert.Equal(temp, box.Text);
                    // A lone file and a path that does not exist are both refused at drag-enter.
                    foreach (string refused in new[] { file, Path.Combine(temp, "missing") })
                    {
                        DragEventArgs e = drag(new[] { refused });
                        Raise(box, "OnDragEnter", e);
                        Assert.Equal(DragDropEffects.None, e.Effect);
                    }
                });
            }
        }

        [Fact]
        public void MenuUnticksAndTicksEveryPlate()
        {
            using (var form = NewForm("CYAN", "MAGENTA"))
            {
                var grid = Get<DataGridView>(form, "dataGridViewPlate");
                Run(form, () =>
                {
                    Get<ToolStripMenuItem>(form, "menuItemDeselectAll").PerformClick();
                    Assert.Equal(new object[] { false, false }, Column(grid, 0));
                    Get<ToolStripMenuItem>(form, "menuItemSelectAll").PerformClick();
                    Assert.Equal(new object[] { true, true }, Column(grid, 0));
                });
            }
        }

        [Fact]
        public void OkWarnsAndStaysOpenUntilThePlatesAndFolderAreValid()
        {
            using (var form = NewForm("CYAN"))
            {
                var grid = Get<DataGridView>(form, "dataGridViewPlate");
                var box = Get<TextBox>(form, "textBoxOutFolder");
                var ok = Get<Button>(form, "buttonOK");
                Action<Control> warns = focus =>
                {
                    // Each warning box is closed as soon as it appears, and the list of warnings
                    // found shows exactly one, captioned with the dialog's title through
                    // UIUtils.ShowMsg.
                    var warnings = Answer("MessageBoxForm", warning => warning.Close(), ok.PerformClick);
                    Assert.Equal(new[] { "pSepaOut" }, warnings.Select(warning => warning.Text));
                    Assert.Equal(DialogResult.None, form.DialogResult);
                    // Focus moves to whatever needs fixing: the grid when no plate is ticked, the
                    // box when the folder is empty or missing.
                    Assert.True(focus.Focused);
                };
                DialogResult result = Run(form, () =>
                {
                    // Unticking the only plate while the folder is valid makes the plates alone
                    // the reason for the warning.
                    grid.Rows[0].Cells[0].Value = false;
                    box.Text = temp;
                    warns(grid);
                    grid.Rows[0].Cells[0].Value = true;
                    box.Text = "";
                    warns(box);
                    box.Text = Path.Combine(temp, "missing");
                    warns(box);
                    box.Text = temp;
                    ok.PerformClick();
                });
                Assert.Equal(DialogResult.OK, result);
            }
        }

        [Fact]
        public void EscAndCancelCloseWithCancelAndSaveNothing()
        {
            foreach (bool esc in new[] { true, false })
            {
                using (var form = NewForm("CYAN"))
                {
                    var box = Get<TextBox>(form, "textBoxOutFolder");
                    Run(form, () =>
                    {
                        box.Text = temp;
                        if (esc)
                        {
                            // Sends the key through the same preprocessing a real Escape key press
                            // gets, so whatever the dialog maps Escape to handles it.
                            Message key = Message.Create(box.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)Keys.Escape, IntPtr.Zero);
                            box.PreProcessMessage(ref key);
                        }
                        else
                        {
                            Get<Button>(form, "buttonCancel").PerformClick();
                        }
                        Assert.Equal(DialogResult.Cancel, form.DialogResult);
                    });
                }
            }
            // MainFormSetting.Write creates this folder, so its absence shows that neither closing
            // path saved settings.
            Assert.False(Directory.Exists(config));
        }

        [Fact]
        public void CallerReadsTheTickedPlatesAndFolderAfterOk()
        {
            using (var form = NewForm("CYAN", "MAGENTA", "YELLOW"))
            {
                DialogResult result = Run(form, () =>
                {
                    // Unticks MAGENTA, the second of three plates, so only CYAN and YELLOW remain
                    // ticked.
                    Get<DataGridView>(form, "dataGridViewPlate").Rows[1].Cells[0].Value = false;
                    Get<TextBox>(form, "textBoxOutFolder").Text = temp;
                    Get<Button>(form, "buttonOK").PerformClick();
                });
                Assert.Equal(DialogResult.OK, result);
                // The ticked names come back in grid order; the count is 2, so index 1 is YELLOW
                // and index 2 is already past the end, which yields null.
                form.GetOutPlateList(out List<string> list);
                Assert.Equal(new[] { "CYAN", "YELLOW" }, list);
                Assert.Equal(2, form.GetOutPlateCount());
                Assert.Equal("YELLOW", form.GetOutPlateName(1));
                Assert.Null(form.GetOutPlateName(2));
                Assert.Equal(temp, form.GetOutFolder());
            }
        }

        [Fact]
        public void LogoClickOpensTheVendorSite()
        {
            // A stand-in browser: Mono starts a URL as a program of that name found on PATH.
            string bin = Path.Combine(temp, "bin");
            // Within bin, the directory is "https:" and the file is named after the host, so the
            // script sits at a PATH-relative path that matches the logo's target.
            string browser = Path.Combine(bin, "https:", "www.vendor.example");
            string opened = Path.Combine(temp, "opened");
            Directory.CreateDirectory(Path.GetDirectoryName(browser));
            // The script only creates the marker file, which is how the test sees that a launch
            // happened.
            File.WriteAllText(browser, "#!/bin/sh\ntouch '" + opened + "'\n");
            // Waits for chmod to finish, since the script must be executable before the logo is
            // clicked.
            Process.Start("chmod", "+x " + browser).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // bin goes first, so it is searched before any real browser on PATH.
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            try
            {
                using (var form = NewForm("CYAN"))
                {
                    Run(form, () => Raise(Get<PictureBox>(form, "pictureBoxLogo"), "OnClick", EventArgs.Empty));
                }
                // The launch runs in its own process, so the test polls for up to 100 × 100 ms,
                // ten seconds, before failing.
                for (int i = 0; i < 100 && !File.Exists(opened); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.True(File.Exists(opened));
            }
            finally
            {
                // Restores PATH even when the test fails, because environment variables apply to
                // the whole test process.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ReprogramFlash_CS;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives Form1 through its controls on the display, answering its modal dialogs from a timer
/// that keeps ticking inside their loops: message boxes are recorded and closed, and the file
/// dialog is given the file to open.
/// </summary>
public abstract class FormDriver : IDisposable
{
    protected readonly Form1 form;
    protected readonly List<string> messages = new List<string>();
    readonly System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 50 };
    // One lasting file: Mono's file dialog opens in the folder it last used, and where that folder
    // is gone it falls back to ~/Desktop, which may not exist.
    static readonly string romFile = Path.Combine(Path.GetTempPath(), "image.rom");
    string fileToOpen;

    static FormDriver()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }

    protected FormDriver()
    {
        form = new Form1();
        form.Show();
        form.Activate();
        Pump(() => Form.ActiveForm == form);
        answer.Tick += Answer;
        answer.Start();
    }

    public virtual void Dispose()
    {
        answer.Stop();
        form.Close();
    }

    protected T Get<T>(string name)
    {
        return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    static IEnumerable<Control> All(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }

    void Answer(object sender, EventArgs e)
    {
        foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
        {
            FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            if (text != null)
            {
                messages.Add((string)text.GetValue(open));
                open.Close();
            }
            else if (fileToOpen != null)
            {
                All(open).OfType<ComboBox>().First(c => c.Text.EndsWith(".rom")).Text = fileToOpen;
                fileToOpen = null;
                // Clicked after this tick, so that a message box it shows is answered by the next.
                Button button = All(open).OfType<Button>().First(b => b.Text.Contains("Open"));
                open.BeginInvoke((Action)button.PerformClick);
            }
        }
    }

    protected static void Pump(Func<bool> done, int seconds = 10)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    protected void Click(string button)
    {
        Get<Button>(button).PerformClick();
    }

    protected void Load(int target, string content)
    {
        Get<ComboBox>("ComboBox_target").SelectedIndex = target;
        File.WriteAllText(romFile, content);
        fileToOpen = romFile;
        Click("ButtonLoad");
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
[assembly: CollectionBehavior(DisableTestParallelization = true)]
namespace PelmeFen.Tests {
    /// <summary>
    /// Test helper: a real MainForm over a fresh temporary folder, shown under Xvfb, and an answerer
    /// that acts on each modal dialog the form opens, in order, as a user would.
    /// </summary>
    public sealed class Ui : IDisposable {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "pelmefen-test-" + Guid.NewGuid().ToString("N"));
        public Store Store; public MainForm Form;
        public readonly List<string> Said = new List<string>();
        readonly List<string> unexpected = new List<string>();
        readonly Queue<Action<Form>> replies = new Queue<Action<Form>>();
        readonly HashSet<Form> busy = new HashSet<Form>();
        readonly Timer timer = new Timer { Interval = 20 };
        Form last;
        /// <summary>
        /// The seed runs on a first Store; the form then opens the ledger again from its folder, as
        /// the program does at start. The usage-disabled marker keeps the tests off the network.
        /// </summary>
        public Ui(Action<Store> seed = null) { Directory.CreateDirectory(Folder); System.IO.File.WriteAllText(Path.Combine(Folder, "usage-disabled"), "disabled"); if (seed != null) seed(new Store(Folder)); timer.Tick += Tick; timer.Start(); Open(); }
        public void Open(bool show = true) { if (Form != null) Form.Dispose(); Store = new Store(Folder); Form = new MainForm(Store); if (show) { Form.Show(); Application.DoEvents(); } }
        public void Dispose() { timer.Dispose(); Form.Dispose(); Directory.Delete(Folder, true); }
        void Tick(object sender, EventArgs e) {
            var top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && f.DialogResult == DialogResult.None);
            if (top == null) { last = null; return; }
            if (top == last || busy.Contains(top)) return;
            last = top; busy.Add(top);
            Action<Form> reply = replies.Count > 0 ? replies.Dequeue() : f => { unexpected.Add("unexpected dialog: " + Message(f)); f.Close(); };
            top.BeginInvoke((Action)delegate { try { reply(top); } catch (Exception ex) { unexpected.Add(ex.ToString()); top.Close(); } finally { busy.Remove(top); } });
        }
        /// <summary>
        /// Runs act with the replies queued for the dialogs it opens; every reply must be used.
        /// </summary>
        public T With<T>(Func<T> act, params Action<Form>[] answers) {
            foreach (var a in answers) replies.Enqueue(a);
            T result = act(); Application.DoEvents();
            Assert.Empty(unexpected); Assert.Empty(replies); return result;
        }
        public void Press(string text, params Action<Form>[] answers) { Press(Form, text, answers); }
        public void Press(Control root, string text, params Action<Form>[] answers) {
            var b = Find<Button>(root, x => x.Text == text);
            for (Control c = b; c != null; c = c.Parent) if (c is TabPage) ((TabControl)c.Parent).SelectedTab = (TabPage)c;
            With(() => { b.PerformClick(); return 0; }, answers);
        }
        public static T Find<T>(Control root, Func<T, bool> ok) where T : Control { var all = All<T>(root).Where(ok).ToList(); Assert.NotEmpty(all); return all[0]; }
        public static IEnumerable<T> All<T>(Control root) where T : Control { foreach (Control c in root.Controls) { if (c is T) yield return (T)c; foreach (var k in All<T>(c)) yield return k; } }
        /// <summary>
        /// Brings tab i to the front, as a user looking at it would, and returns it.
        /// </summary>
        public TabPage Page(int i) { var tabs = Find<TabControl>(Form, t => true); tabs.SelectedIndex = i; return tabs.TabPages[i]; }
        public DataGridView Accounts { get { return Find<DataGridView>(Page(0), g => g.Columns.Contains("Phone")); } }
        public DataGridView History { get { return Find<DataGridView>(Page(0), g => g.Columns.Contains("Saat")); } }
        public TextBox Search { get { return Find<TextBox>(Page(0), t => true); } }
        public CheckBox Archived { get { return Find<CheckBox>(Page(0), c => c.Text == "Arşivdekiler"); } }
        public DataGridView Cash { get { return Find<DataGridView>(Page(1), g => true); } }
        public static List<string> Column(DataGridView grid, string name) { return grid.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[name].Value)).ToList(); }
        public static void Select(DataGridView grid, int row) { grid.CurrentCell = grid.Rows[row].Cells[0]; }
        /// <summary>
        /// Writes a w×h PNG into dir, for a user to pick as a photo.
        /// </summary>
        public static string Picture(string dir, int w, int h) { string path = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".png"); using (var b = new System.Drawing.Bitmap(w, h)) b.Save(path, System.Drawing.Imaging.ImageFormat.Png); return path; }
        public string[] Images() { return Directory.GetFiles(Path.Combine(Folder, "images")).Select(Path.GetFileName).OrderBy(n => n).ToArray(); }
        public string Label(string start) { return Find<Label>(Form, l => l.Text.StartsWith(start)).Text; }
        /// <summary>
        /// The text a message box shows (Mono keeps it in msgbox_text), or another dialog's title.
        /// </summary>
        static string Message(Form f) { var field = f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic); return field == null ? f.Text : (string)field.GetValue(f); }
        public Action<Form> Answer(string button) { return f => { Said.Add(Message(f)); Find<Button>(f, b => b.Text == button).PerformClick(); }; }
        public Action<Form> Ok() { return Answer("OK"); }
        public Action<Form> Yes() { return Answer("Yes"); }
        public Action<Form> No() { return Answer("No"); }
        /// <summary>
        /// Sets the field under each label (label, value pairs) in an editor, then presses Kaydet.
        /// </summary>
        public static Action<Form> Save(params string[] pairs) { return f => { for (int i = 0; i < pairs.Length; i += 2) Field<TextBox>(f, pairs[i]).Text = pairs[i + 1]; Find<Button>(f, b => b.Text == "Kaydet").PerformClick(); }; }
        public static Action<Form> Cancel() { return f => Find<Button>(f, b => b.Text == "Vazgeç").PerformClick(); }
        public static T Field<T>(Form f, string label) where T : Control { var l = Find<Label>(f, x => x.Text == label); return (T)l.Parent.Controls[l.Parent.Controls.IndexOf(l) + 1]; }
        /// <summary>
        /// Types a full path into Mono's open or save dialog and presses its Open or Save button.
        /// </summary>
        public static Action<Form> File(string path) { return f => { Find<ComboBox>(f, c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path; Find<Button>(f, b => b.Text == "Open" || b.Text == "Save").PerformClick(); }; }
        /// <summary>
        /// Fills the password prompt's boxes in order and presses its button; with no texts, closes it.
        /// </summary>
        public static Action<Form> Password(params string[] texts) { return f => { if (texts.Length == 0) { f.Close(); return; } var boxes = All<TextBox>(f).ToList(); for (int i = 0; i < texts.Length; i++) boxes[i].Text = texts[i]; Find<Button>(f, b => true).PerformClick(); }; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Drives a modal dialog as a user would: each step runs on the form then on top (a nested dialog
/// or a message box the code opened), one step per timer tick. Each dialog gets a UI thread of its
/// own, as each viewer process has.
/// </summary>
static class FormDriver
{
    public static DialogResult ShowDialog(Func<Form> create, params Action<Form>[] steps)
    {
        DialogResult result = DialogResult.None;
        Exception error = null;
        var thread = new System.Threading.Thread(() =>
        {
            try
            {
                using (Form form = create())
                {
                    result = Drive(form, steps);
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
        });
        thread.SetApartmentState(System.Threading.ApartmentState.STA);
        thread.Start();
        thread.Join();
        if (error != null)
        {
            throw new Exception(error.Message, error);
        }
        return result;
    }

    static DialogResult Drive(Form form, Action<Form>[] steps)
    {
        var queue = new Queue<Action<Form>>(steps);
        Exception error = null;
        using (var timer = new Timer { Interval = 150 })
        {
            timer.Tick += (s, e) =>
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (top == null)
                {
                    return;
                }
                if (queue.Count == 0 || error != null)
                {
                    top.Close();
                    return;
                }
                Action<Form> step = queue.Dequeue();
                top.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        step(top);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                }));
            };
            timer.Start();
            DialogResult result = form.ShowDialog();
            timer.Stop();
            if (error != null)
            {
                throw new Exception("dialog step failed", error);
            }
            return result;
        }
    }

    public static T Find<T>(this Form form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true).Single();
    }

    public static void Press(this Form form, string button)
    {
        form.Find<Button>(button).PerformClick();
    }

    /// <summary>The texts a message box shows (its caption and its message).</summary>
    public static string MessageText(Form box)
    {
        IEnumerable<string> texts = box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
            .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(box));
        return box.Text + "\n" + string.Join("\n", texts);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Security.Tests.Collectors
{
    /// <summary>
    /// Acts on the program's windows as a user would: each step in turn waits until a form it
    /// accepts is the newest one open, then acts on it (an action that opens a dialog lets the next
    /// steps run inside it). Message boxes are answered the same way.
    /// </summary>
    public sealed class FormDriver : IDisposable
    {
        private readonly List<Func<Form, bool>> steps = new List<Func<Form, bool>>();
        private readonly List<Action<Form>> actions = new List<Action<Form>>();
        private readonly Timer timer = new Timer { Interval = 100 };
        private int next;

        public FormDriver()
        {
            DateTime giveUp = DateTime.Now.AddSeconds(60);
            timer.Tick += (s, e) =>
            {
                if (DateTime.Now > giveUp)
                {
                    Form last = Application.OpenForms.Cast<Form>().LastOrDefault();
                    Stuck = Stuck ?? "step " + next + " waited; newest form " + last?.GetType().Name + " '" + last?.Text + "'";
                    // A step that never comes: close everything so the test fails instead of hanging.
                    foreach (Form open in Application.OpenForms.Cast<Form>().Reverse().ToList())
                        open.Close();
                    return;
                }
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (top == null || next >= steps.Count || !steps[next](top))
                    return;
                next++;
                Action<Form> action = actions[next - 1];
                // Run from the message queue, not inside Tick, so a dialog it opens gets the next steps.
                top.BeginInvoke((Action)(() => action(top)));
            };
            timer.Start();
        }

        /// <summary>
        /// All steps were taken.
        /// </summary>
        public bool Done => next == steps.Count;

        /// <summary>
        /// Where the steps stopped, when they did.
        /// </summary>
        public string Stuck { get; private set; }

        public FormDriver On<T>(Action<T> action) where T : Form
        {
            steps.Add(f => f is T);
            actions.Add(f => action((T)f));
            return this;
        }

        public FormDriver On(Func<Form, bool> accepts, Action<Form> action)
        {
            steps.Add(accepts);
            actions.Add(action);
            return this;
        }

        public FormDriver Answer(DialogResult result)
        {
            steps.Add(f => f.GetType().Name == "MessageBoxForm");
            actions.Add(f => f.DialogResult = result);
            return this;
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }

        public static void Call(object owner, string handler)
        {
            owner.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { owner, EventArgs.Empty });
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}

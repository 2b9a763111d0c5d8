using System;
using System.Linq;
using System.Windows.Forms;

namespace K3DBALHelper.Tests
{
    /// <summary>
    /// Answers the modal dialogs that a job opens, as a person would: a timer on the test's thread
    /// finds each open dialog form and closes it with the next answer.
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        private readonly Timer timer = new Timer { Interval = 50 };
        private readonly DialogResult[] answers;
        private int next;

        public Dialogs(params DialogResult[] answers)
        {
            this.answers = answers;
            timer.Tick += (sender, e) => answerOpenDialog();
            timer.Start();
        }

        /// <summary>The number of dialogs answered so far.</summary>
        public int Answered => next;

        private void answerOpenDialog()
        {
            Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (dialog == null)
                return;
            dialog.DialogResult = next < answers.Length ? answers[next] : answers.LastOrDefault();
            next++;
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}

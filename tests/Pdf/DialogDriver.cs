using System;
using System.Linq;
using System.Windows.Forms;

namespace BrareRio.Tests.Pdf
{
    /// <summary>
    /// Answers the modal Windows Forms dialog a command opens: once a form of type T is shown, it
    /// hands it to the answer (which sets its controls and closes it) and keeps it for the test.
    /// </summary>
    internal sealed class DialogDriver<T> : IDisposable where T : Form
    {
        private readonly Timer m_timer = new Timer { Interval = 50 };
        private readonly Action<T> m_answer;

        public T Shown { get; private set; }
        public int TimesShown { get; private set; }

        public DialogDriver(Action<T> answer)
        {
            m_answer = answer;
            m_timer.Tick += (s, e) =>
            {
                T form = System.Windows.Forms.Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && !ReferenceEquals(f, Shown));
                if (form == null)
                    return;
                Shown = form;
                TimesShown++;
                m_answer(form);
            };
            m_timer.Start();
        }

        public void Dispose()
        {
            m_timer.Stop();
            m_timer.Dispose();
        }
    }
}

using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace PianoPractice
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Midi.dll is embedded in the exe, so the loader is attached before any Midi type is needed.
            Costura.AssemblyLoader.Attach();
            Run();
        }

        // Kept apart from Main so that Score, which needs Midi, is first compiled after Attach.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Run()
        {
            Application.EnableVisualStyles();
            var form = new Form { Text = "PianoPractice", ClientSize = new System.Drawing.Size(442, 150) };
            form.Controls.Add(new Score { Dock = DockStyle.Fill });
            Application.Run(form);
        }
    }
}

using System;
using System.Windows.Forms;
using PlateSepaOutCS;

namespace Example
{
    /// <summary>
    /// Plays the calling program's part: shows the dialog with the plates given on the command line
    /// and prints what the user chose.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            using (var form = new MainForm())
            {
                foreach (string plate in args)
                {
                    form.AddPlateName(plate);
                }
                DialogResult result = form.ShowDialog();
                Console.WriteLine(result);
                for (int i = 0; i < form.GetOutPlateCount(); i++)
                {
                    Console.WriteLine(form.GetOutPlateName(i));
                }
                Console.WriteLine(form.GetOutFolder());
            }
        }
    }
}

using System;
using System.Windows.Forms;

namespace EEGSampler
{
    static class Program
    {
        //start the app with the main form
        [STAThread]
        static void Main()
        {
            Application.Run(new MyForm());
        }
    }
}

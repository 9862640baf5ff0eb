using System;
using System.Windows.Forms;

namespace WinApp
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();

            // The main window only hosts the two buttons; UUploadUI hides and closes it.
            Form form = new Form();
            UUploadUI ui = new UUploadUI();
            form.ClientSize = ui.Size;
            form.Controls.Add(ui);

            Application.Run(form);
        }
    }
}

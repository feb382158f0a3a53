/*
 * The start: Main runs the main window.
 */
using System;
using System.Windows.Forms;

namespace SoporteDraleVo;

static class Program
{
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.Run(new Ventana());
    }
}

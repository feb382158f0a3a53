/*
 * The main window, built in code: the support schedule, the support request and its status, and
 * the connectivity test. Its settings come from App.config.
 */
using System;
using System.Configuration;
using System.Net.Http;
using System.Windows.Forms;

namespace SoporteDraleVo;

/// <summary>La ventana principal.</summary>
internal sealed class Ventana : Form
{
    readonly HttpClient http = new() { BaseAddress = new Uri(Config("servidor")) };

    static string Config(string clave) => ConfigurationManager.AppSettings[clave];

    public Ventana()
    {
        Text = "Soporte DraleVo";
        Width = 560;
        Height = 420;
    }
}

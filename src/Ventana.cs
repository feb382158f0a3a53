/*
 * The main window, built in code: the support schedule, the support request and its status, and
 * the connectivity test. Its settings come from App.config.
 */
using System;
using System.Configuration;
using System.Net.Http;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SoporteDraleVo;

/// <summary>La ventana principal.</summary>
internal sealed class Ventana : Form
{
    readonly HttpClient http = new() { BaseAddress = new Uri(Config("servidor")) };
    internal readonly Label horario = new() { Dock = DockStyle.Top, AutoSize = true };
    internal readonly Label estado = new() { Dock = DockStyle.Top, AutoSize = true };
    internal readonly SysTimer reloj = new();
    Horario h = new();
    long id;

    static string Config(string clave) => ConfigurationManager.AppSettings[clave];

    public Ventana()
    {
        Text = "Soporte DraleVo";
        Width = 560;
        Height = 420;
        var pedir = new Button { Text = "Pedir soporte", AutoSize = true };
        pedir.Click += async (_, _) => await Pedir();
        var botones = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        botones.Controls.Add(pedir);
        reloj.Interval = int.Parse(Config("intervalo")) * 1000;
        reloj.Tick += async (_, _) =>
        {
            Destino d = Estado(await Leer("pedido/" + id));
            if (EstadoPedido.Termino(d)) MessageBox.Show(EstadoPedido.Cuerpo(d), EstadoPedido.Titulo(d));
        };
        Controls.AddRange(new Control[] { estado, horario, botones });
        Load += async (_, _) => MostrarHorario(await Leer("horario"));
    }

    // El cuerpo de la respuesta, o null si el servidor no contesto bien.
    async Task<string> Leer(string ruta)
    {
        try { return await http.GetStringAsync(ruta); }
        catch { return null; }
    }

    internal void MostrarHorario(string json)
    {
        try
        {
            h = JsonSerializer.Deserialize<Horario>(json, new JsonSerializerOptions
                { IncludeFields = true, PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower });
            horario.Text = "El soporte está " + (h.Abierto ? "abierto" : "cerrado") + " ahora (" + h.Franja + ").\n" +
                           (h.Aviso == null ? "" : h.Aviso + "\n") + "Pedidos en espera: " + h.Total;
        }
        catch
        {
            h = new();
            horario.Text = "No se pudo leer el horario.";
        }
    }

    async Task Pedir()
    {
        if (MessageBox.Show(h.Abierto ? h.TextoConfirmar : h.TextoUrgente, Text, MessageBoxButtons.YesNo) != DialogResult.Yes) return;
        try
        {
            string cuerpo = JsonSerializer.Serialize(new { equipo = Environment.MachineName, usuario = WindowsIdentity.GetCurrent().Name });
            HttpResponseMessage r = await http.PostAsync("pedido", new StringContent(cuerpo, Encoding.UTF8, "application/json"));
            using JsonDocument doc = JsonDocument.Parse(await r.EnsureSuccessStatusCode().Content.ReadAsStringAsync());
            id = doc.RootElement.GetProperty("id").GetInt64();
            estado.Text = h.TextoEspera;
            reloj.Start();
        }
        catch
        {
            estado.Text = "No se pudo enviar el pedido. Probá de nuevo.";
        }
    }

    // Muestra el estado que llego; si el pedido termino, para el reloj.
    internal Destino Estado(string json)
    {
        EstadoPedido e = EstadoPedido.De(json);
        if (e == null) return Destino.Sigue;
        bool fin = EstadoPedido.Termino(e.Destino);
        if (fin) reloj.Stop();
        estado.Text = (fin ? EstadoPedido.Corto(e.Destino) : "Estado del pedido: " + e.Destino) +
                      (e.SinRecargo ? "\nSin recargo." : "") + (e.Aviso == null ? "" : "\n" + e.Aviso);
        return e.Destino;
    }
}

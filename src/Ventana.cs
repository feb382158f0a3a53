/*
 * The main window, built in code: the support schedule, the support request and its status, and
 * the connectivity test. Its settings come from App.config.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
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
    /// <summary>
    /// Relative routes such as "horario", "pedido" and "pedido/" plus the id resolve against this
    /// base address, which comes from the "servidor" setting.
    /// </summary>
    readonly HttpClient http = new() { BaseAddress = new Uri(Config("servidor")) };
    internal readonly Label horario = new() { Dock = DockStyle.Top, AutoSize = true };
    internal readonly Label estado = new() { Dock = DockStyle.Top, AutoSize = true };
    /// <summary>
    /// Polls the request status. Pedir starts it only after the server returns an id, and Estado
    /// stops it once the status is a finished one.
    /// </summary>
    internal readonly SysTimer reloj = new();
    readonly TextBox salida = new() { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
    /// <summary>
    /// Holds the last schedule that was read. Pedir reads Abierto and the prompt texts from it, so
    /// it is reset to a new Horario rather than left null when a read fails.
    /// </summary>
    Horario h = new();
    /// <summary>
    /// The id the server gave the last successful request. The timer polls "pedido/" plus this
    /// value.
    /// </summary>
    long id;

    /// <summary>
    /// A missing key gives null. The int.Parse calls on "intervalo" and "espera" throw if their key
    /// is absent or not a number.
    /// </summary>
    static string Config(string clave) => ConfigurationManager.AppSettings[clave];

    public Ventana()
    {
        Text = "Soporte DraleVo";
        Width = 560;
        Height = 420;
        var pedir = new Button { Text = "Pedir soporte", AutoSize = true };
        pedir.Click += async (_, _) => await Pedir();
        var probar = new Button { Text = "Probar conexión", AutoSize = true };
        probar.Click += async (_, _) =>
        {
            salida.Text = "Probando la conexión...";
            // Correr blocks for up to "espera" seconds, so it runs on the thread pool. The await
            // then resumes on the UI thread before salida is written.
            Resultado r = await Task.Run(() => Correr(Config("prueba"), Config("prueba_args"), int.Parse(Config("espera"))));
            salida.Text = Veredicto(r) + "\r\n" + string.Join("\r\n", r.Lineas);
        };
        var botones = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        botones.Controls.AddRange(new Control[] { pedir, probar });
        // The setting is in seconds and Interval is in milliseconds, so "intervalo" = 5 gives
        // 5000.
        reloj.Interval = int.Parse(Config("intervalo")) * 1000;
        reloj.Tick += async (_, _) =>
        {
            // A failed read passes null to Estado, which then returns Sigue. Polling just
            // continues, and a message box appears only for a finished status.
            Destino d = Estado(await Leer("pedido/" + id));
            if (EstadoPedido.Termino(d)) MessageBox.Show(EstadoPedido.Cuerpo(d), EstadoPedido.Titulo(d));
        };
        // Docking works from the end of this collection. botones goes to the very top, then
        // horario, then estado, and salida fills what is left.
        Controls.AddRange(new Control[] { salida, estado, horario, botones });
        // The schedule is read once, when the form loads. A failed read gives null, which shows
        // the failure text.
        Load += async (_, _) => MostrarHorario(await Leer("horario"));
    }

    // El cuerpo de la respuesta, o null si el servidor no contesto bien.
    async Task<string> Leer(string ruta)
    {
        // Any exception, including a status that is not a success, becomes null. The callers treat
        // null as unreadable.
        try { return await http.GetStringAsync(ruta); }
        catch { return null; }
    }

    internal void MostrarHorario(string json)
    {
        try
        {
            // With SnakeCaseLower, a member such as TextoConfirmar maps to "texto_confirmar", and
            // IncludeFields lets public fields be filled too. Null input, non-JSON input and a
            // literal JSON null (which makes h null, so h.Abierto throws) all end in the catch.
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
        // When the schedule says closed, the urgent text is shown instead. Any answer but Yes
        // sends nothing.
        if (MessageBox.Show(h.Abierto ? h.TextoConfirmar : h.TextoUrgente, Text, MessageBoxButtons.YesNo) != DialogResult.Yes) return;
        try
        {
            string cuerpo = JsonSerializer.Serialize(new { equipo = Environment.MachineName, usuario = WindowsIdentity.GetCurrent().Name });
            HttpResponseMessage r = await http.PostAsync("pedido", new StringContent(cuerpo, Encoding.UTF8, "application/json"));
            using JsonDocument doc = JsonDocument.Parse(await r.EnsureSuccessStatusCode().Content.ReadAsStringAsync());
            // EnsureSuccessStatusCode, GetProperty and GetInt64 all throw on a bad reply. The
            // catch is then reached with id and the timer unchanged.
            id = doc.RootElement.GetProperty("id").GetInt64();
            estado.Text = h.TextoEspera;
            // The timer starts only after id is set, so the first tick already polls the new
            // request.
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
        // An unreadable reply leaves the label and the timer untouched.
        EstadoPedido e = EstadoPedido.De(json);
        if (e == null) return Destino.Sigue;
        bool fin = EstadoPedido.Termino(e.Destino);
        if (fin) reloj.Stop();
        // A finished status shows the short text from Corto, and any other shows the enum name.
        // For example, vencido with aviso "Perdón" gives Corto(Vencido) + "\nPerdón".
        estado.Text = (fin ? EstadoPedido.Corto(e.Destino) : "Estado del pedido: " + e.Destino) +
                      (e.SinRecargo ? "\nSin recargo." : "") + (e.Aviso == null ? "" : "\n" + e.Aviso);
        return e.Destino;
    }

    // Corre la prueba de conectividad; si pasa de la espera (en segundos), la mata.
    internal static Resultado Correr(string programa, string argumentos, int espera)
    {
        var r = new Resultado { Resumen = new() };
        try
        {
            using var p = new Process { StartInfo = new ProcessStartInfo(programa, argumentos)
                { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true } };
            // Runs on a pool thread for each line. A line splits at its first '=', so "a=b=c"
            // stores key "a" with value "b=c". Lines with no '=' or a leading '=' go only to
            // Lineas, and a repeated key keeps its last value.
            p.OutputDataReceived += (_, e) =>
            {
                if (e.Data == null) return;
                r.Lineas.Add(e.Data);
                int i = e.Data.IndexOf('=');
                if (i > 0) r.Resumen[e.Data.Substring(0, i)] = e.Data.Substring(i + 1);
            };
            p.Start();
            p.BeginOutputReadLine();
            // The limit is in milliseconds. The parameterless WaitForExit that follows also waits
            // for the redirected output to drain, so Lineas is complete before returning.
            if (!p.WaitForExit(espera * 1000)) { p.Kill(); r.Tiempo = true; }
            p.WaitForExit();
            r.Codigo = p.ExitCode;
        }
        catch (Exception e) { r.Falla = e.Message; }
        return r;
    }

    internal static string Veredicto(Resultado r)
    {
        // The checks run in order: Ok, then the timeout, then the start failure, then the per-key
        // check.
        if (r.Ok) return "Listo para el soporte remoto.";
        if (r.Tiempo) return "La prueba tardó demasiado.";
        if (r.Falla != null) return "No se pudo correr la prueba: " + r.Falla;
        // Keys whose value is not exactly "1" are listed. For example, tailscale=true with ssh=1
        // gives "No responde: tailscale.". When none is listed, the exit code is reported instead.
        string malos = string.Join(" y ", new[] { "tailscale", "ssh" }.Where(k => r.Val(k) != "1"));
        return malos == "" ? "La prueba terminó con el código " + r.Codigo + "." : "No responde: " + malos + ".";
    }
}

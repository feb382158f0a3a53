/*
 * The connectivity test through the runner as the window calls it, with the check's stand-in.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SoporteDraleVo;

public class PruebaTests
{
    // El ejecutor de las pruebas corre en tests/bin/Debug/net48.
    const string Prueba = "../../../../stubs/prueba.sh";

    [Fact]
    public void ElReemplazoPasaConLosPuertosAbiertosYFallaSinSsh()
    {
        // Port 0 takes a free port. The second listener is stopped right after its port is read,
        // so connecting to c is refused.
        var abierto = new TcpListener(IPAddress.Loopback, 0);
        var cerrado = new TcpListener(IPAddress.Loopback, 0);
        abierto.Start();
        cerrado.Start();
        int a = ((IPEndPoint)abierto.LocalEndpoint).Port, c = ((IPEndPoint)cerrado.LocalEndpoint).Port;
        cerrado.Stop();
        // Both targets open: the check passes. The second run, with the second target closed,
        // shows that this target is the ssh one.
        Resultado r = Ventana.Correr(Prueba, $"127.0.0.1:{a} 127.0.0.1:{a}", 20);
        Assert.Equal("Listo para el soporte remoto.", Ventana.Veredicto(r));
        r = Ventana.Correr(Prueba, $"127.0.0.1:{a} 127.0.0.1:{c}", 20);
        abierto.Stop();
        Assert.False(r.Ok);
        Assert.Equal("0", r.Val("ssh"));
        Assert.Equal("No responde: ssh.", Ventana.Veredicto(r));
    }

    [Fact]
    public void PasadaLaEsperaLoMataYSiNoArrancaGuardaLaFalla()
    {
        var reloj = Stopwatch.StartNew();
        // A 30-second sleep with a 1-second limit. Finishing well under 10 seconds shows it was
        // killed, not awaited.
        Resultado r = Ventana.Correr("sleep", "30", 1);
        Assert.True(r.Tiempo);
        Assert.True(reloj.Elapsed.TotalSeconds < 10);
        r = Ventana.Correr("no-existe-este-programa", "", 1);
        Assert.False(r.Ok);
        Assert.StartsWith("No se pudo correr la prueba: ", Ventana.Veredicto(r));
    }

    [Fact]
    public void SoloUnUnoExactoYElCodigoCeroCuentan()
    {
        // "true" is not exactly "1", so tailscale counts as failing. Lineas keeps every line in
        // order.
        Resultado r = Ventana.Correr("sh", "-c \"echo tailscale=true; echo ssh=1\"", 5);
        Assert.Equal(new[] { "tailscale=true", "ssh=1" }, r.Lineas);
        Assert.Equal("No responde: tailscale.", Ventana.Veredicto(r));
        // Both keys are "1" but the exit code is 3, so Ok is false and Codigo records 3.
        r = Ventana.Correr("sh", "-c \"echo tailscale=1; echo ssh=1; exit 3\"", 5);
        Assert.False(r.Ok);
        Assert.Equal(3, r.Codigo);
    }
}

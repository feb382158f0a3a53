/*
 * The main window's schedule and request status, fed the server's replies as its own code reads them.
 */
using Xunit;

namespace SoporteDraleVo;

public class VentanaTests
{
    [Fact]
    public void MuestraElHorarioYAvisaSiNoSePuedeLeer()
    {
        // The window is never shown, so Load never reads the schedule. The constructor still needs
        // the "servidor" and "intervalo" settings.
        using var v = new Ventana();
        v.MostrarHorario("{\"abierto\":true,\"franja\":\"9 a 18\",\"aviso\":\"Feriado\",\"total\":3}");
        Assert.Equal("El soporte está abierto ahora (9 a 18).\nFeriado\nPedidos en espera: 3", v.horario.Text);
        // Non-JSON text and null both land in the catch and show the same failure text.
        v.MostrarHorario("<html>");
        Assert.Equal("No se pudo leer el horario.", v.horario.Text);
        v.MostrarHorario(null);
        Assert.Equal("No se pudo leer el horario.", v.horario.Text);
    }

    [Fact]
    public void UnPedidoTerminadoParaElRelojYUnaRespuestaIlegibleNo()
    {
        using var v = new Ventana();
        // The timer is started directly so the test can see whether Estado stops it.
        v.reloj.Start();
        Assert.Equal(Destino.Sigue, v.Estado("no es json"));
        Assert.True(v.reloj.Enabled);
        // Aprobado is not a finished status, so polling goes on while the label shows "Sin
        // recargo.".
        Assert.Equal(Destino.Aprobado, v.Estado("{\"estado\":\"aprobado\",\"sin_recargo\":true}"));
        Assert.True(v.reloj.Enabled);
        Assert.Contains("Sin recargo.", v.estado.Text);
        // Vencido is finished: the timer stops, and the label shows the short text plus the aviso.
        Assert.Equal(Destino.Vencido, v.Estado("{\"estado\":\"vencido\",\"aviso_cliente\":\"Perdón\"}"));
        Assert.False(v.reloj.Enabled);
        Assert.Equal(EstadoPedido.Corto(Destino.Vencido) + "\nPerdón", v.estado.Text);
    }
}

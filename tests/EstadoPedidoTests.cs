/*
 * The rules by which EstadoPedido.De reads the status reply.
 */
using Xunit;

namespace SoporteDraleVo;

public class EstadoPedidoTests
{
    /// <summary>
    /// The value is trimmed and then compared case-sensitively. " vencido " maps to Vencido while
    /// "Vencido" maps to Otro, and "descargado" counts as Aprobado.
    /// </summary>
    [Theory]
    [InlineData("pendiente", "Sigue")]
    [InlineData("descargado", "Aprobado")]
    [InlineData(" vencido ", "Vencido")]
    [InlineData("Vencido", "Otro")]
    [InlineData("cerrado", "Cerrado")]
    [InlineData("rechazado", "Rechazado")]
    public void ElEstadoSeRecortaYSeComparaExacto(string estado, string destino) =>
        Assert.Equal(destino, EstadoPedido.De("{\"estado\":\"" + estado + "\"}").Destino.ToString());

    [Fact]
    public void SinRecargoSoloConTrueLiteral()
    {
        Assert.True(EstadoPedido.De("{\"estado\":\"nuevo\",\"sin_recargo\":true}").SinRecargo);
        // Only a JSON true sets SinRecargo. The string "true" does not.
        Assert.False(EstadoPedido.De("{\"estado\":\"nuevo\",\"sin_recargo\":\"true\"}").SinRecargo);
    }

    [Fact]
    public void ElAvisoSeCortaYSeLimpia()
    {
        // Edges are trimmed, and the CRLF plus tab between a and b become a single line break.
        Assert.Equal("a\nb", EstadoPedido.De("{\"estado\":\"nuevo\",\"aviso_cliente\":\"\\n a\\r\\n\\tb \"}").Aviso);
        string largo = EstadoPedido.De("{\"estado\":\"nuevo\",\"aviso_cliente\":\"" + new string('x', 5) + "\\t\\t" + new string('y', 300) + "\"}").Aviso;
        // The two tabs vanish, and the text is cut to 300 characters: 5 x plus 295 y.
        Assert.Equal(new string('x', 5) + new string('y', 295), largo);
        // Blank text and a non-string value both give a null Aviso.
        Assert.Null(EstadoPedido.De("{\"estado\":\"nuevo\",\"aviso_cliente\":\" \\t \"}").Aviso);
        Assert.Null(EstadoPedido.De("{\"estado\":\"nuevo\",\"aviso_cliente\":7}").Aviso);
    }

    /// <summary>
    /// Null, broken JSON, a non-object, a blank estado and a non-string estado each make De return
    /// null, even when other fields are valid.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("{estado")]
    [InlineData("[\"nuevo\"]")]
    [InlineData("{\"estado\":\"  \",\"sin_recargo\":true}")]
    [InlineData("{\"estado\":3}")]
    public void LoQueNoSeLeeDaNull(string json) => Assert.Null(EstadoPedido.De(json));
}

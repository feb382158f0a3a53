/*
 * Holds the outcome of the connectivity test: the exit code, a timeout flag, failure text, output
 * lines and a key/value summary, which Ok combines into one pass/fail answer.
 */
using System.Collections.Generic;

namespace SoporteDraleVo;

/// <summary>Resultado de la prueba de conectividad.</summary>
internal sealed class Resultado
{
    /// <summary>
    /// Starts at -1, so Ok stays false until a 0 is stored.
    /// </summary>
    public int Codigo = -1;                                     // 0 = OK
    public bool Tiempo;
    public string Falla;
    public List<string> Lineas = new();
    /// <summary>
    /// May be null, and Val and Num then return "" and 0.
    /// </summary>
    public Dictionary<string, string> Resumen;
    /// <summary>El valor de la clave, "" si no vino.</summary>
    public string Val(string k) => Resumen != null && Resumen.TryGetValue(k, out var v) ? v : "";
    /// <summary>El valor de la clave como numero, 0 si no vino o no es un numero.</summary>
    public long Num(string k) => long.TryParse(Val(k), out var n) ? n : 0;
    /// <summary>
    /// The comparison is exact, so "true" or " 1" count as failures.
    /// </summary>
    public bool Ok => Codigo == 0 && Val("tailscale") == "1" && Val("ssh") == "1";
}

/*
 * Reads the server's JSON reply into a request status, mapping the raw "estado" string to a
 * Destino and sanitizing the optional "aviso_cliente" text through Texto. De is the entry point,
 * and it returns null instead of throwing when the reply can't be read, so callers must check for
 * null. Titulo, Cuerpo and Corto then give a title, a long body and a one-line message for the
 * three ending states, with "" for any other Destino. Termino picks out those same three states.
 */
using System;
using System.Text;
using System.Text.Json;

namespace SoporteDraleVo;

/// <summary>
/// El estado del pedido de soporte que llega en la respuesta del servidor. Se lee con
/// JsonDocument, sin deserializar a una clase: alcanza con el bloque "estado" que
/// reconocemos; lo que no este, queda afuera sin romper nada.
/// </summary>
internal sealed class EstadoPedido
{
    /// <summary>Adonde lleva cada estado.</summary>
    public Destino Destino;

    /// <summary>true si el servidor mando "sin_recargo" en true.</summary>
    public bool SinRecargo;

    /// <summary>
    /// Texto breve que pueda haber agregado un administrador ("aviso_cliente"). null si
    /// no vino nada. Se corta el largo y se le sacan los controles (ver Texto).
    /// </summary>
    public string Aviso;

    /// <summary>
    /// Concatenated into every message in Cuerpo and Corto, so changing it changes all of them at
    /// once.
    /// </summary>
    public const string Mail = "soporte@ejemplo.example";

    /// <summary>
    /// Any Destino outside the three ending states falls to the default arm and gets "".
    /// </summary>
    public static string Titulo(Destino d) => d switch
    {
        Destino.Rechazado => "Por ahora no pudimos tomar tu pedido",
        Destino.Vencido   => "Tu pedido venció sin que llegáramos a atenderlo",
        Destino.Cerrado   => "Este pedido ya se cerró",
        _                 => ""
    };

    public static string Cuerpo(Destino d) => d switch
    {
        Destino.Rechazado => "Gracias por escribirnos. Por ahora no pudimos tomar tu pedido de soporte remoto, y no es por algo que hayas hecho vos.\n\n" +
                             "Si todavía necesitás ayuda, escribinos por WhatsApp o a " + Mail + " y lo vemos juntos. " +
                             "En la página de Contacto de DraleVo tenés el botón de WhatsApp.",
        Destino.Vencido   => "Sentimos la demora: pasó el tiempo de espera y no llegamos a atender tu pedido.\n\n" +
                             "Podés hacer un pedido nuevo, o escribirnos por WhatsApp o a " + Mail + " y lo vemos juntos.",
        Destino.Cerrado   => "Este pedido de soporte ya se cerró.\n\n" +
                             "Si necesitás ayuda, podés hacer un pedido nuevo, o escribirnos por WhatsApp o a " + Mail + ".",
        _                 => ""
    };

    // Version de una sola linea.
    public static string Corto(Destino d) => d switch
    {
        Destino.Rechazado => "Por ahora no pudimos tomar tu pedido (no es por algo que hayas hecho). Si todavía necesitás ayuda, escribinos por WhatsApp o a " + Mail + ".",
        Destino.Vencido   => "Tu pedido venció sin que llegáramos a atenderlo. Sentimos la demora. Podés pedir de nuevo o escribirnos por WhatsApp o a " + Mail + ".",
        Destino.Cerrado   => "Este pedido ya se cerró. Si necesitás ayuda, pedí de nuevo o escribinos por WhatsApp o a " + Mail + ".",
        _                 => ""
    };

    /// <summary>
    /// Must name the same three states that Titulo, Cuerpo and Corto have text for, or a finished
    /// request could show an empty message.
    /// </summary>
    public static bool Termino(Destino d) => d is Destino.Rechazado or Destino.Vencido or Destino.Cerrado;

    /// <summary>
    /// Lee el bloque "estado" de la respuesta. Devuelve null si lo que llego no es un
    /// bloque que sepamos leer.
    /// </summary>
    public static EstadoPedido De(string json)
    {
        // Invalid JSON and a null string both make Parse throw, and the catch below turns either
        // into null.
        try
        {
            using JsonDocument doc = JsonDocument.Parse(json);
            JsonElement root = doc.RootElement;
            // A top-level array or scalar has no properties, so it is rejected before any field is
            // read.
            if (root.ValueKind != JsonValueKind.Object) return null;

            string estado = Texto(root, "estado");
            // A missing, non-string or blank "estado" discards the whole reply, even if other
            // fields are present.
            if (estado == null) return null;

            // SinRecargo is true only for the JSON literal true, so "true" as a string or the
            // number 1 leave it false.
            var r = new EstadoPedido
            {
                SinRecargo = root.TryGetProperty("sin_recargo", out JsonElement sr) && sr.ValueKind == JsonValueKind.True,
                Aviso      = Texto(root, "aviso_cliente")
            };

            // Matching is exact and case-sensitive, but it runs on the trimmed text, so " vencido
            // " becomes Vencido while "Vencido" becomes Otro.
            switch (estado)
            {
                case "nuevo": case "pendiente": r.Destino = Destino.Sigue; break;
                // "instalado", "aprobado" y "descargado" se tratan igual.
                case "instalado": case "aprobado": case "descargado": r.Destino = Destino.Aprobado; break;
                case "rechazado": r.Destino = Destino.Rechazado; break;
                case "vencido":   r.Destino = Destino.Vencido;   break;
                case "cerrado":   r.Destino = Destino.Cerrado;   break;
                // An unknown state still returns an object, with SinRecargo and Aviso filled in,
                // rather than null.
                default:          r.Destino = Destino.Otro;      break;
            }
            return r;
        }
        catch
        {
            return null; // respuesta que no es JSON o de otra forma: ignorar el estado.
        }
    }

    // Un campo texto: se corta a 300 caracteres, se le sacan los controles (salvo el
    // salto de linea) y si queda vacio es lo mismo que no haber llegado.
    private static string Texto(JsonElement r, string campo)
    {
        // A number, boolean or JSON null in the field counts the same as a missing field.
        if (!r.TryGetProperty(campo, out JsonElement v) || v.ValueKind != JsonValueKind.String) return null;
        string s = v.GetString();
        if (string.IsNullOrEmpty(s)) return null;

        var sb = new StringBuilder(Math.Min(s.Length, 300));
        foreach (char c in s)
        {
            // The limit counts only kept characters, so if 310 characters include 20 tabs, all 290
            // remaining characters survive.
            if (sb.Length >= 300) break;
            // Keeps '\n' but drops '\r' and '\t', so "a\r\nb" becomes "a\nb".
            if (c == '\n' || !char.IsControl(c)) sb.Append(c);
        }
        // Trimming happens after the cut and also removes leading and trailing newlines, so the
        // result can be shorter than 300.
        string limpio = sb.ToString().Trim();
        return limpio.Length == 0 ? null : limpio;
    }
}

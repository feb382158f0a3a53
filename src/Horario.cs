/*
 * A sealed holder of public mutable fields; strings stay null and Total zero until assigned.
 */
namespace SoporteDraleVo;

sealed class Horario
{
    public bool Abierto;
    public string Franja;
    public string Aviso;
    public string TextoUrgente;
    public string TextoEspera;
    public string TextoConfirmar;
    public long Total;
}

/*
 * Declares Destino, six request outcomes, where Sigue is first and so the enum's default value.
 */
global using SysTimer = System.Windows.Forms.Timer;

namespace SoporteDraleVo;

enum Destino { Sigue, Aprobado, Rechazado, Vencido, Cerrado, Otro }

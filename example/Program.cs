// Plays the part of a COM program: dotnet run --project example -- HOST PORT USER PASSWORD "SQL"
using System;
using KEd3coemBD;

KEd3coem kEd3coem = new KEd3coem();
kEd3coem.Set_Appserver(args[0], args[1]);
int resultado = kEd3coem.ProgramLogin(new object[] { args[2], args[3] }, out _, out string error);
Console.WriteLine("ProgramLogin: " + resultado + " " + error);
if (resultado != 0) return resultado;

resultado = kEd3coem.EjecutarSQL(new object[] { args[4] }, out object filas, out error);
Console.WriteLine("EjecutarSQL: " + resultado + " " + error);
foreach (object fila in (object[])filas)
{
    Console.WriteLine(fila is object[] valores ? string.Join(" | ", valores) : fila);
}
kEd3coem.Dispose();
return resultado;

// Ejemplo: hace la parte del cliente Delphi.
// Uso: dotnet run --project example -- SERVIDOR:PUERTO KSoProbaWCF USUARIO PROGRAMA [SQL...]
using System;
using System.Linq;
using KSoProbaBD;

KSoProba proba = new KSoProba();
proba.Set_Appserver(args[0], args[1]);

// A result of 1 means the login was rejected or the server could not be reached; error then holds
// the text.
if (proba.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error) == 1)
{
    Console.WriteLine(error);
    return 1;
}
Console.WriteLine("Fecha del servidor: " + proba.BuscarFechaServidor());

foreach (string sql in args.Skip(4))
{
    if (proba.EjecutarSQL(new object[] { sql }, out object filas, out error) == 1)
        Console.WriteLine(sql + ": " + error);
    else
        foreach (object fila in (object[])filas)
            Console.WriteLine(sql + ": " + (fila is object[] valores ? string.Join(" | ", valores) : fila));
}

proba.Dispose();
return 0;

// The desktop client's part: creates KNmHnusa and uses it. Arguments: HOST PORT USER PASSWORD.
using System;
using KNmHnusaBD;

// Points a client at the application server named by the HOST and PORT arguments and logs in with
// USER and PASSWORD. It creates a CLIENTES table, inserts two rows through AS_ApplyUpdates, prints
// every row read back and the server's date, then disposes the client.
KNmHnusa k = new KNmHnusa();
k.Set_Appserver(args[0], args[1]);
object salida;
string error;
int resp = k.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error);
Console.WriteLine("ProgramLogin: " + resp + " " + error);
k.EjecutarSQL(new object[] { "CREATE TABLE CLIENTES (ID, NOMBRE)" }, out salida, out error);
object dueño = null;
int errores;
k.AS_ApplyUpdates("CLIENTES", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out errores, ref dueño);
object parametros = DBNull.Value;
int n;
foreach (object[] fila in (object[])k.AS_GetRecords("CLIENTES", -1, out n, 0, "", ref parametros, ref dueño))
    Console.WriteLine(string.Join(" | ", fila));
Console.WriteLine("BuscarFechaServidor: " + k.BuscarFechaServidor());
k.Dispose();

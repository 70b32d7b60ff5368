// The COM caller's part: connect, log in, store and read two rows, ask the server's date.
using System;
using KAcPecomBD;
using Midas;

if (args.Length < 3)
{
    Console.WriteLine("usage: example HOST PORT USER");
    return 1;
}
using KAcPecom k = new KAcPecom();
k.Set_Appserver(args[0], args[1]);
// A nonzero result means refusal, with the reason in error.
if (k.ProgramLogin(new object[] { args[2], "" }, out object login, out string error) != 0)
{
    Console.WriteLine("Login refused: " + error);
    return 1;
}
Console.WriteLine("Logged in as " + ((object[])login)[0]);

k.EjecutarSQL(new object[] { "DROP TABLE IF EXISTS clientes; CREATE TABLE clientes (id INTEGER, nombre TEXT)" }, out _, out _);
// Values after the SQL text bind in order to @p1 through @p4.
k.EjecutarSQL(new object[] { "INSERT INTO clientes VALUES (@p1, @p2), (@p3, @p4)", 1, "Ana", 2, "Luis" }, out _, out _);
Console.WriteLine("Providers: " + k.AS_GetProviderNames());

IAppServer server = k;
object param = DBNull.Value, owner = null;
// Count -1 asks for all rows and an empty CommandText reads the whole named table; count gets the
// number returned.
object rows = server.AS_GetRecords("clientes", -1, out int count, 0, "", ref param, ref owner);
Console.WriteLine(count + " rows:");
// Each row is an object array of column values.
foreach (object[] row in (object[])rows)
{
    Console.WriteLine("  " + string.Join(" | ", row));
}
Console.WriteLine("Server date: " + k.BuscarFechaServidor());
return 0;

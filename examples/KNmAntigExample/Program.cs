// Uses KNmAntig as the desktop program does: dotnet run -- HOST PORT USER PASSWORD
using System;
using KNmAntigBD;

// Runs the calls in the order the desktop program needs: set the server, log in, then work with
// tables, then dispose.
var client = new KNmAntig();
client.Set_Appserver(args[0], args[1]);
// The array carries the user, then the password.
int login = client.ProgramLogin(new object[] { args[2], args[3] }, out _, out string error);
Console.WriteLine($"ProgramLogin: {login} {error}");
// Only a return value of 0 is taken as a successful login.
if (login == 0)
{
    client.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS Clientes (Codigo INTEGER, Nombre TEXT)" }, out _, out _);
    object owner = null;
    // Each inner array is one row, with its values in the table's column order.
    object rows = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
    client.AS_ApplyUpdates("Clientes", rows, -1, out int errors, ref owner);
    Console.WriteLine("Tables: " + string.Join(", ", (object[])client.AS_GetProviderNames()));
    // This value is passed by ref as the parameter list, and -1 asks for every row.
    object parameters = DBNull.Value;
    foreach (object[] row in (object[])client.AS_GetRecords("Clientes", -1, out _, 0, "", ref parameters, ref owner))
        Console.WriteLine(string.Join(" | ", row));
}
client.Dispose();

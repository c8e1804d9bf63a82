// Plays the COM client's part: dotnet run --project example -- <address> <service> <user> <password>
using System;
using KSlInselBD;

KSlInsel server = new KSlInsel();
server.Set_Appserver(args[0], args[1]);
// A return code other than 0 means the login was refused, and error then holds the server's reason
// for it.
int code = server.ProgramLogin(new object[] { args[2], args[3] }, out object dataOut, out string error);
if (code != 0)
{
    Console.WriteLine("Login rejected: " + error);
    return;
}
Console.WriteLine("Logged in: " + string.Join(", ", (object[])dataOut));
Console.WriteLine("Server date: " + server.BuscarFechaServidor());

object ownerData = null;
server.AS_ApplyUpdates("Example", new object[] { 1, "first row" }, 0, out int errorCount, ref ownerData);
Console.WriteLine("Providers: " + string.Join(", ", (object[])server.AS_GetProviderNames()));
object parameters = DBNull.Value;
object[] rows = (object[])server.AS_GetRecords("Example", -1, out int count, 0, null, ref parameters, ref ownerData);
Console.WriteLine(count + " row(s); last: " + string.Join(", ", (object[])rows[count - 1]));
server.Dispose();

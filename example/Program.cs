// Does a COM client's part: connect, log in, read the server date, store a packet and read it back.
// Usage: dotnet run --project example -- <host:port> <service> <user> <provider> <text>
using System;
using System.Text;
using KSoUbifiBD;

KSoUbifi server = new KSoUbifi();
server.Set_Appserver(args[0], args[1]);

object dataOut;
string error;
int result = server.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
Console.WriteLine("ProgramLogin: " + result + " " + error);
if (result != 0) {
    server.Dispose();
    return result;
}

Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());

int errorCount;
object ownerData = null;
server.AS_ApplyUpdates(args[3], Encoding.UTF8.GetBytes(args[4]), 0, out errorCount, ref ownerData);

int recsOut;
object parameters = DBNull.Value;
object packet = server.AS_GetRecords(args[3], -1, out recsOut, 0, null, ref parameters, ref ownerData);
Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString((byte[])packet));
Console.WriteLine("AS_GetProviderNames: " + server.AS_GetProviderNames());

server.Dispose();
return 0;

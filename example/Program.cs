// A COM caller's part: creates KSlClapr, points it at a server, logs in and calls each member once.
// Usage: Example <host:port> <service> <user> <password>
using System;
using System.Runtime.InteropServices;
using KSlClaprBD;

// Each call below reaches the server named by args[0] (host:port) and args[1] (service) only after
// this Set_Appserver call.
var clapr = new KSlClapr();
clapr.Set_Appserver(args[0], args[1]);

// Text renders nested arrays recursively and null as "null", so new object[] { 0, new object[] {
// "a" }, null } prints as "[0, [a], null]".
string Text(object value) => value is object[] items ? "[" + string.Join(", ", Array.ConvertAll(items, Text)) + "]" : value?.ToString() ?? "null";

// Show catches only COMException, so any other exception type thrown by a call ends the program
// and skips the calls after it.
void Show(string call, Func<object> run)
{
    try
    {
        Console.WriteLine(call + ": " + Text(run()));
    }
    catch (COMException e)
    {
        Console.WriteLine(call + ": COMException: " + e.Message);
    }
}

// owner and parameters are passed by ref to several calls in turn, so each of those calls starts
// from whatever the previous one left in them.
object owner = null;
// DBNull.Value is the value that the tests expect to reach the server as one empty item.
object parameters = DBNull.Value;
Show("ProgramLogin", () => new object[] { clapr.ProgramLogin(new object[] { args[2], args[3] }, out object data, out string error), data, error });
Show("Generic", () => new object[] { clapr.Generic(new object[] { "uno", 2 }, out object data), data });
Show("BuscarFechaServidor", () => clapr.BuscarFechaServidor());
// Void members return "ok" here only so that Show has a value to print.
Show("ActualizarSalidas", () => { clapr.ActualizarSalidas("NOM001"); return "ok"; });
Show("AsignaEmpresa", () => { clapr.AsignaEmpresa(new object[] { "EMP01" }); return "ok"; });
Show("BuscarPathProgramaArreglo", () => { clapr.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "?modo=1", "A", args[2], out object data); return data; });
Show("GenerarRMT", () => clapr.GenerarRMT(new object[] { "RMT", 2024 }));
Show("EjecutarSQL", () => new object[] { clapr.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS WHERE ID = ?", 7 }, out object data, out string error), data, error });
Show("AS_ApplyUpdates", () => new object[] { clapr.AS_ApplyUpdates("Empleados", new object[] { "Ana", "Luis", "Eva" }, 0, out int errors, ref owner), errors, owner });
Show("AS_GetRecords", () => new object[] { clapr.AS_GetRecords("Empleados", 2, out int recs, 0, null, ref parameters, ref owner), recs, owner });
Show("AS_GetProviderNames", () => clapr.AS_GetProviderNames());
Show("AS_DataRequest", () => clapr.AS_DataRequest("Empleados", new object[] { "ID", 7 }));
Show("AS_GetParams", () => clapr.AS_GetParams("Empleados", ref owner));
Show("AS_RowRequest", () => new object[] { clapr.AS_RowRequest("Empleados", "Ana", 1, ref owner), owner });
// parameters is reset to 7 because the earlier AS_GetRecords call leaves it as "" (as the tests
// expect).
Show("AS_Execute", () => { parameters = 7; clapr.AS_Execute("Empleados", "DELETE FROM EMPLEADOS WHERE ID = ?", ref parameters, ref owner); return owner; });
// After Dispose the channel is closed and further calls fail with a COMException.
clapr.Dispose();

// The desktop client's part: Example.exe HOST PORT USER PASSWORD
using System;
using KNmPasagBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Disposing at the end of the block ends the connection; the tests expect calls made
            // after Dispose to throw COMException.
            using (var pasag = new KNmPasag())
            {
                // One object seen through two interfaces: IKNmPasag for login and business calls,
                // Midas.IAppServer for the provider calls.
                IKNmPasag cliente = pasag;
                Midas.IAppServer proveedor = pasag;
                // Set_Appserver must come before ProgramLogin, and login before any other call;
                // args[0] is the host and args[1] the port.
                cliente.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                // A non-zero return means the login failed, and error holds the server's reason.
                if (cliente.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) != 0)
                {
                    Console.WriteLine("Ingreso rechazado: " + error);
                    return;
                }

                object parametros = null;
                object propietario = null;
                // Dropping the table first lets a second run start from an empty table.
                proveedor.AS_Execute("EMPLEADOS", "DROP TABLE IF EXISTS EMPLEADOS; CREATE TABLE EMPLEADOS (CODIGO INTEGER, NOMBRE TEXT)", ref parametros, ref propietario);
                int errores;
                // Each inner array is one row in column order; errores gets the count of rows that
                // failed.
                proveedor.AS_ApplyUpdates("EMPLEADOS", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out errores, ref propietario);

                int leidos;
                parametros = DBNull.Value;
                // Count -1 with a null CommandText and DBNull.Value Params reads the whole table,
                // as the tests expect two rows back.
                var filas = (object[])proveedor.AS_GetRecords("EMPLEADOS", -1, out leidos, 0, null, ref parametros, ref propietario);
                foreach (object[] fila in filas)
                {
                    Console.WriteLine(string.Join(" | ", fila));
                }
            }
        }
    }
}

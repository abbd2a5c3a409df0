/*
 * Drives KNmPasag against an AppServer process that ServidorPrueba starts once for the class
 * through IClassFixture, while xUnit builds a new instance, and so a new logged-in connection from
 * Conectar, for every test and disposes it afterward. Tests check returned values and, through
 * ServidorPrueba.Imprimio, the call lines the server prints, which show what the client actually
 * sent. The server keeps one database for all sessions, so each test creates a table under its own
 * name. The reconnection test runs its own server, so killing it leaves the shared one up.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmPasagBD.Pruebas
{
    /// <summary>
    /// Each test uses KNmPasag as the desktop client does: created with new, connected and logged
    /// in, then called through IKNmPasag and Midas.IAppServer.
    /// </summary>
    public class KNmPasagPruebas : IClassFixture<ServidorPrueba>, IDisposable
    {
        private readonly ServidorPrueba servidor;
        private readonly KNmPasag pasag;
        private readonly IKNmPasag cliente;
        private readonly Midas.IAppServer proveedor;
        /// <summary>
        /// Passed by ref as OwnerData to every provider call; the tests never set it, so it stays
        /// null unless a call changes it.
        /// </summary>
        private object propietario;

        /// <summary>
        /// Runs once per test with the shared fixture, so each test gets its own session on the
        /// same server.
        /// </summary>
        public KNmPasagPruebas(ServidorPrueba servidor)
        {
            this.servidor = servidor;
            pasag = Conectar(servidor.Puerto);
            cliente = pasag;
            proveedor = pasag;
        }

        public void Dispose()
        {
            pasag.Dispose();
        }

        /// <summary>
        /// Set_Appserver then ProgramLogin; the test server answers a good login with {user, time},
        /// so the first element of datos must be the user name.
        /// </summary>
        private static KNmPasag Conectar(string puerto)
        {
            var nuevo = new KNmPasag();
            object datos;
            string error;
            nuevo.Set_Appserver("localhost", puerto);
            Assert.Equal(0, nuevo.ProgramLogin(new object[] { ServidorPrueba.Usuario, ServidorPrueba.Clave }, out datos, out error));
            Assert.Equal(ServidorPrueba.Usuario, ((object[])datos)[0]);
            return nuevo;
        }

        /// <summary>Creates the table nombre (CODIGO, NOMBRE) holding the rows (1, Ana) and (2, Luis).</summary>
        private string CrearTabla(string nombre)
        {
            object parametros = null;
            int errores;
            // CREATE TABLE without IF NOT EXISTS fails on an existing table, so every caller must
            // pass a name no other test uses.
            proveedor.AS_Execute(nombre, "CREATE TABLE " + nombre + " (CODIGO INTEGER PRIMARY KEY, NOMBRE TEXT)", ref parametros, ref propietario);
            // The server returns null when no row failed; the client hands that back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, proveedor.AS_ApplyUpdates(nombre, new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out errores, ref propietario));
            Assert.Equal(0, errores);
            return nombre;
        }

        [Fact]
        public void ProgramLogin_RechazadoDevuelveUnoConElMotivo()
        {
            object datos;
            string error;
            // Calling Set_Appserver again starts a session that is not logged in, which
            // FallaDelServicio also relies on.
            cliente.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(1, cliente.ProgramLogin(new object[] { ServidorPrueba.Usuario, "otra" }, out datos, out error));
            Assert.Equal("Usuario o clave no válidos", error);
        }

        [Fact]
        public void AS_GetRecords_ConvierteCommandTextYParams()
        {
            string tabla = CrearTabla("LEER");
            int leidos;
            object parametros = DBNull.Value;
            // A null CommandText reads the whole table: two rows, with CODIGO as 2L because SQLite
            // returns INTEGER values as long. Params comes back as "".
            var filas = (object[])proveedor.AS_GetRecords(tabla, -1, out leidos, 0, null, ref parametros, ref propietario);
            Assert.Equal(2, leidos);
            Assert.Equal(new object[] { 2L, "Luis" }, filas[1]);
            Assert.Equal("", parametros);

            // A single value, not an array, still binds as @p0, so CODIGO = 2 finds Luis; Count 5
            // exceeds the one row found, so leidos is 1.
            parametros = 2;
            filas = (object[])proveedor.AS_GetRecords(tabla, 5, out leidos, 0, "SELECT NOMBRE FROM LEER WHERE CODIGO = @p0", ref parametros, ref propietario);
            Assert.Equal(new object[] { "Luis" }, filas[0]);
            Assert.Equal(1, leidos);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdates_DevuelveLasFilasFallidas()
        {
            string tabla = CrearTabla("APLICAR");
            int errores;
            // Row 3 inserts, but row 1 breaks the primary key; the failed row comes back exactly
            // as sent, so 1 stays an int, not a long. The table then holds rows 1, 2 and 3, hence
            // the count of 3L.
            var fallidas = (object[])proveedor.AS_ApplyUpdates(tabla, new object[] { new object[] { 3, "Eva" }, new object[] { 1, "Otra" } }, 0, out errores, ref propietario);
            Assert.Equal(1, errores);
            Assert.Equal(new object[] { 1, "Otra" }, fallidas[0]);
            Assert.Equal(3L, proveedor.AS_DataRequest(tabla, DBNull.Value));
        }

        [Fact]
        public void AS_DataRequest_EnviaDBNullComoCadenaVacia()
        {
            Assert.Equal(2L, proveedor.AS_DataRequest(CrearTabla("CONTAR"), DBNull.Value));
            // The server prints arrays in braces, so a Data of {""}, the form DBNull takes as the
            // Generic test shows, prints as {}.
            Assert.True(servidor.Imprimio("AS_DataRequest(CONTAR, {})"));
        }

        [Fact]
        public void AS_GetProviderNames_AS_GetParams_AS_RowRequest()
        {
            string tabla = CrearTabla("PROVEEDOR");
            Assert.Contains("PROVEEDOR", ((string)proveedor.AS_GetProviderNames()).Split(','));
            // Column names come back in table order.
            Assert.Equal(new object[] { "CODIGO", "NOMBRE" }, proveedor.AS_GetParams(tabla, ref propietario));
            // Only the first element of Row is used, matched against the first column, CODIGO; the
            // reply is an array of rows.
            var filas = (object[])proveedor.AS_RowRequest(tabla, new object[] { 2 }, 0, ref propietario);
            Assert.Equal(new object[] { new object[] { 2L, "Luis" } }, filas);
        }

        [Fact]
        public void AS_Execute_EjecutaConParametros()
        {
            string tabla = CrearTabla("EJECUTAR");
            // Array elements bind in order: "Eva" to @p0 and 1 to @p1.
            object parametros = new object[] { "Eva", 1 };
            proveedor.AS_Execute(tabla, "UPDATE EJECUTAR SET NOMBRE = @p0 WHERE CODIGO = @p1", ref parametros, ref propietario);
            Assert.Equal(new object[] { new object[] { 1L, "Eva" } }, proveedor.AS_RowRequest(tabla, new object[] { 1 }, 0, ref propietario));
        }

        [Fact]
        public void Generic_EnviaDBNullComoCadenaVacia()
        {
            object salida;
            // Generic echoes its input and returns the length, so DBNull.Value arriving as {""}
            // gives 1 and {""}.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
            Assert.Equal(2, cliente.Generic(new object[] { "a", 7 }, out salida));
            Assert.Equal(new object[] { "a", 7 }, salida);
        }

        [Fact]
        public void MetodosDeNegocio_LleganAlServidor()
        {
            // Client and server run on the same machine, so a minute either way is enough margin.
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            cliente.ActualizarSalidas("P01");
            Assert.True(servidor.Imprimio("ActualizarSalidas(P01)"));
            object rutas;
            cliente.BuscarPathProgramaArreglo(new object[] { "P01", "P02" }, "", "A", "U1", out rutas);
            // The server joins each code with its working directory and .exe; the "/" separator
            // assumes a Unix-style path under mono.
            Assert.EndsWith("/P02.exe", (string)((object[])rutas)[1]);
            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
            cliente.AsignaEmpresa(new object[] { "E01" });
            Assert.True(servidor.Imprimio("AsignaEmpresa({E01})"));
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOElError()
        {
            object salida;
            string error;
            // The first element is the SQL and the rest bind to @p0 and @p1, so 2 + 3 comes back
            // as the single row {5L}.
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT @p0 + @p1", 2, 3 }, out salida, out error));
            Assert.Equal(new object[] { new object[] { 5L } }, salida);
            // On a missing table EjecutarSQL returns 1 and puts the SQLite message, which names
            // the table, into error.
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELECT * FROM NINGUNA" }, out salida, out error));
            Assert.Contains("NINGUNA", error);
        }

        [Fact]
        public void FallaDelServicio_LlegaComoCOMExceptionConSuTexto()
        {
            int leidos;
            object parametros = DBNull.Value;
            // AS_GetRecords does not catch the SQLite error, so it becomes a service fault, and
            // the client raises it as a COMException that carries the fault's text.
            var e = Assert.Throws<COMException>(() => proveedor.AS_GetRecords("NINGUNA", -1, out leidos, 0, null, ref parametros, ref propietario));
            Assert.Contains("NINGUNA", e.Message);

            // The new session is not logged in, so the server's login check faults.
            cliente.Set_Appserver("localhost", servidor.Puerto);
            e = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            Assert.Contains("No ha iniciado sesión en el servidor", e.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            object salida;
            // The class Dispose runs again after this test, so this first Dispose must leave a
            // second one harmless.
            pasag.Dispose();
            Assert.Throws<COMException>(() => cliente.Generic(DBNull.Value, out salida));
        }

        [Fact]
        public void ConexionCaida_ReconectaYReintentaUnaVez()
        {
            // A private server, so that killing it leaves the shared fixture running for the other
            // tests.
            using (var propio = new ServidorPrueba())
            {
                // All three connections log in before the restart.
                KNmPasag reintenta = Conectar(propio.Puerto), sinReintento = Conectar(propio.Puerto), ingreso = Conectar(propio.Puerto);
                // Killing the process drops every session and the in-memory database.
                propio.Dispose();
                // The restart reuses the same port, so the existing clients point at the new
                // process.
                propio.Iniciar();

                object salida;
                string error;
                Assert.Equal(0, ingreso.ProgramLogin(new object[] { ServidorPrueba.Usuario, ServidorPrueba.Clave }, out salida, out error));
                Assert.Equal(0, salida);
                Assert.NotEmpty(error);
                Assert.Equal(0, reintenta.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
                Assert.Equal(new object[] { new object[] { 1L } }, salida);
                // Iniciar cleared the earlier lines, so this match comes from a login on the
                // restarted server.
                Assert.True(propio.Imprimio("ProgramLogin({usuario, clave})"));
                Assert.Throws<COMException>(() => sinReintento.Generic(DBNull.Value, out salida));
                sinReintento.Dispose();
                reintenta.Dispose();
            }
        }
    }
}

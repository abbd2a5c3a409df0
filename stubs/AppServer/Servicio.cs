// Stand-in for the application server: implements IAppServerContract over one in-memory SQLite
// database shared by all sessions, where a provider is a table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KNmPasagBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IAppServerContract
    {
        public static string Usuario;
        public static string Clave;
        private static readonly SqliteConnection baseDatos = Abrir();
        private bool conectado;
        private object empresa;

        private static SqliteConnection Abrir()
        {
            var conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            return conexion;
        }

        private void Llamada(string operacion, params object[] argumentos)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
            if (!conectado && operacion != "ProgramLogin")
            {
                throw new FaultException("No ha iniciado sesión en el servidor");
            }
        }

        private static string Texto(object valor)
        {
            var arreglo = valor as object[];
            return arreglo != null ? "{" + string.Join(", ", arreglo.Select(Texto)) + "}" : valor == null ? "null" : valor.ToString();
        }

        private static string Identificador(string proveedor)
        {
            return "\"" + proveedor.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>Runs sql with valores as @p0, @p1... and returns the rows read.</summary>
        private static object[] Consultar(string sql, IEnumerable<object> valores)
        {
            lock (baseDatos)
            {
                using (var comando = new SqliteCommand(sql, baseDatos))
                {
                    int i = 0;
                    foreach (object valor in valores ?? new object[0])
                    {
                        comando.Parameters.AddWithValue("@p" + i++, valor);
                    }
                    var filas = new List<object>();
                    using (var lector = comando.ExecuteReader())
                    {
                        while (lector.Read())
                        {
                            var fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                        }
                    }
                    return filas.ToArray();
                }
            }
        }

        private static object[] Columnas(string proveedor)
        {
            return Consultar("PRAGMA table_info(" + Identificador(proveedor) + ")", null).Select(f => ((object[])f)[1]).ToArray();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Llamada("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            var fallidas = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    string marcas = string.Join(", ", fila.Select((v, i) => "@p" + i));
                    Consultar("INSERT INTO " + Identificador(ProviderName) + " VALUES (" + marcas + ")", fila);
                }
                catch (SqliteException)
                {
                    fallidas.Add(fila);
                }
            }
            ErrorCount = fallidas.Count;
            return fallidas.Count == 0 ? null : fallidas.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Llamada("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            string sql = CommandText == "" ? "SELECT * FROM " + Identificador(ProviderName) : CommandText;
            object[] filas = Consultar(sql, Params);
            if (Count != -1)
            {
                filas = filas.Take(Count).ToArray();
            }
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Llamada("AS_DataRequest", ProviderName, Data);
            return ((object[])Consultar("SELECT COUNT(*) FROM " + Identificador(ProviderName), null)[0])[0];
        }

        public object AS_GetProviderNames()
        {
            Llamada("AS_GetProviderNames");
            var nombres = Consultar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null);
            return string.Join(",", nombres.Select(f => ((object[])f)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Llamada("AS_GetParams", ProviderName);
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Llamada("AS_RowRequest", ProviderName, Row, RequestType);
            string columna = Identificador((string)Columnas(ProviderName)[0]);
            return Consultar("SELECT * FROM " + Identificador(ProviderName) + " WHERE " + columna + " = @p0", new[] { ((object[])Row)[0] });
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Llamada("AS_Execute", ProviderName, CommandText, Params);
            Consultar(CommandText, Params as object[]);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Llamada("ProgramLogin", (object)pDataIN);
            conectado = pDataIN.Length == 2 && Equals(pDataIN[0], Usuario) && Equals(pDataIN[1], Clave);
            pDataOUT = conectado ? new object[] { Usuario, DateTime.Now } : null;
            pStError = conectado ? "" : "Usuario o clave no válidos";
            return conectado ? 0 : 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Llamada("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Llamada("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Llamada("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Llamada("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(c => (object)Path.Combine(Environment.CurrentDirectory, c + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Llamada("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Llamada("AsignaEmpresa", (object)pDataIN);
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Llamada("EjecutarSQL", (object)pDataIN);
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1));
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }
    }
}

// Stand-in for the application server: answers each operation of IKEd3coemWCF from the caller's
// input and one in-memory SQLite database shared by all sessions.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KEd3coemBD.ServiceReference;

namespace KEd3coemServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KEd3coemService : IKEd3coemWCF
    {
        public static readonly Dictionary<string, string> Usuarios = new Dictionary<string, string>();
        private static readonly SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");

        private string usuario;
        private string empresa;

        public static void CrearTablas()
        {
            conexion.Open();
            Ejecutar("create table salidas(programa, usuario, empresa, fecha); create table programas(codigo, ruta); create table rmt(datos)", null);
        }

        /// <summary>Runs sql with the items of valores as positional parameters; a query gives one object[] a row, at most max (all when max is negative), else { rows affected }.</summary>
        private static object[] Ejecutar(string sql, object[] valores, int max = -1)
        {
            lock (conexion)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, conexion))
                {
                    if (valores != null)
                    {
                        foreach (object valor in valores)
                        {
                            cmd.Parameters.Add(new SqliteParameter { Value = valor });
                        }
                    }
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.FieldCount == 0) return new object[] { reader.RecordsAffected };
                        List<object> filas = new List<object>();
                        while ((max < 0 || filas.Count < max) && reader.Read())
                        {
                            object[] fila = new object[reader.FieldCount];
                            reader.GetValues(fila);
                            for (int i = 0; i < fila.Length; i++)
                            {
                                if (fila[i] is DBNull) fila[i] = null;
                            }
                            filas.Add(fila);
                        }
                        return filas.ToArray();
                    }
                }
            }
        }

        private static object[] PrimeraColumna(object[] filas)
        {
            return Array.ConvertAll(filas, fila => ((object[])fila)[0]);
        }

        private static string Tabla(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        private void ValidarSesion()
        {
            if (usuario == null) throw new FaultException("No hay una sesión iniciada: llame primero a ProgramLogin");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string password = pDataIN != null && pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            string correcta;
            if (user == "" || password == "" || !Usuarios.TryGetValue(user, out correcta) || correcta != password)
            {
                pDataOUT = new object[0];
                pStError = "El usuario o la contraseña no son válidos";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user, OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            Ejecutar("insert into salidas values (?, ?, ?, ?)", new object[] { pStCodProg, usuario, empresa, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                object[] filas = Ejecutar("select ruta from programas where codigo = ?", new object[] { pArrPrograma[i] }, 1);
                pDataOUT[i] = filas.Length > 0 ? ((object[])filas[0])[0] : "";
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            lock (conexion)
            {
                Ejecutar("insert into rmt values (?)", new object[] { string.Join("|", pDataIN) });
                return Convert.ToInt32(((object[])Ejecutar("select last_insert_rowid()", null)[0])[0]);
            }
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            try
            {
                pDataOUT = Ejecutar(Convert.ToString(pDataIN[0]), null);
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            return PrimeraColumna(Ejecutar("select name from sqlite_master where type = 'table'", null));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            object[] filas = Ejecutar(CommandText != "" ? CommandText : "select * from " + Tabla(ProviderName), null, Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            List<object> errores = new List<object>();
            ErrorCount = 0;
            foreach (object fila in (object[])Delta)
            {
                object[] valores = (object[])fila;
                try
                {
                    Ejecutar("insert into " + Tabla(ProviderName) + " values (" + string.Join(", ", Array.ConvertAll(valores, v => "?")) + ")", valores);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                    ErrorCount++;
                    if (MaxErrors >= 0 && ErrorCount > MaxErrors) break;
                }
            }
            return ErrorCount == 0 ? null : errores.ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return Data;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            return PrimeraColumna(Ejecutar("select name from pragma_table_info(?)", new object[] { ProviderName }));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            object[] filas = Ejecutar("select * from " + Tabla(ProviderName) + " where rowid = ?", new object[] { Row }, 1);
            return filas.Length > 0 ? filas[0] : null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            Ejecutar(CommandText, (object[])Params);
        }
    }
}

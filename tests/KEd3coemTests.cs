/*
 * Tests drive KEd3coem against a separate server process that the Servidor fixture starts once for
 * the whole class, so every test here shares one in-memory SQLite database and uses its own table
 * names (t_sql, t_rec, ...) or filters on its own values. Most tests take a logged-in instance
 * from Servidor.Conectar, call one operation and compare the returned object arrays with what the
 * server's queries yield: integers come back as long (1L) and SQL NULL as null. Errors that reach
 * the caller are expected as COMException carrying the server's text. The restart test starts its
 * own servers on one port.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KEd3coemBD.Tests
{
    public class KEd3coemTests : IClassFixture<Servidor>
    {
        private readonly Servidor servidor;

        public KEd3coemTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Asserting the result code here makes a failed statement fail the test at this call
        /// rather than at a later cast; a statement without result columns yields one element, the
        /// rows affected, so a two-row insert gives { 2 }.
        /// </summary>
        private static object[] Sql(KEd3coem kEd3coem, string sql)
        {
            Assert.Equal(0, kEd3coem.EjecutarSQL(new object[] { sql }, out object filas, out string error));
            return (object[])filas;
        }

        [Fact]
        public void ProgramLogin_ValidaUsuarioYClave()
        {
            using KEd3coem kEd3coem = new KEd3coem();
            kEd3coem.Set_Appserver("localhost", servidor.Puerto.ToString());

            // A wrong password makes the server return 1 with an empty output array and its fixed
            // message.
            Assert.Equal(1, kEd3coem.ProgramLogin(new object[] { Servidor.Usuario, "otra" }, out object salida, out string error));
            Assert.Empty((object[])salida);
            Assert.Equal("El usuario o la contraseña no son válidos", error);

            // On success the server fills the output with { user, session id }, so the second item
            // must be a non-empty string.
            Assert.Equal(0, kEd3coem.ProgramLogin(new object[] { Servidor.Usuario, Servidor.Clave }, out salida, out error));
            object[] datos = (object[])salida;
            Assert.Equal(Servidor.Usuario, datos[0]);
            Assert.False(string.IsNullOrEmpty((string)datos[1]));
            Assert.Equal("", error);

            // The stand-in takes ten sessions at a time, as Mono's host does, so an eleventh login
            // fails if Set_Appserver leaves the previous channels open.
            for (int i = 0; i < 10; i++)
            {
                kEd3coem.Set_Appserver("localhost", servidor.Puerto.ToString());
                Assert.Equal(0, kEd3coem.ProgramLogin(new object[] { Servidor.Usuario, Servidor.Clave }, out salida, out error));
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void EjecutarSQL_CreaInsertaYConsulta()
        {
            using KEd3coem kEd3coem = servidor.Conectar();
            Sql(kEd3coem, "create table t_sql(a, b)");
            // The server reports a statement without result columns as { rows affected }: two
            // inserted rows give { 2 }.
            Assert.Equal(new object[] { 2 }, Sql(kEd3coem, "insert into t_sql values (1, 'uno'), (2, null)"));
            // SQLite hands integers back as long, hence 1L, and the server turns DBNull into null,
            // hence the second row's null.
            Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, null } }, Sql(kEd3coem, "select a, b from t_sql order by a"));

            // The server catches the SqliteException, returns 1 with an empty array and passes
            // SQLite's own message, which contains "syntax error".
            Assert.Equal(1, kEd3coem.EjecutarSQL(new object[] { "selec mal" }, out object filas, out string error));
            Assert.Empty((object[])filas);
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void Generic_DevuelveElArregloYSuLongitud()
        {
            using KEd3coem kEd3coem = servidor.Conectar();
            // The server echoes the input array and returns its length: two items give 2.
            Assert.Equal(2, kEd3coem.Generic(new object[] { 7, "siete" }, out object salida));
            Assert.Equal(new object[] { 7, "siete" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_DaLaFechaDelServidor()
        {
            using KEd3coem kEd3coem = servidor.Conectar();
            // The server process runs on this machine with the same clock; one minute covers the
            // time the call takes.
            Assert.True(Math.Abs((kEd3coem.BuscarFechaServidor() - DateTime.Now).TotalMinutes) < 1);
        }

        [Fact]
        public void ActualizarSalidas_GuardaProgramaUsuarioYEmpresa()
        {
            using KEd3coem kEd3coem = servidor.Conectar();
            // The company is kept in the session and written by ActualizarSalidas through
            // Convert.ToString, so 42 is read back as "42".
            kEd3coem.AsignaEmpresa(new object[] { 42 });
            kEd3coem.ActualizarSalidas("PRG_SALIDA");
            // Assert.Single also fails if the row was stored twice.
            object[] fila = (object[])Assert.Single(Sql(kEd3coem, "select programa, usuario, empresa from salidas where programa = 'PRG_SALIDA'"));
            Assert.Equal(new object[] { "PRG_SALIDA", Servidor.Usuario, "42" }, fila);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DaLaRutaDeCadaCodigo()
        {
            using KEd3coem kEd3coem = servidor.Conectar();
            Sql(kEd3coem, "insert into programas values ('P1', '/ruta/uno'), ('P2', '/ruta/dos')");
            // Each code is looked up on its own with a one-row limit; an unknown code gives "",
            // and the output keeps the input order.
            kEd3coem.BuscarPathProgramaArreglo(new object[] { "P2", "NADA", "P1" }, "", "", "", out object rutas);
            Assert.Equal(new object[] { "/ruta/dos", "", "/ruta/uno" }, rutas);
        }

        [Fact]
        public void GenerarRMT_GuardaLosDatosUnidos()
        {
            using KEd3coem kEd3coem = servidor.Conectar();
            // The server returns last_insert_rowid, so the next call in this test gives the next
            // rowid.
            int primero = kEd3coem.GenerarRMT(new object[] { "a", 1 });
            Assert.Equal(primero + 1, kEd3coem.GenerarRMT(new object[] { "b", 2, "c" }));
            // The server joins the items with "|": { "b", 2, "c" } is stored as "b|2|c".
            Assert.Equal(new object[] { new object[] { "a|1" }, new object[] { "b|2|c" } }, Sql(kEd3coem, "select datos from rmt where rowid >= " + primero + " order by rowid"));

            // A string where an array is expected must surface as a COMException whose message
            // begins with InvalidCastException's full type name.
            COMException ex = Assert.Throws<COMException>(() => kEd3coem.GenerarRMT("a|1"));
            Assert.StartsWith(typeof(InvalidCastException).FullName, ex.Message);
        }

        [Fact]
        public void AS_GetProviderNames_DaLasTablas()
        {
            using KEd3coem kEd3coem = servidor.Conectar();
            // Contains rather than Equal, because other tests add their own tables to the shared
            // database.
            object[] tablas = (object[])kEd3coem.AS_GetProviderNames();
            Assert.Contains("salidas", tablas);
            Assert.Contains("programas", tablas);
            Assert.Contains("rmt", tablas);
        }

        [Fact]
        public void AS_GetRecords_LimitaPorCountYUsaCommandText()
        {
            using KEd3coem kEd3coem = servidor.Conectar();
            Sql(kEd3coem, "create table t_rec(a); insert into t_rec values (1), (2), (3)");
            object parametros = DBNull.Value, owner = null;

            // Count 2 stops the read after two rows; the DBNull.Value passed as Params is expected
            // back as "".
            Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, kEd3coem.AS_GetRecords("t_rec", 2, out int recs, 0, null, ref parametros, ref owner));
            Assert.Equal(2, recs);
            Assert.Equal("", parametros);
            // Count -1 means no row limit, and a non-empty CommandText replaces the table read.
            Assert.Equal(new object[] { new object[] { 3L } }, kEd3coem.AS_GetRecords("t_rec", -1, out recs, 0, "select a from t_rec where a > 2", ref parametros, ref owner));
        }

        [Fact]
        public void AS_ApplyUpdates_InsertaYCuentaErrores()
        {
            using KEd3coem kEd3coem = servidor.Conectar();
            Sql(kEd3coem, "create table t_upd(a, b)");
            object owner = null;

            // With no failed rows the server returns null, which the caller is expected to see as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, kEd3coem.AS_ApplyUpdates("t_upd", new object[] { new object[] { 1, "x" }, new object[] { 2, "y" } }, -1, out int errores, ref owner));
            Assert.Equal(0, errores);
            Assert.Equal(new object[] { 2L }, Sql(kEd3coem, "select count(*) from t_upd")[0]);

            // The first row has one value for a two-column table, so its insert fails with a
            // message naming values; MaxErrors -1 never stops the loop, so the second row is still
            // inserted and exactly one error is counted.
            object[] malas = { new object[] { 1 }, new object[] { 3, "z" } };
            object[] textos = (object[])kEd3coem.AS_ApplyUpdates("t_upd", malas, -1, out errores, ref owner);
            Assert.Equal(1, errores);
            Assert.Contains("values", (string)Assert.Single(textos));
        }

        [Fact]
        public void AS_DataRequest_DevuelveLosDatos()
        {
            using KEd3coem kEd3coem = servidor.Conectar();
            Assert.Equal(new object[] { 1, "a" }, kEd3coem.AS_DataRequest("x", new object[] { 1, "a" }));
        }

        [Fact]
        public void AS_GetParams_DaLasColumnas()
        {
            using KEd3coem kEd3coem = servidor.Conectar();
            Sql(kEd3coem, "create table t_par(codigo, nombre)");
            object owner = null;
            Assert.Equal(new object[] { "codigo", "nombre" }, kEd3coem.AS_GetParams("t_par", ref owner));
        }

        [Fact]
        public void AS_RowRequest_DaLaFilaDelRowid()
        {
            using KEd3coem kEd3coem = servidor.Conectar();
            Sql(kEd3coem, "create table t_row(a); insert into t_row values ('uno'), ('dos')");
            object owner = null;
            // In a new table rowid 2 is the second inserted row; a rowid with no row gives null.
            Assert.Equal(new object[] { "dos" }, kEd3coem.AS_RowRequest("t_row", 2, 0, ref owner));
            Assert.Null(kEd3coem.AS_RowRequest("t_row", 9, 0, ref owner));
        }

        [Fact]
        public void AS_Execute_UsaLosParams()
        {
            using KEd3coem kEd3coem = servidor.Conectar();
            Sql(kEd3coem, "create table t_exe(a, b)");
            object parametros = new object[] { 5, "cinco" }, owner = null;
            // The items of Params fill the ? placeholders in order.
            kEd3coem.AS_Execute("t_exe", "insert into t_exe values (?, ?)", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 5L, "cinco" } }, Sql(kEd3coem, "select * from t_exe"));
        }

        [Fact]
        public void LlamadaSinLogin_DaElTextoDelServidor()
        {
            using KEd3coem kEd3coem = new KEd3coem();
            kEd3coem.Set_Appserver("localhost", servidor.Puerto.ToString());
            // With no login the server throws a fault naming ProgramLogin, and its text must
            // appear in the COMException.
            COMException ex = Assert.Throws<COMException>(() => kEd3coem.BuscarFechaServidor());
            Assert.Contains("ProgramLogin", ex.Message);
        }

        [Fact]
        public void DBNull_SeEnviaComoCadenaVacia()
        {
            using KEd3coem kEd3coem = servidor.Conectar();
            // DBNull.Value in place of an array is expected to be sent as { "" }, so Generic
            // counts one item.
            Assert.Equal(1, kEd3coem.Generic(DBNull.Value, out object salida));
            Assert.Equal(new object[] { "" }, salida);
            Assert.Equal(new object[] { "" }, kEd3coem.AS_DataRequest("x", DBNull.Value));
        }

        [Fact]
        public void ProgramLogin_SinServidor_DevuelveUnoYElError()
        {
            using KEd3coem kEd3coem = new KEd3coem();
            // The port was free a moment ago and no server is started on it, so the connection
            // fails; the test expects 1, an output of 0 and a non-empty error instead of an
            // exception.
            kEd3coem.Set_Appserver("localhost", Servidor.PuertoLibre().ToString());
            Assert.Equal(1, kEd3coem.ProgramLogin(new object[] { Servidor.Usuario, Servidor.Clave }, out object salida, out string error));
            Assert.Equal(0, salida);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void TrasReiniciarElServidor_VuelveAEntrarYReintenta()
        {
            int puerto = Servidor.PuertoLibre();
            Servidor primero = new Servidor(puerto, Servidor.Usuario + ":" + Servidor.Clave);
            KEd3coem kEd3coem = primero.Conectar();
            // Killing the first server drops the session, so each later call meets a new process
            // that has no login for this connection.
            primero.Dispose();

            object parametros = DBNull.Value, owner = null;
            using (new Servidor(puerto, Servidor.Usuario + ":" + Servidor.Clave))
            {
                // The new server knows the same account, so the call is expected to log in again
                // and succeed.
                Assert.Equal(new object[] { new object[] { 1L } }, Sql(kEd3coem, "select 1"));
            }
            using (new Servidor(puerto, Servidor.Usuario + ":" + Servidor.Clave))
            {
                Assert.Equal(new object[] { new object[] { 2L } }, kEd3coem.AS_GetRecords("", -1, out int recs, 0, "select 2", ref parametros, ref owner));
            }
            using (new Servidor(puerto, "otro:clave"))
            {
                // This server knows only "otro", so the renewed login fails and its message
                // becomes the exception's.
                COMException ex = Assert.Throws<COMException>(() => Sql(kEd3coem, "select 1"));
                Assert.Equal("El usuario o la contraseña no son válidos", ex.Message);
            }
            // With no server the re-login fails, and so does the call, as a COMException.
            Assert.Throws<COMException>(() => Sql(kEd3coem, "select 1"));
        }

        [Fact]
        public void TrasDispose_LaLlamadaFalla()
        {
            KEd3coem kEd3coem = servidor.Conectar();
            // After Dispose a call must fail as a COMException even though the server is still
            // running.
            kEd3coem.Dispose();
            Assert.Throws<COMException>(() => kEd3coem.Generic(new object[] { 1 }, out _));
        }
    }
}

/*
 * These xUnit tests drive KSoProba the way its client calls it, against the server process that
 * Servidor runs under mono. KSoProbaTests shares one Servidor across all of its tests through
 * IClassFixture, so they all use one port and one database file, and each test creates its own
 * table. Most tests get a client from Servidor.Conectar, which is already logged in as "ana" with
 * program "NOMINA", and the expected Generic outputs start with those two values. ReconexionTests
 * owns a separate Servidor so that it can restart the server without affecting the shared one.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KSoProbaBD.Tests
{
    /// <summary>
    /// Cada trabajo de KSoProba contra el servidor stand-in, como lo llama el cliente
    /// </summary>
    public class KSoProbaTests : IClassFixture<Servidor>
    {
        readonly Servidor servidor;

        /// <summary>
        /// xUnit creates the fixture once and passes the same instance to every test in this class.
        /// </summary>
        public KSoProbaTests(Servidor servidor) { this.servidor = servidor; }

        [Fact]
        public void ProgramLogin_AceptaRechazaYSinServidorDevuelveError()
        {
            KSoProba proba = new KSoProba();
            proba.Set_Appserver("localhost:" + servidor.Puerto, "KSoProbaWCF");

            Assert.Equal(1, proba.ProgramLogin(new object[] { "", "NOMINA" }, out object datos, out string error));
            Assert.Equal("Usuario o programa inválido", error);
            Assert.Equal(0, proba.ProgramLogin(new object[] { "ana", "NOMINA" }, out datos, out error));
            Assert.Equal(new object[] { "ana", "NOMINA" }, datos);

            KSoProba sinServidor = new KSoProba();
            // PuertoLibre returns a port that nothing listens on, so the login cannot connect; the
            // test expects the return code 1 and the connection text instead of an exception.
            sinServidor.Set_Appserver("localhost:" + Servidor.PuertoLibre(), "KSoProbaWCF");
            Assert.Equal(1, sinServidor.ProgramLogin(new object[] { "ana", "NOMINA" }, out datos, out error));
            Assert.Contains("Could not connect", error);
        }

        [Fact]
        public void EjecutarSQL_EscribeYLeeFilas_YDevuelveElError()
        {
            KSoProba proba = servidor.Conectar();

            Assert.Equal(0, proba.EjecutarSQL(new object[] { "CREATE TABLE sql_prueba (codigo INTEGER, nombre TEXT)" }, out object filas, out string error));
            // The values after the SQL text bind to @p1 and @p2 for the first row, while the
            // second row is literal; a statement with no result columns returns { rows changed },
            // which is { 2 } here.
            Assert.Equal(0, proba.EjecutarSQL(new object[] { "INSERT INTO sql_prueba VALUES (@p1, @p2), (2, 'Luis')", 1, "Ana" }, out filas, out error));
            Assert.Equal(new object[] { 2 }, filas);
            Assert.Equal(0, proba.EjecutarSQL(new object[] { "SELECT * FROM sql_prueba" }, out filas, out error));
            // SQLite INTEGER values come back as long, so the expected row values are 1L and 2L.
            Assert.Equal(new object[] { new object[] { 1L, "Ana" }, new object[] { 2L, "Luis" } }, filas);

            Assert.Equal(1, proba.EjecutarSQL(new object[] { "SELEC mal" }, out filas, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void MetodosAppserver_EscribenYLeenElProveedor()
        {
            KSoProba proba = servidor.Conectar();
            object dueno = "dueño";
            // Both AS_Execute calls receive the same prm; only the INSERT has @p1 and @p2 to bind
            // it to.
            object prm = new object[] { 1, "Ana" };

            proba.AS_Execute("midas", "CREATE TABLE midas (codigo INTEGER, nombre TEXT)", ref prm, ref dueno);
            proba.AS_Execute("midas", "INSERT INTO midas VALUES (@p1, @p2)", ref prm, ref dueno);
            object delta = new object[] { new object[] { 2, "Luis" }, new object[] { 3, "Eva" } };
            // The delta inserts two rows; when no row fails the server returns null, which the
            // test expects to arrive as DBNull.Value.
            Assert.Equal(DBNull.Value, proba.AS_ApplyUpdates("midas", delta, 0, out int errores, ref dueno));
            Assert.Equal(0, errores);

            // With CommandText null the server selects the whole provider table, and Count 2 cuts
            // its three rows (1, 2, 3) down to the first two.
            object registros = proba.AS_GetRecords("midas", 2, out int leidos, 0, null, ref prm, ref dueno);
            Assert.Equal(new object[] { new object[] { 1L, "Ana" }, new object[] { 2L, "Luis" } }, registros);
            Assert.Equal(2, leidos);
            Assert.Equal("dueño", dueno);

            Assert.Contains("midas", ((string)proba.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "codigo", "nombre" }, proba.AS_GetParams("midas", ref dueno));
            // The server matches Row against the provider's first column, so 3 finds the row where
            // codigo = 3.
            Assert.Equal(new object[] { 3L, "Eva" }, proba.AS_RowRequest("midas", 3, 0, ref dueno));
            Assert.Equal("Luis", proba.AS_DataRequest("midas", new object[] { "SELECT nombre FROM midas WHERE codigo = @p1", 2 }));
        }

        [Fact]
        public void LlamadasDeSesion_CambianLoQueDevuelveGeneric()
        {
            KSoProba proba = servidor.Conectar();

            proba.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Equal(0, proba.Generic(new object[] { "x" }, out object datos));
            // The server's Generic puts the session's user, program and company in front of the
            // input.
            Assert.Equal(new object[] { "ana", "NOMINA", "EMP01", "x" }, datos);

            proba.ActualizarSalidas("NOMINA");
            proba.Generic(new object[] { "x" }, out datos);
            // ActualizarSalidas with the program used at login clears that program, so the second
            // value becomes null.
            Assert.Equal(new object[] { "ana", null, "EMP01", "x" }, datos);
        }

        [Fact]
        public void ConsultasDelServidor_DevuelvenSuRespuesta()
        {
            KSoProba proba = servidor.Conectar();

            Assert.InRange(proba.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.Equal(3, proba.GenerarRMT(new object[] { 1, 2, 3 }));
            proba.BuscarPathProgramaArreglo(new object[] { "nomina", "kactus" }, "-p", "A", "ana", out object rutas);
            Assert.Equal(new object[] { "nomina.exe -p A ana", "kactus.exe -p A ana" }, rutas);
        }

        [Fact]
        public void Dispose_CierraLaSesion()
        {
            KSoProba proba = servidor.Conectar();
            proba.Dispose();

            Assert.Throws<COMException>(() => proba.GenerarRMT(new object[] { 1 }));
        }

        [Fact]
        public void FallosDelServidor_LleganComoCOMExceptionConSuTexto()
        {
            KSoProba proba = new KSoProba();
            proba.Set_Appserver("localhost:" + servidor.Puerto, "KSoProbaWCF");
            // This client never called ProgramLogin, so the server refuses the call; the test
            // expects that refusal as a COMException carrying the server's text.
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => proba.BuscarFechaServidor()).Message);

            proba = servidor.Conectar();
            object prm = DBNull.Value, dueno = null;
            // AS_GetRecords has no return code, so the test expects the SQL error as a
            // COMException.
            Assert.Contains("syntax error", Assert.Throws<COMException>(() => proba.AS_GetRecords("x", -1, out int n, 0, "SELEC mal", ref prm, ref dueno)).Message);
        }

        [Fact]
        public void Entradas_SeEnvianComoLasFormaElCodigo()
        {
            KSoProba proba = servidor.Conectar();
            proba.EjecutarSQL(new object[] { "CREATE TABLE entradas (codigo INTEGER)" }, out object filas, out string error);
            proba.EjecutarSQL(new object[] { "INSERT INTO entradas VALUES (1), (2)" }, out filas, out error);

            // DBNull se envía como { "" }
            proba.Generic(DBNull.Value, out object datos);
            // The company is null because this session never called AsignaEmpresa; the last value
            // is the "" sent in place of DBNull.
            Assert.Equal(new object[] { "ana", "NOMINA", null, "" }, datos);
            // DBNull arrives as { "" }, so the SQL text is empty and SQLite rejects it.
            Assert.Contains("Empty SQL statement", Assert.Throws<COMException>(() => proba.AS_DataRequest("entradas", DBNull.Value)).Message);

            object prm = DBNull.Value, dueno = null;
            // An empty CommandText selects the whole table, which holds the two rows inserted
            // above.
            Assert.Equal(2, ((object[])proba.AS_GetRecords("entradas", -1, out int leidos, 0, "", ref prm, ref dueno)).Length);

            // un valor solo se envía como { valor }
            prm = 2;
            Assert.Equal(new object[] { new object[] { 2L } }, proba.AS_GetRecords("entradas", -1, out leidos, 0, "SELECT * FROM entradas WHERE codigo = @p1", ref prm, ref dueno));
        }
    }

    /// <summary>
    /// Reconexión: con el servidor reiniciado en el mismo puerto y base, KSoProba abre otra sesión e inicia sesión de nuevo
    /// </summary>
    public class ReconexionTests
    {
        [Fact]
        public void TrasReiniciarElServidor_ReconectaDondeElCodigoLoHace()
        {
            using Servidor servidor = new Servidor();
            KSoProba proba = servidor.Conectar();
            proba.EjecutarSQL(new object[] { "CREATE TABLE reconexion (codigo INTEGER)" }, out object filas, out string error);

            servidor.Detener();
            servidor.Arrancar();
            // After the restart, the test expects the first Generic call on the old session to
            // throw.
            Assert.Throws<COMException>(() => proba.Generic(new object[] { "x" }, out object datos));
            object prm = DBNull.Value, dueno = null;
            // This call succeeds after the same restart. The table is still there because the
            // database file survives the restart, and it is empty because no rows were inserted.
            Assert.Empty((object[])proba.AS_GetRecords("reconexion", -1, out int leidos, 0, "", ref prm, ref dueno));

            servidor.Detener();
            servidor.Arrancar();
            // After a second restart, the test expects EjecutarSQL to return 0 without any failed
            // call first.
            Assert.Equal(0, proba.EjecutarSQL(new object[] { "SELECT * FROM reconexion" }, out filas, out error));
        }
    }
}

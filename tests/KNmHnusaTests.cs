using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmHnusaBD;
using Xunit;

// The application server's stand-in (stubs/KNmHnusaWCF) under mono, on a free loopback port.
public class Servidor : IDisposable
{
    static readonly string Exe = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/KNmHnusaWCF/bin/Debug/net48/KNmHnusaWCF.exe");
    public readonly string Puerto;
    Process proceso;

    public Servidor()
    {
        // Port 0 lets the system choose a free port; the listener stops at once so the server can
        // bind it, and Inicia reuses that port on every restart.
        TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
        libre.Start();
        Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
        libre.Stop();
        Inicia("usuario");
    }

    public void Inicia(string usuario)
    {
        // Arguments follow the server's PORT USER PASSWORD order; the password is always clave, so
        // starting with a user other than usuario makes the client's stored login fail.
        proceso = Process.Start(new ProcessStartInfo("mono", Exe + " " + Puerto + " " + usuario + " clave") { RedirectStandardOutput = true });
        // The server prints this line only after opening its host, so waiting for it keeps calls
        // from starting before the port accepts connections.
        proceso.StandardOutput.ReadLine();
    }

    public void Dispose()
    {
        proceso.Kill();
        // Waiting for exit frees the port before a later Inicia starts another process on it.
        proceso.WaitForExit();
    }

    public KNmHnusa Conecta(bool login = true)
    {
        KNmHnusa k = new KNmHnusa();
        k.Set_Appserver("127.0.0.1", Puerto);
        object salida;
        string error;
        // With login false the client is only pointed at the server, for tests of login itself and
        // of calls made without a session.
        if (login)
            Assert.Equal(0, k.ProgramLogin(new object[] { "usuario", "clave" }, out salida, out error));
        return k;
    }
}

public class KNmHnusaTests : IClassFixture<Servidor>
{
    readonly Servidor servidor;
    object dueño, parametros, salida;
    string error;
    int n;

    public KNmHnusaTests(Servidor servidor)
    {
        this.servidor = servidor;
    }

    object[] Sql(KNmHnusa k, params object[] datos)
    {
        // Fails the test unless EjecutarSQL returns 0. salida then holds the rows, or a one-item
        // array with the affected count for statements without columns.
        Assert.Equal(0, k.EjecutarSQL(datos, out salida, out error));
        return (object[])salida;
    }

    [Fact]
    public void ProgramLogin_AceptaUsuarioYClave_RechazaOtraClave()
    {
        using KNmHnusa k = servidor.Conecta(false);
        Assert.Equal(0, k.ProgramLogin(new object[] { "usuario", "clave" }, out salida, out error));
        Assert.Equal(new object[] { "usuario" }, salida);
        Assert.Equal(1, k.ProgramLogin(new object[] { "usuario", "otra" }, out salida, out error));
        Assert.Equal("Usuario o clave no válidos", error);
    }

    [Fact]
    public void LecturaPorProveedor()
    {
        using KNmHnusa k = servidor.Conecta();
        Sql(k, "CREATE TABLE LECTURA (ID, NOMBRE)");
        Sql(k, "INSERT INTO LECTURA VALUES (1, 'Ana'), (2, 'Luis'), (3, NULL)");
        parametros = DBNull.Value;
        // Count 2 caps the three rows at two; a null command text reads the whole table named by
        // the provider.
        object[] filas = (object[])k.AS_GetRecords("LECTURA", 2, out n, 0, null, ref parametros, ref dueño);
        Assert.Equal(2, n);
        // SQLite hands integers back as 64-bit values, hence 1L.
        Assert.Equal(new object[] { 1L, "Ana" }, filas[0]);
        parametros = new object[] { 2 };
        // The value 2 binds to @p1 by position; afterwards the test expects the client to have
        // replaced Params with an empty string.
        filas = (object[])k.AS_GetRecords("LECTURA", -1, out n, 0, "SELECT NOMBRE FROM LECTURA WHERE ID = @p1", ref parametros, ref dueño);
        Assert.Equal(new object[] { new object[] { "Luis" } }, filas);
        Assert.Equal("", parametros);
        Assert.Contains("LECTURA", ((string)k.AS_GetProviderNames()).Split(','));
        Assert.Equal(new object[] { "ID", "NOMBRE" }, k.AS_GetParams("LECTURA", ref dueño));
        // The row is matched on the table's first column, ID; its NULL name comes back as null.
        Assert.Equal(new object[] { 3L, null }, k.AS_RowRequest("LECTURA", 3, 0, ref dueño));
        Assert.Equal(2, ((object[])k.AS_DataRequest("LECTURA", new object[] { 1, 2 })).Length);
        Assert.Empty((object[])k.AS_DataRequest("LECTURA", DBNull.Value));
    }

    [Fact]
    public void EscrituraPorProveedor()
    {
        using KNmHnusa k = servidor.Conecta();
        Sql(k, "CREATE TABLE ESCRITURA (ID, NOMBRE)");
        // The second row has one value for two columns, so its insert fails and counts as the one
        // error while the first row still goes in. The server's null reply reaches the caller as
        // DBNull.Value.
        Assert.Equal(DBNull.Value, k.AS_ApplyUpdates("ESCRITURA", new object[] { new object[] { 1, "Ana" }, new object[] { 2 } }, 0, out n, ref dueño));
        Assert.Equal(1, n);
        parametros = new object[] { "Eva", 1 };
        k.AS_Execute("ESCRITURA", "UPDATE ESCRITURA SET NOMBRE = @p1 WHERE ID = @p2", ref parametros, ref dueño);
        // The server puts the affected row count into Params: one row, ID 1.
        Assert.Equal(1, parametros);
        Assert.Equal(new object[] { new object[] { 1L, "Eva" } }, Sql(k, "SELECT * FROM ESCRITURA"));
        // The server applies the changes but its reply comes too late: they are not sent again.
        using (Servidor s = new Servidor())
        {
            // Only otro keeps the default timeout, so its reads can wait out the slow inserts.
            KNmHnusa lento = s.Conecta(), sql = s.Conecta(), otro = s.Conecta();
            Sql(otro, "CREATE TABLE LENTA (ID)");
            Sql(otro, "CREATE TABLE NUMEROS (N)");
            Sql(otro, "INSERT INTO NUMEROS WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c LIMIT 600) SELECT x FROM c");
            // Each insert into LENTA counts the cross join of NUMEROS with itself three times, 600
            // × 600 × 600 = 216,000,000 combinations, so the insert outlasts the half-second
            // timeout set below.
            Sql(otro, "CREATE TRIGGER LENTO AFTER INSERT ON LENTA BEGIN SELECT COUNT(*) FROM NUMEROS a, NUMEROS b, NUMEROS c; END");
            foreach (KNmHnusa c in new[] { lento, sql })
                ((IContextChannel)typeof(KNmHnusa).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c)).OperationTimeout = TimeSpan.FromSeconds(0.5);
            Assert.StartsWith("System.TimeoutException", Assert.Throws<COMException>(() => lento.AS_ApplyUpdates("LENTA", new object[] { new object[] { 1 } }, 0, out n, ref dueño)).Message);
            Assert.StartsWith("System.TimeoutException", Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "INSERT INTO LENTA VALUES (2)" }, out salida, out error)).Message);
            // The server's lock on the database makes this SELECT wait for both slow inserts; each
            // row appears once, so the timed-out calls were applied but not sent again.
            Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, Sql(otro, "SELECT * FROM LENTA"));
        }
    }

    [Fact]
    public void EjecutarSQL_DevuelveFilasOError()
    {
        using KNmHnusa k = servidor.Conecta();
        Assert.Equal(new object[] { new object[] { 42L } }, Sql(k, "SELECT @p1 + 1", 41));
        // A SQL error is not thrown: EjecutarSQL returns 1, and error holds SQLite's message.
        Assert.Equal(1, k.EjecutarSQL(new object[] { "SELECT * FROM NINGUNA" }, out salida, out error));
        Assert.Contains("no such table", error);
    }

    [Fact]
    public void Generic_DevuelveSesionYDatos()
    {
        using KNmHnusa k = servidor.Conecta();
        Assert.Equal(2, k.Generic(new object[] { "a", "b" }, out salida));
        // The server puts its session's user and company before the data; no company was assigned
        // on this connection, so that slot is null.
        Assert.Equal(new object[] { "usuario", null, "a", "b" }, salida);
        // The server returns pDataIN.Length and appends pDataIN, so DBNull must arrive there as
        // one empty string.
        Assert.Equal(1, k.Generic(DBNull.Value, out salida));
        Assert.Equal(new object[] { "usuario", null, "" }, salida);
    }

    [Fact]
    public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
    {
        using KNmHnusa k = servidor.Conecta();
        Assert.InRange(k.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void AsignaEmpresa_QuedaEnLaSesion()
    {
        using KNmHnusa k = servidor.Conecta();
        k.AsignaEmpresa(new object[] { "E1" });
        k.Generic(new object[0], out salida);
        Assert.Equal(new object[] { "usuario", "E1" }, salida);
    }

    [Fact]
    public void ActualizarSalidas_GuardaLaSalida()
    {
        using KNmHnusa k = servidor.Conecta();
        k.ActualizarSalidas("PRG1");
        // SALIDAS is created when the server starts and PRG1 is written only here, so one row is
        // expected.
        Assert.Equal(new object[] { new object[] { 1L } }, Sql(k, "SELECT COUNT(*) FROM SALIDAS WHERE PROGRAMA = @p1", "PRG1"));
    }

    [Fact]
    public void BuscarPathProgramaArreglo_DevuelveLasRutas()
    {
        using KNmHnusa k = servidor.Conecta();
        Sql(k, "INSERT INTO PROGRAMAS VALUES (@p1, @p2)", "PRG2", "/ruta/prg2");
        k.BuscarPathProgramaArreglo(new object[] { "PRG2", "NINGUNO" }, "", "", "", out salida);
        Assert.Equal(new object[] { "/ruta/prg2", "" }, salida);
    }

    [Fact]
    public void GenerarRMT_DevuelveLaRespuesta()
    {
        using KNmHnusa k = servidor.Conecta();
        Assert.Equal(3, k.GenerarRMT(new object[] { 1, 2, 3 }));
    }

    [Fact]
    public void FallaDelServidor_LlegaComoCOMException()
    {
        using KNmHnusa k = servidor.Conecta(false);
        // Without a login the server throws, and its message becomes the COMException's message.
        Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => k.GenerarRMT(new object[0])).Message);
    }

    [Fact]
    public void ConexionCaida_ReconectaYReintenta()
    {
        using (Servidor s = new Servidor())
        {
            KNmHnusa k = s.Conecta();
            // Each Dispose and Inicia pair restarts the server on the same port with a new empty
            // database while k is left as it was.
            s.Dispose();
            s.Inicia("usuario");
            // The test expects the client to reconnect, log in again and run the query after the
            // restart.
            Assert.Equal(new object[] { new object[] { 1L } }, Sql(k, "SELECT 1"));
            s.Dispose();
            s.Inicia("usuario");
            parametros = DBNull.Value;
            Assert.Empty((object[])k.AS_GetRecords("SALIDAS", -1, out n, 0, "", ref parametros, ref dueño));
            s.Dispose();
            s.Inicia("usuario");
            parametros = new object[0];
            // Unlike the calls above, AS_Execute after a restart is expected to end in a
            // COMException.
            Assert.Throws<COMException>(() => k.AS_Execute("SALIDAS", "DELETE FROM SALIDAS", ref parametros, ref dueño));
            s.Dispose();
            // The restarted server accepts only user otro, so logging in again as usuario fails
            // with the login error text.
            s.Inicia("otro");
            Assert.Equal("Usuario o clave no válidos", Assert.Throws<COMException>(() => Sql(k, "SELECT 1")).Message);
        }
    }

    [Fact]
    public void Dispose_CierraLaSesion_YAbortaElCanalCaido()
    {
        KNmHnusa k = servidor.Conecta();
        k.Dispose();
        Assert.Throws<COMException>(() => k.GenerarRMT(new object[0]));
        using (Servidor s = new Servidor())
            k = s.Conecta();
        Assert.Throws<COMException>(() => Sql(k, "SELECT 1"));
        // Dispose is expected to finish without throwing even though the channel is broken.
        k.Dispose();
    }
}

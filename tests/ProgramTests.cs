using System;
using System.Runtime.InteropServices;
using Xunit;

public class ProgramTests : IDisposable
{
    readonly Server server = new Server();

    public void Dispose()
    {
        server.Dispose();
    }

    [Fact]
    public void AsignaEmpresa_sets_the_sessions_company_and_refuses_an_unknown_one()
    {
        using (var bridge = server.Login())
        {
            bridge.AsignaEmpresa(new object[] { "02" });
            object values;
            // Values come back in the order the names were asked for; "other" is not a session
            // key, so it gives "".
            Assert.Equal(0, bridge.Generic(new object[] { "company", "user", "user_type", "other" }, out values));
            Assert.Equal(new object[] { "02", "ADMIN", "A", "" }, (object[])values);

            // A server fault reaches the caller as a COMException that carries the fault's text
            // unchanged.
            var e = Assert.Throws<COMException>(() => bridge.AsignaEmpresa(new object[] { "77" }));
            Assert.Equal("Empresa desconocida: 77", e.Message);
        }
    }

    [Fact]
    public void BuscarFechaServidor_gives_the_servers_clock()
    {
        using (var bridge = server.Connect())
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void Generic_sends_DBNull_as_one_empty_item()
    {
        using (var bridge = server.Login())
        {
            object values;
            // DBNull is passed instead of an array and arrives as a single item, which matches no
            // session key and so gives "".
            Assert.Equal(0, bridge.Generic(DBNull.Value, out values));
            Assert.Equal(new object[] { "" }, (object[])values);
        }
    }

    [Fact]
    public void EjecutarSQL_gives_the_rows_or_the_SQL_error()
    {
        using (var bridge = server.Login())
        {
            object rows;
            string error;
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT name, salary FROM employees WHERE id > 1 ORDER BY id" }, out rows, out error));
            Assert.Equal(new object[] { "name", "salary" }, Server.Row(rows, 0));
            // SQLite's REAL values come back as double and NULL as null; item 0 holds the column
            // names.
            Assert.Equal(new object[] { "Luis Perez", 1800.0 }, Server.Row(rows, 1));
            Assert.Equal(new object[] { "Marta Ruiz", null }, Server.Row(rows, 2));
            Assert.Equal(3, ((object[])rows).Length);

            // An SQL error gives 1 and the message through the out text instead of throwing,
            // unlike the other calls.
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "SELECT missing FROM employees" }, out rows, out error));
            Assert.Contains("no such column: missing", error);
        }
    }

    [Fact]
    public void BuscarPathProgramaArreglo_gives_paths_only_for_the_users_type()
    {
        using (var bridge = server.Login())
        {
            object paths;
            bridge.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "/c 01", "A", "ADMIN", out paths);
            // The parameters are appended after one space; NM002 has no path for type "A", so its
            // entry is "".
            Assert.Equal(new object[] { @"Kactus\NmNomina.exe /c 01", "" }, (object[])paths);
        }
    }

    [Fact]
    public void ActualizarSalidas_counts_each_exit()
    {
        using (var bridge = server.Login())
        {
            bridge.ActualizarSalidas("NM002");
            bridge.ActualizarSalidas("NM002");
            object rows;
            string error;
            bridge.EjecutarSQL(new object[] { "SELECT exits FROM programs WHERE code = 'NM002'" }, out rows, out error);
            // SQLite integers come back as long, so two calls give 2L.
            Assert.Equal(2L, Server.Row(rows, 1)[0]);
        }
    }

    [Fact]
    public void GenerarRMT_stores_a_row_for_the_user_and_company()
    {
        using (var bridge = server.Login())
        {
            bridge.AsignaEmpresa(new object[] { "01" });
            int id = bridge.GenerarRMT(new object[] { "RMT", 7 });
            object rows;
            string error;
            bridge.EjecutarSQL(new object[] { "SELECT id, user_code, company, data FROM rmt" }, out rows, out error);
            // The data column joins the items with "|": "RMT" and 7 give "RMT|7"; the returned int
            // id equals the stored long id.
            Assert.Equal(new object[] { (long)id, "ADMIN", "01", "RMT|7" }, Server.Row(rows, 1));
        }
    }
}

/*
 * Checks login results and how server faults surface. Also checks how the bridge behaves once its
 * connection is lost: after a server restart, after a stop, and after the bridge itself is
 * disposed.
 */
using System.Runtime.InteropServices;
using Xunit;

public class SessionTests : System.IDisposable
{
    readonly Server server = new Server();

    public void Dispose()
    {
        server.Dispose();
    }

    [Fact]
    public void Login_gives_the_session_data_or_the_servers_text()
    {
        using (var bridge = server.Connect())
        {
            object data;
            string error;
            // A wrong password gives 1 and the server's text rather than an exception.
            Assert.Equal(1, bridge.ProgramLogin(new object[] { "ADMIN", "wrong" }, out data, out error));
            Assert.Equal("Usuario o clave incorrectos", error);

            // A second login on the same bridge succeeds and gives the user's code and type.
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ANA", "ana123" }, out data, out error));
            Assert.Equal(new object[] { "ANA", "U" }, (object[])data);

            // A plain string instead of an array makes the call throw a COMException.
            Assert.Throws<COMException>(() => bridge.ProgramLogin("ANA", out data, out error));
        }
    }

    [Fact]
    public void A_server_fault_reaches_the_caller_with_its_text()
    {
        using (var bridge = server.Login())
        {
            var e = Assert.Throws<COMException>(() => bridge.ActualizarSalidas("XX999"));
            Assert.Equal("Programa desconocido: XX999", e.Message);
        }
    }

    [Fact]
    public void EjecutarSQL_logs_in_again_after_a_lost_connection()
    {
        using (var bridge = server.Login())
        {
            object rows;
            string error;
            server.Restart();
            // The first call after the restart throws and is not sent again.
            Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "DELETE FROM employees" }, out rows, out error));

            // The new server knows no session: without the replayed login this would return 1.
            // The DELETE was not sent again, so every row is still there.
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT count(*) FROM employees" }, out rows, out error));
            Assert.Equal(3L, Server.Row(rows, 1)[0]);
        }
    }

    [Fact]
    public void Login_after_a_lost_connection_gives_0_and_the_reason()
    {
        using (var bridge = server.Login())
        {
            server.Stop();
            object data;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ADMIN", "admin1" }, out data, out error));
            // With the server stopped, login still gives 0, but the data is 0 and the error text
            // says why.
            Assert.Equal(0, data);
            Assert.NotEmpty(error);
        }
    }

    [Fact]
    public void Dispose_closes_the_channel()
    {
        var bridge = server.Login();
        bridge.Dispose();
        var e = Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
        // After Dispose, calls fail with a COMException whose message names
        // ObjectDisposedException.
        Assert.Contains("ObjectDisposedException", e.Message);

        bridge = server.Login();
        // Disposing a bridge whose server has stopped must complete without throwing.
        server.Stop();
        bridge.Dispose();
    }
}

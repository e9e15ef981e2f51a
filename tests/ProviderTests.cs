using System;
using System.Runtime.InteropServices;
using Xunit;

public class ProviderTests : IDisposable
{
    readonly Server server = new Server();

    public void Dispose()
    {
        server.Dispose();
    }

    [Fact]
    public void Provider_names_and_params()
    {
        using (var bridge = server.Login())
        {
            Assert.Contains("employees", ((string)bridge.AS_GetProviderNames()).Split(','));
            object owner = null;
            Assert.Equal(new object[] { "id", "name", "salary" }, (object[])bridge.AS_GetParams("employees", ref owner));
            // An unknown table has no columns on the server, which faults, and that arrives here
            // as a COMException.
            Assert.Throws<COMException>(() => bridge.AS_GetParams("nothing_here", ref owner));
        }
    }

    [Fact]
    public void AS_GetRecords_limits_to_Count_and_wraps_a_single_param()
    {
        using (var bridge = server.Login())
        {
            object owner = null;
            object parameters = DBNull.Value;
            int recsOut;
            // Count 2 caps the rows; recsOut counts rows only, not the column-name item; a null
            // command text selects the whole table.
            object packet = bridge.AS_GetRecords("employees", 2, out recsOut, 0, null, ref parameters, ref owner);
            Assert.Equal(2, recsOut);
            Assert.Equal(new object[] { 1L, "Ana Gomez", 2500.5 }, Server.Row(packet, 1));
            // The ref parameters are expected to come back as "" after the call, both here and
            // below.
            Assert.Equal("", parameters);

            parameters = 2;
            // The scalar 2 must reach the server as a one-item list to fill the single "?"
            // placeholder.
            packet = bridge.AS_GetRecords("employees", -1, out recsOut, 0, "SELECT name FROM employees WHERE id = ?", ref parameters, ref owner);
            Assert.Equal(1, recsOut);
            Assert.Equal(new object[] { "Luis Perez" }, Server.Row(packet, 1));
            Assert.Equal("", parameters);
        }
    }

    [Fact]
    public void RowRequest_and_DataRequest_give_the_matching_rows()
    {
        using (var bridge = server.Login())
        {
            object owner = null;
            // A single value matches on the first column, id; the packet is the names plus one
            // row, so its length is 2.
            object packet = bridge.AS_RowRequest("employees", 3, 0, ref owner);
            Assert.Equal(2, ((object[])packet).Length);
            Assert.Equal(new object[] { 3L, "Marta Ruiz", null }, Server.Row(packet, 1));

            // Two values match the first two columns, id and name, together.
            packet = bridge.AS_DataRequest("employees", new object[] { 2, "Luis Perez" });
            Assert.Equal(new object[] { 2L, "Luis Perez", 1800.0 }, Server.Row(packet, 1));
        }
    }

    [Fact]
    public void AS_ApplyUpdates_inserts_the_delta_and_counts_the_failed_rows()
    {
        using (var bridge = server.Login())
        {
            object owner = null;
            int errors;
            object[] names = { "id", "name" };
            object result = bridge.AS_ApplyUpdates("employees", new object[] { names, new object[] { 10, "Eva" } }, -1, out errors, ref owner);
            // With no failed rows the server returns null, which the caller receives as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, result);
            Assert.Equal(0, errors);

            // The row that reuses id 10 fails and comes back after the names item, while id 11 is
            // inserted; MaxErrors -1 sets no limit.
            result = bridge.AS_ApplyUpdates("employees", new object[] { names, new object[] { 10, "Duplicate" }, new object[] { 11, "Raul" } }, -1, out errors, ref owner);
            Assert.Equal(1, errors);
            Assert.Equal(new object[] { 10, "Duplicate" }, Server.Row(result, 1));
            Assert.Equal(2, ((object[])result).Length);

            object parameters = DBNull.Value;
            int recsOut;
            bridge.AS_GetRecords("employees", -1, out recsOut, 0, "", ref parameters, ref owner);
            // Three seed rows plus Eva and Raul give 5.
            Assert.Equal(5, recsOut);

            // After a lost connection the delta is not applied again: the new server keeps its 3 rows.
            server.Restart();
            Assert.Throws<COMException>(() => bridge.AS_ApplyUpdates("employees", new object[] { names, new object[] { 12, "Ines" } }, -1, out errors, ref owner));
            bridge.AS_GetRecords("employees", -1, out recsOut, 0, "", ref parameters, ref owner);
            Assert.Equal(3, recsOut);
        }
    }

    [Fact]
    public void AS_Execute_runs_the_command_or_faults()
    {
        using (var bridge = server.Login())
        {
            object owner = null;
            object parameters = new object[] { 3000, 2 };
            bridge.AS_Execute("employees", "UPDATE employees SET salary = ? WHERE id = ?", ref parameters, ref owner);
            // One value matches only on id; the stored 3000 comes back as the double 3000.0.
            Assert.Equal(new object[] { 2L, "Luis Perez", 3000.0 }, Server.Row(bridge.AS_DataRequest("employees", new object[] { 2 }), 1));

            var e = Assert.Throws<COMException>(() => bridge.AS_Execute("employees", "UPDATE employees SET nope = 1", ref parameters, ref owner));
            Assert.Contains("no such column: nope", e.Message);
        }
    }

    [Fact]
    public void A_provider_call_reconnects_after_the_server_restarts()
    {
        using (var bridge = server.Login())
        {
            server.Restart();
            object owner = null;
            object parameters = DBNull.Value;
            int recsOut;
            // AS_GetRecords needs a logged-in session on the server, so success here shows the
            // bridge logged in again on the new server, whose database holds the three seed rows.
            bridge.AS_GetRecords("employees", -1, out recsOut, 0, "", ref parameters, ref owner);
            Assert.Equal(3, recsOut);
        }
    }
}

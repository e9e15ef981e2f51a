// The COM client's part, which these machines lack: creates the bridge, logs in, chooses the
// company, asks the server's date, runs one SQL statement, and prints what each call returns.
// Usage: mono Example.exe host port user password company sql
using System;
using System.Linq;
using KactusBridge;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 6)
        {
            Console.WriteLine("usage: Example.exe host port user password company sql");
            return 2;
        }
        using (KactusComBridge bridge = new KactusComBridge())
        {
            bridge.Set_Appserver(args[0], args[1]);

            object data;
            string error;
            int login = bridge.ProgramLogin(new object[] { args[2], args[3] }, out data, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            if (login != 0)
                return 1;

            bridge.AsignaEmpresa(new object[] { args[4] });
            Console.WriteLine("BuscarFechaServidor: " + bridge.BuscarFechaServidor().ToString("yyyy-MM-dd HH:mm:ss"));

            object rows;
            int sql = bridge.EjecutarSQL(new object[] { args[5] }, out rows, out error);
            Console.WriteLine("EjecutarSQL: " + sql + " " + error);
            foreach (object[] row in (object[])rows)
                Console.WriteLine(string.Join(" | ", row.Select(v => v ?? "NULL")));
            return sql;
        }
    }
}

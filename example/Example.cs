using System;
using ProgramAccess;

namespace Example
{
    /// <summary>
    /// Plays the desktop program's part: creates ProgramClient as its COM caller would, points it
    /// at the application server, logs in and asks for the server's date.
    /// Arguments: host, port, user, password.
    /// </summary>
    static class Example
    {
        static void Main(string[] args)
        {
            var client = new ProgramClient();
            client.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int result = client.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + result);
            Console.WriteLine("error: " + error);
            var array = dataOut as object[];
            Console.WriteLine("data out: " + (array == null ? Convert.ToString(dataOut) : string.Join(",", array)));
            Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
            client.Dispose();
        }
    }
}

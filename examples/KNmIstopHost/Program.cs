// Does the Delphi Kactus client's part: KNmIstopHost.exe host:port service user password provider
using System;
using KNmIstopBD;

namespace KNmIstopHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var kactus = new KNmIstop();
            // With fewer than five arguments one of these indexings throws
            // IndexOutOfRangeException.
            kactus.Set_Appserver(args[0], args[1]);
            // A result of 1 counts as a failed login: the error text is printed and the process
            // exits with 1. The user data returned is discarded.
            if (kactus.ProgramLogin(new object[] { args[2], args[3] }, out _, out string error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("Fecha del servidor: " + kactus.BuscarFechaServidor());
            Console.WriteLine("Proveedores:\n" + kactus.AS_GetProviderNames());
            object parameters = DBNull.Value, owner = null;
            Console.WriteLine(args[4] + ":");
            // Count -1 sets no row limit. Each returned row prints tab-separated, starting with
            // the field-names row the tests expect first.
            foreach (object[] row in (object[])kactus.AS_GetRecords(args[4], -1, out _, 0, "", ref parameters, ref owner))
                Console.WriteLine(string.Join("\t", row));
            kactus.Dispose();
            return 0;
        }
    }
}

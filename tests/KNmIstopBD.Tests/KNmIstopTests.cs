/*
 * xUnit tests that run KNmIstop against the in-memory stub server over real net.tcp sessions.
 * xUnit builds a new instance for each test, so the constructor opens a fresh host on a free port
 * and Dispose closes it. The SQLite data sits in a static connection, so it is shared by every
 * host in the process and rows written by one test stay for the later ones. Connect only points a
 * client at the host, LogIn also logs in as ana, and Sql runs EjecutarSQL and returns the
 * field-names row followed by the data rows.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmIstopBD.Tests
{
    /* CADA PRUEBA ABRE EL SERVIDOR SUPLENTE EN ESTE PROCESO, EN UN PUERTO LIBRE */
    public class KNmIstopTests : IDisposable
    {
        /// <summary>
        /// This is the stub's FaultException text, which the tests expect to reach the client as a
        /// COMException message.
        /// </summary>
        private const string NotLoggedIn = "Debe ingresar al sistema antes de usarlo";
        private readonly string address;
        private ServiceHost host;
        private object owner;

        public KNmIstopTests()
        {
            // Port 0 makes the system pick a free port, and stopping the listener leaves that port
            // for the host to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            address = "localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = KNmIstopServer.KNmIstopServer.Open(address, "KNmIstop");
        }

        public void Dispose()
        {
            host.Close();
        }

        private KNmIstop Connect()
        {
            var kactus = new KNmIstop();
            kactus.Set_Appserver(address, "KNmIstop");
            return kactus;
        }

        private KNmIstop LogIn()
        {
            var kactus = Connect();
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave1" }, out _, out _));
            return kactus;
        }

        private static object[] Sql(KNmIstop kactus, params object[] sqlAndValues)
        {
            // EjecutarSQL's rows arrive as a plain object and are cast back to object[]; element 0
            // is the field-names row.
            Assert.Equal(0, kactus.EjecutarSQL(sqlAndValues, out object rows, out _));
            return (object[])rows;
        }

        [Fact]
        public void SetAppserverOpensASessionOfItsOwn()
        {
            // The host is PerSession, so each client gets its own server instance and user.
            // Generic returns the length of its input, 2 here. The other client never logged in,
            // so it gets the not-logged-in fault.
            using var loggedIn = LogIn();
            using var other = Connect();
            Assert.Equal(2, loggedIn.Generic(new object[] { "a", "b" }, out _));
            Assert.Equal(NotLoggedIn, Assert.Throws<COMException>(() => other.Generic(new object[] { "a" }, out _)).Message);
        }

        [Fact]
        public void ProgramLoginGivesTheUsersData()
        {
            using var kactus = Connect();
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "luis", "clave2" }, out object data, out _));
            // The whole USUARIOS row for luis, in column order, comes back as the out data.
            Assert.Equal(new object[] { "luis", "clave2", "Luis Pardo", "2" }, data);
        }

        [Fact]
        public void AsGetRecordsShapesParamsAndCountsRows()
        {
            using var kactus = LogIn();
            object none = DBNull.Value, salary = 2000000;
            // With Count 2 the stub's read loop stops once it holds 2 data rows, so it returns 3
            // rows and recsOut is 3 - 1 = 2. A null CommandText becomes select * from EMPLEADOS,
            // and SQLite integers come back as long.
            var rows = (object[])kactus.AS_GetRecords("EMPLEADOS", 2, out int recsOut, 0, null, ref none, ref owner);
            Assert.Equal(2, recsOut);
            Assert.Equal(new object[] { "CODIGO", "NOMBRE", "SALARIO" }, rows[0]);
            Assert.Equal(new object[] { 1L, "Pedro Gomez", 1500000L }, rows[1]);
            // The single salary value is sent by ref as the parameter. Marta Ruiz (2300000) and
            // Jorge Diaz pass the 2000000 filter, and Pedro Gomez (1500000) does not.
            rows = (object[])kactus.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, "select NOMBRE from EMPLEADOS where SALARIO > ?", ref salary, ref owner);
            Assert.Equal(new object[] { new object[] { "NOMBRE" }, new object[] { "Marta Ruiz" }, new object[] { "Jorge Diaz" } }, rows);
            Assert.Equal(2, recsOut);
        }

        [Fact]
        public void AsApplyUpdatesGivesDBNullWhenEveryRowWentIn()
        {
            using var kactus = LogIn();
            var delta = new object[] { new object[] { 40, "Rosa Vega", 900000 }, new object[] { 41, "Ivan Mora", 950000 } };
            // MaxErrors -1 sets no limit. The stub returns null when no row failed, and the client
            // is expected to turn that into DBNull.Value.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("EMPLEADOS", delta, -1, out int errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal(new object[] { "Ivan Mora" }, Sql(kactus, "select NOMBRE from EMPLEADOS where CODIGO = ?", 41)[1]);
        }

        [Fact]
        public void AsGetProviderNamesListsTheProviders()
        {
            using var kactus = LogIn();
            // The names come back as one newline-separated string, so they are split before the
            // check.
            Assert.Contains("EMPLEADOS", ((string)kactus.AS_GetProviderNames()).Split('\n'));
        }

        [Fact]
        public void AsGetParamsGivesTheProvidersLastParams()
        {
            using var kactus = LogIn();
            object salary = 1000000;
            kactus.AS_GetRecords("EMPLEADOS", -1, out _, 0, "select * from EMPLEADOS where SALARIO > ?", ref salary, ref owner);
            // The single value sent is expected back as a one-element array. It stays an int
            // because the stub keeps it in its dictionary and does not pass it through SQLite.
            Assert.Equal(new object[] { 1000000 }, kactus.AS_GetParams("EMPLEADOS", ref owner));
        }

        [Fact]
        public void AsRowRequestGivesTheRow()
        {
            using var kactus = LogIn();
            // The stub looks the row up by its first column (CODIGO) using the first element of
            // the array, 2 here.
            var rows = (object[])kactus.AS_RowRequest("EMPLEADOS", new object[] { 2 }, 0, ref owner);
            Assert.Equal(new object[] { 2L, "Marta Ruiz", 2300000L }, rows[1]);
        }

        [Fact]
        public void AsDataRequestSendsDBNullAsEmptyString()
        {
            using var kactus = LogIn();
            // DBNull.Value is expected to reach the server as { "" }, which the stub echoes back;
            // an array passes through unchanged.
            Assert.Equal(new object[] { "" }, kactus.AS_DataRequest("EMPLEADOS", DBNull.Value));
            Assert.Equal(new object[] { "a", 1 }, kactus.AS_DataRequest("EMPLEADOS", new object[] { "a", 1 }));
        }

        [Fact]
        public void AsExecuteRunsTheCommand()
        {
            using var kactus = LogIn();
            object parameters = new object[] { 50, "Lucia Paz", 800000 };
            // The three-element array becomes the three ? values of the insert, in order.
            kactus.AS_Execute("EMPLEADOS", "insert into EMPLEADOS values (?, ?, ?)", ref parameters, ref owner);
            Assert.Equal(new object[] { "Lucia Paz" }, Sql(kactus, "select NOMBRE from EMPLEADOS where CODIGO = 50")[1]);
        }

        [Fact]
        public void GenericSendsDBNullAsEmptyString()
        {
            using var kactus = LogIn();
            // DBNull.Value is expected to arrive as { "" }, so Generic's length result is 1; the
            // three-element array gives 3.
            Assert.Equal(1, kactus.Generic(DBNull.Value, out object data));
            Assert.Equal(new object[] { "" }, data);
            Assert.Equal(3, kactus.Generic(new object[] { 1, "b", 2.5 }, out data));
            Assert.Equal(new object[] { 1, "b", 2.5 }, data);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServersDate()
        {
            using var kactus = LogIn();
            // A one-minute window on either side allows for the round trip.
            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasRecordsTheExit()
        {
            using var kactus = LogIn();
            // A fresh Guid gives a program code that no other SALIDAS row in the shared database
            // holds, so the select finds only this exit.
            var program = Guid.NewGuid().ToString();
            kactus.ActualizarSalidas(program);
            Assert.Equal(new object[] { "ana" }, Sql(kactus, "select USUARIO from SALIDAS where PROGRAMA = ?", program)[1]);
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesEachPath()
        {
            using var kactus = LogIn();
            kactus.BuscarPathProgramaArreglo(new object[] { "NMLIQUID", "NOEXISTE" }, "", "", "", out object paths);
            // NOEXISTE has no PROGRAMAS row, so the stub's First gives null and the path returned
            // is "".
            Assert.Equal(new object[] { @"C:\Kactus\NMLIQUID.exe", "" }, paths);
        }

        [Fact]
        public void GenerarRMTAddsARow()
        {
            using var kactus = LogIn();
            // The check compares against the first count because the shared database may already
            // hold RMT rows for ana.
            int before = kactus.GenerarRMT(new object[] { "NM", 1 });
            Assert.Equal(before + 1, kactus.GenerarRMT(new object[] { "NM", 2 }));
        }

        [Fact]
        public void AsignaEmpresaSetsTheUsersCompany()
        {
            using var kactus = LogIn();
            kactus.AsignaEmpresa(new object[] { "9" });
            // EMPRESA reads back as the string "9" that was sent.
            Assert.Equal(new object[] { "9" }, Sql(kactus, "select EMPRESA from USUARIOS where USUARIO = 'ana'")[1]);
        }

        [Fact]
        public void EjecutarSQLGivesNamesThenRows()
        {
            using var kactus = LogIn();
            Assert.Equal(new object[] { new object[] { "NOMBRE" }, new object[] { "Pedro Gomez" } }, Sql(kactus, "select NOMBRE from EMPLEADOS where CODIGO = ?", 1));
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            // There is no using here because the client is disposed by hand. A call afterwards is
            // expected to fail with a COMException whose text starts with the
            // ObjectDisposedException type name.
            var kactus = LogIn();
            kactus.Dispose();
            Assert.StartsWith("System.ObjectDisposedException", Assert.Throws<COMException>(() => kactus.Generic(new object[] { "a" }, out _)).Message);
        }

        [Fact]
        public void FailuresGiveOneAndTheText()
        {
            using var kactus = Connect();
            // A wrong password and an empty one both give 1 and the same text.
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "ana", "mala" }, out _, out string error));
            Assert.Equal("Usuario o clave incorrectos", error);
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "ana", "" }, out _, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
            // The login has to come first, or the server rejects EjecutarSQL with the
            // not-logged-in fault instead of returning 1 with SQLite's error text.
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave1" }, out _, out _));
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "select * from NOEXISTE" }, out _, out error));
            Assert.Contains("no such table: NOEXISTE", error);
        }

        [Fact]
        public void DroppedSessionReconnectsOrReportsInactivity()
        {
            using var reconnects = LogIn();
            var reports = LogIn();
            // Reopening the host drops both sessions, and the new server instances start with no
            // user, while the static database keeps its rows.
            host.Close();
            host = KNmIstopServer.KNmIstopServer.Open(address, "KNmIstop");
            object none = DBNull.Value;
            // This client is expected to get a new session by itself and return Pedro Gomez's row;
            // the other is expected to throw the inactivity text.
            var rows = (object[])reconnects.AS_GetRecords("EMPLEADOS", 1, out int recsOut, 0, "", ref none, ref owner);
            Assert.Equal(1, recsOut);
            Assert.Equal(new object[] { 1L, "Pedro Gomez", 1500000L }, rows[1]);
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", Assert.Throws<COMException>(() => reports.Generic(new object[] { "a" }, out _)).Message);
            reports.Dispose();
        }
    }
}

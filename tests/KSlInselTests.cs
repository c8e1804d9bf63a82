using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KSlInselBD.Tests
{
    /// <summary>
    /// Each job of the bridge, run as the COM client runs it: Set_Appserver, ProgramLogin, then
    /// the call, against the stand-in application server.
    /// </summary>
    public class KSlInselTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// Text that Job12 and Job13 expect in the COMException message, both when a call times out
        /// and when the connection was dropped.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado";
        readonly StandIn standIn;

        public KSlInselTests(StandIn standIn) => this.standIn = standIn;

        KSlInsel Connect()
        {
            KSlInsel server = new KSlInsel();
            server.Set_Appserver(standIn.Address, "KSlInselWCF");
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secret" }, out _, out _));
            return server;
        }

        [Fact]
        public void Job01_SetAppserverConnectsAndDisposeClosesTheChannel()
        {
            KSlInsel server = Connect();
            server.Dispose();
            // The test expects a call after Dispose to arrive as a COMException whose message
            // names ObjectDisposedException, so the closed channel's error is wrapped rather than
            // thrown as is.
            COMException e = Assert.Throws<COMException>(() => server.BuscarFechaServidor());
            Assert.Contains("ObjectDisposedException", e.Message);
        }

        [Fact]
        public void Job02_ProgramLoginReturnsTheServersCodeDataAndError()
        {
            KSlInsel server = new KSlInsel();
            server.Set_Appserver(standIn.Address, "KSlInselWCF");
            Assert.Equal(1, server.ProgramLogin(new object[] { "", "secret" }, out _, out string error));
            Assert.Equal("No user given", error);
            Assert.Equal(0, server.ProgramLogin(new object[] { "luis", "secret" }, out object dataOut, out error));
            Assert.Equal(new object[] { "luis" }, dataOut);
            Assert.Equal("", error);
            Assert.True(standIn.Printed("Login: luis"));
        }

        [Fact]
        public void Job03_ReadsProviderData()
        {
            using KSlInsel server = Connect();
            object ownerData = null;
            // Two deltas go to provider Read, so that a Count of 1 below can show that only the
            // first, in insertion order, is returned.
            server.AS_ApplyUpdates("Read", new object[] { 1, "a" }, 0, out _, ref ownerData);
            server.AS_ApplyUpdates("Read", new object[] { 2, "b" }, 0, out _, ref ownerData);
            object parameters = new object[] { 5 };
            server.AS_Execute("Read", "cmd", ref parameters, ref ownerData);

            Assert.Contains("Read", (object[])server.AS_GetProviderNames());
            parameters = new object[] { "p" };
            object rows = server.AS_GetRecords("Read", 1, out int count, 0, "select", ref parameters, ref ownerData);
            Assert.Equal(1, count);
            Assert.Equal(new object[] { new object[] { 1, "a" } }, rows);
            Assert.Equal("", parameters);
            Assert.Equal(new object[] { 5 }, server.AS_GetParams("Read", ref ownerData));
            Assert.Equal("row", server.AS_RowRequest("Read", "row", 0, ref ownerData));
            Assert.Equal(new object[] { 3, "c" }, server.AS_DataRequest("Read", new object[] { 3, "c" }));
        }

        [Fact]
        public void Job04_WritesProviderData()
        {
            using KSlInsel server = Connect();
            object ownerData = null;
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("Write", new object[] { 7, "x" }, 0, out int errors, ref ownerData));
            Assert.Equal(0, errors);
            object parameters = new object[] { "q" };
            server.AS_Execute("Write", "cmd", ref parameters, ref ownerData);

            Assert.Equal(new object[] { "q" }, server.AS_GetParams("Write", ref ownerData));
            parameters = new object[0];
            Assert.Equal(new object[] { new object[] { 7, "x" } }, server.AS_GetRecords("Write", -1, out _, 0, "", ref parameters, ref ownerData));
        }

        [Fact]
        public void Job05_BuscarFechaServidorReturnsTheServersDate()
        {
            using KSlInsel server = Connect();
            Assert.Equal(DateTime.Now, server.BuscarFechaServidor(), TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void Job06_EjecutarSQLReturnsTheServersCodeRowsAndError()
        {
            using KSlInsel server = Connect();
            Assert.Equal(0, server.EjecutarSQL(new object[] { "select 1" }, out object rows, out string error));
            Assert.Equal(new object[] { "select 1" }, rows);
            Assert.Equal("", error);
            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out _, out error));
            Assert.Equal("No SQL text given", error);
        }

        [Fact]
        public void Job07_GenericReturnsTheServersCodeAndData()
        {
            using KSlInsel server = Connect();
            Assert.Equal(2, server.Generic(new object[] { "a", 2 }, out object dataOut));
            Assert.Equal(new object[] { "a", 2 }, dataOut);
        }

        [Fact]
        public void Job08_AsignaEmpresaReachesTheSession()
        {
            using KSlInsel server = Connect();
            server.AsignaEmpresa(new object[] { "EMP8" });
            server.ActualizarSalidas("P8");
            Assert.True(standIn.Printed("user ana, company EMP8"));
        }

        [Fact]
        public void Job09_BuscarPathProgramaArregloReturnsTheServersPaths()
        {
            using KSlInsel server = Connect();
            server.BuscarPathProgramaArreglo(new object[] { "A", "B" }, "cfg", "T", "ana", out object paths);
            Assert.Equal(new object[] { "A/cfg", "B/cfg" }, paths);
        }

        [Fact]
        public void Job10_ActualizarSalidasSendsTheProgramCode()
        {
            using KSlInsel server = Connect();
            server.ActualizarSalidas("PRG10");
            Assert.True(standIn.Printed("Exit of program PRG10"));
        }

        [Fact]
        public void Job11_GenerarRMTReturnsTheServersCode()
        {
            using KSlInsel server = Connect();
            Assert.Equal(3, server.GenerarRMT(new object[] { "r", 1, 2 }));
        }

        [Fact]
        public void Job12_ARetryingCallReconnectsLogsInAgainAndRetries()
        {
            using KSlInsel server = Connect();
            // Killing the process leaves the bridge's session dead; the next call must reconnect,
            // log in again as ana and be sent again, which the new process's Login line shows.
            standIn.Restart();
            object ownerData = null;
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("Again", new object[] { 12 }, 0, out _, ref ownerData));
            Assert.True(standIn.Printed("Login: ana"));
            object parameters = DBNull.Value;
            // Only the retried delta is listed, since the restarted process began with no rows.
            Assert.Equal(new object[] { new object[] { 12 } }, server.AS_GetRecords("Again", -1, out _, 0, null, ref parameters, ref ownerData));

            // A write whose reply times out may have been done by the server: it is not sent again.
            Assert.Contains(Inactivity, TimedOut(server, () => server.AS_ApplyUpdates("Again", new object[] { 13 }, 0, out _, ref ownerData)).Message);
            // EjecutarSQL falls under the same rule as AS_ApplyUpdates.
            Assert.Contains(Inactivity, TimedOut(server, () => server.EjecutarSQL(new object[] { "update t" }, out _, out _)).Message);
        }

        /// <summary>Runs call with a one-second timeout while the stand-in is paused for three seconds.</summary>
        COMException TimedOut(KSlInsel server, Action call)
        {
            // Reads the bridge's private channel field com by reflection to shorten its
            // OperationTimeout; this relies on that field's name and on the channel being an
            // IClientChannel.
            object channel = typeof(KSlInsel).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            ((IClientChannel)channel).OperationTimeout = TimeSpan.FromSeconds(1);
            // Two seconds beyond the timeout make the reply late for sure; kill -CONT resumes the
            // process afterwards, so it runs again for later calls.
            standIn.Pause(TimeSpan.FromSeconds(3));
            return Assert.Throws<COMException>(call);
        }

        [Fact]
        public void Job13_FaultsAndDroppedConnectionsArriveAsCOMException()
        {
            KSlInsel server = Connect();
            object parameters = "", ownerData = null;
            COMException fault = Assert.Throws<COMException>(() => server.AS_GetRecords("Missing", -1, out _, 0, "", ref parameters, ref ownerData));
            Assert.Equal("Unknown provider Missing", fault.Message);

            // The first call after the drop finds the session closed, the second a reset socket,
            // which faults the channel: Dispose must then abort it instead of closing it.
            standIn.Restart();
            // The test expects Generic to fail both times after the restart, rather than reconnect
            // as the calls in Job12 do.
            for (int call = 0; call < 2; call++)
                Assert.Contains(Inactivity, Assert.Throws<COMException>(() => server.Generic(new object[] { "a" }, out _)).Message);
            // The test passes only if this returns without throwing.
            server.Dispose();
        }

        [Fact]
        public void NullAndDBNullInputsAreSentAsEmptyStrings()
        {
            using KSlInsel server = Connect();
            object ownerData = null;
            server.AS_ApplyUpdates("Empty", new object[] { 1 }, 0, out _, ref ownerData);
            object parameters = DBNull.Value;
            Assert.Equal(new object[] { new object[] { 1 } }, server.AS_GetRecords("Empty", -1, out int count, 0, null, ref parameters, ref ownerData));
            Assert.Equal(1, count);
            Assert.Equal("", parameters);

            Assert.Equal(new object[] { "" }, server.AS_DataRequest("Empty", DBNull.Value));
            Assert.Equal(1, server.Generic(DBNull.Value, out object dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }
    }
}

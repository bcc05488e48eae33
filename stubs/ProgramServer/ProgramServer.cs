// Stand-in for the application server, a host that can't be had here: it serves the contract
// IProgramService over net.tcp and computes each answer from the request, with providers that hold
// one data value each in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ProgramAccess.ServiceReference;

namespace ProgramServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ProgramServer : IProgramService
    {
        class Provider
        {
            public object Data;
            public string Command;
        }

        static string[] names = new string[0];
        static readonly Dictionary<string, Provider> providers = new Dictionary<string, Provider>();
        bool loggedIn;

        /// <summary>How long each call waits before it is served; a test sets it to make the client time out.</summary>
        public static TimeSpan Delay = TimeSpan.Zero;

        /// <summary>Opens the service on net.tcp://localhost:{port}/ with the given provider names.</summary>
        public static ServiceHost Open(int port, params string[] providerNames)
        {
            lock (providers)
            {
                names = providerNames;
                foreach (var name in providerNames)
                    if (!providers.ContainsKey(name)) providers[name] = new Provider();
            }
            var host = new ServiceHost(typeof(ProgramServer));
            host.AddServiceEndpoint(typeof(IProgramService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Open(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("ProgramServer listening on net.tcp://localhost:" + args[0] + "/ with providers " + string.Join(",", args.Skip(1)));
            Thread.Sleep(Timeout.Infinite);
        }

        static string Text(object value)
        {
            var array = value as object[];
            return array == null ? Convert.ToString(value) : "[" + string.Join(",", array.Select(Text)) + "]";
        }

        /// <summary>Writes the call's log line, refuses it when the session has not logged in, then waits Delay.</summary>
        void Received(string operation, params object[] arguments)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", arguments.Select(Text)) + ")");
            if (!loggedIn && operation != "ProgramLogin") throw new FaultException("login required");
            Thread.Sleep(Delay);
        }

        static Provider Find(string providerName)
        {
            lock (providers)
            {
                if (!names.Contains(providerName)) throw new FaultException("unknown provider: " + providerName);
                return providers[providerName];
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Received("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            Find(ProviderName).Data = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Received("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            var provider = Find(ProviderName);
            provider.Command = CommandText;
            RecsOut = provider.Data == null ? 0 : 1;
            Params = new object[] { CommandText };
            return provider.Data;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Received("AS_DataRequest", ProviderName, Data);
            Find(ProviderName);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Received("AS_GetProviderNames");
            return string.Join(",", names);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Received("AS_GetParams", ProviderName);
            return Find(ProviderName).Command;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Received("AS_RowRequest", ProviderName, Row, RequestType);
            Find(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Received("AS_Execute", ProviderName, CommandText, Params);
            Find(ProviderName).Command = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Received("ProgramLogin", (object)pDataIN);
            var user = pDataIN == null || pDataIN.Length == 0 ? null : Convert.ToString(pDataIN[0]);
            if (string.IsNullOrEmpty(user))
            {
                pDataOUT = null;
                pStError = "a user name is required";
                return 1;
            }
            loggedIn = true;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Received("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Received("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Received("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Received("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Received("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Received("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Received("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "the SQL text is empty";
                return 0;
            }
            pStError = "";
            return 1;
        }
    }
}

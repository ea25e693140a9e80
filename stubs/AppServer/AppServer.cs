// Stand-in for the application server behind IKSoUbifiWCF, so that KSoUbifi's jobs can run here.
// Usage: mono AppServer.exe <host:port> <service>. Each client channel is a session with its own
// login; packets and parameters are kept in memory by provider name for all sessions.
namespace KSoUbifiBD.AppServer {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.Threading;
    using System.Xml;
    using KSoUbifiBD.ServiceReference;

    // Mono sends a fault reply without the RelatesTo header, so the client cannot match it to its
    // request and waits until it times out. This puts the request's MessageId there.
    class FaultReplies : IEndpointBehavior, IDispatchMessageInspector {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection parameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime runtime) { }
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher dispatcher) { dispatcher.DispatchRuntime.MessageInspectors.Add(this); }
        public void Validate(ServiceEndpoint endpoint) { }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext context) {
            return request.Headers.MessageId;
        }

        public void BeforeSendReply(ref Message reply, object requestId) {
            if (reply.Headers.RelatesTo == null) reply.Headers.RelatesTo = (UniqueId)requestId;
        }
    }

    // Without IncludeExceptionDetailInFaults, Mono replaces a FaultException's message with a general one.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKSoUbifiWCF {
        static readonly Dictionary<string, object> packets = new Dictionary<string, object>();
        static readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        string user;
        string company;

        static void Main(string[] args) {
            ServiceHost host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKSoUbifiWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + args[0] + "/" + args[1])
                .Behaviors.Add(new FaultReplies());
            // Mono allows 10 sessions at once by default; a server takes many clients.
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 1000 });
            host.Open();
            Console.WriteLine("AppServer open at net.tcp://" + args[0] + "/" + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        static string Show(object value) {
            if (value == null) return "null";
            if (value is string) return "\"" + value + "\"";
            Array items = value as Array;
            if (items != null) return "[" + string.Join(", ", items.Cast<object>().Select(Show)) + "]";
            return value.ToString();
        }

        void Log(string operation, params object[] args) {
            Console.WriteLine(operation + " (" + (user ?? "no login") + ") " + string.Join(", ", args.Select(Show)));
        }

        // Writes the call's log line, then refuses it while this session has not logged in.
        void Call(string operation, params object[] args) {
            Log(operation, args);
            if (user == null) throw new FaultException(operation + ": the session has not logged in");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            Log("ProgramLogin", (object)pDataIN);
            string name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            pDataOUT = null;
            if (string.IsNullOrEmpty(name)) {
                pStError = "ProgramLogin: a user is required";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (packets) packets[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData) {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object packet;
            lock (packets) packets.TryGetValue(ProviderName, out packet);
            RecsOut = packet == null ? 0 : 1;
            return packet;
        }

        public object AS_DataRequest(string ProviderName, object[] Data) {
            Call("AS_DataRequest", ProviderName, Data);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames() {
            Call("AS_GetProviderNames");
            lock (packets) return string.Join(",", packets.Keys.OrderBy(name => name, StringComparer.Ordinal));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            Call("AS_GetParams", ProviderName, OwnerData);
            object values;
            lock (parameters) parameters.TryGetValue(ProviderName, out values);
            return values;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            lock (parameters) parameters[ProviderName] = Params;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT) {
            Call("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor() {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg) {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT) {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(program => (object)(company + "/" + program)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN) {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN) {
            Call("AsignaEmpresa", (object)pDataIN);
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            Call("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}

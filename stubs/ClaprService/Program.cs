// Stand-in for the application server behind IClaprService, which can't be had here. It hosts the
// library's own contract under Mono and answers each call from what it received and from the
// session's state; a sign-in stand-in too: any non-empty user is accepted, there are no accounts.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KSlClaprBD.ServiceReference;

namespace ClaprService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ClaprService : IClaprService
    {
        private string user;
        private object empresa;
        private string salida;
        private readonly Dictionary<string, object[]> records = new Dictionary<string, object[]>();

        private void NeedLogin()
        {
            if (user == null)
            {
                throw new FaultException("No hay sesion: llame primero a ProgramLogin");
            }
        }

        private static object[] Need(object[] data, int count, string name)
        {
            if (data == null || data.Length < count)
            {
                throw new FaultException(name + " necesita " + count + " elemento(s)");
            }
            return data;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = Convert.ToString(Need(pDataIN, 2, "pDataIN")[0]);
            pDataOUT = new object[] { name };
            if (name == "")
            {
                pStError = "Usuario vacio";
                return 1;
            }
            user = name;
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            NeedLogin();
            pDataOUT = Need(pDataIN, 0, "pDataIN");
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            NeedLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            NeedLogin();
            if (string.IsNullOrEmpty(pStCodProg))
            {
                throw new FaultException("pStCodProg vacio");
            }
            salida = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            NeedLogin();
            pDataOUT = Need(pArrPrograma, 1, "pArrPrograma")
                .Select(p => (object)(string.Join("/", empresa, pStTipUsua, pStCodUsua, p) + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            NeedLogin();
            return Need(pDataIN, 1, "pDataIN").Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            NeedLogin();
            empresa = Need(pDataIN, 1, "pDataIN")[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            NeedLogin();
            pDataOUT = Need(pDataIN, 1, "pDataIN");
            pStError = "";
            return pDataIN.Length - 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            NeedLogin();
            object[] delta = Delta as object[] ?? new object[] { Delta };
            records[ProviderName] = records.TryGetValue(ProviderName, out object[] kept) ? kept.Concat(delta).ToArray() : delta;
            ErrorCount = 0;
            OwnerData = records[ProviderName].Length;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            NeedLogin();
            records.TryGetValue(ProviderName, out object[] kept);
            object[] result = (kept ?? new object[0]).Take(Count < 0 ? int.MaxValue : Count).ToArray();
            RecsOut = result.Length;
            OwnerData = new object[] { CommandText }.Concat(Params ?? new object[0]).ToArray();
            return result;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            NeedLogin();
            return new object[] { ProviderName }.Concat(Data ?? new object[0]).ToArray();
        }

        public object AS_GetProviderNames()
        {
            NeedLogin();
            // The contract names no known types for this result, so the names come joined, not as an array.
            return string.Join(",", records.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            NeedLogin();
            return new object[] { ProviderName, user, empresa, salida };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            NeedLogin();
            OwnerData = RequestType;
            return new object[] { ProviderName, Row };
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            NeedLogin();
            OwnerData = ProviderName + ": " + CommandText;
        }
    }

    /// <summary>
    /// Mono ignores [ServiceKnownType] on synchronous operations, so object[] is added here to let
    /// arrays travel in object parameters and results.
    /// </summary>
    public class KnownArrays : DataContractSerializerOperationBehavior
    {
        public KnownArrays(OperationDescription operation) : base(operation) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }
    }

    /// <summary>
    /// Builds Mono's fault replies so that the .NET client can match them to its request.
    /// </summary>
    public class Faults : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version,
                MessageFault.CreateFault(FaultCode.CreateReceiverFaultCode("Error", "http://kactus"), new FaultReason(error.Message)),
                "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }
    }

    public static class Program
    {
        /// <summary>
        /// args[0] is host:port; the service listens at net.tcp://{host:port}/KSlClaprWCF until it is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            var host = new ServiceHost(typeof(ClaprService));
            var endpoint = host.AddServiceEndpoint(typeof(IClaprService), new NetTcpBinding(SecurityMode.None), "net.tcp://" + args[0] + "/KSlClaprWCF");
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownArrays(operation));
            }
            host.Description.Behaviors.Add(new Faults());
            host.Open();
            Console.WriteLine("ClaprService listening at " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

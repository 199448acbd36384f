// Stand-in for the application server that serves IKNmHnusaWCF, which can't be had here.
// Run with mono: KNmHnusaWCF.exe PORT USER PASSWORD. One in-memory SQLite database shared by all
// sessions; each provider name is a table name; values always go in as parameters @p1, @p2, ...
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
using Mono.Data.Sqlite;
using KNmHnusaBD.ServiceReference;

namespace KNmHnusaWCF
{
    public class Servidor : IKNmHnusaWCF
    {
        static string g_usuario;
        static string g_clave;
        static SqliteConnection db;

        string usuario;
        object empresa;

        static void Main(string[] args)
        {
            g_usuario = args[1];
            g_clave = args[2];
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            Ejecuta("CREATE TABLE SALIDAS (PROGRAMA, FECHA)");
            Ejecuta("CREATE TABLE PROGRAMAS (CODIGO, RUTA)");

            ServiceHost host = new ServiceHost(typeof(Servidor));
            ServiceEndpoint ep = host.AddServiceEndpoint(typeof(IKNmHnusaWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + args[0] + "/KNmHnusaWCF");
            foreach (OperationDescription op in ep.Contract.Operations)
            {
                op.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                op.Behaviors.Add(new SerializadorArreglos(op));
            }
            host.Description.Behaviors.Add(new ManejadorFallas());
            host.Open();
            Console.WriteLine("KNmHnusaWCF escuchando en " + ep.Address);
            Thread.Sleep(Timeout.Infinite);
        }

        // Runs sql with valores as @p1, @p2, ...; the rows (DBNull as null) when it returns columns, else null.
        static object[] Ejecuta(string sql, object[] valores, out int afectadas)
        {
            lock (db)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, db))
                {
                    for (int i = 0; i < valores.Length; i++)
                        cmd.Parameters.AddWithValue("@p" + (i + 1), valores[i]);
                    using (SqliteDataReader r = cmd.ExecuteReader())
                    {
                        List<object> filas = new List<object>();
                        while (r.Read())
                        {
                            object[] fila = new object[r.FieldCount];
                            r.GetValues(fila);
                            filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                        }
                        afectadas = r.RecordsAffected;
                        return r.FieldCount > 0 ? filas.ToArray() : null;
                    }
                }
            }
        }

        static object[] Ejecuta(string sql, params object[] valores)
        {
            int afectadas;
            return Ejecuta(sql, valores, out afectadas);
        }

        static string Tabla(string nombre)
        {
            return "\"" + nombre + "\"";
        }

        static string Marcas(int n)
        {
            return string.Join(", ", Enumerable.Range(1, n).Select(i => "@p" + i));
        }

        static object[] Columnas(string ProviderName)
        {
            return Ejecuta("PRAGMA table_info(" + Tabla(ProviderName) + ")").Select(f => ((object[])f)[1]).ToArray();
        }

        static object[] FilasDonde(string ProviderName, object[] valores)
        {
            return Ejecuta("SELECT * FROM " + Tabla(ProviderName) + " WHERE " + Tabla((string)Columnas(ProviderName)[0])
                + " IN (" + Marcas(valores.Length) + ")", valores);
        }

        void Sesion()
        {
            if (usuario == null)
                throw new Exception("Sesión no iniciada");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "Usuario o clave no válidos";
            if (!Equals(pDataIN[0], g_usuario) || !Equals(pDataIN[1], g_clave))
                return 1;
            usuario = g_usuario;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pDataOUT = null;
            pStError = "";
            try
            {
                int afectadas;
                pDataOUT = Ejecuta((string)pDataIN[0], pDataIN.Skip(1).ToArray(), out afectadas) ?? new object[] { afectadas };
                return 0;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            object[] filas = string.IsNullOrEmpty(CommandText) ? Ejecuta("SELECT * FROM " + Tabla(ProviderName)) : Ejecuta(CommandText, Params);
            if (Count != -1)
                filas = filas.Take(Count).ToArray();
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            ErrorCount = 0;
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Ejecuta("INSERT INTO " + Tabla(ProviderName) + " VALUES (" + Marcas(fila.Length) + ")", fila);
                }
                catch (SqliteException)
                {
                    ErrorCount++;
                }
            }
            return null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            int afectadas;
            Ejecuta(CommandText, (object[])Params, out afectadas);
            Params = afectadas;
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(",", Ejecuta("SELECT name FROM sqlite_master WHERE type = 'table'").Select(f => ((object[])f)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return FilasDonde(ProviderName, new object[] { Row }).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return FilasDonde(ProviderName, Data);
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Ejecuta("INSERT INTO SALIDAS VALUES (@p1, @p2)", pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(c => (Ejecuta("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = @p1", c).FirstOrDefault() as object[] ?? new object[] { "" })[0]).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }
    }

    // Mono's formatter drops the operations' [ServiceKnownType(typeof(object[]))]: give it back.
    class SerializadorArreglos : DataContractSerializerOperationBehavior
    {
        public SerializadorArreglos(OperationDescription op) : base(op)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    // Mono's fault reply has no RelatesTo and an empty code, which the .NET client can't read: build one it can.
    class ManejadorFallas : IServiceBehavior, IErrorHandler
    {
        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher cd in host.ChannelDispatchers)
                cd.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        public void Validate(ServiceDescription description, ServiceHostBase host)
        {
        }

        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Receiver"), new FaultReason(error.Message)),
                "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }
}

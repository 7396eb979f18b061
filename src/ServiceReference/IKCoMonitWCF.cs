using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KCoMonitBD.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace="http://kactus", ConfigurationName="ServiceReference.IKCoMonitWCF", SessionMode=SessionMode.Required)]
    public interface IKCoMonitWCF
    {
        [OperationContract(Action="http://kactus/IKCoMonitWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKCoMonitWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(String ProviderName, object Delta, int MaxErrors,
            out int ErrorCount, ref object OwnerData);

        [OperationContract(Action="http://kactus/IKCoMonitWCF/AS_GetRecords", ReplyAction="http://kactus/IKCoMonitWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options,
        String CommandText, ref object[] Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action="http://kactus/IKCoMonitWCF/AS_DataRequest", ReplyAction="http://kactus/IKCoMonitWCF/AS_DataRequestResponse")]
        object AS_DataRequest(String ProviderName, object[] Data);

        [OperationContract(Action="http://kactus/IKCoMonitWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKCoMonitWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action="http://kactus/IKCoMonitWCF/AS_GetParams", ReplyAction="http://kactus/IKCoMonitWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(String ProviderName, ref object OwnerData);

        [OperationContract(Action="http://kactus/IKCoMonitWCF/AS_RowRequest", ReplyAction="http://kactus/IKCoMonitWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(String ProviderName, Object Row, int RequestType,
            ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action="http://kactus/IKCoMonitWCF/AS_Execute", ReplyAction="http://kactus/IKCoMonitWCF/AS_ExecuteResponse")]
        void AS_Execute(String ProviderName, String CommandText, ref object Params,
            ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action="http://kactus/IKCoMonitWCF/ProgramLogin", ReplyAction="http://kactus/IKCoMonitWCF/ProgramLoginResponse")]
        Int32 ProgramLogin(Object[] pDataIN, out Object[] pDataOUT, out String pStError);

        [OperationContract(Action="http://kactus/IKCoMonitWCF/Generic", ReplyAction="http://kactus/IKCoMonitWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        Int32 Generic(Object[] pDataIN, out Object[] pDataOUT);

        [OperationContract(Action="http://kactus/IKCoMonitWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKCoMonitWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action="http://kactus/IKCoMonitWCF/ActualizarSalidas", ReplyAction="http://kactus/IKCoMonitWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(String pStCodProg);

        [OperationContract(Action="http://kactus/IKCoMonitWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKCoMonitWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo( Object[] pArrPrograma , String pStParams , String pStTipUsua , String pStCodUsua , out Object[] pDataOUT);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action="http://kactus/IKCoMonitWCF/GenerarRMT", ReplyAction="http://kactus/IKCoMonitWCF/GenerarRMTResponse")]
        Int32 GenerarRMT(Object[] pDataIN);

        [OperationContract(Action="http://kactus/IKCoMonitWCF/AsignaEmpresa", ReplyAction="http://kactus/IKCoMonitWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(Object[] pDataIN);

        [OperationContract(Action="http://kactus/IKCoMonitWCF/EjecutarSQL", ReplyAction="http://kactus/IKCoMonitWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        Int32 EjecutarSQL(Object[] pDataIN, out Object[] pDataOUT, out String pStError);
    }
}

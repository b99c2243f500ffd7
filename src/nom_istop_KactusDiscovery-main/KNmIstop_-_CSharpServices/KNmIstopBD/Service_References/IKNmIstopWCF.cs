using System;
using System.CodeDom.Compiler;
using System.ServiceModel;


namespace KNmIstopBD.ServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmIstopWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmIstopWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIstopWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmIstopWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(Object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIstopWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmIstopWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(Object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIstopWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmIstopWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIstopWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmIstopWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIstopWCF/AS_GetParams", ReplyAction="http://kactus/IKNmIstopWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(Object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIstopWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmIstopWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(Object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIstopWCF/AS_Execute", ReplyAction="http://kactus/IKNmIstopWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIstopWCF/ProgramLogin", ReplyAction="http://kactus/IKNmIstopWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIstopWCF/Generic", ReplyAction="http://kactus/IKNmIstopWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(Object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIstopWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmIstopWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIstopWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmIstopWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIstopWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmIstopWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(Object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIstopWCF/GenerarRMT", ReplyAction="http://kactus/IKNmIstopWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIstopWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmIstopWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(Object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIstopWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmIstopWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(Object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}

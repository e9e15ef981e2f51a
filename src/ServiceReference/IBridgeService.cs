namespace KactusBridge.ServiceReference {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmCtrchWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IBridgeService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrchWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmCtrchWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object []))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrchWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmCtrchWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object []))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.ServiceKnownType(typeof(object []))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrchWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmCtrchWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrchWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmCtrchWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrchWCF/AS_GetParams", ReplyAction="http://kactus/IKNmCtrchWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object []))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrchWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmCtrchWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object []))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.ServiceKnownType(typeof(object []))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrchWCF/AS_Execute", ReplyAction="http://kactus/IKNmCtrchWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [System.ServiceModel.ServiceKnownType(typeof(object []))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrchWCF/ProgramLogin", ReplyAction="http://kactus/IKNmCtrchWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrchWCF/Generic", ReplyAction="http://kactus/IKNmCtrchWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object []))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrchWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmCtrchWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrchWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmCtrchWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrchWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmCtrchWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object []))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.ServiceKnownType(typeof(object []))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrchWCF/GenerarRMT", ReplyAction="http://kactus/IKNmCtrchWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrchWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmCtrchWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object []))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrchWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmCtrchWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object []))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}

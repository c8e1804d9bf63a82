namespace KSlInselBD.ServiceReference {

    /// <summary>
    /// Representa la interfaz del contrato de servicio IKSlInselWCF.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKSlInselWCF", SessionMode=global::System.ServiceModel.SessionMode.Required)]
    public interface IKSlInselWCF {
        
        /// <summary>
        /// Delta and OwnerData are typed object and can carry arrays through the declared known
        /// type; ErrorCount is filled by the service.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSlInselWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKSlInselWCF/AS_ApplyUpdatesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is ref object[] here while the COM side passes an object, which is why the bridge
        /// wraps scalars into a one-element array before this call.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSlInselWCF/AS_GetRecords", ReplyAction="http://kactus/IKSlInselWCF/AS_GetRecordsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        /// <summary>
        /// Data must already be an object[]; the bridge sends [""] when the COM caller passes
        /// DBNull.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSlInselWCF/AS_DataRequest", ReplyAction="http://kactus/IKSlInselWCF/AS_DataRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        /// <summary>
        /// Takes no input and, like BuscarFechaServidor and ActualizarSalidas, declares no
        /// ServiceKnownType.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSlInselWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKSlInselWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        /// <summary>
        /// OwnerData goes to the service and comes back by ref.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSlInselWCF/AS_GetParams", ReplyAction="http://kactus/IKSlInselWCF/AS_GetParamsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        /// <summary>
        /// Row is typed object and may hold an array through the known type.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSlInselWCF/AS_RowRequest", ReplyAction="http://kactus/IKSlInselWCF/AS_RowRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        /// <summary>
        /// Has no return value, but Params and OwnerData both come back by ref.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSlInselWCF/AS_Execute", ReplyAction="http://kactus/IKSlInselWCF/AS_ExecuteResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// The output array and the error text are both filled by the service; the bridge takes a
        /// return of 1, or a communication failure or timeout of this call, as a failed login when
        /// it logs in again automatically.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSlInselWCF/ProgramLogin", ReplyAction="http://kactus/IKSlInselWCF/ProgramLoginResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        /// <summary>
        /// The bridge returns the int result and output array as the service sends them.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSlInselWCF/Generic", ReplyAction="http://kactus/IKSlInselWCF/GenericResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// The DateTime is handed to the COM caller directly.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSlInselWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKSlInselWCF/BuscarFechaServidorResponse")]
        global::System.DateTime BuscarFechaServidor();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSlInselWCF/ActualizarSalidas", ReplyAction="http://kactus/IKSlInselWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        /// <summary>
        /// pArrPrograma is the only array input; the three strings are sent as given and the result
        /// arrives through pDataOUT.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSlInselWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKSlInselWCF/BuscarPathProgramaArregloResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        /// <summary>
        /// The int result is returned unchanged to COM.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSlInselWCF/GenerarRMT", ReplyAction="http://kactus/IKSlInselWCF/GenerarRMTResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        /// <summary>
        /// One-way in effect for the caller, since nothing is returned, yet it is still a
        /// request-reply operation.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSlInselWCF/AsignaEmpresa", ReplyAction="http://kactus/IKSlInselWCF/AsignaEmpresaResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// The error text comes back through pStError alongside the int result and output array.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSlInselWCF/EjecutarSQL", ReplyAction="http://kactus/IKSlInselWCF/EjecutarSQLResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}

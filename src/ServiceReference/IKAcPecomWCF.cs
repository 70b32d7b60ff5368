using System.ServiceModel;
namespace KAcPecomBD.ServiceReference
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKAcPecomWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
	public interface IKAcPecomWCF
	{
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcPecomWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKAcPecomWCF/AS_ApplyUpdatesResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcPecomWCF/AS_GetRecords", ReplyAction="http://kactus/IKAcPecomWCF/AS_GetRecordsResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
				
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcPecomWCF/AS_DataRequest", ReplyAction="http://kactus/IKAcPecomWCF/AS_DataRequestResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		object AS_DataRequest(string ProviderName, object[] Data);
				
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcPecomWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKAcPecomWCF/AS_GetProviderNamesResponse")]
		object AS_GetProviderNames();
				
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcPecomWCF/AS_GetParams", ReplyAction="http://kactus/IKAcPecomWCF/AS_GetParamsResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		object AS_GetParams(string ProviderName, ref object OwnerData);
				
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcPecomWCF/AS_RowRequest", ReplyAction="http://kactus/IKAcPecomWCF/AS_RowRequestResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
				
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcPecomWCF/AS_Execute", ReplyAction="http://kactus/IKAcPecomWCF/AS_ExecuteResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
				
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcPecomWCF/ProgramLogin", ReplyAction="http://kactus/IKAcPecomWCF/ProgramLoginResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
				
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcPecomWCF/Generic", ReplyAction="http://kactus/IKAcPecomWCF/GenericResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		int Generic(object[] pDataIN, out object[] pDataOUT);
				
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcPecomWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKAcPecomWCF/BuscarFechaServidorResponse")]
		System.DateTime BuscarFechaServidor();
				
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcPecomWCF/ActualizarSalidas", ReplyAction="http://kactus/IKAcPecomWCF/ActualizarSalidasResponse")]
		void ActualizarSalidas(string pStCodProg);
				
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcPecomWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKAcPecomWCF/BuscarPathProgramaArregloResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
				
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcPecomWCF/GenerarRMT", ReplyAction="http://kactus/IKAcPecomWCF/GenerarRMTResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		int GenerarRMT(object[] pDataIN);
				
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcPecomWCF/AsignaEmpresa", ReplyAction="http://kactus/IKAcPecomWCF/AsignaEmpresaResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		void AsignaEmpresa(object[] pDataIN);
				
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcPecomWCF/EjecutarSQL", ReplyAction="http://kactus/IKAcPecomWCF/EjecutarSQLResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
				
	}	
}

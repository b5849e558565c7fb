/*
 * Turns service responses into the CLI's internal response models. Each mapper reads fields from
 * the response Body, and the correlation id from the response wrapper itself.
 */
using PELRAVEL.EL.AgentManagement.Client.Models;
using PELRAVEL.EL.AgentManagement.Domain.Requests.Agent;
using PELRAVEL.EL.AgentManagement.Domain.Responses.Agent;
using PELRAVEL.EL.AgentRegistration.Cli.Models.Responses;

namespace PELRAVEL.EL.AgentRegistration.Cli.Mapper;

public class VmelIdentityMappers
{
	/// <summary>
	/// Returns null when either the response or its Body is null, so callers must check the result
	/// before use.
	/// </summary>
	public AddAgentResponseInternal? MapAddAgentResponse(Response<AddAgentResponse>? response)
	{
		if (response?.Body == null)
		{
			return null;
		}

		// The AgentType cast keeps the underlying number, so the service enum and Models.AgentType
		// must share numbering. For example, value 2 maps to whichever member is 2 in
		// Models.AgentType. Status is stored as its ToString text.
		return new AddAgentResponseInternal
		{
			Id = response.Body.Id,
			MachineId = response.Body.MachineId,
			CorrelationId = response.CorrelationId,
			FriendlyName = response.Body.FriendlyName,
			MachineName = response.Body.MachineName,
			AgentType = (Models.AgentType)response.Body.AgentType, 
			InstalledOn = response.Body.InstalledOn, 
			Status = response.Body.Status.ToString()
		};
	}

	public SignAgentResponseInternal? MapSignAgentResponse(Response<SignAgentResponse>? response)
	{
		if (response?.Body == null)
		{
			return null;
		}

		return new SignAgentResponseInternal
		{
			Id = response.Body.Id,
			Certificate = response.Body.Certificate,
			MachineId = response.Body.MachineId,
			CorrelationId = response.CorrelationId,
			CertificateSerialNumber = response.Body.CertificateSerialNumber,
			ExpiresOn = response.Body.ExpiresOn,
		};
	}

	/// <summary>
	/// Keeps only the certificate serial number and correlation id, with the same null rule as the
	/// other body mappers.
	/// </summary>
	public CompleteAgentRegistrationResponseInternal? MapCompleteAgentRegistrationResponse(Response<CompleteAgentRegistrationResponse>? response)
	{
		if (response?.Body == null)
		{
			return null;
		}

		return new CompleteAgentRegistrationResponseInternal
		{
			CertificateSerialNumber = response.Body.CertificateSerialNumber,
			CorrelationId = response.CorrelationId
	};
	}


	/// <summary>
	/// The response here has no body, so only the correlation id is copied. There is no null
	/// branch, so this method always builds a new object.
	/// </summary>
	public ResponseBase? MapDeleteAgentResponse(Response response)
	{

		return new ResponseBase
		{
			CorrelationId = response.CorrelationId
		};
	}

}

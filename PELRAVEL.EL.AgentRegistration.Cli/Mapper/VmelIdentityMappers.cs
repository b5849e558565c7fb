using PELRAVEL.EL.AgentManagement.Client.Models;
using PELRAVEL.EL.AgentManagement.Domain.Requests.Agent;
using PELRAVEL.EL.AgentManagement.Domain.Responses.Agent;
using PELRAVEL.EL.AgentRegistration.Cli.Models.Responses;

namespace PELRAVEL.EL.AgentRegistration.Cli.Mapper;

public class VmelIdentityMappers
{
	/// <summary>
	/// Returns null when the response or its body is absent, so callers must check before use.
	/// </summary>
	public AddAgentResponseInternal? MapAddAgentResponse(Response<AddAgentResponse>? c)
	{
		if (c?.Body == null)
		{
			return null;
		}

		return new AddAgentResponseInternal
		{
			Id = c.Body.Id,
			MachineId = c.Body.MachineId,
			CorrelationId = c.CorrelationId,
			FriendlyName = c.Body.FriendlyName,
			MachineName = c.Body.MachineName,
			AgentType = (Models.AgentType)(byte)c.Body.AgentType, 
			InstalledOn = c.Body.InstalledOn, 
			Status = c.Body.Status.ToString()
		};
	}

	/// <summary>
	/// Leaves PrivateKey null. Returns null when there is no body.
	/// </summary>
	public SignAgentResponseInternal? MapSignAgentResponse(Response<SignAgentResponse>? c)
	{
		if (c?.Body == null)
		{
			return null;
		}

		return new SignAgentResponseInternal
		{
			Id = c.Body.Id,
			Certificate = c.Body.Certificate,
			MachineId = c.Body.MachineId,
			CorrelationId = c.CorrelationId,
			CertificateSerialNumber = c.Body.CertificateSerialNumber,
			ExpiresOn = c.Body.ExpiresOn,
		};
	}

	/// <summary>
	/// Returns null when the response or its body is absent.
	/// </summary>
	public CompleteAgentRegistrationResponseInternal? MapCompleteAgentRegistrationResponse(Response<CompleteAgentRegistrationResponse>? c)
	{
		if (c?.Body == null)
		{
			return null;
		}

		return new CompleteAgentRegistrationResponseInternal
		{
			CertificateSerialNumber = c.Body.CertificateSerialNumber,
			CorrelationId = c.CorrelationId
	};
	}


	/// <summary>
	/// Needs no body check because only the correlation id is read. Always returns a new object.
	/// </summary>
	public ResponseBase? MapDeleteAgentResponse(Response c)
	{

		return new ResponseBase
		{
			CorrelationId = c.CorrelationId
		};
	}

}

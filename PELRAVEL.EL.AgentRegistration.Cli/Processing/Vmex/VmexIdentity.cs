/*
 * Wraps an injected HttpClient to call an agent-management HTTP API that registers, signs,
 * completes and deletes agents. Each call builds a request with a relative path and a
 * correlation-id header through CreateRequest. The three registration calls also serialize a body
 * through the shared source-generated serializer context and add the access-code header.
 * ExecuteAsync sends the request, reads the response correlation id, checks the status code and
 * only then deserializes the body. DeleteAgent does the same steps inline, reads no body and
 * returns just the correlation id. A rejected status code is raised as an HttpRequestException
 * carrying the URI and any response text.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Threading.Tasks;
using System.Linq;

using PELRAVEL.EL.AgentRegistration.Cli.Models.Requests;
using PELRAVEL.EL.AgentRegistration.Cli.Models.Responses;
using Validation;

namespace PELRAVEL.EL.AgentRegistration.Cli.Processing.Vmex
{
    /// <summary>
    /// implementation for talking to VMEX agents
    /// </summary>
	public class VmexIdentity : IIdentity
	{
        /// <summary>
        /// Supplied by the caller; because every path here is relative, its BaseAddress must be set
        /// or sending fails.
        /// </summary>
        private readonly HttpClient _client;
        /// <summary>
        /// Shared by all instances: property names are written in camel case and null properties
        /// are left out of the JSON.
        /// </summary>
        private static readonly JsonSerializerOptions JsonSerializerOptions = new JsonSerializerOptions()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };
        /// <summary>
        /// Built from the options above so its generated metadata uses them; GetJsonContent and
        /// ExecuteAsync both take their type info from it.
        /// </summary>
        private static readonly VmexClientJsonSerializerContext JsonSerializerContext = new VmexClientJsonSerializerContext(JsonSerializerOptions);

		public VmexIdentity(HttpClient client)
		{
            _client = client;
        }

        public async Task<AddAgentResponseInternal> RegisterAgent(AddAgentRequestInternal addAgentRequest, string code, string correlationId = null)
        {
            JsonContent jsonContent = GetJsonContent(addAgentRequest);
            var request = CreateRequest("api/agent-management/agent", HttpMethod.Post, correlationId, jsonContent);
            request.Headers.Add("x-pelravel-access-code", code);
            // Only 201 Created counts as success here, so a 200 reply would still throw.
            return await ExecuteAsync<AddAgentResponseInternal>(request, HttpStatusCode.Created); 
        }

        public async Task<SignAgentResponseInternal> SignAgent(SignAgentRequestInternal signAgentRequest, string code, string correlationId = null)
        {
            JsonContent jsonContent = GetJsonContent(signAgentRequest);
            var request = CreateRequest("api/agent-management/agent/sign", HttpMethod.Post, correlationId, jsonContent);
            request.Headers.Add("x-pelravel-access-code", code);
            return await ExecuteAsync<SignAgentResponseInternal>(request, HttpStatusCode.OK); 
        }

        public async Task<CompleteAgentRegistrationResponseInternal> RegisterAgentCompleted(CompleteAgentRegistrationRequestInternal completeAgentRegistrationRequest, string code, string correlationId = null)
        {
            JsonContent jsonContent = GetJsonContent(completeAgentRegistrationRequest);
            var request = CreateRequest("api/agent-management/agent/complete", HttpMethod.Post, correlationId, jsonContent);
            request.Headers.Add("x-pelravel-access-code", code);
            return await ExecuteAsync<CompleteAgentRegistrationResponseInternal>(request, HttpStatusCode.OK); 
        }

        public async Task<ResponseBase> DeleteAgent(Guid agentId, string correlationId = null, bool force = false)
        {
            // Succeeds only on 204 No Content, and the returned object carries only the
            // correlation id echoed by the server.
            var request = CreateRequest($"api/agent-management/agent/{agentId}", HttpMethod.Delete, correlationId);
            // The using declaration disposes the response when the method returns, after
            // validation has read any error text.
            using var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
            var responseCorrelationId = GetCorrelationId(response);
            await ValidateResponse(request, response, new[] { HttpStatusCode.NoContent }, responseCorrelationId);
            return new ResponseBase { CorrelationId = responseCorrelationId };
        }

        private static HttpRequestMessage CreateRequest(string url, HttpMethod method, string correlationId, HttpContent content = null)
        {
            var request = new HttpRequestMessage(method, url)
            {
                Content = content
            };

            request.Headers.Add("x-pelravel-correlation-id", correlationId);

            return request;
        }

		private async Task<T> ExecuteAsync<T>(HttpRequestMessage request, params HttpStatusCode[] validStatusCodes) where T : class
		{
			// ResponseHeadersRead returns as soon as headers arrive, so the body is streamed and
			// must be fully read before the using block disposes the response.
			using (var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
			{
				var correlationId = GetCorrelationId(response);
				await ValidateResponse(request, response, validStatusCodes, correlationId);
				// Deserialization runs only after ValidateResponse passes, so an error body is
				// never parsed as T.
				return await response.Content.ReadFromJsonAsync<T>((JsonTypeInfo<T>)JsonSerializerContext.GetTypeInfo(typeof(T)));
			}
		}

        private static async Task ValidateResponse(HttpRequestMessage request, HttpResponseMessage responseMessage,
            HttpStatusCode[] validStatusCodes, string correlationId)
        {
            Requires.NotNull(request, nameof(request));
            Requires.NotNull(responseMessage, nameof(responseMessage));
            Requires.NotNullOrEmpty(validStatusCodes, nameof(validStatusCodes));

            // Most APIs will return the 200 OK or 201 Created status codes for success
            if (!validStatusCodes.Contains(responseMessage.StatusCode))
            {
                // For example, a 400 with body "bad code" gives "Api call failed on: <uri> bad
                // code", while an empty body leaves only the URI part.
                var errorText =  $"Api call failed on: {request.RequestUri}";

                var content = await responseMessage.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(content))
                {
                    errorText += $" {content}";
                }

                // The status code travels in the exception's StatusCode so callers can branch on
                // it without parsing the message.
                throw new HttpRequestException(errorText, null, responseMessage.StatusCode);
            }
        }

        private static string GetCorrelationId(HttpResponseMessage response)
        {
            // The bool result is ignored: if the header is absent, values stays null and the
            // method returns null; with several values only the first is used.
            response.Headers.TryGetValues("x-pelravel-correlation-id", out var values);
            return values?.FirstOrDefault();
        }

        private static JsonContent GetJsonContent<T>(T obj)
        {
            // typeof(T) is the argument's static type, so each body is written with the metadata
            // generated for the request model named at the call site.
            return JsonContent.Create(obj, JsonSerializerContext.GetTypeInfo(typeof(T)));
        }
    }
}

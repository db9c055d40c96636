/*
 * Wraps a RestSharp client and a single reusable request for calling a JSON HTTP API. The public
 * Get, Post, GetAsync and PostAsync overloads set the resource path, and sometimes a timeout, on
 * the shared request. They then hand off to private methods that set the HTTP method, attach the
 * serialized body and execute. Synchronous calls pass the response through ValidateResponseStatus,
 * which returns only on a completed 200 and otherwise throws an Exception whose message is JSON
 * error details; only then is the body deserialized into the caller's type. One request object is
 * kept per instance, so its resource, method and timeout persist from call to call.
 */
using Newtonsoft.Json;
using RestSharp;
using SdlBase;
using System;
using System.Net;
using System.Collections.Generic;

namespace POSPrintingQueue.Communication
{
    public class CommunicationWrapper
    {
        /// <summary>
        /// Error envelope serialized into the message of the exception ValidateResponseStatus
        /// throws at its end; Type holds the status name and Code its number, e.g.
        /// "ServiceUnavailable" and 503.
        /// </summary>
        public class LordaliaExceptionDetails
        {
            public LordaliaException Exception;

            public string Type;

            public int Code;
        }

        /// <summary>
        /// Shape of an error body returned by the API; ValidateResponseStatus fills it by
        /// deserializing the response content, or sets only Message when no HTTP status arrived.
        /// InnerException lets nested errors deserialize recursively.
        /// </summary>
        public class LordaliaException
        {
            public string Message;

            public string ExceptionMessage;

            public string ExceptionType;

            public string StackTrace;

            public LordaliaException InnerException;
        }

        private RestClient _client;
        /// <summary>
        /// Single request reused by every call on this instance; public methods overwrite Resource
        /// and private ones overwrite Method before executing.
        /// </summary>
        private RestRequest _request;
        /// <summary>
        /// Fallback message used when no HTTP status arrives and RestSharp supplies no error text.
        /// </summary>
        private string _UndefinedErrorText = "Unable to connect to Lordalia server";        

        /// <summary>
        /// A one-argument call binds to this constructor rather than the one with the optional
        /// headers parameter, because C# prefers the overload that needs no default value filled
        /// in.
        /// </summary>
        public CommunicationWrapper(string pURL)
        {
            _client = new RestClient(pURL);

            setClientTimeout(_client);

            _request = new RestRequest();

            _request.AddHeader("Content-Type", "application/json; charset=utf-8");
            _request.RequestFormat = DataFormat.Json;
        }

        /// <summary>
        /// Common headers are added before Content-Type; a null dictionary just skips them.
        /// </summary>
        public CommunicationWrapper(string pURL, Dictionary<string, string> pCommonHeaders = null)
        {
            _client = new RestClient(pURL);

            setClientTimeout(_client);

            _request = new RestRequest();

            if (pCommonHeaders != null)
            {
                foreach (var header in pCommonHeaders.Keys)
                {
                    var value = string.Empty;
                    // TryGetValue succeeds here because the key comes from the same dictionary's
                    // Keys.
                    if (pCommonHeaders.TryGetValue(header, out value))
                    {
                        _request.AddHeader(header, value);
                    }
                }
            }

            _request.AddHeader("Content-Type", "application/json; charset=utf-8");
            _request.RequestFormat = DataFormat.Json;
        }

        private void setClientTimeout(RestClient pClient)
        {
            // RestSharp timeouts are in milliseconds, so this client-wide limit is 20 minutes,
            // while per-request values such as 100000 give 100 seconds.
            pClient.Timeout = 1200000;
        }

        public T Get<T>(string endpoint)
        {
            _request.Resource = endpoint;
            // Fixed 100-second timeout; it stays on the shared request for later calls that don't
            // set their own.
            _request.Timeout = 100000;
            return Get<T>();
        }

        public T Get<T>(string endpoint, int timeout)
        {
            _request.Resource = endpoint;
            _request.Timeout = timeout;
            return Get<T>();
        }

        public T Post<T>(string pEndpoint, object pData)
        {
            // No timeout is set here, so the request keeps whatever timeout an earlier call left
            // on it.
            _request.Resource = pEndpoint;
            return Post<T>(pData);
        }

        public T Post<T>(string pEndpoint, object pData, int timeout)
        {
            _request.Resource = pEndpoint;
            _request.Timeout = timeout;
            return Post<T>(pData);
        }

        /// <summary>
        /// Only an argument whose static type is List&lt;object&gt; picks this overload; a
        /// List&lt;string&gt; binds to the object overload, which serializes it to the same JSON
        /// array.
        /// </summary>
        public T Post<T>(string pEndpoint, List<object> pData)
        {
            _request.Resource = pEndpoint;
            return Post<T>(pData);
        }

        public void GetAsync(string pEndpoint)
        {
            _request.Resource = pEndpoint;
            GetAsync();
        }

        public void PostAsync(string pEndpoint, object pData)
        {
            _request.Resource = pEndpoint;
            PostAsync(pData);
        }

        public void PostAsync(string pEndpoint, List<object> pData)
        {
            _request.Resource = pEndpoint;
            PostAsync(pData);
        }

        private void Delete<T>(object toDelete)
        {
            _request.Method = Method.DELETE;
            var parameter = CreateParameter<object>(toDelete);
            _request.AddParameter(parameter);

            var response = _client.Execute(_request);
            // Only a zero status, meaning no HTTP status was received, raises an error here; other
            // failure statuses return without one.
            if (Convert.ToInt32(response.StatusCode) == 0)
            {
                throw new EntryPointNotFoundException(_UndefinedErrorText);
            }
        }

        private T Get<T>()
        {
            _request.Method = Method.GET;
            var response = _client.Execute(_request);
            // Any non-200 outcome throws here, so deserialization runs only on a successful body.
            ValidateResponseStatus(response);
            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        private T Post<T>(object toPost)
        {
            _request.Method = Method.POST;
            // The payload is serialized per call and added as a body parameter on the shared
            // request.
            var parameter = CreateParameter<object>(toPost);
            _request.AddParameter(parameter);

            var response = _client.Execute(_request);
            ValidateResponseStatus(response);

            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        private T Post<T>(List<object> toPost)
        {
            _request.Method = Method.POST;
            var parameter = CreateParameter<List<object>>(toPost);
            _request.AddParameter(parameter);

            var response = _client.Execute(_request);
            ValidateResponseStatus(response);

            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        private void Put<T>(object toPut)
        {
            _request.Method = Method.PUT;
            var parameter = CreateParameter<object>(toPut);
            _request.AddParameter(parameter);

            var response = _client.Execute(_request);
            ValidateResponseStatus(response);            
        }

        private Parameter CreateParameter<T>(T paramObject)
        {
            // For a RequestBody parameter RestSharp takes the parameter name as the body's content
            // type, so the name carries the MIME type and the value carries the JSON text.
            return new Parameter("application/json", JsonConvert.SerializeObject(paramObject), ParameterType.RequestBody);
        }

        private void GetAsync()
        {
            _request.Method = Method.GET;
            _request.Timeout = 100000;
            // The call returns at once and the response is discarded, so failures are not
            // reported.
            _client.ExecuteAsync(_request, (response) =>
            {
                //Do Nothing
            });
        }

        private void PostAsync(object toPost)
        {
            _request.Method = Method.POST;
            var parameter = CreateParameter<object>(toPost);
            _request.AddParameter(parameter);

            // Exceptions raised in this callback cannot reach the caller, so validation failures
            // are caught and written to the log instead.
            _client.ExecuteAsync(_request, (response) =>
            {
                //a failed post is logged: the item stays queued on the server
                try
                {
                    ValidateResponseStatus(response);
                }
                catch (Exception ex)
                {
                    SdlDB.WriteLog(ex, SdlDB.LogType.Error);
                }
            });
        }

        private void PostAsync(List<object> toPost)
        {
            _request.Method = Method.POST;
            _request.Timeout = 100000;
            var parameter = CreateParameter<List<object>>(toPost);
            _request.AddParameter(parameter);

            // The response is ignored; unlike the object overload, failures here are neither
            // thrown nor logged.
            _client.ExecuteAsync(_request, (response) =>
            {
                //Do Nothing                
            });
        }

        private void ValidateResponseStatus(IRestResponse pResponse)
        {
            // Success needs both a 200 status and a Completed response; e.g. a 201 or 204 passes
            // IsSuccessful but still falls through as a failure.
            if (pResponse.StatusCode == HttpStatusCode.OK && RestClientExtensions.IsSuccessful(pResponse))
            {
                //Response is OK
                return;
            }

            var errorDetails = new LordaliaExceptionDetails();
            // A zero status means no HTTP status was received, e.g. a refused connection or a
            // timeout; it is reported as 400 BadRequest with RestSharp's error text or the
            // fallback message.
            if (pResponse.StatusCode == 0)
            {
                var innerException = new LordaliaException()
                {
                    Message = (string.IsNullOrEmpty(pResponse.ErrorMessage) ? _UndefinedErrorText : pResponse.ErrorMessage)
                };

                errorDetails = new LordaliaExceptionDetails()
                {
                    Exception = innerException,
                    Type = HttpStatusCode.BadRequest.ToString(),
                    Code = (int)HttpStatusCode.BadRequest
                };
            }
            else if (!RestClientExtensions.IsSuccessful(pResponse) || pResponse.StatusCode != HttpStatusCode.OK)
            {
                //Response contains an exception from the API
                var innerException = new LordaliaException();

                try
                {
                    // Only bodies mentioning Message are parsed as an error object, and others
                    // keep the empty one; if parsing throws, the raw body becomes the exception
                    // message instead of JSON details.
                    if(pResponse.Content.Contains("Message"))
                    {
                        innerException = JsonConvert.DeserializeObject<LordaliaException>(pResponse.Content);
                    }
                }
                catch (Exception)
                {
                    throw new Exception(pResponse.Content);
                }

                errorDetails = new LordaliaExceptionDetails()
                {
                    Exception = innerException,
                    Type = pResponse.StatusCode.ToString(),
                    Code = (int)pResponse.StatusCode
                };
            }

            // Callers match on this JSON text; e.g. a 503 reply yields Type "ServiceUnavailable",
            // which QueueManager looks for in exception messages.
            throw new Exception(JsonConvert.SerializeObject(errorDetails));
        }
    }
}

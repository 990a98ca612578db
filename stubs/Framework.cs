// Stand-in for the maker's framework (ApiUtils, Entities, Business), which can't be had here:
// only the members this back end calls. HttpRequestHelper is the sign-in stand-in: it trusts
// the X-User-Id and X-Application-Id headers instead of a sign-in service.
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Entities;

namespace GALREVAN.Framework.Entities
{
    /// <summary>
    /// The signed-in caller
    /// </summary>
    public class RequestUser
    {
        public Guid UserId { get; set; }
        public Guid ApplicationId { get; set; }
    }
}

namespace GALREVAN.Framework.Business
{
    /// <summary>
    /// The copy of a related object kept on a relation
    /// </summary>
    public class RelatedObj
    {
        public string ObjectId { get; set; }
        public string ObjectCode { get; set; }
        public string ObjectName { get; set; }
        public string ObjectContent { get; set; }
    }
}

namespace GALREVAN.Framework.ApiUtils.Responses
{
    /// <summary>
    /// Body of every answer: the data, or the message of an error
    /// </summary>
    public class ResponseObject<T>
    {
        public T Data { get; set; }
        public string Message { get; set; }
    }
}

namespace GALREVAN.Framework.ApiUtils.Utils
{
    /// <summary>
    /// Finds the caller of a request
    /// </summary>
    public interface IHttpRequestHelper
    {
        /// <summary>
        /// The caller, or null when the request names none
        /// </summary>
        RequestUser GetRequestUser(HttpRequest request);
    }
}

namespace GALREVAN.Framework.ApiUtils.Authorizations
{
    /// <summary>
    /// Sign-in stand-in: the caller from the headers X-User-Id and X-Application-Id
    /// </summary>
    public class HttpRequestHelper : IHttpRequestHelper
    {
        /// <inheritdoc/>
        public RequestUser GetRequestUser(HttpRequest request)
        {
            if (!Guid.TryParse(request.Headers["X-User-Id"], out Guid userId)
                || !Guid.TryParse(request.Headers["X-Application-Id"], out Guid applicationId))
            {
                return null;
            }
            return new RequestUser() { UserId = userId, ApplicationId = applicationId };
        }
    }
}

namespace GALREVAN.Framework.ApiUtils.Controllers
{
    /// <summary>
    /// Runs an action for the caller and turns its result or error into an answer
    /// </summary>
    public abstract class ApiControllerBase : ControllerBase
    {
        private readonly IHttpRequestHelper _httpRequestHelper;
        private readonly ILogger _logger;

        protected ApiControllerBase(IHttpRequestHelper httpRequestHelper, ILogger logger)
        {
            _httpRequestHelper = httpRequestHelper;
            _logger = logger;
        }

        /// <summary>
        /// 401 without a caller; else calls the function with the caller and the query's
        /// applicationId (null when absent): 200 with its data, 400 for an ArgumentException, 500 else
        /// </summary>
        protected async Task<IActionResult> ExecuteFunction<T>(Func<RequestUser, Guid?, Task<T>> function)
        {
            RequestUser actor = _httpRequestHelper.GetRequestUser(Request);
            if (actor == null)
            {
                return Unauthorized();
            }
            Guid? applicationId = Guid.TryParse(Request.Query["applicationId"], out Guid queryApplicationId) ? queryApplicationId : null;
            try
            {
                return Ok(new ResponseObject<T>() { Data = await function(actor, applicationId) });
            }
            catch (ArgumentException ex)
            {
                return BadRequest(new ResponseObject<T>() { Message = ex.Message });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ExecuteFunction failed");
                return StatusCode(500, new ResponseObject<T>() { Message = "InternalServerError" });
            }
        }
    }
}

/*
 * Runs a REST request through the shared Program.RestClient and folds RestSharp's transport status
 * and HTTP result into one ApiResponse with an OK flag, a message and typed data. Data is
 * default(T) unless the request completed with a deserialized body, which is kept even when OK is
 * false.
 */
using System.Threading.Tasks;
using RestSharp;

namespace RemoteClockingIntegration.Classes.Rest
{
    public class ApiResponse<T>
    {
        public bool OK { get; set; }
        public T Data { get; set; }
        public string Message { get; set; }
    }

    static class ApiService
    {
        public static async Task<ApiResponse<T>> Execute<T>(RestRequest req)
        {
            ApiResponse<T> apiResponse = new ApiResponse<T>();

            // Execute is called synchronously, so the request finishes before this method returns
            // its task.
            RestResponse<T> res = Program.RestClient.Execute<T>(req) as RestResponse<T>;

            if (res.ResponseStatus == ResponseStatus.TimedOut || res.ResponseStatus == ResponseStatus.Aborted)
            {
                apiResponse.OK = false;
                apiResponse.Message = "The request timed out or was aborted. Please re-try the action again.";
                apiResponse.Data = default(T);
            }
            else if (res.ResponseStatus == ResponseStatus.Error)
            {
                apiResponse.OK = false;
                apiResponse.Message = ErrorHandler.getErrorMessageFromResponse<T>(res);
                apiResponse.Data = default(T);
            }
            else if (res.ResponseStatus == ResponseStatus.Completed)
            {
                // OK needs both a successful status code and a deserialized body; the message is
                // filled from the response even when OK is true.
                apiResponse.OK = res.IsSuccessful && res.Data != null;
                apiResponse.Message = ErrorHandler.getErrorMessageFromResponse<T>(res);

                if (res.Data == null)
                {
                    apiResponse.Data = default(T);
                }
                else
                {
                    apiResponse.Data = res.Data;
                }

            }
            else
            {
                // Every remaining status falls through to this fixed message.
                apiResponse.OK = false;
                apiResponse.Message = "The request did not complete succesfully";
                apiResponse.Data = default(T);
            }

            return apiResponse;
        }

    }
}

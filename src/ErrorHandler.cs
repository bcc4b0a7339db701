using RemoteClockingIntegration.Classes.Rest;
using RestSharp;
using RestSharp.Serialization.Json;
using System;
using System.Linq;

namespace RemoteClockingIntegration.Classes
{
	/// <summary>
	/// Error handler to handle errors from API responses
	/// </summary>
	internal static class ErrorHandler
	{

		private static String RESPONSE_PARSE_ERROR = "RESPONSE_PARSE_ERROR";
		private static String RESPONSE_PARSE_MESSAGE = "Failed to parse the response from the server";
		private static String UNKNOWN_ERROR = "UNKNOWN_ERROR";
		private static String UNKNOWN_MESSAGE = "An unknown error occurred";

		/// <summary>
		/// Interprets the error response from the API and return a meaningful formatted error message
		/// Used when the response is unsuccessful
		/// </summary>
		/// <param name="res">REST response</param>
		/// <returns>Error message</returns>
		public static String getErrorMessageFromResponse<T>(RestSharp.RestResponse<T> res)
		{
			if (res.IsSuccessful)
			{
				// A successful response yields an empty string, so callers can treat empty as no
				// error.
				return "";
			}
			else if (res.ErrorMessage != null && res.ErrorMessage.Length > 0)
			{
				// Transport-level failures such as timeouts carry their own message and have no
				// body worth parsing.
				return res.ErrorMessage;
			}
			else
            {
				// Any body that is not the expected JSON lands in the catch, so this method always
				// returns text.
				try
				{

					// now can get the error response as a new error response object
					ErrorResponse error = new JsonDeserializer().Deserialize<ErrorResponse>(res);

					String errorType = error.errorCode != null ? error.errorCode : UNKNOWN_ERROR;
					String message = error.message != null ? error.message : UNKNOWN_MESSAGE;

					return errorType + ": " + message;
				}
				catch (Exception)
				{
					// The HTTP status is kept so an unreadable reply still shows which code the
					// server sent.
					return String.Format("({0}) {1}: {2}", res.StatusCode, RESPONSE_PARSE_ERROR, RESPONSE_PARSE_MESSAGE);
				}
			}
		}

	}
}

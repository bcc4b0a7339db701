/*
 * Checks three failure paths: a rejected session token, a service that is not listening, and an
 * error body that cannot be parsed.
 */
using RemoteClockingIntegration.Classes;
using RestSharp;
using System.IO;
using System.Net;
using Xunit;

namespace RemoteClockingIntegration.Tests
{
    public class ErrorPathTests
    {
        [Fact]
        public void WrongSessionTokenIsRefusedAndWritesNoFile()
        {
            string data = Harness.NewDataDirectory();
            // The stub expects a token other than App.config's SessionToken, so the program's
            // request is refused.
            using var service = new Service(new { clocks = new[] { JobTests.Clock("SYS1", "123456", "Piecework", 1714600000000) } }, "another-token");

            var result = Harness.Run("download-latest", data, "SYS1", "2024-05-01T08:00");

            Assert.Equal(1, result.Code);
            Assert.StartsWith("UNAUTHORIZED: ", result.Error);
            // The exception ends the run before the input file is written, and Main turns it into
            // exit code 1.
            Assert.False(File.Exists(Path.Combine(data, "RemoteClockingInput.txt")));
        }

        [Fact]
        public void ServiceThatIsNotListeningGivesTheTransportMessage()
        {
            // No Service is started, so nothing listens on the ApiUrl port and the transport
            // error's message reaches stderr.
            var result = Harness.Run("download-clocks", Harness.NewDataDirectory(), "2024-05-01T06:00", "2024-05-01T09:00", "123456", "Piecework");

            Assert.Equal(1, result.Code);
            Assert.Contains("Connection refused", result.Error);
        }

        [Fact]
        public void BodyThatIsNotTheErrorResponseGivesAParseError()
        {
            var response = new RestResponse<object>
            {
                ResponseStatus = ResponseStatus.Completed,
                StatusCode = HttpStatusCode.BadGateway,
                Content = "<html>Bad Gateway</html>",
            };

            Assert.Equal("(BadGateway) RESPONSE_PARSE_ERROR: Failed to parse the response from the server",
                ErrorHandler.getErrorMessageFromResponse(response));
        }
    }
}

/*
 * Sends the standard-time lines for one system as a JSON PUT and throws when the call fails.
 */
using System.Threading.Tasks;
using RemoteClockingIntegration.Classes.Rest;
using RestSharp;

#nullable enable
namespace RemoteClockingIntegration.Classes.Controllers;

public static class StandardTimesController
{
    public static async Task UpdateStandardTimes(string systemId, string[] lines)
    {
        var request = new RestRequest($"/account/standard-times/{systemId}", Method.PUT);

        request.AddJsonBody(new UpdateStandardTimesRequest()
        {
            lines = lines,
        });

        var result = await ApiService.Execute<UpdateStandardTimesResponse>(request);

        // Failure surfaces only as an exception holding the result's Message; an OK result returns
        // silently.
        if (!result.OK)
        {
            throw new System.Exception(result.Message);
        }
    }
}
